// Stand-in for Bsp cameras, devices that this machine has not. It listens on TCP port 80 of each
// camera address it is given and answers the raw HTTP/1.1 requests of the server's Bsp drivers, then
// closes the connection: POST cgi-bin/getxml reports the day/night mode; GET cgi-bin/senddata.cgi
// carries the commands (isp DN sets the mode, ptz AD switches the light or runs the wiper,
// RebootDevice reboots). Each camera's state is the file camera-<ip>.json in the state folder; with
// "Answers": false the camera takes the connection but never replies; with "KeepsOpen": true it
// keeps the connection open after its reply, as HTTP/1.1 allows, until the driver closes it.
//
// Usage: BspCamera <state folder> <camera ip> [<camera ip> ...]   (port 80 needs root)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeRex.Stubs.BspCamera
{
    public class CameraState
    {
        public bool Answers { get; set; } = true;
        public bool KeepsOpen { get; set; }
        public int Mode { get; set; }
        public bool Light { get; set; }
        public int WiperRuns { get; set; }
        public int Reboots { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: BspCamera <state folder> <camera ip> [<camera ip> ...]");
                return;
            }
            Directory.CreateDirectory(args[0]);
            foreach (var ip in args.Skip(1))
            {
                Serve(IPAddress.Parse(ip), args[0], CancellationToken.None);
                Console.WriteLine($"Bsp camera {ip}:80, state in {StatePath(args[0], ip)}");
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public static string StatePath(string stateFolder, string ip) => Path.Combine(stateFolder, $"camera-{ip}.json");

        /// <summary>
        /// Starts listening at once and serves until the token is cancelled.
        /// </summary>
        public static Task Serve(IPAddress ip, string stateFolder, CancellationToken token)
        {
            var listener = new TcpListener(ip, 80);
            listener.Start();
            token.Register(listener.Stop);
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync(token);
                    }
                    catch (Exception) when (token.IsCancellationRequested)
                    {
                        return;
                    }
                    _ = Task.Run(() => Answer(client, StatePath(stateFolder, ip.ToString())))
                        .ContinueWith(task => Console.WriteLine($"{ip}: {task.Exception.InnerException.Message}"), TaskContinuationOptions.OnlyOnFaulted);
                }
            });
        }

        private static async Task Answer(TcpClient client, string statePath)
        {
            using (client)
            {
                var stream = client.GetStream();
                var request = await ReadRequest(stream);
                var state = DeviceState.Load(statePath, new CameraState());
                if (!state.Answers)
                {
                    // Holds the connection without a reply until the driver gives up.
                    await stream.ReadAsync(new byte[1], 0, 1).WaitAsync(TimeSpan.FromSeconds(30)).ContinueWith(_ => { });
                    return;
                }

                var target = request.Split(' ').ElementAtOrDefault(1) ?? "";
                string body;
                if (target.Contains("cgi-bin/getxml"))
                {
                    body = $"<?xml version=\"1.0\"?><config><moduledaynight>{state.Mode}</moduledaynight></config>";
                }
                else if (target.Contains("cgi-bin/senddata.cgi?"))
                {
                    Command(state, target.Substring(target.IndexOf('?') + 1));
                    DeviceState.Save(statePath, state);
                    body = "OK";
                }
                else
                {
                    await Reply(stream, "404 Not Found", "");
                    return;
                }
                Console.WriteLine($"{Path.GetFileName(statePath)}: {target}");
                await Reply(stream, "200 OK", body, state.KeepsOpen);
            }
        }

        private static void Command(CameraState state, string query)
        {
            var parameters = query.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .ToDictionary(pair => pair[0], pair => pair.ElementAtOrDefault(1));
            parameters.TryGetValue("cmd", out var cmd);
            parameters.TryGetValue("value1", out var value1);
            parameters.TryGetValue("value2", out var value2);
            if (cmd == "RebootDevice")
                state.Reboots++;
            else if (cmd == "isp" && int.TryParse(value1, out var mode))
                state.Mode = mode;
            else if (cmd == "ptz" && value2 == "LIGHT")
                state.Light = value1 == "SA";
            else if (cmd == "ptz" && value2 == "WIPER")
                state.WiperRuns++;
        }

        /// <summary>
        /// Reads the head and, where Content-Length says so, the body.
        /// </summary>
        private static async Task<string> ReadRequest(NetworkStream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[4096];
            while (true)
            {
                var read = await stream.ReadAsync(buffer, 0, buffer.Length);
                if (read == 0)
                    return text.ToString();
                text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                // The drivers end their lines with the platform's new line, so LF and CRLF both do.
                var all = text.ToString().Replace("\r\n", "\n");
                var headEnd = all.IndexOf("\n\n", StringComparison.Ordinal);
                if (headEnd < 0)
                    continue;
                var lengthLine = all.Substring(0, headEnd).Split('\n')
                    .FirstOrDefault(line => line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                var length = lengthLine == null ? 0 : int.Parse(lengthLine.Substring(15).Trim());
                if (all.Length - headEnd - 2 >= length)
                    return all;
            }
        }

        private static async Task Reply(NetworkStream stream, string status, string body, bool keepOpen = false)
        {
            var connection = keepOpen ? "" : "Connection: close\r\n";
            var response = $"HTTP/1.1 {status}\r\nContent-Type: text/xml\r\nContent-Length: {body.Length}\r\n{connection}\r\n{body}";
            var bytes = Encoding.ASCII.GetBytes(response);
            await stream.WriteAsync(bytes, 0, bytes.Length);
            // Ends the reply, then reads what the request still holds (a trailing new line), so that
            // closing does not reset the connection before the driver has read the reply. A camera
            // that keeps the connection open reads until the driver closes it.
            if (!keepOpen)
                stream.Socket.Shutdown(SocketShutdown.Send);
            var rest = new byte[256];
            var read = stream.ReadAsync(rest, 0, rest.Length);
            while (await Task.WhenAny(read, Task.Delay(5000)) == read && read.Result > 0)
                read = stream.ReadAsync(rest, 0, rest.Length);
        }
    }
}
