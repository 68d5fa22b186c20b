/*
 * Plays the offline game from the main menu into a race by handing text steps to Do (type, click,
 * hold, wait, race), then checks the active scene, UI texts, saved preferences, the player's
 * position and the objects that got spawned. Hub and Race each build on Host.Start, so every test
 * that uses them starts from the same menu with the same name. Place then moves the player
 * straight onto track spots whose z values the tests rely on for rings, enemies, the checkpoint,
 * pads and the finish. The patrol tests skip Do and call Engine.Frame themselves so they can
 * sample the enemy after every frame.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The offline jobs, from the start as a user plays them: the example's scenes and the engine loop
public class OfflineTests : GameTest
{
    /// <summary>
    /// Looked up again on every read, so it finds the camera manager of whatever scene is loaded at
    /// that moment, or null if there is none.
    /// </summary>
    static CameraManager Cameras => Object.FindObjectOfType<CameraManager>();
    static Vector3 Position => Player.transform.position;

    /// <summary>
    /// The default name Ann is reused by most tests; passing "" takes the blank-name path that
    /// BlankNameGetsARandomNameThatIsNotSaved checks.
    /// </summary>
    static void Hub(string pName = "Ann")
    {
        Host.Start();
        Do("type Name " + pName, "click Play Offline", "wait 0.1");
    }

    // In GreenHill, the countdown over
    static void Race()
    {
        Hub();
        // 1.7 s puts the race just past GO: in CountdownThenControlAndTimer the texts read 3 at
        // 0.1 s, 2 at 0.62, 1 at 1.14 and GO at 1.66.
        Do("click GreenHill", "wait 1.7");
    }

    static void Place(float pX, float pZ, float pY = 0.5f)
    {
        // The default height 0.5 is the spawn height asserted in
        // PlayOfflineSpawnsTheNamedPlayerInTheHub, so the player lands on the track surface at the
        // given x and z.
        Player.transform.position = new Vector3(pX, pY, pZ);
    }

    [Fact]
    public void SavedNameStandsInTheField()
    {
        // The name is saved before Engine.Reset, and the assertions expect it to outlast that
        // reset and fill both the field and PlayerSettings.
        PlayerPrefs.SetString("player_name", "Ann");
        PlayerPrefs.Save();
        Engine.Reset();

        Host.Start();

        Assert.Equal("Ann", Find<TMPro.TMP_InputField>("Name").text);
        Assert.Equal("Ann", PlayerSettings.playerName);
    }

    [Fact]
    public void PlayOfflineSpawnsTheNamedPlayerInTheHub()
    {
        Hub("Bob");

        Assert.True(PhotonNetwork.OfflineMode);
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
        Assert.Equal(new Vector3(0, 0.5f, 0), Position);
        Assert.Contains("Username: Bob", Output.ToString());
        Assert.Equal("Bob", PlayerPrefs.GetString("player_name"));
        // The master sees the map selection; the time is hidden outside a race
        Assert.True(UI.mapSelectionUI.activeSelf);
        Assert.False(UI.timeUI.activeSelf);
    }

    [Fact]
    public void BlankNameGetsARandomNameThatIsNotSaved()
    {
        Hub("");

        // Sonic followed by exactly three digits, e.g. Sonic042.
        Assert.Matches("^Sonic[0-9]{3}$", PlayerSettings.playerName);
        Assert.False(PlayerPrefs.HasKey("player_name"));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Host.Start();
        Do("click Quit");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void QuickStartGoesOfflineAndSpawnsThePlayer()
    {
        // Starting straight in the Hub scene must still switch to offline mode with one player,
        // without the menu clicks that Hub performs.
        Host.Start("Hub");
        Do("wait 0.1");

        Assert.True(PhotonNetwork.OfflineMode);
        Assert.Single(PhotonNetwork.PlayerList);
        Assert.NotNull(Player);
    }

    [Theory]
    [InlineData("click GreenHill")]
    [InlineData("race")]
    [InlineData("hold Vertical 1")]
    public void HubLoadsTheRaceWithThePlayer(string pWay)
    {
        Hub();
        GameObject vPlayer = Player;
        // The race case loads the scene by calling LoadRace instead of going through input; the
        // other two go through Do.
        if (pWay == "race")
            Object.FindObjectOfType<SonicManager>().LoadRace("GreenHill");
        else
            Do(pWay);
        // Vertical is released after 2 s, and z must stay between -0.5 and 2, so the player still
        // stands near the race start whichever way was taken.
        Do("wait 2", "hold Vertical 0", "wait 0.1");

        Assert.Equal("GreenHill", SceneManagerHelper.ActiveSceneName);
        // The very same player object must carry over into the race scene.
        Assert.Same(vPlayer, Player);
        Assert.InRange(Position.z, -0.5f, 2);
    }

    [Fact]
    public void TutorialTVsShowTheirTextures()
    {
        Hub();
        foreach (TutorialTV vTV in Object.FindObjectsOfType<TutorialTV>())
            Assert.Same(vTV.tutorialTexture, vTV.meshRenderer.materials[3].mainTexture);
        Assert.Equal(2, Object.FindObjectsOfType<TutorialTV>().Length);
    }

    [Fact]
    public void CountdownThenControlAndTimer()
    {
        Hub();
        Do("click GreenHill", "hold Accelerate 1", "wait 0.1");
        Assert.Equal("3", Text("Countdown"));
        Do("wait 0.52");
        Assert.Equal("2", Text("Countdown"));
        Do("wait 0.52");
        Assert.Equal("1", Text("Countdown"));
        Do("wait 0.52");
        Assert.Equal("GO", Text("Countdown"));
        // Precision 1 rounds to one decimal, so z must stay within about 0.05 of the start
        // although Accelerate has been held since the click.
        Assert.Equal(0, Position.z, 1);

        Do("wait 1");
        Assert.True(Position.z > 3);
        // About one second after GO the timer reads minutes:seconds:milliseconds with 00 or 01
        // seconds.
        Assert.Matches("^00:0[01]:[0-9]{3}$", Text("Timer"));
    }

    [Fact]
    public void WalkFollowsTheCameraDirection()
    {
        Race();
        // With the camera direction turned 90° about y, holding Vertical must move the player
        // along +x while z, rounded to whole units, stays 0.
        Cameras.cameraDirection.rotation = Quaternion.Euler(0, 90, 0);
        Do("hold Vertical 1", "wait 0.5");

        Assert.True(Position.x > 2);
        Assert.Equal(0, Position.z, 0);
    }

    [Fact]
    public void RunTurnDriftAndBrake()
    {
        Race();
        Do("hold Accelerate 1", "wait 1");
        // The speed text's first space-separated word is the number.
        int vSpeed = int.Parse(Text("Speed").Split(' ')[0]);
        Assert.InRange(vSpeed, 50, 150);
        Assert.Equal("SpeedCamera", Cinemachine.CinemachineVirtualCamera.Live.gameObject.name);
        Assert.True(Cameras.speedCamera.m_Lens.FieldOfView > 40);
        Assert.True(Cameras.speedParticles.isPlaying);

        Do("hold Horizontal 1", "wait 0.3");
        // Holding Horizontal at 1 must turn the yaw to between 1° and 90°.
        Assert.InRange(Player.transform.eulerAngles.y, 1, 90);

        Do("hold Drift 1", "wait 0.1");
        Assert.True(Player.GetComponent<SonicController>().driftParticles.isPlaying);

        Do("hold Horizontal 0", "hold Accelerate 0", "wait 0.5");
        // With turning and acceleration released for 0.5 s, speed must fall to at most half of the
        // value read after the run.
        Assert.InRange(int.Parse(Text("Speed").Split(' ')[0]), 0, vSpeed / 2);
        Assert.False(Player.GetComponent<SonicController>().driftParticles.isPlaying);
    }

    [Fact]
    public void JumpThenHomingAttack()
    {
        Race();
        SonicController vController = Player.GetComponent<SonicController>();
        Place(4, 38);
        Do("hold Jump 1", "wait 0.06");
        Assert.True(vController.sonicBallMesh.activeSelf && vController.trail.activeSelf);

        Do("hold Jump 0", "wait 0.5", "hold Jump 1", "wait 0.2");
        Assert.Equal("AimCamera", Cinemachine.CinemachineVirtualCamera.Live.gameObject.name);
        Assert.True(UI.aimImage.gameObject.activeSelf);
        // After 0.2 s of holding Jump the aim timer image must be only slightly filled, between
        // 0.05 and 0.2.
        Assert.InRange(UI.aimTimerImage.fillAmount, 0.05f, 0.2f);
        // Nothing ahead in the left lane; then level with the flying enemy ahead
        Place(-4, 40, 1.5f);
        Do("wait 0.04");
        Assert.Equal(Color.white, UI.aimImage.color);
        Place(4, 40, 1.5f);
        Do("wait 0.04");
        Assert.Equal(Color.yellow, UI.aimImage.color);

        float vAimZ = Position.z;
        Do("hold Jump 0", "wait 0.1");
        // Releasing Jump must carry the player more than 2 units forward in 0.1 s.
        Assert.True(Position.z > vAimZ + 2);
        Assert.False(UI.aimImage.gameObject.activeSelf);
    }

    [Fact]
    public void RingCountsAndComesBack()
    {
        Race();
        Renderer vRing = Find<Renderer>("Ring1");
        Place(0, 4);
        Do("wait 0.1");

        Assert.Equal("x 1", Text("Rings"));
        Assert.False(vRing.GetComponent<NormalRing>().ringMesh.activeSelf);
        // Exactly one ParticleDestroy exists after the pickup.
        Assert.Single(Object.FindObjectsOfType<ParticleDestroy>());

        // The player is moved back to z -5 so the ring is not taken again when its mesh reappears
        // within the 10 s wait.
        Place(0, -5);
        Do("wait 10");
        Assert.True(vRing.GetComponent<NormalRing>().ringMesh.activeSelf);
        Assert.Single(Object.FindObjectsOfType<ParticleDestroy>());
    }

    [Fact]
    public void DamageDropsTheRingsThatCanBeTakenAgain()
    {
        Race();
        // Running 0.6 s and coasting 1 s from the start gathers exactly three rings.
        Do("hold Accelerate 1", "wait 0.6", "hold Accelerate 0", "wait 1");
        Assert.Equal("x 3", Text("Rings"));
        Renderer vBody = Player.GetComponent<SonicController>().bodyParts[0];

        // The same spot as in DamageWithNoRingsRespawns; here the player holds rings, so they drop
        // instead of the player respawning.
        Place(4, 34.6f);
        Do("wait 0.04");
        Assert.Equal(Color.white, vBody.materials[1].color);
        Assert.Equal("x 0", Text("Rings"));
        DamageRing[] vDropped = Object.FindObjectsOfType<DamageRing>();
        Assert.Equal(3, vDropped.Length);

        Do("wait 0.5");
        Assert.True(Position.z < 34);
        Assert.Equal(new Color(0, 0, 1), vBody.materials[1].color);
        // Standing on the first dropped ring must raise the count above zero again.
        Player.transform.position = vDropped[0].transform.position;
        Do("wait 0.04");
        Assert.NotEqual("x 0", Text("Rings"));

        Do("wait 3");
        // After 3 more seconds every dropped ring must be gone.
        Assert.Empty(Object.FindObjectsOfType<DamageRing>());
    }

    [Fact]
    public void DamageWithNoRingsRespawns()
    {
        Race();
        Place(4, 34.6f);
        Do("wait 0.1");
        // With no rings, a hit sends the player back to the start (z rounds to 0).
        Assert.Equal(0, Position.z, 1);
        Assert.Empty(Object.FindObjectsOfType<DamageRing>());
    }

    [Fact]
    public void BallKillsTheEnemyThatComesBackMoving()
    {
        Race();
        EnemyFly vFly = Object.FindObjectOfType<EnemyFly>();
        Place(4, 42);
        Do("hold Jump 1", "wait 0.06", "hold Jump 0");
        // The enemy's height is noted before the hit, so the bounce can be measured against it.
        float vHeight = vFly.enemy.transform.position.y;
        Player.transform.position = vFly.enemy.transform.position;
        Do("wait 0.04");

        Assert.False(vFly.enemy.activeSelf);
        Assert.Single(Object.FindObjectsOfType<ParticleDestroy>());
        Do("wait 0.1");
        // After the kill the player must rise more than 0.5 above the enemy's old height.
        Assert.True(Position.y > vHeight + 0.5f);

        Do("wait 10");
        // The respawn effect exists at 10 s and is gone by 11 s, when the enemy is active again.
        Assert.NotNull(Object.FindObjectOfType<EnemyRespawnFX>());
        Do("wait 1");
        Assert.True(vFly.enemy.activeSelf);
        Assert.Null(Object.FindObjectOfType<EnemyRespawnFX>());
        vHeight = vFly.enemy.transform.position.y;
        Do("wait 0.3");
        Assert.NotEqual(vHeight, vFly.enemy.transform.position.y);
    }

    [Fact]
    public void PatrolFollowsItsPath()
    {
        Race();
        Transform vEnemy = Object.FindObjectOfType<EnemyMoving>().enemy.transform;
        // Both bounds start at 25, and 300 frames must widen them to 22 and 28 within two
        // decimals.
        float vMin = 25, vMax = 25;
        for (int i = 0; i < 300; i++)
        {
            Engine.Frame();
            vMin = System.Math.Min(vMin, vEnemy.position.z);
            vMax = System.Math.Max(vMax, vEnemy.position.z);
        }
        Assert.Equal(22, vMin, 2);
        Assert.Equal(28, vMax, 2);
    }

    // The longest move of the enemy in one frame, over that many frames
    static float LongestStep(Transform pEnemy, int pFrames)
    {
        // Reports the largest distance the enemy moves in one Engine.Frame over the given number
        // of frames; a jump on respawn or lap start would show as one large step.
        float vLongest = 0;
        for (int i = 0; i < pFrames; i++)
        {
            Vector3 vBefore = pEnemy.position;
            Engine.Frame();
            vLongest = System.Math.Max(vLongest, Vector3.Distance(vBefore, pEnemy.position));
        }
        return vLongest;
    }

    [Fact]
    public void PatrolRunsAloneAndLapsFromTheFirstWaypoint()
    {
        Race();
        EnemyMoving vPatrol = Object.FindObjectOfType<EnemyMoving>();
        Transform vEnemy = vPatrol.enemy.transform;

        // Killed early in its lap, back before that lap would have ended: one patrol, no jumps
        vPatrol.respawnDuration = 0;
        vEnemy.GetComponent<EnemyCollision>().TakeDamage();
        Do("wait 1.1");
        Assert.True(vPatrol.enemy.activeSelf);
        // Every step under 0.07 means only one patrol moves the enemy and it never skips ahead.
        Assert.True(LongestStep(vEnemy, 300) < 0.07f);

        // Started at the second waypoint, the next lap runs on from the first
        vPatrol.startPath = 1;
        // StartMoving with startPath 1 must place the enemy near z 28, the far end of the 22 to 28
        // range in PatrolFollowsItsPath.
        vPatrol.StartMoving();
        Assert.InRange(vEnemy.position.z, 27.9f, 28);
        Assert.True(LongestStep(vEnemy, 300) < 0.07f);
    }

    [Fact]
    public void CheckpointBecomesTheRespawnPoint()
    {
        Race();
        Renderer vCheckpoint = Find<Renderer>("Checkpoint");
        Place(0, 15);
        Do("wait 0.1");
        Assert.NotEqual(Color.black, vCheckpoint.materials[0].GetColor("_EmissionColor"));

        Place(0, 40);
        // Restart must return the player to the checkpoint at z 15 and reset the ring count to
        // zero.
        Do("hold Restart 1", "wait 0.04", "hold Restart 0");
        Assert.Equal(15, Position.z, 1);
        Assert.Equal("x 0", Text("Rings"));

        // Falling far below the track, at y -101, must also respawn the player at the checkpoint.
        Place(0, 40, -101);
        Do("wait 0.04");
        Assert.Equal(15, Position.z, 1);

        Place(-5, 0);
        Do("wait 0.04");
        Assert.Equal(15, Position.z, 1);
    }

    [Fact]
    public void HardRestartGoesBackToTheStart()
    {
        Race();
        Place(0, 15);
        // HardRestart clears the checkpoint, so the player goes back to z 0, the timer to zero,
        // the checkpoint emission to black and the countdown to 3.
        Do("wait 1", "hold HardRestart 1", "wait 0.04");

        Assert.Equal(0, Position.z, 1);
        Assert.Equal("00:00:000", Text("Timer"));
        Assert.Equal(Color.black, Find<Renderer>("Checkpoint").materials[0].GetColor("_EmissionColor"));
        Assert.Equal("3", Text("Countdown"));
    }

    [Fact]
    public void FinishSavesOnlyABetterTime()
    {
        Race();
        // The time runs from GO through the 2 s wait and the 0.04 s step at the finish, which
        // gives a saved best between 2 and 2.2.
        Do("wait 2");
        Place(0, 110);
        Do("wait 0.04");
        float vBest = PlayerPrefs.GetFloat("green_hill_best_time");
        Assert.InRange(vBest, 2, 2.2f);
        Assert.Equal("Best: " + PlayerSettings.TimeToString(vBest), Text("BestTime"));
        Assert.Equal(0, Position.z, 1);

        // The second lap takes more than 4 s, so the first lap's better time must stay saved.
        Do("wait 4");
        Place(0, 110);
        Do("wait 0.04");
        Assert.Equal(vBest, PlayerPrefs.GetFloat("green_hill_best_time"));
    }

    [Fact]
    public void BumperLaunchesAndAcceleratorAddsSpeed()
    {
        Race();
        Do("hold Accelerate 1", "wait 0.3");
        // An accelerator lies at z 54: after 0.3 s of running, touching it brings the speed to 60
        // to 100.
        Place(0, 54);
        Do("wait 0.04");
        Assert.InRange(int.Parse(Text("Speed").Split(' ')[0]), 60, 100);

        // The pad at z 64.5 must throw the player above y 1.5 and past z 67, and 2 s later the
        // player must stand on the track again at height 0.5.
        Place(0, 64.5f);
        Do("hold Accelerate 0", "wait 0.1");
        Assert.True(Position.y > 1.5f && Position.z > 67);
        Do("wait 2");
        Assert.Equal(0.5f, Position.y, 1);
        Do("hold Vertical 1", "wait 0.2");
        Assert.True(Position.z > 80);
    }

    [Fact]
    public void NetworkStateIsWrittenAndTakenOn()
    {
        Race();
        Do("hold Accelerate 1", "wait 1");
        PhotonView vView = Player.GetComponent<PhotonView>();
        // GameServer.Sent maps each view ID to the last state sent; its first value is a float
        // that has to exceed 500 after one second of running.
        object[] vState = Photon.Realtime.GameServer.Sent[vView.ViewID];
        Assert.True((float)vState[0] > 500);

        // A copy that reads the state writes the same state back
        SonicController vCopy = Engine.Prefab(() => new GameObject("Copy")).AddComponent<SonicController>();
        // A stream built with false is read by OnPhotonSerializeView, and one built with true is
        // written, so the copy first takes in vState and then writes its own state into vEcho.
        vCopy.OnPhotonSerializeView(new PhotonStream(false, vState), new PhotonMessageInfo());
        PhotonStream vEcho = new PhotonStream(true, null);
        vCopy.OnPhotonSerializeView(vEcho, new PhotonMessageInfo());
        Assert.Equal(vState, vEcho.ToArray());
    }
}
