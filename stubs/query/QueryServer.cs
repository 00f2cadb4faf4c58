using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Welnolio.Stubs
{
    /// <summary>
    /// Stand-in for a DayZ server's query port, for the tests: answers A2S_INFO on a loopback UDP
    /// port of its own. A request without the token gets a challenge (0xFF×4, 'A', a 4-byte token);
    /// a request that carries the token gets the info reply, built from this server's name, map,
    /// players and maximum.
    /// </summary>
    public sealed class QueryServer : IDisposable
    {
        static readonly byte[] Request = new byte[] { 0xff, 0xff, 0xff, 0xff, 0x54 }.Concat(Encoding.ASCII.GetBytes("Source Engine Query\0")).ToArray();
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly byte[] token = Guid.NewGuid().ToByteArray().Take(4).ToArray();
        readonly string name, map;
        readonly byte players, maxPlayers;

        public QueryServer(string name, string map, byte players, byte maxPlayers)
        {
            this.name = name; this.map = map; this.players = players; this.maxPlayers = maxPlayers;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

        void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = udp.Receive(ref from);
                    if (request.Length < Request.Length || !request.Take(Request.Length).SequenceEqual(Request)) continue;
                    byte[] reply = request.Skip(Request.Length).SequenceEqual(token) ? Info() : new byte[] { 0xff, 0xff, 0xff, 0xff, 0x41 }.Concat(token).ToArray();
                    udp.Send(reply, reply.Length, from);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Header, protocol, name, map, folder and game, app id, players, maximum, bots, type, OS, visibility, VAC.</summary>
        byte[] Info()
        {
            return new byte[] { 0xff, 0xff, 0xff, 0xff, 0x49, 17 }
                .Concat(Encoding.UTF8.GetBytes(name + "\0" + map + "\0dayz\0DayZ\0"))
                .Concat(new byte[] { 0, 0, players, maxPlayers, 0, (byte)'d', (byte)'w', 0, 1 }).ToArray();
        }

        public void Dispose() { udp.Close(); }
    }
}
