/*
 * Drives the online menus, rooms and races through scripted clicks and `remote` commands, then
 * checks the scene, Photon state and UI that each step leaves. Lobby and Race are the shared
 * setups. Lobby starts the host, names the local player and opens the online menu. Race builds on
 * Lobby: this client creates the room, a second player joins, and GreenHill starts. Every test
 * relies on the order of its commands and on the short waits between them, which let the room list
 * and scene loads settle before the asserts; RoomButtons and Remote read state back by searching
 * the live scene.
 */
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

// The online jobs, from the start with the stand-in game server and the `remote` commands
public class OnlineTests : GameTest
{
    /// <summary>
    /// Each room button reads as its name and player count joined by a space, such as "Alpha
    /// (3/8)", in the order FindObjectsOfType returns them; tests compare the whole array, so a
    /// leftover or duplicate button fails them.
    /// </summary>
    static string[] RoomButtons => Object.FindObjectsOfType<UIRoomButton>().Select(b => b.roomNameText.text + " " + b.roomPlayerText.text).ToArray();

    /// <summary>
    /// The name typed here, "Cid", is the one later tests expect on result rows and as a taken room
    /// name.
    /// </summary>
    static void Lobby()
    {
        Host.Start();
        Do("type Name Cid", "click Play Online", "wait 0.1");
    }

    // This client is master in the race, another player with it
    static void Race()
    {
        Lobby();
        // The second player joins before the level is picked, so both racers are in the room when
        // GreenHill loads.
        Do("click Create Room", "wait 0.1", "remote join", "wait 0.1", "click GreenHill", "wait 1.8");
    }

    /// <summary>
    /// The first networked view carrying a SonicController that this client does not own; First
    /// throws if there is none, so this is only usable once the other racer has spawned.
    /// </summary>
    static PhotonView Remote => Object.FindObjectsOfType<PhotonView>().First(v => v.GetComponent<SonicController>() && !v.IsMine);

    [Fact]
    public void LobbyListsTheOtherRooms()
    {
        Host.Start();
        Do("click Play Online");
        Assert.False(Find<Transform>("StartMenu"));
        Assert.True(Find<Transform>("Connecting"));

        // The asserts that follow expect the first room announcement to arrive within the 0.1 s
        // wait, with the connection up and the Connecting panel gone.
        Do("remote room Alpha 3 8", "wait 0.1");
        Assert.True(PhotonNetwork.IsConnected);
        Assert.False(Find<Transform>("Connecting"));
        Assert.Equal(new[] { "Alpha (3/8)" }, RoomButtons);

        // A change replaces the room's button; closing the room removes it
        Do("remote room Alpha 4 8", "remote room Beta 1 4", "wait 0.1");
        Assert.Equal(new[] { "Alpha (4/8)", "Beta (1/4)" }, RoomButtons);
        // A player count of 0 announces the room as closed, so its button is removed rather than
        // updated.
        Do("remote room Alpha 0 8", "wait 0.1");
        Assert.Equal(new[] { "Beta (1/4)" }, RoomButtons);

        // Back online, the list is the lobby's again: a room that closed meanwhile is gone
        Do("click Back", "wait 0.1", "remote room Beta 0 4", "remote room Gamma 1 4", "click Play Online", "wait 0.1");
        Assert.Equal(new[] { "Gamma (1/4)" }, RoomButtons);
    }

    [Fact]
    public void CreateRoomFailsOnATakenNameThenJoinsTheHub()
    {
        Lobby();
        // The lobby already holds a room named after the player, so creating one fails and the
        // client stays on the Launcher's room menu; once that room closes, the same click loads
        // the Hub with this client as master.
        Do("remote room Cid 1 8", "click Create Room", "wait 0.1");
        Assert.Equal("Launcher", SceneManagerHelper.ActiveSceneName);
        Assert.True(Find<Transform>("RoomMenu"));

        Do("remote room Cid 0 8", "click Create Room", "wait 0.1");
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
        Assert.True(PhotonNetwork.LocalPlayer.IsMasterClient);
        Assert.NotNull(Player);
        // The restart TV is kept only offline
        Assert.Single(Object.FindObjectsOfType<TutorialTV>());
    }

    [Fact]
    public void JoinRoomRefusesAFullRoom()
    {
        Lobby();
        // Alpha is first listed at 7/8 so its button exists, then it fills to 8/8 before the
        // click, so the join is refused and the Launcher stays active.
        Do("remote room Alpha 7 8", "wait 0.1", "remote room Alpha 8 8", "click Alpha", "wait 0.1");
        Assert.Equal("Launcher", SceneManagerHelper.ActiveSceneName);

        Do("remote room Beta 2 8", "wait 0.1", "click Beta", "wait 0.1");
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
        // Beta had two players, so after joining the list holds three and the room's existing
        // master keeps that role.
        Assert.Equal(3, PhotonNetwork.PlayerList.Length);
        Assert.False(PhotonNetwork.LocalPlayer.IsMasterClient);
    }

    [Fact]
    public void BackDisconnects()
    {
        Lobby();
        Do("click Back", "wait 0.1");

        Assert.False(PhotonNetwork.IsConnected);
        // Output is the captured log; this check ties the disconnect to the client's own request.
        Assert.Contains("OnDisconnected() was called by PUN with reason DisconnectByClientLogic", Output.ToString());
        Assert.True(Find<Transform>("StartMenu"));
        Assert.False(Find<Transform>("RoomMenu"));
    }

    [Fact]
    public void CountdownWaitsForEveryRacer()
    {
        Lobby();
        // With RemoteArrived cleared, the countdown text stays empty until the other racer's view
        // sends CmdIsReady below.
        GameServer.RemoteArrived = null;
        Do("click Create Room", "wait 0.1", "remote join", "wait 0.1", "click GreenHill", "wait 1");
        Assert.Equal("", Text("Countdown"));

        // Sent buffered to all clients via the server, as the other racer's own client would; the
        // countdown then starts at "3".
        Remote.RPC("CmdIsReady", RpcTarget.AllBufferedViaServer, true);
        Do("wait 0.1");
        Assert.Equal("3", Text("Countdown"));
    }

    [Fact]
    public void ResultsWaitForTheOthersThenEveryoneGoesToTheHub()
    {
        Race();
        GameObject vPlayer = Player;
        // Moving the player to z = 110 finishes the race, since the result screen is expected 0.1
        // s later.
        Player.transform.position = new Vector3(0, 0.5f, 110);
        Do("wait 0.1");

        Assert.True(UI.resultUI.activeSelf);
        Assert.False(UI.gameUI.activeSelf);
        Assert.Equal("1<size=50>st</size>", UI.resultPlaceText.text);
        Assert.Equal("Cid", UI.playerResultUIArray[0].nameText.text);
        Assert.Equal(Color.white, UI.playerResultUIArray[0].outlineImage.color);
        Assert.Equal("Time left: 60", UI.timeLeftText.text);

        // The other player has not finished, so the 60 s window runs out: 30 left after 30 s, the
        // text hidden at 60 s, then the Hub 5 s later, reusing the same player object and placing
        // it at (0, 0.5, 0).
        Do("wait 30");
        Assert.Equal("Time left: 30", UI.timeLeftText.text);
        Do("wait 30");
        Assert.False(UI.timeLeftText.gameObject.activeSelf);
        Do("wait 5");
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
        Assert.Same(vPlayer, Player);
        Assert.Equal(new Vector3(0, 0.5f, 0), Player.transform.position);
    }

    [Fact]
    public void EveryResultInEndsTheWindow()
    {
        Race();
        // The other player's own client reports that it did not finish
        Do("remote result");
        Player.transform.position = new Vector3(0, 0.5f, 110);
        Do("wait 0.1");

        // With every result in, the window ends without the 60 s timer: the other player's row
        // comes first with an empty time, Cid's row second with a time, and the place shown is
        // 2nd.
        Assert.Equal("", UI.playerResultUIArray[0].timeText.text);
        Assert.Equal("Cid", UI.playerResultUIArray[1].nameText.text);
        Assert.NotEqual("", UI.playerResultUIArray[1].timeText.text);
        Assert.Equal("2<size=50>nd</size>", UI.resultPlaceText.text);
        Do("wait 5");
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
    }

    [Fact]
    public void ANonFinisherGetsARowInTheNextRaceToo()
    {
        Race();
        Player.transform.position = new Vector3(0, 0.5f, 110);
        // The first race ends once both results are in; 5.1 s later the Hub has loaded, and a
        // second GreenHill race is started from it.
        Do("wait 0.1", "remote result", "wait 5.1", "click GreenHill", "wait 1.8");
        Assert.Equal("GreenHill", SceneManagerHelper.ActiveSceneName);

        // This time only the other player finishes
        Do("remote result 5", "wait 60.1");
        // The local player never finished this race; after the 60 s window it still has a row,
        // second, with an empty time.
        Assert.Equal("Cid", UI.playerResultUIArray[1].nameText.text);
        Assert.Equal("", UI.playerResultUIArray[1].timeText.text);
    }

    [Fact]
    public void JoiningARaceSpectates()
    {
        Lobby();
        // The trailing GreenHill lists Alpha as already racing; joining loads that level with no
        // own player, the normal camera following another racer, and the spectator UI shown in
        // place of the game UI.
        Do("remote room Alpha 2 8 GreenHill", "wait 0.1", "click Alpha", "wait 0.2");

        Assert.Equal("GreenHill", SceneManagerHelper.ActiveSceneName);
        Assert.Null(Player);
        CameraManager vCameras = Object.FindObjectOfType<CameraManager>();
        Assert.NotNull(vCameras.normalCamera.m_Follow.GetComponent<SonicController>());
        Assert.False(UI.gameUI.activeSelf);
        Assert.True(UI.spectatorUI.activeSelf);
    }

    [Fact]
    public void NewMasterTakesEveryoneToTheHub()
    {
        Lobby();
        // The only other player was master; once it leaves, this client becomes master, takes the
        // room to the Hub, and no racer owned by another client remains.
        Do("remote room Alpha 1 8 GreenHill", "wait 0.1", "click Alpha", "wait 0.2", "remote leave", "wait 0.1");

        Assert.True(PhotonNetwork.LocalPlayer.IsMasterClient);
        Assert.Equal("Hub", SceneManagerHelper.ActiveSceneName);
        Assert.DoesNotContain(Object.FindObjectsOfType<PhotonView>(), v => v.GetComponent<SonicController>() && !v.IsMine);
    }
}
