// The scenes and prefabs that the engine's scene files would hold, built from plain boxes and wired
// as the scripts expect. Tuning that the scripts leave to the scene is chosen here.
using System;
using System.Reflection;
using Cinemachine;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// The floor's layer, also turned into the controller's terrain mask as 1 &lt;&lt; 8 = 256;
    /// both read this constant, so they stay in step.
    /// </summary>
    public const int TerrainLayer = 8;

    /// <summary>
    /// Both are built in Register before any scene is, since the level builders read _player and
    /// Enemy reads _deathFX.
    /// </summary>
    static GameObject _player, _deathFX;
    /// <summary>
    /// Scene clears this after the marked scene's first build, so a reload of that scene gets no
    /// second QuickLauncher.
    /// </summary>
    static string _quickScene;

    // Registers the scenes and prefabs; the quick scene gets a QuickLauncher in front of it once
    public static void Register(string pQuickScene = null)
    {
        _quickScene = pQuickScene;
        // The player prefab comes first: the level builders and GameServer.PlayerPrefab below
        // depend on it.
        _player = BuildPlayer();
        Effect("RingParticles");
        Effect("BumperParticles");
        // Only the death effect is kept, for Enemy to hand to every EnemyCollision; the other
        // effects are reached by their "FX/" paths.
        _deathFX = Effect("EnemyDeathFX");
        Register("FX/EnemyRespawnFX", () =>
        {
            GameObject vFX = Make("EnemyRespawnFX");
            vFX.AddComponent<PhotonView>();
            EnemyRespawnFX vRespawn = vFX.AddComponent<EnemyRespawnFX>();
            vRespawn.spawnSphere = Block("SpawnSphere", vFX.transform, Vector3.zero, Vector3.one);
            vRespawn.spawnSphere.SetActive(false);
            vRespawn.spawnParticles = Make("SpawnParticles", vFX.transform).AddComponent<ParticleSystem>();
            return vFX;
        });
        Register("Collectibles/RingPhysic", () =>
        {
            GameObject vRing = Make("RingPhysic");
            vRing.tag = "Collectible";
            vRing.AddComponent<PhotonView>();
            // Heavy enough that the scattered rings stay within reach, since nothing slows them
            vRing.AddComponent<Rigidbody>().mass = 3;
            // Two boxes on one object: a solid one of 0.3 that collides, and a larger unit trigger
            // around it that only reports overlaps.
            Box(vRing, false, Vector3.one * 0.3f);
            Box(vRing, true, Vector3.one);
            vRing.AddComponent<DamageRing>().ringVisual = Block("RingVisual", vRing.transform, Vector3.zero, Vector3.one * 0.3f);
            return vRing;
        });

        // The builders are handed over as closures, so nothing of these scenes exists until one is
        // loaded; Hub and GreenHill differ only in the racing flag.
        Scene("Launcher", BuildLauncher);
        Scene("Hub", () => BuildLevel(false));
        Scene("GreenHill", () => BuildLevel(true));

        // Other players run no scripts here: their characters get what their own scripts would send
        GameServer.PlayerPrefab = "Player/" + _player.name;
        GameServer.RemoteArrived = pView =>
        {
            // Both calls are buffered via the server, carrying the owner's actor number and the
            // isRacing flag of the SonicManager in the scene loaded at that moment.
            pView.RPC("CmdSetColor", RpcTarget.AllBufferedViaServer, pView.Owner.ActorNumber);
            pView.RPC("CmdIsReady", RpcTarget.AllBufferedViaServer, UnityEngine.Object.FindObjectOfType<SonicManager>().isRacing);
        };
    }

    static void Scene(string pName, Action pBuild)
    {
        SceneManager.Register(pName, () =>
        {
            // Checked on each build rather than at registration, so the mark from Register applies
            // to whichever load of that scene comes first.
            if (_quickScene == pName)
            {
                _quickScene = null;
                // Made before pBuild, so the QuickLauncher exists ahead of the scene's own
                // objects.
                Make("QuickLauncher").AddComponent<QuickLauncher>();
            }
            pBuild();
        });
    }

    static GameObject Register(string pPath, Func<GameObject> pBuild)
    {
        // Engine.Prefab builds the object, and the Resources path lets PhotonNetwork.Spawn load it
        // by name; the prefab is also returned for callers that keep it.
        GameObject vPrefab = Engine.Prefab(pBuild);
        Resources.Register(pPath, vPrefab);
        return vPrefab;
    }

    // Objects

    static GameObject Make(string pName, Transform pParent = null, Vector3 pPosition = default)
    {
        GameObject vObject = new GameObject(pName);
        // worldPositionStays false makes pPosition local to the parent; with a null parent it is a
        // world position.
        vObject.transform.SetParent(pParent, false);
        vObject.transform.localPosition = pPosition;
        return vObject;
    }

    static BoxCollider Box(GameObject pObject, bool pTrigger, Vector3 pSize)
    {
        BoxCollider vBox = pObject.AddComponent<BoxCollider>();
        vBox.isTrigger = pTrigger;
        // The size is in the object's own units, so a unit box on a block scaled (4, 2, 1) covers
        // 4 by 2 by 1.
        vBox.size = pSize;
        return vBox;
    }

    static GameObject Block(string pName, Transform pParent, Vector3 pPosition, Vector3 pScale, string pTag = null, bool? pTrigger = null, int pMaterials = 1)
    {
        GameObject vBlock = Make(pName, pParent, pPosition);
        vBlock.transform.localScale = pScale;
        // A null tag keeps the object's default tag.
        vBlock.tag = pTag ?? vBlock.tag;
        // Each of the pMaterials slots gets its own new material named after the block, so Show
        // lists them by that name; the TVs take 4, the checkpoint 3.
        Material[] vMaterials = vBlock.AddComponent<Renderer>().sharedMaterials = new Material[pMaterials];
        for (int i = 0; i < pMaterials; i++)
            vMaterials[i] = new Material { name = pName };
        // null adds no collider at all, false a solid box and true a trigger, each one unit before
        // scaling.
        if (pTrigger.HasValue)
            Box(vBlock, pTrigger.Value, Vector3.one);
        return vBlock;
    }

    static ParticleSystem Particles(string pName, Transform pParent, bool pLoop = true, float pDuration = 1)
    {
        ParticleSystem vSystem = Make(pName, pParent).AddComponent<ParticleSystem>();
        vSystem.loop = pLoop;
        vSystem.duration = pDuration;
        return vSystem;
    }

    // Plays once, then removes itself
    static GameObject Effect(string pName) => Register("FX/" + pName, () =>
    {
        ParticleSystem vSystem = Particles(pName, null, false, 0.5f);
        vSystem.playOnAwake = true;
        vSystem.stopAction = ParticleSystemStopAction.Callback;
        vSystem.gameObject.AddComponent<PhotonView>();
        vSystem.gameObject.AddComponent<ParticleDestroy>();
        return vSystem.gameObject;
    });

    static void Set(object pTarget, string pField, object pValue)
    {
        // Reaches private instance fields as well as public ones; a misspelt name makes GetField
        // return null and SetValue throw NullReferenceException.
        pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(pTarget, pValue);
    }

    // UI

    static TMP_Text Label(string pName, Transform pParent, string pText = "")
    {
        TMP_Text vText = Make(pName, pParent).AddComponent<TextMeshProUGUI>();
        vText.text = pText;
        return vText;
    }

    static Image Picture(string pName, Transform pParent, Color pColor, float pFill = 1)
    {
        Image vImage = Make(pName, pParent).AddComponent<Image>();
        vImage.color = pColor;
        vImage.fillAmount = pFill;
        return vImage;
    }

    static Button Click(string pName, Transform pParent, UnityAction pAction = null)
    {
        Button vButton = Make(pName, pParent).AddComponent<Button>();
        // The label shows the button's own name, so Host's click command finds the button by its
        // name or by its text alike.
        Label("Label", vButton.transform, pName);
        if (pAction != null)
            vButton.onClick.AddListener(pAction);
        return vButton;
    }

    static GameObject Panel(string pName, Transform pParent, bool pActive)
    {
        GameObject vPanel = Make(pName, pParent);
        // The active state is fixed at creation; the level's cameras are made through here too, so
        // only the normal camera starts live.
        vPanel.SetActive(pActive);
        return vPanel;
    }

    // Scenes

    static void BuildLauncher()
    {
        Transform vCanvas = Make("Canvas").transform;
        // The buttons below bind the launcher's methods at once, while its panel and prefab fields
        // are filled by Set only at the end of this builder.
        SonicLauncher vLauncher = Make("Launcher").AddComponent<SonicLauncher>();

        GameObject vStartMenu = Panel("StartMenu", vCanvas, true);
        TMP_InputField vName = Make("Name", vStartMenu.transform).AddComponent<TMP_InputField>();
        Click("Play Offline", vStartMenu.transform, vLauncher.PlayOffline);
        Click("Play Online", vStartMenu.transform, vLauncher.PlayOnline);
        Click("Quit", vStartMenu.transform, vLauncher.Quit);

        GameObject vConnecting = Panel("Connecting", vCanvas, false);
        Label("ConnectingLabel", vConnecting.transform, "Connecting...");

        GameObject vRoomMenu = Panel("RoomMenu", vCanvas, false);
        Click("Create Room", vRoomMenu.transform, vLauncher.CreateRoom);
        Click("Back", vRoomMenu.transform, vLauncher.ReturnToStartMenu);
        Transform vRoomList = Make("RoomList", vRoomMenu.transform).transform;

        GameObject vRoomButton = Engine.Prefab(() =>
        {
            Button vButton = Click("RoomButton", null);
            UIRoomButton vRoom = vButton.gameObject.AddComponent<UIRoomButton>();
            // Finds the label that Click made, the only TMP_Text on the button at this point; the
            // Players label is added after it.
            vRoom.roomNameText = vButton.GetComponentInChildren<TMP_Text>();
            vRoom.roomPlayerText = Label("Players", vButton.transform);
            return vButton.gameObject;
        });

        // These names must match SonicLauncher's field names exactly, since Set looks them up by
        // reflection.
        Set(vLauncher, "startMenu", vStartMenu);
        Set(vLauncher, "connectLoading", vConnecting);
        Set(vLauncher, "roomMenu", vRoomMenu);
        Set(vLauncher, "roomButtonContainer", vRoomList);
        Set(vLauncher, "roomButtonPrefab", vRoomButton);
        Set(vLauncher, "nameInputfield", vName);
    }

    // The Hub (not racing) and GreenHill (racing) share the camera rig, the UI and the manager
    static void BuildLevel(bool pRacing)
    {
        GameObject vRig = Make("CameraRig");
        CameraManager vCameras = vRig.AddComponent<CameraManager>();
        vCameras.normalCamera = VirtualCamera("NormalCamera", vRig.transform, true);
        vCameras.speedCamera = VirtualCamera("SpeedCamera", vRig.transform, false);
        vCameras.aimCamera = VirtualCamera("AimCamera", vRig.transform, false);
        vCameras.cameraDirection = Make("CameraDirection", vRig.transform).transform;
        vCameras.speedParticles = Particles("SpeedParticles", vRig.transform);

        SonicManager vManager = Make("SonicManager").AddComponent<SonicManager>();
        vManager.isRacing = pRacing;
        vManager.playerPrefab = _player;
        vManager.cameraManager = vCameras;
        vManager.uiManager = BuildUI();

        // A 16 by 140 floor centred at z 50 runs from z -20 to 120 with its top at y 0; it has a
        // solid collider and sits on the layer the controller's mask tests.
        Block("Floor", null, new Vector3(0, -0.5f, 50), new Vector3(16, 1, 140), null, false).layer = TerrainLayer;
        // An empty marker tagged Respawn, with no collider, half a unit above the floor at the
        // origin.
        Make("Respawn", null, new Vector3(0, 0.5f, 0)).tag = "Respawn";

        if (!pRacing)
        {
            // In the Hub the map buttons live on the map selection panel, which BuildUI made
            // hidden.
            MapManager vMaps = vManager.uiManager.mapSelectionUI.AddComponent<MapManager>();
            vMaps.sceneNames = new[] { "GreenHill" };
            for (int i = 0; i < vMaps.sceneNames.Length; i++)
            {
                // A copy per pass: the lambdas would otherwise share i and all see its final value
                // 1, past the end of the one-element list.
                int vIndex = i;
                Click(vMaps.sceneNames[i], vMaps.transform, () => vMaps.SetMap(vIndex));
            }
            // A trigger tagged Gate across the lane at z 10, ahead of the TVs at z 6.
            Block("Gate", null, new Vector3(0, 1, 10), new Vector3(4, 2, 1), "Gate", true);
            TV("TutorialTV", -4, false);
            TV("RestartTV", 4, true);
            BuildChat();
            // The Hub ends here; all below is race content.
            return;
        }

        for (int i = 0; i < 3; i++)
        {
            // Rings at z 4, 6 and 8, named Ring1 to Ring3, each a unit trigger tagged Collectible.
            GameObject vRing = Block("Ring" + (i + 1), null, new Vector3(0, 1, 4 + 2 * i), Vector3.one, "Collectible", true);
            vRing.AddComponent<PhotonView>();
            vRing.AddComponent<NormalRing>().ringMesh = Block("RingMesh", vRing.transform, Vector3.zero, Vector3.one * 0.5f);
        }

        CheckpointManager vCheckpoints = Make("Checkpoints").AddComponent<CheckpointManager>();
        vCheckpoints.checkpointActiveColor = new Color(0, 2, 0);
        vManager.checkpointManager = vCheckpoints;
        // One checkpoint spanning the whole 16-wide floor at z 15, a trigger with three materials.
        Block("Checkpoint", vCheckpoints.transform, new Vector3(0, 1.5f, 15), new Vector3(16, 3, 1), "Checkpoint", true, 3).AddComponent<Checkpoint>();

        // The enemies and the trap stand in the lane on the right
        GameObject vMoving = Make("EnemyMoving", null, new Vector3(4, 0.5f, 25));
        vMoving.AddComponent<PhotonView>();
        EnemyMoving vPatrol = vMoving.AddComponent<EnemyMoving>();
        vPatrol.enemy = Enemy("PatrolEnemy", vMoving.transform);
        vPatrol.pathRoot = Make("Path", vMoving.transform).transform;
        // Waypoints at local z -3 and 3 put the patrol between world z 22 and 28, at x 4.
        Make("Waypoint1", vPatrol.pathRoot, new Vector3(0, 0, -3));
        Make("Waypoint2", vPatrol.pathRoot, new Vector3(0, 0, 3));

        Block("Trap", null, new Vector3(4, 0.5f, 35), new Vector3(2, 1, 2), "Trap", true);

        GameObject vFly = Make("EnemyFly", null, new Vector3(4, 1.5f, 45));
        vFly.AddComponent<PhotonView>();
        // The flyer sits at y 1.5, a unit above the patrol enemy's 0.5.
        vFly.AddComponent<EnemyFly>().enemy = Enemy("FlyingEnemy", vFly.transform);

        // A flat trigger at z 55; then come the bumper at z 65, tilted 20 degrees about x, and the
        // finish at z 110, short of the floor's end at 120.
        Block("Accelerator", null, new Vector3(0, 0, 55), new Vector3(4, 0.5f, 2), "Accelerator", true);
        GameObject vBumper = Block("Bumper", null, new Vector3(0, 0.5f, 65), new Vector3(3, 1, 1), "Bumper", true);
        vBumper.transform.rotation = Quaternion.Euler(-20, 0, 0);
        Block("Finish", null, new Vector3(0, 1.5f, 110), new Vector3(16, 4, 1), "Finish", true);
        // Made after the marker, so that FindGameObjectWithTag finds the marker
        Block("RespawnTrigger", null, new Vector3(-5, 0.5f, 0), new Vector3(2, 1, 2), "Respawn", true);
    }

    static CinemachineVirtualCamera VirtualCamera(string pName, Transform pRig, bool pActive)
    {
        GameObject vCamera = Panel(pName, pRig, pActive);
        // Each camera follows from 3 up and 6 back; the transposer is added before the virtual
        // camera.
        vCamera.AddComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(0, 3, -6);
        CinemachineVirtualCamera vVirtual = vCamera.AddComponent<CinemachineVirtualCamera>();
        // This is the field of view that Show prints for the live camera.
        vVirtual.m_Lens.FieldOfView = 40;
        return vVirtual;
    }

    static GameObject Enemy(string pName, Transform pParent)
    {
        // Enemies are unit triggers tagged Enemy, each with its own view, all sharing the one
        // death effect prefab.
        GameObject vEnemy = Block(pName, pParent, Vector3.zero, Vector3.one, "Enemy", true);
        vEnemy.AddComponent<PhotonView>();
        vEnemy.AddComponent<EnemyCollision>().deathParticles = _deathFX;
        return vEnemy;
    }

    static void TV(string pName, float pX, bool pRestart)
    {
        // Four material slots and no collider, since the trigger argument is null; placed at z 6,
        // x -4 or 4.
        TutorialTV vTV = Block(pName, null, new Vector3(pX, 1, 6), Vector3.one, null, null, 4).AddComponent<TutorialTV>();
        vTV.isRestart = pRestart;
        vTV.meshRenderer = vTV.GetComponent<Renderer>();
        // Named after the TV, so TutorialTVTexture or RestartTVTexture.
        vTV.tutorialTexture = new Texture { name = pName + "Texture" };
    }

    static void BuildChat()
    {
        ChatGui vChat = Make("Chat").AddComponent<ChatGui>();
        vChat.CurrentChannelText = Make("ChannelName", vChat.transform).AddComponent<Text>();
        foreach (string vChannel in new[] { "Global", "Race" })
        {
            GameObject vTab = Make(vChannel + "Tab", vChat.transform);
            Make("Label", vTab.transform).AddComponent<Text>();
            // Two tabs, Global and Race, each with a Text label made before its ChannelSelector.
            vTab.AddComponent<ChannelSelector>().SetChannel(vChannel);
        }
    }

    static UIManager BuildUI()
    {
        Transform vCanvas = Make("Canvas").transform;
        UIManager vUI = vCanvas.gameObject.AddComponent<UIManager>();
        vUI.countdownText = Label("Countdown", vCanvas);
        vUI.timeLeftText = Label("TimeLeft", vCanvas);
        // The time-left text starts hidden while the countdown text shows.
        vUI.timeLeftText.gameObject.SetActive(false);

        vUI.resultUI = Panel("Results", vCanvas, false);
        vUI.resultPlaceText = Label("Place", vUI.resultUI.transform);
        // Eight result rows, Row1 to Row8, all hidden inside the hidden results panel.
        vUI.playerResultUIArray = new UIPlayerResult[8];
        for (int i = 0; i < vUI.playerResultUIArray.Length; i++)
        {
            UIPlayerResult vRow = Panel("Row" + (i + 1), vUI.resultUI.transform, false).AddComponent<UIPlayerResult>();
            vRow.nameText = Label("Name", vRow.transform);
            vRow.timeText = Label("Time", vRow.transform);
            vRow.outlineImage = Picture("Outline", vRow.transform, Color.black);
            vUI.playerResultUIArray[i] = vRow;
        }
        vUI.mapSelectionUI = Panel("MapSelection", vCanvas, false);

        vUI.gameUI = Panel("GameUI", vCanvas, true);
        vUI.speedText = Label("Speed", vUI.gameUI.transform);
        vUI.ringText = Label("Rings", vUI.gameUI.transform);
        vUI.timeUI = Panel("TimeUI", vUI.gameUI.transform, true);
        vUI.timerText = Label("Timer", vUI.timeUI.transform);
        vUI.bestTimeText = Label("BestTime", vUI.timeUI.transform);
        vUI.aimImage = Picture("Aim", vUI.gameUI.transform, Color.white);
        vUI.aimImage.gameObject.SetActive(false);
        // A child of the hidden aim image, starting with fill 0.
        vUI.aimTimerImage = Picture("AimTimer", vUI.aimImage.transform, Color.white, 0);

        vUI.spectatorUI = Panel("Spectator", vCanvas, false);
        Label("SpectatorLabel", vUI.spectatorUI.transform, "Spectating");
        return vUI;
    }

    static GameObject BuildPlayer() => Engine.Prefab(() =>
    {
        GameObject vPlayer = Make("Player");
        vPlayer.AddComponent<PhotonView>();
        // Rigidbody gravity is off, as the controller applies its own gravity value set below.
        vPlayer.AddComponent<Rigidbody>().useGravity = false;
        Box(vPlayer, false, Vector3.one);
        SonicController vController = vPlayer.AddComponent<SonicController>();
        vController.animator = vPlayer.AddComponent<Animator>();
        vController.sonicNormalMesh = Block("NormalMesh", vPlayer.transform, Vector3.zero, Vector3.one, null, null, 2);
        vController.sonicBallMesh = Block("BallMesh", vPlayer.transform, Vector3.zero, Vector3.one * 0.8f);
        vController.sonicBallMesh.SetActive(false);
        // Both meshes are listed as body parts, so they can be recoloured together.
        vController.bodyParts = new[] { vController.sonicNormalMesh.GetComponent<Renderer>(), vController.sonicBallMesh.GetComponent<Renderer>() };
        vController.colorList = new[] { Color.white, new Color(0, 0, 1), new Color(1, 0, 0), new Color(0, 1, 0), new Color(1, 1, 0), new Color(1, 0, 1), new Color(0, 1, 1), new Color(1, 0.5f, 0), new Color(0.5f, 0, 1) };
        vController.trail = Make("Trail", vPlayer.transform);
        vController.trail.SetActive(false);
        vController.driftParticles = Particles("DriftParticles", vPlayer.transform);
        vController.groundParticles = Particles("GroundParticles", vPlayer.transform);
        // Only the ground particles play on awake; the attack particles run once for 0.3 seconds.
        vController.groundParticles.playOnAwake = true;
        vController.aimParticles = Particles("AimParticles", vPlayer.transform);
        vController.attackParticles = Particles("AttackParticles", vPlayer.transform, false, 0.3f);
        vController.cameraTarget = Make("CameraTarget", vPlayer.transform).transform;

        // Tuning: speeds are in fiftieths of a metre a second, as the controller scales them by the
        // fixed step; gravity is positive since the controller subtracts it
        vController.terrainLayer = 1 << TerrainLayer;
        vController.gravity = 1250;
        vController.jumpMax = 750;
        vController.speedMin = 100;
        // On the scale given above, speedMin 100 is 2 metres a second and speedMax 1500 is 30.
        vController.speedMax = 1500;
        vController.jumpCurve = AnimationCurve.Linear(0, 0, 1, 1);
        vController.speedCurve = AnimationCurve.Linear(0, 0, 1, 1);
        // The torque and drift curves run from -1 to 1, so a negative input keeps its sign; the
        // jump and speed curves cover 0 to 1.
        vController.torqueCurve = AnimationCurve.Linear(-1, -1, 1, 1);
        vController.driftCurve = AnimationCurve.Linear(-1, -1, 1, 1);
        // Registered inside the builder under "Player/Player", the path GameServer.PlayerPrefab
        // names.
        Resources.Register("Player/" + vPlayer.name, vPlayer);
        return vPlayer;
    });
}
