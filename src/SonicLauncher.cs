/*
 * Drives the start menu and lobby: connecting to Photon, mirroring the lobby's room list as
 * buttons, and creating or joining rooms. PlayOnline connects, OnConnectedToMaster joins the
 * default lobby, OnRoomListUpdate feeds RefreshRoomList, and a button click or CreateRoom leads to
 * OnJoinedRoom, which loads the Hub scene. PlayOffline skips the lobby by switching Photon to
 * offline mode and creating a room at once. SaveName runs before each room creation or join, so
 * PlayerSettings.playerName is set before the scene changes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using Photon.Pun;
using Photon.Realtime;
using System;

public class SonicLauncher : MonoBehaviourPunCallbacks
{
    [Header("Parameters")]
    [SerializeField] private byte maxPlayersPerRoom = 8;
    private string gameVersion = "1";

    [Header("UI")]
    [SerializeField] private GameObject startMenu;
    [SerializeField] private GameObject connectLoading;
    [SerializeField] private GameObject roomMenu;
    [Space]
    [SerializeField] private Transform roomButtonContainer;
    [SerializeField] private GameObject roomButtonPrefab;
    [Space]
    [SerializeField] private TMP_InputField nameInputfield;
    private List<RoomInfo> _roomList = new List<RoomInfo>();
    private List<GameObject> _roomButtonList;

    private string _playerName = "";

    void Awake()
    {
        // Lets clients follow the master client's PhotonNetwork.LoadLevel calls, which the Hub
        // loads in this and the manager script depend on.
        PhotonNetwork.AutomaticallySyncScene = true;
        _roomButtonList = new List<GameObject>();
    }

    void Start()
    {
        // A saved name prefills the input field; without one the shared name is cleared, and
        // SaveName later picks a random one.
        if (PlayerPrefs.HasKey("player_name"))
        {
            nameInputfield.text = PlayerPrefs.GetString("player_name");
            PlayerSettings.playerName = nameInputfield.text;
        }
        else
        {
            PlayerSettings.playerName = "";
        }
    }

    public override void OnConnectedToMaster()
    {
        //Return if Photon is offline (PlayOffline())
        if (PhotonNetwork.OfflineMode)
            return;

        connectLoading.SetActive(false);
        roomMenu.SetActive(true);
        // Joining the lobby is what makes Photon send OnRoomListUpdate.
        PhotonNetwork.JoinLobby(TypedLobby.Default);
        Debug.Log("PUN Basics Tutorial/Launcher: OnConnectedToMaster() was called by PUN");
    }

    /// <summary>
    /// Photon passes only the rooms that changed. Each entry deletes every button whose label
    /// matches the room name; an entry not flagged as removed then adds a new button.
    /// </summary>
    public void RefreshRoomList(List<RoomInfo> pRoomList)
    {
        foreach (RoomInfo vRoom in pRoomList)
        {
            for (int i = _roomButtonList.Count - 1; i >= 0; i--)
            {
                if (_roomButtonList[i].GetComponent<UIRoomButton>().roomNameText.text == vRoom.Name)
                {
                    Destroy(_roomButtonList[i]);
                    _roomButtonList.RemoveAt(i);
                }
            }

            if (!vRoom.RemovedFromList)
            {
                GameObject vRoomButton = Instantiate(roomButtonPrefab, roomButtonContainer);
                vRoomButton.GetComponent<UIRoomButton>().SetRoom(vRoom.Name, vRoom.PlayerCount, vRoom.MaxPlayers);
                // Each foreach iteration captures its own vRoom, so every button joins the room it
                // was made for, with that room's counts as of this update.
                vRoomButton.GetComponent<Button>().onClick.AddListener(() => JoinRoom(vRoom));
                _roomButtonList.Add(vRoomButton);
            }
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        RefreshRoomList(roomList);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogWarningFormat("PUN Basics Tutorial/Launcher: OnDisconnected() was called by PUN with reason {0}", cause);
    }

    public void PlayOnline()
    {
        // Ignored while already connected, so repeated clicks do not start a second connection.
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.GameVersion = gameVersion;
            PhotonNetwork.ConnectUsingSettings();
            startMenu.SetActive(false);

            if (!PhotonNetwork.OfflineMode)
                connectLoading.SetActive(true);
        }
    }

    public void JoinRoom(RoomInfo vRoomInfo)
    {
        // The full-room check uses the player counts from the last list update.
        if (PhotonNetwork.IsConnected && vRoomInfo.PlayerCount < vRoomInfo.MaxPlayers)
        {
            SaveName();
            PhotonNetwork.JoinRoom(vRoomInfo.Name);
        }
    }

    public void CreateRoom()
    {
        SaveName();
        // The room is named after the player, for example Sonic042 when the field was empty;
        // Photon room names are unique, so a second room with the same name is refused.
        PhotonNetwork.CreateRoom(_playerName, new RoomOptions { MaxPlayers = maxPlayersPerRoom }, TypedLobby.Default);
    }

    public void CreateLocalRoom()
    {
        SaveName();
        PhotonNetwork.CreateRoom(_playerName, new RoomOptions { MaxPlayers = maxPlayersPerRoom }, TypedLobby.Default);
    }

    public void ReturnToStartMenu()
    {
        PhotonNetwork.LeaveLobby();
        PhotonNetwork.Disconnect();

        // The lobby lists every room again when it is joined next time.
        foreach (GameObject vRoomButton in _roomButtonList)
            Destroy(vRoomButton);
        _roomButtonList.Clear();

        startMenu.SetActive(true);
        roomMenu.SetActive(false);
    }

    public void PlayOffline()
    {
        PhotonNetwork.OfflineMode = true;
        CreateLocalRoom();
        SonicManager.instance = null;
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("PUN Basics Tutorial/Launcher:OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");
    }

    public override void OnJoinedRoom()
    {
        SonicManager.instance = null;
        // Offline room creation also ends here, so both online and offline play clear
        // SonicManager.instance and load Hub.
        PhotonNetwork.LoadLevel("Hub");
        Debug.Log("PUN Basics Tutorial/Launcher: OnJoinedRoom() called by PUN. Now this client is in a room.");
    }

    private void SaveName()
    {
        // Random.Range with int bounds excludes 1000, so the suffix runs 000 to 999, padded to
        // three digits: 42 gives Sonic042. This random name is not stored in PlayerPrefs.
        if (nameInputfield.text == "")
            _playerName = "Sonic" + UnityEngine.Random.Range(0, 1000).ToString("000");
        else
        {
            _playerName = nameInputfield.text;
            PlayerPrefs.SetString("player_name", _playerName);
            PlayerPrefs.Save();
        }

        PlayerSettings.playerName = _playerName;
    }

    public void Quit()
    {
        Application.Quit();
    }
}
