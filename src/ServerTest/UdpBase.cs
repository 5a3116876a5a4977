/*
 * Wraps one UdpClient. Send encodes units into a GameMessage datagram, Receive and ReceiveSynch
 * each decode one, and subclasses provide the threads.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ServerTest.Messages;

namespace ServerTest
{
    /// <summary>
    /// One end of the game's UDP protocol: sends and receives GameMessages over Client.
    /// </summary>
    public abstract class UdpBase
    {
        public UdpClient Client = new UdpClient();
        public IPEndPoint endPoint;

        public void Send(MsgType type, List<GameUnitInfo> units)
        {
            byte[] data = new GameMessage(type, units).GetBytes();
            // Sending without an endpoint needs Client to have been connected first; UdpClient
            // throws otherwise.
            Client.Send(data, data.Length);
        }

        public async Task<GameMessage> Receive()
        {
            UdpReceiveResult result = await Client.ReceiveAsync();
            return new GameMessage(result.Buffer);
        }

        public GameMessage ReceiveSynch()
        {
            // The sender's address is written into from and then dropped.
            IPEndPoint from = null;
            return new GameMessage(Client.Receive(ref from));
        }

        public void WriteLine(string line)
        {
            UnityEngine.Debug.Log(line);
        }

        public abstract CancellationTokenSource CreateThread();

        public abstract CancellationTokenSource CreateLiveThread();
    }
}
