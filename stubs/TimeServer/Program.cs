// Replacement for the time web service that the premiere lock asks (geonames' timezoneJSON): a small
// HTTP server on loopback that answers every request with the current time in the service's form,
// {"time":"yyyy-MM-dd HH:mm"}. The game reaches it through the standard proxy setting:
//   dotnet run --project stubs/TimeServer -- 8089 &
//   http_proxy=http://127.0.0.1:8089 dotnet run --project Player
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TimeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 8089, () => DateTime.Now);
            Console.WriteLine("Time server on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on loopback (port 0 takes a free one) and answers on a background thread with the
        /// time the clock gives.
        /// </summary>
        public static TcpListener Start(int port, Func<DateTime> clock)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    using (client)
                    {
                        Answer(client.GetStream(), clock());
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(NetworkStream stream, DateTime now)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            var body = "{\"time\":\"" + now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "\"}";
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(response, 0, response.Length);
        }
    }
}
