// Stand-in for the networking library (Photon.Pun): PhotonNetwork, views, RPCs, streams and the
// callbacks. Offline, everything is local and at once; online, it talks to the stand-in game server
// (GameServer.cs) inside this program, whose answers arrive on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        static bool _offlineMode;
        static PhotonHandler _handler;
        internal static Room _room;
        internal static bool _inLobby;

        public static bool AutomaticallySyncScene;
        public static string GameVersion;
        public static bool IsConnected { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player { ActorNumber = 1 };
        public static Player[] PlayerList => _room == null ? new Player[0] : _room.Players.ToArray();

        // Setting it connects at once and raises OnConnectedToMaster
        public static bool OfflineMode
        {
            get => _offlineMode;
            set
            {
                _offlineMode = IsConnected = value;
                Handler();
                if (value)
                    Raise(c => c.OnConnectedToMaster());
            }
        }

        internal static void Reset()
        {
            _offlineMode = IsConnected = _inLobby = AutomaticallySyncScene = false;
            _handler = null;
            _room = null;
            LocalPlayer = new Player { ActorNumber = 1 };
            GameServer.Reset();
        }

        // Runs the network's part of each frame, kept over scene loads
        static void Handler()
        {
            if (_handler)
                return;
            GameObject vObject = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(vObject);
            _handler = vObject.AddComponent<PhotonHandler>();
        }

        // Calls every enabled callback script that is loaded
        internal static void Raise(Action<MonoBehaviourPunCallbacks> pCallback)
        {
            foreach (MonoBehaviourPunCallbacks vTarget in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
            {
                if (!vTarget.enabled)
                    continue;
                try
                {
                    pCallback(vTarget);
                }
                catch (Exception vException)
                {
                    Debug.LogException(vException);
                }
            }
        }

        internal static void JoinedRoom(Room pRoom)
        {
            _room = pRoom;
            _inLobby = false;
            Raise(c => c.OnJoinedRoom());
            // The master's scene wins
            if (AutomaticallySyncScene && pRoom.Scene != null && !LocalPlayer.IsMasterClient)
                SceneManager.LoadScene(pRoom.Scene);
        }

        public static bool ConnectUsingSettings()
        {
            Handler();
            GameServer.Later(() =>
            {
                IsConnected = true;
                Raise(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static bool CreateRoom(string pRoomName, RoomOptions pRoomOptions, TypedLobby pTypedLobby = null)
        {
            if (!_offlineMode)
                return GameServer.CreateRoom(pRoomName, pRoomOptions.MaxPlayers);
            Room vRoom = new Room { Name = pRoomName, MaxPlayers = pRoomOptions.MaxPlayers };
            vRoom.AddPlayer(LocalPlayer);
            Raise(c => c.OnCreatedRoom());
            JoinedRoom(vRoom);
            return true;
        }

        public static bool JoinRoom(string pRoomName) => GameServer.JoinRoom(pRoomName);

        /// <summary>
        /// The lobby argument is ignored here, unlike Photon, which joins the lobby given.
        /// </summary>
        public static bool JoinLobby(TypedLobby pTypedLobby = null) => GameServer.JoinLobby();

        public static bool LeaveLobby()
        {
            _inLobby = false;
            return true;
        }

        public static void Disconnect()
        {
            _room = null;
            _inLobby = false;
            GameServer.Later(() =>
            {
                IsConnected = false;
                Raise(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        public static void LoadLevel(string pLevelName)
        {
            if (!_offlineMode && _room != null && LocalPlayer.IsMasterClient)
                _room.Scene = pLevelName;
            SceneManager.LoadScene(pLevelName);
        }

        // Clones the registered prefab, owned by this client, its views set before Awake
        public static GameObject Instantiate(string pPrefabName, Vector3 pPosition, Quaternion pRotation, byte pGroup = 0)
        {
            // The group argument is ignored here, unlike Photon, which sends the instantiation in
            // that interest group.
            return Spawn(pPrefabName, pPosition, pRotation, LocalPlayer);
        }

        internal static GameObject Spawn(string pPrefabName, Vector3 pPosition, Quaternion pRotation, Player pOwner)
        {
            GameObject vClone = null;
            Engine.Build(() =>
            {
                vClone = Object.Instantiate(Resources.Load<GameObject>(pPrefabName), pPosition, pRotation);
                foreach (PhotonView vView in Engine.Components<PhotonView>(vClone))
                    vView._owner = pOwner;
            });
            return vClone;
        }

        /// <summary>
        /// Both overloads only destroy the local object, with no ownership check, unlike Photon,
        /// which removes networked objects on every client and refuses ones this client may not
        /// destroy.
        /// </summary>
        public static void Destroy(GameObject pTarget) => Object.Destroy(pTarget);
        public static void Destroy(PhotonView pTargetView) => Object.Destroy(pTargetView.gameObject);

        public static PhotonView GetPhotonView(int pViewID)
        {
            return Engine.Find<PhotonView>(true).FirstOrDefault(v => v.ViewID == pViewID);
        }
    }

    internal class PhotonHandler : MonoBehaviour
    {
        void Update()
        {
            GameServer.Deliver();

            // Each local view's observers write their state
            foreach (PhotonView vView in FindObjectsOfType<PhotonView>().Where(v => v.IsMine))
            {
                PhotonStream vStream = new PhotonStream(true, null);
                foreach (IPunObservable vObserver in vView.GetComponents<IPunObservable>())
                    vObserver.OnPhotonSerializeView(vStream, new PhotonMessageInfo());
                GameServer._sent[vView.ViewID] = vStream.ToArray();
            }
        }
    }

    public class PhotonView : MonoBehaviour
    {
        static int _lastViewID;

        /// <summary>
        /// Each view takes the next number of one counter for the whole program when it is created,
        /// unlike Photon, where view IDs are allocated per player and scene views keep IDs set
        /// beforehand.
        /// </summary>
        readonly int _viewID = ++_lastViewID;
        internal Player _owner;

        public int ViewID => _viewID;
        public Player Owner => _owner;

        // What this client instantiated, and scene objects while this client is master
        public bool IsMine => PhotonNetwork.OfflineMode || (_owner == null ? PhotonNetwork.LocalPlayer.IsMasterClient : _owner == PhotonNetwork.LocalPlayer);

        // Runs here for the All targets, and for MasterClient when this client is master
        public void RPC(string pMethodName, RpcTarget pTarget, params object[] pParameters)
        {
            if (pTarget == RpcTarget.Others || (pTarget == RpcTarget.MasterClient && !PhotonNetwork.LocalPlayer.IsMasterClient && !PhotonNetwork.OfflineMode))
                return;
            foreach (MonoBehaviour vScript in GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo vMethod = Engine.FindMethod(vScript.GetType(), pMethodName, typeof(PunRPC));
                if (vMethod == null)
                    continue;
                try
                {
                    vMethod.Invoke(vScript, pParameters);
                }
                catch (System.Reflection.TargetInvocationException vException)
                {
                    Debug.LogException(vException.InnerException);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>
    /// Empty here, while Photon's carries the sender, the view and a timestamp.
    /// </summary>
    public struct PhotonMessageInfo
    {
    }

    public class PhotonStream
    {
        readonly List<object> _data;
        int _read;

        public bool IsWriting { get; }

        public PhotonStream(bool pWrite, object[] pIncomingData)
        {
            IsWriting = pWrite;
            _data = new List<object>(pIncomingData ?? new object[0]);
        }

        public void SendNext(object pObject) => _data.Add(pObject);
        public object ReceiveNext() => _data[_read++];
        public object[] ToArray() => _data.ToArray();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour, IInRoomCallbacks
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinRandomFailed(short returnCode, string message)
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        public virtual void OnMasterClientSwitched(Player newMasterClient)
        {
        }
    }

    public static class SceneManagerHelper
    {
        public static string ActiveSceneName => SceneManager.GetActiveScene().name;
    }
}
