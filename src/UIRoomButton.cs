/*
 * Fills a room list entry with its name and a player count shown as "(3/8)".
 */
using TMPro;
using UnityEngine;

public class UIRoomButton : MonoBehaviour
{
    public TMP_Text roomNameText;
    public TMP_Text roomPlayerText;

    public void SetRoom(string pRoomName, int pRoomPlayerCount, int pRoomPlayerMax)
    {
        roomNameText.text = pRoomName;
        roomPlayerText.text = "(" + pRoomPlayerCount + "/" + pRoomPlayerMax + ")";
    }
}
