/*
 * Runs the multiplayer client against a GameServer on a background thread, or against a bare
 * UdpClient, and checks how units are exchanged. Rival is a second player that talks to the server
 * synchronously, so a test can move it, read what the server holds about the game's player, or
 * stop reporting to make it vanish. Until advances frames while giving network threads time.
 * ProtocolTests check GameMessage bytes and merging alone, and ClientRulesTests feed hand-built
 * messages to the client to see which updates it keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CnControls;
using ServerTest;
using ServerTest.Messages;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MultiplayerTests : IDisposable
{
    // A second player, speaking the protocol through the game's own UdpBase.
    class Rival : UdpBase
    {
        /// <summary>
        /// The id stays unset until the server's CONNECTION reply supplies it.
        /// </summary>
        public GameUnitInfo unit = new GameUnitInfo { name = "Rival", type = 1, hp = 100, posX = 5 };

        public Rival(int port)
        {
            Client.Connect("127.0.0.1", port);
            // Sets a two-second timeout on the socket's blocking receive.
            Client.Client.ReceiveTimeout = 2000;
            Send(MsgType.CONNECTION, new List<GameUnitInfo> { unit });
            unit.id = ReceiveSynch().connectionInfo.id;
        }

        /// <summary>
        /// Sends the rival's current state and returns the unit list from the server's reply.
        /// </summary>
        public List<GameUnitInfo> Report()
        {
            Send(MsgType.MESSAGE, new List<GameUnitInfo> { unit });
            return ReceiveSynch().unitInfo;
        }

        public GameUnitInfo Seen(int id) => Report().SingleOrDefault(u => u.id == id);
        /// <summary>
        /// Returning null starts no background threads, so the rival only sends and receives inside
        /// its own calls.
        /// </summary>
        public override CancellationTokenSource CreateThread() => null;
        public override CancellationTokenSource CreateLiveThread() => null;
    }

    /// <summary>
    /// Port 0 lets the system pick a free port, and the constructor passes server.Port to the
    /// game's client through REMOTE_PORT.
    /// </summary>
    readonly GameServer server = new GameServer(0);
    Rival rival;
    UdpUser client;

    public MultiplayerTests()
    {
        new Thread(server.Run) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("REMOTE_PORT", server.Port.ToString());
    }

    public void Dispose()
    {
        server.Stop();
        Play.Open("Intro");
    }

    static bool Until(Func<bool> done, int frames = 600)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Play.Frames(1);
            // The short sleep gives the network threads time between frames, and done is checked
            // once more after the last frame.
            Thread.Sleep(2);
        }
        return done();
    }

    void Join()
    {
        rival = new Rival(server.Port);
        rival.Report();
        // The rival joins first. Preferences are then reset so the client joins as Alice with jaw
        // 1 and no earlier progress, and timeScale goes back to 1 because the game over test
        // leaves it at 0.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("firstRun", 1);
        PlayerPrefs.SetString("name", "Alice");
        PlayerPrefs.SetInt("playerJaw", 1);
        Time.timeScale = 1;
        Play.Open("Multiplayer");
        client = MultiObjectController.client;
        // Ready means the client is connected, knows eight units, and the server holds id 2, the
        // game's player, as alive.
        Assert.True(Until(() => client.connected && client.gameInfo.Count == 8 && rival.Seen(2)?.hp > 0));
    }

    [Fact]
    public void ConnectsSeesTheOthersAndSendsItsMoves()
    {
        Join();
        Assert.Equal(2, client.myInfo[0].id);
        GameObject rivalObject = client.gameInfo[rival.unit.id].gameObject;
        Assert.Equal("Rival", rivalObject.GetComponent<EnemyController>()._hpBar.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal(6, client.gameInfo.Values.Count(u => u.gameObject != null && u.gameObject.GetComponent<ResourceController>() != null));
        Assert.Equal(1, rival.Seen(2).jaw);
        // Moving the rival to x 8 must move its object past 5.5. Dragging the stick must then move
        // the player's server-side posY above 3 and afterwards below 1.
        rival.unit.posX = 8;
        rival.Report();
        Assert.True(Until(() => rivalObject.transform.position.x > 5.5f));
        var stick = UnityEngine.Object.FindObjectOfType<SensitiveJoystick>();
        stick.OnDrag(new PointerEventData { position = new Vector2(0, 50) });
        Assert.True(Until(() => rival.Seen(2).posY > 3, 200));
        stick.OnDrag(new PointerEventData { position = new Vector2(0, -50) });
        Assert.True(Until(() => rival.Seen(2).posY < 1, 200));
        // With no more reports from the rival, the client must drop it within 3000 frames.
        Assert.True(Until(() => !client.gameInfo.ContainsKey(rival.unit.id), 3000));
    }

    [Fact]
    public void HitsAndDigsAreSentAndKilledUnitsGo()
    {
        Join();
        GameObject rivalObject = client.gameInfo[rival.unit.id].gameObject;
        MultiObjectController.instance.Hit(40, rivalObject);
        Assert.Equal(60, rival.Seen(rival.unit.id).hp);

        GameUnitInfo crystal = client.gameInfo.Values.First(u => u.type == 0 && u.body == 0 && u.posX < 0);
        int corruption = crystal.hp;
        Transform player = client.myInfo[0].gameObject.transform;
        player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        // The player is stopped and placed left of the crystal, at a distance that grows with the
        // crystal's scale, so its jaw touches the crystal and the server's hp for it falls.
        player.position = crystal.gameObject.transform.position - new Vector3(0.9f + 0.35f + 0.8f * crystal.gameObject.transform.localScale.x - 0.2f, 0);
        Assert.True(Until(() => rival.Seen(crystal.id).hp < corruption, 200));

        // A 100 hit deactivates the rival at once, and the object is removed after the next
        // report.
        MultiObjectController.instance.Hit(100, rivalObject);
        Assert.False(rivalObject.activeSelf);
        rival.Report();
        Assert.True(Until(() => !client.gameInfo.ContainsKey(rival.unit.id)));
        Assert.True(rivalObject == null);
    }

    [Fact]
    public void SilenceLeadsToDisconnectWithCorruptionSaved()
    {
        Join();
        client.myInfo[0].gameObject.GetComponent<PlayerController>()._corruption = 12;
        // Stopping the server silences all replies. The client must then go to Disconnect and keep
        // the 12 corruption.
        server.Stop();
        Assert.True(Until(() => Play.Scene == "Disconnect", 2000));
        Assert.Equal(12, PlayerPrefs.GetInt("corruption"));
    }

    [Fact]
    public void DeathReportedByTheServerLeadsToTheCollector()
    {
        Join();
        // The high eventCount makes this hp 0 report for id 2 outrank the client's own, and after
        // Report the client must reach Collector.
        rival.Send(MsgType.HIT, new List<GameUnitInfo> { new GameUnitInfo { id = 2, name = "Alice", type = 1, hp = 0, eventCount = 1000 } });
        rival.Report();
        Assert.True(Until(() => Play.Scene == "Collector"));
    }
}

public class ProtocolTests
{
    /// <summary>
    /// Every field gets a distinct non-default value, so any field lost in the round trip shows up
    /// in ToString.
    /// </summary>
    static GameUnitInfo Unit(int id, int events, int hp) =>
        new GameUnitInfo { id = id, name = "U" + id, type = 1, body = 1, jaw = 2, weapon = 3, special = 1, posX = 1.5f, posY = -2, rotation = 90, velocityX = 3, velocityY = 4, angularVelocity = 5, hp = hp, eventCount = events, dcCount = 7 };

    [Fact]
    public void MessageBytesCarryConnectionAndUnits()
    {
        var sent = new GameMessage(MsgType.CONNECTION, new List<GameUnitInfo> { Unit(3, 9, 50) }, new ConnectionInfo(3, 4567, IPAddress.Loopback));
        var got = new GameMessage(sent.GetBytes());
        Assert.Equal(MsgType.CONNECTION, got.Type);
        Assert.Equal((3, 4567, IPAddress.Loopback), (got.connectionInfo.id, got.connectionInfo.port, got.connectionInfo.address));
        Assert.Equal(Unit(3, 9, 50).ToString(), got.unitInfo.Single().ToString());
        Assert.Null(new GameMessage(new GameMessage(MsgType.HIT, new List<GameUnitInfo>()).GetBytes()).connectionInfo);
        Assert.Equal(ConnectionInfo.byteSize, new ConnectionInfo(3, 4567, IPAddress.Loopback).GetBytes().Length);
    }

    [Fact]
    public void UpdateKeepsTheUnitWithMoreEventsAndAddsNewOnes()
    {
        var current = new GameMessage(MsgType.MESSAGE, new List<GameUnitInfo> { Unit(1, 5, 50), Unit(2, 5, 50) });
        // Unit 1's 4 events lose to the current 5, so it keeps hp 50. Unit 2's 6 events beat 5 and
        // bring hp 20, and unit 3 is new and gets added.
        current.Update(new GameMessage(MsgType.HIT, new List<GameUnitInfo> { Unit(1, 4, 10), Unit(2, 6, 20), Unit(3, 0, 30) }));
        Assert.Equal(new[] { 50, 20, 30 }, current.unitInfo.Select(u => u.hp));
    }
}

public class ClientRulesTests : IDisposable
{
    /// <summary>
    /// A bare UDP socket on a system-chosen loopback port plays the server, so these tests control
    /// every message the client gets.
    /// </summary>
    readonly UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    IPEndPoint clientEnd;

    public void Dispose()
    {
        server.Close();
        Play.Open("Intro");
    }

    void Send(params GameUnitInfo[] units)
    {
        byte[] data = new GameMessage(MsgType.MESSAGE, units.ToList()).GetBytes();
        server.Send(data, data.Length, clientEnd);
        Thread.Sleep(2);
        Play.Frames(1);
    }

    [Fact]
    public void ClientTakesNewerInfoOnlyAndDropsUnitsLongUnheard()
    {
        Environment.SetEnvironmentVariable("REMOTE_PORT", ((IPEndPoint)server.Client.LocalEndPoint).Port.ToString());
        Play.Load("Multiplayer");
        // The client's first datagram reveals its endpoint, and the CONNECTION reply assigns it id
        // 5.
        server.Receive(ref clientEnd);
        byte[] welcome = new GameMessage(MsgType.CONNECTION, new List<GameUnitInfo>(), new ConnectionInfo(5, ((IPEndPoint)server.Client.LocalEndPoint).Port, IPAddress.Loopback)).GetBytes();
        server.Send(welcome, welcome.Length, clientEnd);
        Thread.Sleep(2);
        Play.Frames(1);
        UdpUser client = MultiObjectController.client;
        var unit = new GameUnitInfo { id = 7, name = "Other", type = 1, hp = 50, eventCount = 5, posX = 10 };
        Send(unit);
        GameObject other = client.gameInfo[7].gameObject;
        // eventCount 3 is below the stored 5, so hp stays at 50. eventCount 6 then brings hp 40 to
        // the unit's EnemyController.
        Send(new GameUnitInfo { id = 7, name = "Other", type = 1, hp = 20, eventCount = 3, posX = 10 });
        Assert.Equal(50, client.gameInfo[7].hp);
        Send(new GameUnitInfo { id = 7, name = "Other", type = 1, hp = 40, eventCount = 6, posX = 10, velocityX = 10 });
        Assert.Equal(40, other.GetComponent<EnemyController>()._hp);
        // A unit's own motion goes on between messages, one step a frame, slowing 4% a step.
        Play.Frames(10);
        // Starting at posX 10 with velocityX 10, ten frames are expected to carry the unit to
        // between 11.5 and 11.7.
        Assert.InRange(client.gameInfo[7].posX, 11.5f, 11.7f);
        // After 151 messages without unit 7 it is still known, and the next one drops it.
        for (int i = 0; i < 151; i++) Send();
        Assert.True(client.gameInfo.ContainsKey(7));
        Send();
        Assert.False(client.gameInfo.ContainsKey(7));
    }

    [Fact]
    public void ClientThreadsKeepItUpStoreWhatArrivesAndFreeTheUnitsAfterAFault()
    {
        // end is static, so it is reset before a new user is created.
        UdpUser.end = false;
        var user = new UdpUser("Ann");
        user.Client.Connect((IPEndPoint)server.Client.LocalEndPoint);
        clientEnd = (IPEndPoint)user.Client.Client.LocalEndPoint;
        // The live thread alone must change dcCount from 25 within three seconds without setting
        // end.
        CancellationTokenSource living = user.CreateLowLiveThread();
        SpinWait.SpinUntil(() => user.dcCount != 25, 3000);
        Thread.Sleep(50);
        Assert.False(UdpUser.end);
        CancellationTokenSource receiving = user.CreateThread();
        Send();
        SpinWait.SpinUntil(() => user.Client.Available == 0, 3000);
        Thread.Sleep(50);
        // A known unit that is gone from the message and whose object can't be removed.
        user.gameInfo[9] = new GameUnitInfo { id = 9, hp = 0, gameObject = new GameObject("Plain") };
        // ReadMessage is expected to throw NullReferenceException for this unit, and threadLocker
        // must be back at 0 afterwards.
        Assert.Throws<NullReferenceException>(user.ReadMessage);
        Assert.Equal(0, user.threadLocker);
        receiving.Cancel();
        living.Cancel();
        user.Client.Close();
    }

    [Fact]
    public void MultiPlayerSwapsPartsAfterMoreThanFiveMismatches()
    {
        Play.Load("Game");
        GameObject unit = UnityEngine.Object.Instantiate(Play.Find<ObjectsAroundPlayer>("Spawner").enemyPrefab, new Vector2(0, 30), Quaternion.identity);
        unit.GetComponent<UnitChanger>().ChangeUnit(0, 0, 0, 0);
        // The first UpdateInfo with other parts leaves body0 in place, and the second swaps body
        // and jaw to 1.
        var multiPlayer = new MultiPlayer(new GameUnitInfo { gameObject = unit });
        GameUnitInfo changed = new GameUnitInfo { gameObject = unit, body = 1, jaw = 1, weapon = 1 };
        multiPlayer.UpdateInfo(changed);
        Assert.Equal("body0", unit.GetComponent<SpriteRenderer>().sprite.name);
        multiPlayer.UpdateInfo(changed);
        Assert.Equal("body1", unit.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("jaw1", unit.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite.name);
    }
}
