/*
 * Runs each scene's local player setup and race flow. Start spawns or reuses the local player,
 * then either gives control at once outside a race or, in a race, waits until every
 * SonicController reports isReady before the master client starts all countdowns. A client
 * arriving with no player during a race only spectates. Finish results come in through
 * AddPlayerInfos; the first one opens a 60-second window, after which the master client sends
 * everyone back to Hub.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Photon.Pun;
using TMPro;
using Photon.Realtime;

public class SonicManager : MonoBehaviourPunCallbacks, IInRoomCallbacks
{
    public static SonicManager instance;

    [Header("General informations")]
    public bool isRacing;

    [Header("Player prefab")]
    public GameObject playerPrefab;
    private SonicController _sonicController;

    [Header("Camera manager")]
    public CameraManager cameraManager;

    [Header("UI manager")]
    public UIManager uiManager;

    [Header("Checkpoint manager")]
    public CheckpointManager checkpointManager;

    [HideInInspector] public Vector3 spawnPosition = new Vector3(0, 5, 0);
    [HideInInspector] public Quaternion spawnRotation = Quaternion.identity;

    private List<PlayerResult> _playerResultList;
    private int playerCount;

    void Start()
    {
        _playerResultList = new List<PlayerResult>();
        SpawnPlayer();
    }

    public void FindSpawnTransform()
    {
        // Takes the first object tagged Respawn; without one the fallback is (0, 5, 0) with no
        // rotation.
        if (GameObject.FindGameObjectWithTag("Respawn") != null)
        {
            spawnPosition = GameObject.FindGameObjectWithTag("Respawn").transform.position;
            spawnRotation = GameObject.FindGameObjectWithTag("Respawn").transform.rotation;
        }
        else
        {
            spawnPosition = new Vector3(0, 5, 0);
            spawnRotation = Quaternion.identity;
        }
    }

    public void SpawnPlayer()
    {
        // An existing LocalPlayerInstance is reused and moved to the spawn point instead of
        // creating a second player.
        if (SonicController.LocalPlayerInstance != null)
        {
            Debug.LogFormat("Ignoring scene load for {0}", SceneManagerHelper.ActiveSceneName);

            FindSpawnTransform();

            _sonicController = SonicController.LocalPlayerInstance.GetComponent<SonicController>();
            _sonicController.SetManager(this);
            _sonicController.Respawn();

            if (isRacing)
            {
                // Offline there is nobody to wait for, so the countdown starts at once; online
                // every client waits for all players to be ready.
                if (PhotonNetwork.OfflineMode)
                    _sonicController.StartCountdown();
                else
                    StartCoroutine(WaitingForOtherPlayers());
            }
            else
            {
                _sonicController.SetControl(true);
                uiManager.ShowTimeUI(false);
            }
        }
        else
        {
            Debug.LogFormat("We are Instantiating LocalPlayer from {0}", SceneManagerHelper.ActiveSceneName);

            FindSpawnTransform();

            // Only a non-race scene creates a player, loading it from Player/ plus the prefab's
            // name; in a race this client spectates.
            if (!isRacing)
            {
                _sonicController = PhotonNetwork.Instantiate("Player/" + playerPrefab.name, spawnPosition, spawnRotation, 0).GetComponent<SonicController>();
                _sonicController.SetManager(this);
                _sonicController.SetControl(true);
                uiManager.ShowTimeUI(false);
            }
            else
            {
                StartCoroutine(Spectating());
            }
        }

        if (!isRacing)
        {
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                uiManager.ShowMapSelectionUI(true);
            }
        }
    }

    private IEnumerator Spectating()
    {
        // Polls once per frame until any SonicController exists, then follows the first one found.
        while (FindObjectOfType<SonicController>() == null)
        {
            yield return null;
        }

        Transform vTarget = FindObjectOfType<SonicController>().transform;
        cameraManager.SetCameraTarget(vTarget, vTarget);

        uiManager.ShowGameUI(false);
        uiManager.ShowSpectatorUI(true);
    }

    private IEnumerator WaitingForOtherPlayers()
    {
        // The player list is taken once, so controllers that appear after this point are not
        // waited for.
        SonicController[] vPlayers = FindObjectsOfType<SonicController>();
        bool vReady = false;
        playerCount = vPlayers.Length;

        while (!vReady)
        {
            vReady = true;

            foreach (SonicController vPlayer in vPlayers)
            {
                if (!vPlayer.isReady)
                    vReady = false;
            }

            yield return null;
        }

        // Every client waits, but only the master client calls StartAllCountdown.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
            SonicController.LocalPlayerInstance.GetComponent<SonicController>().StartAllCountdown();
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        // When the master leaves, the new master loads Hub and scene sync takes the other clients
        // along.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
            PhotonNetwork.LoadLevel("Hub");
    }

    public void AddPlayerInfos(string pName, float pTime, bool pHasFinished, bool pIsLocalPlayer)
    {
        // Only the first result received opens the finish window.
        if (_playerResultList.Count == 0)
            StartCoroutine(WaitingForFinish(pIsLocalPlayer));

        _playerResultList.Add(new PlayerResult(pName, pTime, pHasFinished, pIsLocalPlayer));
        uiManager.UpdateResults(_playerResultList);

        if (pIsLocalPlayer)
        {
            uiManager.ShowResults(true);
            // Place equals the number of results after adding: the third result added gives 3rd.
            uiManager.SetResultPlace(_playerResultList.Count);
            uiManager.ShowGameUI(false);
        }
    }

    private IEnumerator WaitingForFinish(bool pIsLocalPlayer)
    {
        float vEllapsed = 0f;
        float vDuration = 60f;

        uiManager.ShowTimeLeft(true);

        // Ends after 60 seconds or once there is a result for every player in the room, whichever
        // comes first.
        while (vEllapsed < vDuration && _playerResultList.Count < PhotonNetwork.PlayerList.Length)
        {
            vEllapsed += Time.deltaTime;
            uiManager.UpdateTimeLeft(vDuration - vEllapsed);

            yield return null;
        }

        if (!SonicController.LocalPlayerInstance.GetComponent<SonicController>().hasFinished)
            SonicController.LocalPlayerInstance.GetComponent<SonicController>().ShowResults(false);

        uiManager.ShowTimeLeft(false);

        yield return new WaitForSeconds(5f);

        // After a 5 second pause only the master client loads Hub; the others follow through scene
        // sync.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
            PhotonNetwork.LoadLevel("Hub");
    }

    public void LoadRace(string pRaceName)
    {
        // Calls from non-master clients are ignored.
        if(PhotonNetwork.LocalPlayer.IsMasterClient)
            SonicController.LocalPlayerInstance.GetComponent<SonicController>().LoadScene(pRaceName);
    }
}
