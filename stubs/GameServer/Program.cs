// Stand-in for the multiplayer game server: speaks the game's ServerTest protocol over UDP on this
// machine's loopback address. Usage: GameServer [port] (32123 if left out).
// It answers CONNECTION with the client's id and the endpoint to use, keeps every client's unit (from
// its first report alive) and a few resources it places, keeps each unit's newest info by eventCount,
// and answers each MESSAGE with all units; a client's own unit goes back to it only when another's HIT
// made it newer than the client's last report. A unit at hp 0 is forgotten once its own client has been
// sent it, a resource once it has been sent; a client silent for 3 seconds is forgotten with its unit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ServerTest;
using ServerTest.Messages;

public class GameServer
{
    readonly UdpClient socket;
    readonly Dictionary<IPEndPoint, int> clients = new Dictionary<IPEndPoint, int>();
    readonly Dictionary<int, GameUnitInfo> units = new Dictionary<int, GameUnitInfo>();
    readonly HashSet<int> joined = new HashSet<int>();
    readonly Dictionary<int, int> reported = new Dictionary<int, int>();
    readonly Dictionary<IPEndPoint, DateTime> heard = new Dictionary<IPEndPoint, DateTime>();
    static readonly TimeSpan Silence = TimeSpan.FromSeconds(3);
    int lastId;

    public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

    public GameServer(int port, int resourceKinds = 3)
    {
        socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        var random = new Random();
        for (int i = 0; i < 6; i++)
        {
            var resource = new GameUnitInfo { id = 1000 + i, name = "Resource", type = 0, body = (short)(i % resourceKinds), hp = 20 + random.Next(40) };
            (resource.posX, resource.posY) = ((float)Math.Cos(i * Math.PI / 3) * 8, (float)Math.Sin(i * Math.PI / 3) * 8);
            units[resource.id] = resource;
        }
    }

    public static void Main(string[] args)
    {
        var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 32123);
        Console.WriteLine($"game server on 127.0.0.1:{server.Port}");
        server.Run();
    }

    /// <summary>Serves until Stop closes the socket.</summary>
    public void Run()
    {
        while (true)
        {
            IPEndPoint from = null;
            try
            {
                byte[] data = socket.Receive(ref from);
                // Closing the socket wakes a waiting Receive with an empty datagram.
                if (data.Length > 0) Handle(new GameMessage(data), from);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }
    }

    public void Stop() => socket.Close();

    void Handle(GameMessage message, IPEndPoint from)
    {
        heard[from] = DateTime.UtcNow;
        foreach (IPEndPoint silent in heard.Where(h => heard[from] - h.Value > Silence).Select(h => h.Key).ToList())
        {
            heard.Remove(silent);
            if (clients.Remove(silent, out int gone)) units.Remove(gone);
        }
        if (message.Type == MsgType.CONNECTION)
        {
            if (!clients.TryGetValue(from, out int id)) id = clients[from] = ++lastId;
            Reply(MsgType.CONNECTION, from, new ConnectionInfo(id, Port, IPAddress.Loopback));
            return;
        }
        foreach (GameUnitInfo unit in message.unitInfo)
        {
            bool own = clients.TryGetValue(from, out int id) && unit.id == id;
            if (own) reported[id] = unit.eventCount;
            // A client's unit joins with its first report alive; until then its client has not read its hp.
            bool joins = own && unit.hp > 0 && joined.Add(id);
            if (joins || units.TryGetValue(unit.id, out GameUnitInfo known) && unit.eventCount >= known.eventCount)
                units[unit.id] = unit;
        }
        if (message.Type == MsgType.MESSAGE) Reply(MsgType.MESSAGE, from, null);
    }

    void Reply(MsgType type, IPEndPoint to, ConnectionInfo connection)
    {
        clients.TryGetValue(to, out int id);
        var sent = units.Values.Where(u => u.id != id || u.eventCount > reported[id]).ToList();
        byte[] data = new GameMessage(type, sent, connection).GetBytes();
        socket.Send(data, data.Length, to);
        foreach (GameUnitInfo dead in sent.Where(u => u.hp <= 0 && (u.id == id || !clients.ContainsValue(u.id)))) units.Remove(dead.id);
    }
}
