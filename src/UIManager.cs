/*
 * Holds the in-game HUD and menus and the methods other scripts call to update them: speed, rings
 * and timer, the aiming reticle, the race countdown, the time-left counter and the results table.
 * Most methods only toggle or fill one element; the countdown is a coroutine chain that callers
 * run with StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [Header("Menu")]
    public TMP_Text countdownText;
    [Space]
    public TMP_Text timeLeftText;
    [Space]
    public GameObject resultUI;
    public TMP_Text resultPlaceText;
    public UIPlayerResult[] playerResultUIArray;
    [Space]
    public GameObject mapSelectionUI;

    [Header("Game")]
    public GameObject gameUI;
    [Space]
    public TMP_Text speedText;
    public TMP_Text ringText;
    [Space]
    public GameObject timeUI;
    public TMP_Text timerText;
    public TMP_Text bestTimeText;
    [Space]
    public Image aimImage;
    public Image aimTimerImage;

    private Color _aimInitColor;

    [Header("Spectator")]
    public GameObject spectatorUI;

    private void Awake()
    {
        // Remembers the reticle's starting color so SetAimColor(false) can restore it.
        _aimInitColor = aimImage.color;
    }

    public void UpdateUI(bool pIsRunning, float pSpeed, int pRingCount, float pTimer)
    {
        speedText.gameObject.SetActive(pIsRunning);
        // Speed is scaled by 0.1 and rounded with F0, so 254 shows as 25 km/h.
        speedText.text = (pSpeed * 0.1f).ToString("F0") + " km/h";
        ringText.text = "x " + pRingCount;
        timerText.text = PlayerSettings.TimeToString(pTimer);
    }

    public void SetBestTime(float pTimer)
    {
        bestTimeText.text = "Best: " + PlayerSettings.TimeToString(pTimer);
        Debug.Log("Best time UI: " + pTimer);
    }

    public void ActivateAiming(bool pActivate)
    {
        aimImage.gameObject.SetActive(pActivate);
    }

    public void SetAimTimer(float pEllapsed)
    {
        // The Image clamps fillAmount to 0 to 1, so pEllapsed is a fraction of the aim time.
        aimTimerImage.fillAmount = pEllapsed;
    }

    /// <summary>
    /// This overload only applies a color when passed true; the one-argument overload only restores
    /// the initial color when passed false.
    /// </summary>
    public void SetAimColor(bool pChangeColor, Color pColor)
    {
        if (pChangeColor)
            aimImage.color = pColor;
    }

    public void SetAimColor(bool pChangeColor)
    {
        if (!pChangeColor)
            aimImage.color = _aimInitColor;
    }

    /// <summary>
    /// Each number scales up from 0 over 0.5 s and the next waits for it; GO fades and scales over
    /// 1 s at once, and the coroutine returns without waiting for those, about 1.5 s after
    /// starting.
    /// </summary>
    public IEnumerator StartingCountdown()
    {
        countdownText.color = Color.white;

        //1
        countdownText.text = "3";
        yield return StartCoroutine(ScalingCountdown(0.5f));

        //2
        countdownText.text = "2";
        yield return StartCoroutine(ScalingCountdown(0.5f));

        //3
        countdownText.text = "1";
        yield return StartCoroutine(ScalingCountdown(0.5f));

        //Go
        countdownText.text = "GO";
        StartCoroutine(FadingCountdown(1f));
        StartCoroutine(ScalingCountdown(1f));
    }

    private IEnumerator ScalingCountdown(float pDuration)
    {
        float vEllapsed = 0f;

        while (vEllapsed < pDuration)
        {
            vEllapsed += Time.deltaTime;
            // Mathf.Lerp clamps its factor, so a frame that overshoots pDuration still gives scale
            // 1.
            countdownText.transform.localScale = Vector3.one * Mathf.Lerp(0f, 1f, vEllapsed / pDuration);
            yield return null;
        }

        countdownText.transform.localScale = Vector3.one;
    }

    private IEnumerator FadingCountdown(float pDuration)
    {
        float vEllapsed = 0f;

        while (vEllapsed < pDuration)
        {
            vEllapsed += Time.deltaTime;
            countdownText.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, vEllapsed / pDuration));

            yield return null;
        }

        // Ends fully transparent, leaving the text hidden until the next countdown sets it back to
        // white.
        countdownText.color = new Color(1f, 1f, 1f, 0f);
    }

    public void ShowTimeUI(bool pShow)
    {
        timeUI.SetActive(pShow);
    }

    public void ShowMapSelectionUI(bool pShow)
    {
        mapSelectionUI.SetActive(pShow);
    }

    public void ShowGameUI(bool pShow)
    {
        gameUI.SetActive(pShow);
    }

    public void ShowSpectatorUI(bool pShow)
    {
        spectatorUI.SetActive(pShow);
    }

    public void ShowTimeLeft(bool pShow)
    {
        timeLeftText.gameObject.SetActive(pShow);
    }

    public void UpdateTimeLeft(float pRemainingTime)
    {
        // Format 00 rounds to whole seconds with at least two digits: 4.2 shows 04 and 59.6 shows
        // 60.
        timeLeftText.text = "Time left: " + pRemainingTime.ToString("00");
    }

    public void ShowResults(bool pShow)
    {
        resultUI.SetActive(pShow);
    }

    public void SetResultPlace(int vPlaceNumber)
    {
        // Places 1, 2 and 3 get st, nd and rd; any other number keeps th, drawn smaller by the
        // size tag.
        string vSuffix = "th";

        if (vPlaceNumber == 1)
            vSuffix = "st";
        else if (vPlaceNumber == 2)
            vSuffix = "nd";
        else if (vPlaceNumber == 3)
            vSuffix = "rd";

        resultPlaceText.text = vPlaceNumber + "<size=50>" + vSuffix + "</size>";
    }

    public void UpdateResults(List<PlayerResult> pPlayerResultList)
    {
        foreach (UIPlayerResult vPlayerResultUI in playerResultUIArray)
        {
            vPlayerResultUI.gameObject.SetActive(false);
        }

        // All slots are hidden first so rows from a longer earlier list disappear; the list must
        // not have more entries than playerResultUIArray, or indexing throws.
        for (int i = 0; i < pPlayerResultList.Count; i++)
        {
            playerResultUIArray[i].gameObject.SetActive(true);
            playerResultUIArray[i].SetInfos(pPlayerResultList[i]);
        }
    }
}
