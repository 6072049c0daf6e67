// Stand-in for Piran controllers, devices that this machine has not. On each controller address it
// is given it listens on UDP at both RemotePorts of the server's appsettings.json and answers each
// request from that address, to the LocalPort of the driver whose RemotePort the request came to:
// get_condition gives the switches and the temperature (Ht, GlH, Nt, Pow, Temp), get_net_conf the
// network settings (Ip, Gw, Msk), set_net_conf stores new ones, restart_camera and piran_system_echo
// answer OK. Each controller's state is the file controller-<ip>.json in the state folder; with
// "Answers": false the controller stays silent.
//
// Usage: PiranController <appsettings.json> <state folder> <controller ip> [<controller ip> ...]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeRex.Stubs.PiranController
{
    public class ControllerState
    {
        public bool Answers { get; set; } = true;
        public bool Heater { get; set; }
        public bool GlassHeater { get; set; }
        public bool Light { get; set; }
        public bool Power { get; set; } = true;
        public int Temperature { get; set; } = 20;
        public string Ip { get; set; }
        public string Gateway { get; set; } = "127.0.0.1";
        public string Mask { get; set; } = "255.0.0.0";
        public int CameraRestarts { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PiranController <appsettings.json> <state folder> <controller ip> [<controller ip> ...]");
                return;
            }
            var ports = Ports(args[0]);
            Directory.CreateDirectory(args[1]);
            foreach (var ip in args.Skip(2))
            {
                Serve(IPAddress.Parse(ip), ports, args[1], CancellationToken.None);
                Console.WriteLine($"Piran controller {ip}, ports {string.Join(", ", ports.Select(p => p.Item1))}, state in {StatePath(args[1], ip)}");
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public static string StatePath(string stateFolder, string ip) => Path.Combine(stateFolder, $"controller-{ip}.json");

        /// <summary>
        /// The (RemotePort, LocalPort) pairs of both Piran drivers in the server's appsettings.json.
        /// </summary>
        public static (int RemotePort, int LocalPort)[] Ports(string appsettingsPath)
        {
            var hardware = JsonDocument.Parse(File.ReadAllText(appsettingsPath)).RootElement.GetProperty("Hardware");
            return new[] { "PiranComplexDriver", "PiranComplexStateDriver" }
                .Select(driver => (hardware.GetProperty(driver).GetProperty("RemotePort").GetInt32(),
                                   hardware.GetProperty(driver).GetProperty("LocalPort").GetInt32()))
                .ToArray();
        }

        /// <summary>
        /// Binds every (remote port, local port) pair at once and serves until the token is
        /// cancelled.
        /// </summary>
        public static void Serve(IPAddress ip, (int RemotePort, int LocalPort)[] ports, string stateFolder, CancellationToken token)
        {
            foreach (var (remotePort, localPort) in ports)
            {
                var udp = new UdpClient(new IPEndPoint(ip, remotePort));
                token.Register(udp.Close);
                Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        UdpReceiveResult request;
                        try
                        {
                            request = await udp.ReceiveAsync(token);
                        }
                        catch (Exception) when (token.IsCancellationRequested)
                        {
                            return;
                        }
                        try
                        {
                            var reply = Answer(StatePath(stateFolder, ip.ToString()), ip.ToString(), Encoding.ASCII.GetString(request.Buffer));
                            if (reply != null)
                            {
                                var bytes = Encoding.ASCII.GetBytes(reply);
                                await udp.SendAsync(bytes, bytes.Length, new IPEndPoint(request.RemoteEndPoint.Address, localPort));
                            }
                        }
                        catch (Exception ex)
                        {
                            // One bad request or state file leaves the controller serving the next.
                            Console.WriteLine($"{ip}: {ex.Message}");
                        }
                    }
                });
            }
        }

        private static string Answer(string statePath, string ip, string message)
        {
            var state = DeviceState.Load(statePath, new ControllerState { Ip = ip });
            if (!state.Answers)
                return null;

            var command = message.TrimEnd('\r', '\n', '\0');
            Console.WriteLine($"{Path.GetFileName(statePath)}: {command}");
            if (command == "get_condition")
                return JsonSerializer.Serialize(new { Ht = state.Heater, GlH = state.GlassHeater, Nt = state.Light, Pow = state.Power, Temp = state.Temperature });
            if (command == "get_net_conf")
                return JsonSerializer.Serialize(new { Ip = state.Ip, Gw = state.Gateway, Msk = state.Mask });
            if (command == "piran_system_echo")
                return "OK\r\n";
            if (command == "restart_camera")
            {
                state.CameraRestarts++;
                DeviceState.Save(statePath, state);
                return "OK\r\n";
            }
            if (command.StartsWith("set_net_conf&"))
            {
                var values = command.Split('&').Skip(1).Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
                state.Ip = values["ip"];
                state.Mask = values["m"];
                state.Gateway = values["gw"];
                DeviceState.Save(statePath, state);
                return null;
            }
            return null;
        }
    }
}
