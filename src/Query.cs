/*
 * Asks a game server for its status over UDP with a Source Engine Query request, answers a
 * challenge reply when one comes back, and parses the response into name, map and player counts.
 * Read does not throw: a disabled server returns its unavailable reason, and any network or parse
 * failure is logged by type name and reported as no response.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Welnolio
{
    public static class Query
    {
        public static ServerStatus Parse(byte[] b, int ping)
        {
            // The reply must be at least 7 bytes and start with four 0xFF bytes and 0x49; parsing
            // begins at offset 6.
            if (b.Length < 7 || b[0] != 0xff || b[1] != 0xff || b[2] != 0xff || b[3] != 0xff || b[4] != 0x49) throw new Exception("Неподдерживаемый ответ сервера");
            int p = 6; var strings = new System.Collections.Generic.List<string>();
            // Four NUL-terminated UTF-8 strings are read in turn, and only the first two are kept,
            // as name and map.
            for (int i = 0; i < 4; i++) { int n = Array.IndexOf(b, (byte)0, p); if (n < 0) throw new Exception("Обрезанный ответ сервера"); strings.Add(Encoding.UTF8.GetString(b, p, n - p)); p = n + 1; }
            if (p + 4 > b.Length) throw new Exception("Обрезанный ответ сервера");
            // At least four bytes must follow the strings, and the counts are the third and fourth
            // of them; if the fourth string ends at index 40, p is 41, players is b[43] and
            // maxPlayers is b[44].
            return new ServerStatus { online=true, name=strings[0], map=strings[1], players=b[p+2], maxPlayers=b[p+3], ping=ping, detail="Сервер отвечает" };
        }
        public static ServerStatus Read(Server s)
        {
            if (!s.enabled) return new ServerStatus { detail = s.unavailableReason };
            try
            {
                using (var u = new UdpClient())
                {
                    // Connect fixes the remote endpoint for Send, and Receive gives up after 2.5
                    // seconds with an exception that the catch below turns into an offline status.
                    u.Client.ReceiveTimeout = 2500; u.Connect(s.host, s.queryPort);
                    byte[] req = new byte[] { 0xff,0xff,0xff,0xff,0x54 }.Concat(Encoding.ASCII.GetBytes("Source Engine Query\0")).ToArray();
                    var sw = Stopwatch.StartNew(); u.Send(req, req.Length); System.Net.IPEndPoint ep=null; var data=u.Receive(ref ep);
                    // A 9-byte reply starting with four 0xFF bytes and 65 is treated as a
                    // challenge: its last four bytes are appended to the original request, which
                    // is sent again, so the measured ping spans both round trips.
                    if (data.Length==9 && new byte[]{0xff,0xff,0xff,0xff,65}.SequenceEqual(data.Take(5))) { req=req.Concat(data.Skip(5)).ToArray(); u.Send(req,req.Length); data=u.Receive(ref ep); }
                    return Parse(data, (int)sw.ElapsedMilliseconds);
                }
            }
            catch (Exception e) { Data.Log("Status unavailable: " + e.GetType().Name); return new ServerStatus { detail="Нет ответа от сервера" }; }
        }
    }
}
