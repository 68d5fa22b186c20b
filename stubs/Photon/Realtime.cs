// Stand-in for the networking library's realtime types (Photon.Realtime): players, rooms as the
// lobby lists them, room options, lobbies, disconnect causes and the in-room callbacks.
using System.Collections.Generic;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber;

        public bool IsMasterClient => PhotonNetwork._room != null && PhotonNetwork._room.MasterClient == this;
    }

    public class RoomInfo
    {
        public string Name { get; }
        public int PlayerCount { get; }
        public int MaxPlayers { get; }
        // Set for a room that closed or filled up since the last list
        public bool RemovedFromList { get; }

        internal RoomInfo(Room pRoom)
        {
            Name = pRoom.Name;
            PlayerCount = pRoom.Players.Count;
            MaxPlayers = pRoom.MaxPlayers;
            RemovedFromList = PlayerCount == 0 || PlayerCount >= MaxPlayers;
        }
    }

    // A room as the server holds it
    internal class Room
    {
        public string Name, Scene;
        public int MaxPlayers, LastActor;
        public readonly List<Player> Players = new List<Player>();

        public Player MasterClient => Players.Count > 0 ? Players[0] : null;

        public Player AddPlayer(Player pPlayer = null)
        {
            pPlayer ??= new Player();
            pPlayer.ActorNumber = ++LastActor;
            Players.Add(pPlayer);
            return pPlayer;
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public enum DisconnectCause
    {
        None,
        DisconnectByClientLogic
    }

    public interface IInRoomCallbacks
    {
        void OnMasterClientSwitched(Player newMasterClient);
    }
}
