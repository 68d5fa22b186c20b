/*
 * Keeps the player name across scenes and formats a time in seconds as
 * minutes:seconds:milliseconds.
 */
using UnityEngine;

// Static class, to move data between scenes
public static class PlayerSettings
{
    public static string playerName;

    public static string TimeToString(float pTimer)
    {
        int vMinutes = Mathf.FloorToInt(pTimer / 60);
        int vSeconds = Mathf.FloorToInt(pTimer % 60);
        // For example, 75.25 gives 1 minute, 15 seconds and 75250 % 1000 = 250, so "01:15:250".
        int vMiliseconds = Mathf.FloorToInt(pTimer * 1000);
        vMiliseconds = vMiliseconds % 1000;

        return string.Format("{0:00}:{1:00}:{2:000}", vMinutes, vSeconds, vMiliseconds);
    }
}
