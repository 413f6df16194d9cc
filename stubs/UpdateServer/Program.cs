// Stand-in for the update server that the Updater and MainView's update check ask
// (http://updates.example/files/windows/...). That server is not to be had; this program serves
// the files of a folder instead. Nothing is answered from code: the folder is the content.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    class Program
    {
        private const string Prefix = "/files/windows/";

        private static string root;

        /// <summary>
        /// UpdateServer &lt;folder&gt; &lt;port&gt;: serves /files/windows/&lt;path&gt; from
        /// &lt;folder&gt;/&lt;path&gt; on 127.0.0.1:&lt;port&gt; until the process is ended.
        /// </summary>
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !Directory.Exists(args[0]) || !int.TryParse(args[1], out port))
            {
                Console.WriteLine("Usage: UpdateServer <folder> <port>");
                return 1;
            }

            root = Path.GetFullPath(args[0]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port + ", serving " + root);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers one request and closes the connection. The request line may carry a plain path
        /// or, when it comes through a proxy, the absolute URL.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                if (requestLine == null)
                    return;
                // The headers are read to the blank line and not used.
                string header;
                while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                {
                }

                string[] parts = requestLine.Split(' ');
                string target = parts.Length > 1 ? parts[1] : "";
                if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    int pathStart = target.IndexOf('/', "http://".Length);
                    target = pathStart < 0 ? "/" : target.Substring(pathStart);
                }
                int query = target.IndexOf('?');
                if (query >= 0)
                    target = target.Substring(0, query);
                target = Uri.UnescapeDataString(target);

                string file = null;
                if (target.StartsWith(Prefix))
                    file = Path.Combine(root, target.Substring(Prefix.Length));

                byte[] body;
                string status;
                if (parts[0] == "GET" && file != null && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    status = "200 OK";
                }
                else
                {
                    body = Encoding.ASCII.GetBytes("Not found");
                    status = "404 Not Found";
                }
                Console.WriteLine(parts[0] + " " + target + " " + status);

                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
