/*
 * Exercises helper components one at a time, building only the objects each one needs instead of a
 * full race: input validators, time formatting, the raycast filter, camera switching, the UI
 * manager, room buttons, checkpoints, and effects that remove themselves. Some tests start the Hub
 * scene to get components that are already wired. Others build objects by hand or through
 * Engine.Build. The effect tests register scenes and turn on offline mode so
 * PhotonNetwork.Instantiate works without a server. Time passes only through Engine.Run, so the
 * durations given there decide which state each assert sees.
 */
using System.Collections.Generic;
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The parts made for other code, and the scripts that need no whole race, wired as a scene would
public class PartsTests : GameTest
{
    [Fact]
    public void DigitValidatorTakesDigitsOnly()
    {
        TMP_DigitValidator vValidator = ScriptableObject.CreateInstance<TMP_DigitValidator>();
        string vText = "";
        int vPos = 0;

        // An accepted digit is returned, appended, and the caret advances by one; a rejected
        // letter returns the zero char and leaves both text and caret unchanged.
        Assert.Equal('7', vValidator.Validate(ref vText, ref vPos, '7'));
        Assert.Equal(1, vPos);
        Assert.Equal("7", vText);
        Assert.Equal((char)0, vValidator.Validate(ref vText, ref vPos, 'a'));
        Assert.Equal(1, vPos);
        Assert.Equal("7", vText);
    }

    [Fact]
    public void PhoneNumberValidatorBuildsTheNumber()
    {
        TMP_PhoneNumberValidator vValidator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>();
        string vText = "";
        int vPos = 0;
        // Ten digits fed one at a time come out as "(123) 456-7890"; a non-digit after that is
        // refused.
        foreach (char vDigit in "1234567890")
            vValidator.Validate(ref vText, ref vPos, vDigit);

        Assert.Equal("(123) 456-7890", vText);
        Assert.Equal((char)0, vValidator.Validate(ref vText, ref vPos, 'x'));
    }

    [Fact]
    public void TimeToStringGivesMinutesSecondsMilliseconds()
    {
        // 75.1234 s is 1 min 15 s, and the .1234 s fraction gives 123 ms, with every field
        // zero-padded.
        Assert.Equal("01:15:123", PlayerSettings.TimeToString(75.1234f));
    }

    [Fact]
    public void RaycastFilterLetsClicksThroughWhileInactive()
    {
        GameObject vPanel = new GameObject("Panel");
        IgnoreUiRaycastWhenInactive vFilter = vPanel.AddComponent<IgnoreUiRaycastWhenInactive>();
        // The event camera is null; the answer depends only on whether the panel's object is
        // active.
        Assert.True(vFilter.IsRaycastLocationValid(new Vector2(), null));

        vPanel.SetActive(false);
        Assert.False(vFilter.IsRaycastLocationValid(new Vector2(), null));
    }

    [Fact]
    public void CameraManagerSwitchesAndHoldsOverrides()
    {
        // The Hub scene supplies a CameraManager already wired to its virtual cameras; the 0.1 s
        // run lets it start before any switching.
        Host.Start("Hub");
        Engine.Run(0.1f);
        CameraManager vCameras = Object.FindObjectOfType<CameraManager>();

        vCameras.SetSpeedCamera();
        Assert.Same(vCameras.speedCamera, CinemachineVirtualCamera.Live);
        Assert.False(vCameras.normalCamera.gameObject.activeSelf);

        vCameras.SetNormalCamera();
        Assert.Same(vCameras.normalCamera, CinemachineVirtualCamera.Live);

        // The aim camera is checked only after UpdateCameras runs, at which point the speed and
        // normal cameras are both inactive.
        vCameras.SetAimCamera(true);
        vCameras.UpdateCameras(true, 1);
        Assert.Same(vCameras.aimCamera, CinemachineVirtualCamera.Live);
        Assert.False(vCameras.speedCamera.gameObject.activeSelf || vCameras.normalCamera.gameObject.activeSelf);

        // Turning aim off deactivates the aim camera at once; the next UpdateCameras(true, 1)
        // makes the speed camera live again.
        vCameras.SetAimCamera(false);
        Assert.False(vCameras.aimCamera.gameObject.activeSelf);
        vCameras.UpdateCameras(true, 1);
        Assert.Same(vCameras.speedCamera, CinemachineVirtualCamera.Live);

        // An override set here stays live through UpdateCameras(false, 0).
        vCameras.SetOverrideCamera(true, vCameras.aimCamera);
        vCameras.UpdateCameras(false, 0);
        Assert.Same(vCameras.aimCamera, CinemachineVirtualCamera.Live);

        // The cameras jump with their teleported targets
        vCameras.WarpCameras(new Vector3(0, 0, 10));
        Assert.Equal(new Vector3(0, 0, 10), vCameras.normalCamera.transform.position);
        Assert.Equal(new Vector3(0, 0, 10), vCameras.speedCamera.transform.position);
    }

    [Fact]
    public void UIManagerShowsPlacesResultsAndTimeLeft()
    {
        Host.Start("Hub");
        UIManager vUI = Object.FindObjectOfType<UIManager>();

        // Places 1 to 4 use the suffixes st, nd, rd and th, each wrapped in a size tag.
        string[] vPlaces = { "1<size=50>st</size>", "2<size=50>nd</size>", "3<size=50>rd</size>", "4<size=50>th</size>" };
        for (int i = 0; i < vPlaces.Length; i++)
        {
            vUI.SetResultPlace(i + 1);
            Assert.Equal(vPlaces[i], vUI.resultPlaceText.text);
        }

        // Rows are filled from the results in order, and unused rows are hidden; Ann's 75.1234 s
        // shows as 01:15:123, while Bob's entry shows an empty time, and the two outlines differ,
        // black and white.
        vUI.UpdateResults(new List<PlayerResult> { new PlayerResult("Ann", 75.1234f, true, false), new PlayerResult("Bob", 0, false, true) });
        Assert.Equal("Ann", vUI.playerResultUIArray[0].nameText.text);
        Assert.Equal("01:15:123", vUI.playerResultUIArray[0].timeText.text);
        Assert.Equal(Color.black, vUI.playerResultUIArray[0].outlineImage.color);
        Assert.Equal("", vUI.playerResultUIArray[1].timeText.text);
        Assert.Equal(Color.white, vUI.playerResultUIArray[1].outlineImage.color);
        Assert.False(vUI.playerResultUIArray[2].gameObject.activeSelf);

        // 7.6 s is shown as 08, a whole number padded to two digits.
        vUI.UpdateTimeLeft(7.6f);
        Assert.Equal("Time left: 08", vUI.timeLeftText.text);
    }

    [Fact]
    public void RoomButtonShowsNameAndPlayers()
    {
        GameObject vButton = new GameObject("RoomButton");
        UIRoomButton vRoom = vButton.AddComponent<UIRoomButton>();
        vRoom.roomNameText = vButton.AddComponent<TextMeshProUGUI>();
        vRoom.roomPlayerText = new GameObject("Players").AddComponent<TextMeshProUGUI>();

        // The name goes to one text, and the counts go to the other as "(current/max)".
        vRoom.SetRoom("Alpha", 3, 8);

        Assert.Equal("Alpha", vRoom.roomNameText.text);
        Assert.Equal("(3/8)", vRoom.roomPlayerText.text);
    }

    [Fact]
    public void CheckpointManagerLightsOnlyThePassedCheckpoint()
    {
        Checkpoint[] vCheckpoints = new Checkpoint[2];
        // Each checkpoint is a child of the manager, and its renderer has three materials so the
        // asserts can tell which slots glow.
        Engine.Build(() =>
        {
            CheckpointManager vManager = new GameObject("Checkpoints").AddComponent<CheckpointManager>();
            vManager.checkpointActiveColor = Color.yellow;
            for (int i = 0; i < 2; i++)
            {
                GameObject vObject = new GameObject("Checkpoint");
                vObject.transform.SetParent(vManager.transform);
                vObject.AddComponent<Renderer>().sharedMaterials = new[] { new Material(), new Material(), new Material() };
                vCheckpoints[i] = vObject.AddComponent<Checkpoint>();
            }
        });
        Color Glow(int pIndex, int pMaterial) => vCheckpoints[pIndex].GetComponent<Renderer>().materials[pMaterial].GetColor("_EmissionColor");

        // Passing the second checkpoint darkens the first; on the lit one only materials 0 and 2
        // take the active color, and ResetCheckpoints turns it black again.
        vCheckpoints[0].SetCheckpoint();
        vCheckpoints[1].SetCheckpoint();
        Assert.Equal(Color.black, Glow(0, 0));
        Assert.Equal(Color.yellow, Glow(1, 0));
        Assert.Equal(Color.yellow, Glow(1, 2));
        Assert.Equal(Color.black, Glow(1, 1));

        vCheckpoints[0].transform.parent.GetComponent<CheckpointManager>().ResetCheckpoints();
        Assert.Equal(Color.black, Glow(1, 0));
    }

    [Fact]
    public void RespawnEffectGrowsFadesAndRemovesItself()
    {
        Scenes.Register();
        PhotonNetwork.OfflineMode = true;
        GameObject vFX = PhotonNetwork.Instantiate("FX/EnemyRespawnFX", Vector3.zero, Quaternion.identity);
        EnemyRespawnFX vRespawn = vFX.GetComponent<EnemyRespawnFX>();

        // At 0.26 s the particles play and the sphere is about half size; by 0.62 s they have
        // stopped, and the sphere is partly faded and near 1.5 scale; by 0.82 s the object is
        // destroyed, which Unity's bool check reports as false.
        Engine.Run(0.26f);
        Assert.True(vRespawn.spawnParticles.isPlaying);
        Assert.InRange(vRespawn.spawnSphere.transform.localScale.x, 0.4f, 0.6f);

        Engine.Run(0.36f);
        Assert.False(vRespawn.spawnParticles.isPlaying);
        Assert.InRange(vRespawn.spawnSphere.GetComponent<Renderer>().material.color.a, 0.2f, 0.8f);
        Assert.InRange(vRespawn.spawnSphere.transform.localScale.x, 1.2f, 1.8f);

        Engine.Run(0.2f);
        Assert.False(vFX);
    }

    [Fact]
    public void DamageRingBlinksThenGoes()
    {
        Scenes.Register();
        PhotonNetwork.OfflineMode = true;
        GameObject vRing = PhotonNetwork.Instantiate("Collectibles/RingPhysic", new Vector3(0, -50, 0), Quaternion.identity);
        GameObject vVisual = vRing.GetComponent<DamageRing>().ringVisual;

        // Hidden at 0.16 s and shown again at 0.28 s, the visual blinks; the ring still exists at
        // 2.88 s and is gone by 3.08 s.
        Engine.Run(0.16f);
        Assert.False(vVisual.activeSelf);
        Engine.Run(0.12f);
        Assert.True(vVisual.activeSelf);

        Engine.Run(2.6f);
        Assert.True(vRing);
        Engine.Run(0.2f);
        Assert.False(vRing);
    }

    [Fact]
    public void EffectsRemoveThemselvesWhenTheyStop()
    {
        Scenes.Register();
        PhotonNetwork.OfflineMode = true;
        GameObject vFX = PhotonNetwork.Instantiate("FX/RingParticles", Vector3.zero, Quaternion.identity);

        // The particles still play at 0.4 s; by 0.6 s they have stopped and the object has
        // destroyed itself.
        Engine.Run(0.4f);
        Assert.True(vFX.GetComponent<ParticleSystem>().isPlaying);
        Engine.Run(0.2f);
        Assert.False(vFX);
    }

    [Fact]
    public void ChannelTabShowsItsChannelInTheChat()
    {
        Host.Start("Hub");

        // The Race tab's click sets ChatGui's current-channel text to that tab's channel.
        Do("click Race");

        Assert.Equal("Race", Object.FindObjectOfType<ChatGui>().CurrentChannelText.text);
    }
}
