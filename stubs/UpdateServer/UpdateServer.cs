// Stand-in for the vendor's download server, which these machines can't reach: it serves the .zip files of
// one folder under /upCm/ (a file the folder lacks: 404) over HTTP, on 127.0.0.1 only. CmUpdate reaches it
// as its HTTP proxy (http_proxy), so a request line may hold the whole URL.
// Run: UpdateServer.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class UpdateServer
    {
        private const string cUpCmPath = "/upCm/";

        private readonly string mFolder;
        private readonly TcpListener mListener;

        public UpdateServer(string folder, int port)
        {
            mFolder = folder;
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            while (true)
            {
                using (TcpClient client = mListener.AcceptTcpClient())
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (IOException)
                    {
                        // the client went away
                    }
                }
            }
        }

        private void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
                // headers
            }
            string path = request.Length > 1 ? request[1] : "";
            if (path.StartsWith("http://")) path = new Uri(path).AbsolutePath;
            string name = Path.GetFileName(path);
            string file = Path.Combine(mFolder, name);
            bool found = path == cUpCmPath + name && name.EndsWith(".zip") && File.Exists(file);
            byte[] body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not Found");
            byte[] head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                found ? "200 OK" : "404 Not Found", found ? "application/zip" : "text/plain", body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        static void Main(string[] args)
        {
            UpdateServer server = new UpdateServer(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving {0} at http://127.0.0.1:{1}{2}", args[0], server.Port, cUpCmPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
