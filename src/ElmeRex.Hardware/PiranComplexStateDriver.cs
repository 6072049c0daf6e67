/*
 * Polls many Piran controllers in one batch over UDP. RequestStates switches the shared receiver
 * into buffering mode, sends get_condition to every address and waits the full timeout. It then
 * turns every buffered datagram into a PiranControllerState.
 */
using Newtonsoft.Json;
using ElmeRex.Hardware.Udp;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    /// <summary>
    /// JSON state report; RequestStates maps Ht, GlH, Nt, Pow and Temp onto heater, glass heater,
    /// light, power supply and temperature.
    /// </summary>
    class ControllerStateDto
    {
        public bool Ht { get; set; }
        public bool GlH { get; set; }
        public bool Nt { get; set; }
        public bool Pow { get; set; }
        public int Temp { get; set; }
    }

    public class PiranComplexStateDriver : IPiranComplexStateDriver
    {
        readonly int _responseTimeout;
        readonly int _remotePort;

        static object receiverLock = new object();
        static UdpReceiver udpReceiver;
        /// <summary>
        /// Static and shared by all instances: only one batch runs at a time, because the receiver
        /// has a single buffer.
        /// </summary>
        static SemaphoreSlim requestLock = new SemaphoreSlim(1, 1);

        public PiranComplexStateDriver(PiranComplexStateDriverOptions opts, HardwareNetworkOptions networkOptions)
        {
            _responseTimeout = networkOptions.ResponseTimeout;
            _remotePort = opts.RemotePort;
            lock (receiverLock)
            {
                if (udpReceiver == null)
                    udpReceiver = new UdpReceiver(opts.LocalPort);
            }
        }

        public async Task<IEnumerable<PiranControllerState>> RequestStates(IEnumerable<string> controllerIps)
        {
            await requestLock.WaitAsync();
            try
            {
                udpReceiver.StartBuffering();
                var sender = new UdpSender();

                foreach (var ip in controllerIps)
                    await sender.Send(ip, _remotePort, ControllerMessages.GetState);

                // A fixed wait that does not end early when all controllers have answered; replies
                // arriving later miss the batch.
                await Task.Delay(_responseTimeout);

                // Only controllers that replied in time appear, one entry per datagram received.
                // The projection is lazy: JSON parsing happens when the caller enumerates the
                // copied list, after the lock is released.
                return udpReceiver.StopBuffering()
                    .Select(response => new
                    {
                        Ip = response.Ip,
                        State = JsonConvert.DeserializeObject<ControllerStateDto>(response.Message)
                    })
                    .Select(response => new PiranControllerState
                    {
                        ControllerIp = response.Ip,
                        IsGlassHeaterSwitchOn = response.State.GlH,
                        IsHeaterSwitchOn = response.State.Ht,
                        IsLightSwitchOn = response.State.Nt,
                        IsPowerSuplySwitchOn = response.State.Pow,
                        Temperature = response.State.Temp
                    });

            }
            finally
            {
                requestLock.Release();
            }
        }
    }
}
