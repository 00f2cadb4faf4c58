using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Welnolio.Stubs
{
    /// <summary>
    /// Stand-in for the community portal, for the tests: a loopback HTTP server on a port of its own
    /// that answers GET with the file of its folder at the request's path (the catalog at
    /// /api/launcher/signed, the release at /api/launcher/release/signed, the package under
    /// /downloads/), or 404.
    /// </summary>
    public sealed class PortalServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string folder;

        public PortalServer(string folder)
        {
            this.folder = folder;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"; } }

        void Serve()
        {
            try
            {
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string[] request = (reader.ReadLine() ?? "").Split(' ');
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        string path = request.Length > 1 ? Path.Combine(folder, Uri.UnescapeDataString(request[1].Split('?')[0]).TrimStart('/')) : "";
                        bool found = File.Exists(path);
                        byte[] body = found ? File.ReadAllBytes(path) : new byte[0];
                        byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() { listener.Stop(); }
    }
}
