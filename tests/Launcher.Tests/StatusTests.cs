/*
 * Tests Query.Read, which reports a server's status from its query port. Against a QueryServer
 * that answers through a challenge, it must return the name, map and player counts. A disabled
 * server must report its unavailableReason. A port that never replies must give offline with a
 * no-answer detail.
 */
using System.Net;
using System.Net.Sockets;
using Welnolio.Stubs;
using Xunit;

namespace Welnolio.UnitTests
{
    public class StatusTests
    {
        [Fact]
        public void ReadAsksTheServerThroughItsChallenge()
        {
            // The QueryServer answers with this name and map, 7 players and a limit of 60, which
            // are matched field by field below.
            using (var server = new QueryServer("ВОСХОД · Припять", "pripyat", 7, 60))
            {
                ServerStatus status = Query.Read(new Server { enabled = true, host = "127.0.0.1", queryPort = server.Port });
                Assert.True(status.online);
                Assert.Equal(new object[] { 7, 60, "ВОСХОД · Припять", "pripyat" }, new object[] { status.players, status.maxPlayers, status.name, status.map });
            }
        }

        [Fact]
        public void ReadReportsADisabledOrSilentServer()
        {
            // For a disabled server, the detail is its unavailableReason.
            Assert.Equal("Вайп до пятницы", Query.Read(new Server { enabled = false, host = "127.0.0.1", unavailableReason = "Вайп до пятницы" }).detail);
            int silent;
            // Binds a loopback UDP port and closes it again, leaving a port number with no
            // listener for the silent case.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) silent = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            ServerStatus status = Query.Read(new Server { enabled = true, host = "127.0.0.1", queryPort = silent });
            Assert.False(status.online);
            Assert.Equal("Нет ответа от сервера", status.detail);
        }
    }
}
