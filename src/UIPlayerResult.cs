/*
 * Fills one results row from a PlayerResult: name always, time only for finishers, and a white
 * outline for the local player.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIPlayerResult : MonoBehaviour
{
    public TMP_Text nameText;
    public TMP_Text timeText;
    [Space]
    public Image outlineImage;

    public void SetInfos(PlayerResult pPlayerResult)
    {
        nameText.text = pPlayerResult.name;

        // An unfinished player's row keeps whatever time text it already shows.
        if (pPlayerResult.hasFinished)
            timeText.text = PlayerSettings.TimeToString(pPlayerResult.time);

        if (pPlayerResult.isLocalPlayer)
            outlineImage.color = Color.white;

    }
}
