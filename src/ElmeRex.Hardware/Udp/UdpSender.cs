/*
 * Sends one ASCII datagram per call from a client with no fixed local port; replies are read by
 * UdpReceiver on its own port.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ElmeRex.Hardware.Udp
{
    class UdpSender
    {
        readonly UdpClient _udpClient;

        public UdpSender()
        {
            _udpClient = new UdpClient();
        }

        public async Task Send(string ip, int port, string message)
        {
            byte[] sendBytes = Encoding.ASCII.GetBytes(message);
            // ip must be a literal address; IPAddress.Parse throws on anything else.
            var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
            await _udpClient.SendAsync(sendBytes, sendBytes.Length, endPoint);
        }
    }
}
