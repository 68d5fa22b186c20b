/*
 * Starts play without a server. Awake turns on scene sync, and Start switches Photon to offline
 * mode and creates an unnamed local room for up to eight players.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class QuickLauncher : MonoBehaviourPunCallbacks
{
    [Header("Parameters")]
    private byte maxPlayersPerRoom = 8;

    void Awake()
    {
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    void Start()
    {
        PlayOffline();
    }

    void PlayOffline()
    {
        PhotonNetwork.OfflineMode = true;
        CreateLocalRoom();
    }

    public void CreateLocalRoom()
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = maxPlayersPerRoom });
    }
}
