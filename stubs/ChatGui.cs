// Stand-in for the chat panel from the networking library's demo (ChatGui): it shows one channel
// at a time and writes that channel's name into its text. No chat service is reached.
using UnityEngine;
using UnityEngine.UI;

public class ChatGui : MonoBehaviour
{
    public Text CurrentChannelText;
    public string selectedChannelName;

    public void ShowChannel(string pChannelName)
    {
        selectedChannelName = pChannelName;
        CurrentChannelText.text = pChannelName;
    }
}
