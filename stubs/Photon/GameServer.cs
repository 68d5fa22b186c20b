// Stand-in for the game's server that the networking library connects to. It runs inside this
// program, with no socket and no address, and holds the rooms and the other clients, who run no
// scripts here. Host-facing: RemoteRoom, RemoteJoin, RemoteResult and RemoteLeave for the `remote`
// commands, PlayerPrefab, RemoteArrived and Sent.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace Photon.Realtime
{
    public static class GameServer
    {
        static readonly List<Room> _rooms = new List<Room>();
        static readonly List<(int, Action)> _answers = new List<(int, Action)>();
        static readonly Dictionary<Player, string> _arrived = new Dictionary<Player, string>();
        // The other players that sent a result since they arrived in this scene
        static readonly HashSet<Player> _results = new HashSet<Player>();
        internal static readonly Dictionary<int, object[]> _sent = new Dictionary<int, object[]>();

        // The Resources path of the other players' character
        public static string PlayerPrefab;
        // What another player's own scripts send once its character is in a scene
        public static Action<PhotonView> RemoteArrived;
        // The state each local view wrote in its last frame, by ViewID
        public static IReadOnlyDictionary<int, object[]> Sent => _sent;

        internal static void Reset()
        {
            _rooms.Clear();
            _answers.Clear();
            _arrived.Clear();
            _results.Clear();
            _sent.Clear();
        }

        // An answer that reaches the client on the next frame
        internal static void Later(Action pAnswer)
        {
            _answers.Add((Time.frameCount, pAnswer));
        }

        static void Raise(Action<MonoBehaviourPunCallbacks> pCallback) => PhotonNetwork.Raise(pCallback);

        internal static void Deliver()
        {
            foreach ((int, Action) vAnswer in _answers.Where(a => a.Item1 < Time.frameCount).ToList())
            {
                _answers.Remove(vAnswer);
                vAnswer.Item2();
            }

            // Each other player in this client's room has a character in the room's scene
            Room vRoom = PhotonNetwork._room;
            if (PhotonNetwork.OfflineMode || vRoom == null || vRoom.Scene != SceneManagerHelper.ActiveSceneName)
                return;
            foreach (Player vPlayer in vRoom.Players.ToArray())
            {
                if (vPlayer == PhotonNetwork.LocalPlayer || (_arrived.TryGetValue(vPlayer, out string vScene) && vScene == vRoom.Scene))
                    continue;
                _arrived[vPlayer] = vRoom.Scene;
                _results.Remove(vPlayer);
                GameObject vMarker = GameObject.FindGameObjectWithTag("Respawn");
                Vector3 vSpawn = (vMarker ? vMarker.transform.position : new Vector3(0, 5, 0)) + Vector3.right * 2 * vPlayer.ActorNumber;
                PhotonView vView = Engine.Find<PhotonView>(true).FirstOrDefault(v => v.Owner == vPlayer);
                if (vView == null)
                    vView = PhotonNetwork.Spawn(PlayerPrefab, vSpawn, Quaternion.identity, vPlayer).GetComponent<PhotonView>();
                else
                    vView.transform.position = vSpawn;
                RemoteArrived?.Invoke(vView);
            }
        }

        internal static bool JoinLobby()
        {
            Later(() =>
            {
                PhotonNetwork._inLobby = true;
                Raise(c => c.OnJoinedLobby());
                List<RoomInfo> vList = _rooms.Select(r => new RoomInfo(r)).Where(r => !r.RemovedFromList).ToList();
                Raise(c => c.OnRoomListUpdate(vList));
            });
            return true;
        }

        internal static bool CreateRoom(string pName, int pMaxPlayers)
        {
            Later(() =>
            {
                if (_rooms.Any(r => r.Name == pName))
                {
                    Raise(c => c.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                    return;
                }
                Room vRoom = new Room { Name = pName, MaxPlayers = pMaxPlayers };
                vRoom.AddPlayer(PhotonNetwork.LocalPlayer);
                _rooms.Add(vRoom);
                Raise(c => c.OnCreatedRoom());
                PhotonNetwork.JoinedRoom(vRoom);
            });
            return true;
        }

        internal static bool JoinRoom(string pName)
        {
            Later(() =>
            {
                Room vRoom = _rooms.FirstOrDefault(r => r.Name == pName);
                if (vRoom == null || vRoom.Players.Count >= vRoom.MaxPlayers)
                {
                    Raise(c => c.OnJoinRoomFailed(32765, vRoom == null ? "Game does not exist" : "Game full"));
                    return;
                }
                vRoom.AddPlayer(PhotonNetwork.LocalPlayer);
                PhotonNetwork.JoinedRoom(vRoom);
            });
            return true;
        }

        // Another client's room appears or changes (no players: it closes); its players are in the
        // Hub, or racing in the scene named
        public static void RemoteRoom(string pName, int pPlayers, int pMaxPlayers, string pScene = null)
        {
            Room vRoom = _rooms.FirstOrDefault(r => r.Name == pName);
            if (vRoom == null)
                _rooms.Add(vRoom = new Room { Name = pName, Scene = "Hub" });
            vRoom.MaxPlayers = pMaxPlayers;
            vRoom.Scene = pScene ?? vRoom.Scene;
            while (vRoom.Players.Count < pPlayers)
                vRoom.AddPlayer();
            vRoom.Players.RemoveRange(pPlayers, vRoom.Players.Count - pPlayers);
            if (pPlayers == 0)
                _rooms.Remove(vRoom);
            if (PhotonNetwork._inLobby)
            {
                RoomInfo vInfo = new RoomInfo(vRoom);
                Later(() => Raise(c => c.OnRoomListUpdate(new List<RoomInfo> { vInfo })));
            }
        }

        // Another player joins this client's room
        public static void RemoteJoin()
        {
            PhotonNetwork._room?.AddPlayer();
        }

        // The next other player in this client's room with no result in this race sends one, as its own
        // scripts would: finished in the seconds given, else not finished
        public static void RemoteResult(float? pSeconds)
        {
            Player vPlayer = PhotonNetwork._room?.Players.FirstOrDefault(p => p != PhotonNetwork.LocalPlayer && _arrived.ContainsKey(p) && !_results.Contains(p));
            PhotonView vView = Engine.Find<PhotonView>(true).FirstOrDefault(v => vPlayer != null && v.Owner == vPlayer);
            if (vView == null)
                return;
            _results.Add(vPlayer);
            vView.RPC("CmdAddResults", RpcTarget.AllViaServer, "Player " + vPlayer.ActorNumber, pSeconds ?? 0f, pSeconds != null);
        }

        // The room's master leaves, or where this client is master, the last other player
        public static void RemoteLeave()
        {
            Room vRoom = PhotonNetwork._room;
            Player vLeaver = vRoom?.Players.LastOrDefault(p => p != PhotonNetwork.LocalPlayer);
            if (vLeaver == null)
                return;
            if (!PhotonNetwork.LocalPlayer.IsMasterClient)
                vLeaver = vRoom.MasterClient;
            bool vWasMaster = vLeaver == vRoom.MasterClient;
            vRoom.Players.Remove(vLeaver);
            _arrived.Remove(vLeaver);
            foreach (PhotonView vView in Engine.Find<PhotonView>(true).Where(v => v.Owner == vLeaver))
                UnityEngine.Object.Destroy(vView.gameObject);
            if (vWasMaster)
            {
                Player vMaster = vRoom.MasterClient;
                Later(() => Raise(c => c.OnMasterClientSwitched(vMaster)));
            }
        }
    }
}
