/*
 * Runs request-reply UDP exchanges with Piran controllers. Each exchange registers a reply waiter
 * on the process-wide UdpReceiver, sends a text command from a fresh UdpSender, then awaits the
 * reply or the timeout. ProtectExchange lets only one exchange per controller IP run at a time,
 * because the receiver keeps one waiter per IP. A timeout shows up as a response whose Message is
 * null.
 */
using Newtonsoft.Json;
using ElmeRex.Hardware.Udp;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public class PiranComplexDriver : IPiranComplexDriver
    {
        readonly int _remotePort;
        readonly int _controllerResponseTimeout;

        /// <summary>
        /// Static: created by the first instance, so later instances' LocalPort is ignored; shared
        /// by every instance of this class.
        /// </summary>
        static UdpReceiver udpReceiver;
        static object receiverLock = new object();
        /// <summary>
        /// One single-slot semaphore per controller IP, created on first use and kept for the life
        /// of the process.
        /// </summary>
        static ConcurrentDictionary<string, SemaphoreSlim> controllerLocks = new ConcurrentDictionary<string, SemaphoreSlim>();

        public PiranComplexDriver(PiranComplexDriverOptions opts, HardwareNetworkOptions networkOptions)
        {
            _remotePort = opts.RemotePort;
            _controllerResponseTimeout = networkOptions.ResponseTimeout;
            lock (receiverLock)
            {
                if (udpReceiver == null)
                    udpReceiver = new UdpReceiver(opts.LocalPort);
            }
        }

        public async Task<bool> ReloadCameraAsync(string ip)
        {
            UdpResponse response = null;
            await ProtectExchange(async () =>
            {
                var sender = new UdpSender();
                // The waiter is registered before sending, so a fast reply cannot arrive before
                // anything is waiting for it.
                var waitResponseTask = udpReceiver.WaitResponse(ip, _controllerResponseTimeout);

                await sender.Send(ip, _remotePort, ControllerMessages.RestartCamera);
                response = await waitResponseTask;
            }, ip);
            // Exact match with "OK\r\n": the receiver trims only NUL bytes, so the line ending
            // must come back too; a timeout leaves Message null and gives false.
            return response.Message == ControllerMessages.OK;
        }

        public async Task<bool> SetControllerConfigAsync(string ip, string newIp, string subnetMask, string gateway)
        {
            await ProtectExchange(async () =>
            {
                var sender = new UdpSender();
                await sender.Send(ip, _remotePort, ControllerMessages.SetNetConfig(newIp, subnetMask, gateway));

            }, ip);
            // No reply is awaited, so true means only that the datagram was sent.
            return true;
        }

        public async Task<bool> EchoAsync(string ip)
        {
            UdpResponse response = null;
            await ProtectExchange(async () =>
            {
                var sender = new UdpSender();
                var waitResponseTask = udpReceiver.WaitResponse(ip, _controllerResponseTimeout);

                await sender.Send(ip, _remotePort, ControllerMessages.Echo);
                response = await waitResponseTask;
            }, ip);
            return response.Message == ControllerMessages.OK;
        }

        public async Task<NetworkParameters> GetControllerConfigAsync(string ip)
        {
            UdpResponse response = null;
            await ProtectExchange(async () =>
            {
                var sender = new UdpSender();
                var waitResponseTask = udpReceiver.WaitResponse(ip, _controllerResponseTimeout);

                await sender.Send(ip, _remotePort, ControllerMessages.GetNetConfig);
                response = await waitResponseTask;
            }, ip);

            // Null after a timeout; an empty reply is treated the same.
            if (string.IsNullOrEmpty(response.Message))
                return null;

            // Expects a JSON object with Ip, Gw and Msk members.
            var dto = JsonConvert.DeserializeObject<ControllerNetConfigDto>(response.Message);
            return new NetworkParameters
            {
                Gateway = dto.Gw,
                Ip = dto.Ip,
                SubnetMask = dto.Msk
            };
        }

        async Task ProtectExchange(Func<Task> exchange, string ip)
        {
            var semaphore = controllerLocks.GetOrAdd(ip, new SemaphoreSlim(1, 1));
            await semaphore.WaitAsync();

            try
            {
                await exchange();
            }
            finally
            {
                // Released in finally, so an exchange that throws does not lock the controller
                // out.
                semaphore.Release();
            }
        }

        class ControllerNetConfigDto
        {
            public string Ip { get; set; }
            public string Gw { get; set; }
            public string Msk { get; set; }
        }
    }
}
