/*
 * Performs one raw HTTP/1.1 exchange with a camera on TCP port 80 and keeps the reply text in
 * Response. The constructor does all the work: "GET", matched exactly and case-sensitively, puts
 * the parameters in the request line, and any other method sends them as a POST body. Both paths
 * connect with a bounded wait and write an ASCII request. They read until the peer closes, the
 * buffer fills or the receive timeout hits, and close the socket in a finally block. Response is
 * null when no connection was made or nothing arrived.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ElmeRex.Hardware
{
    public class HTTPSenderBSP
    {
        /// <summary>
        /// Created anew by each send and closed in its finally block; no connection outlives the
        /// constructor.
        /// </summary>
        TcpClient _client;

        string _response;

        public string Response
        {
            get { return _response; }
        }

        public HTTPSenderBSP(string URL, string param, string method, IPAddress cameraIP, int timeout)
        {
            if (method == "GET")             
                SendGet(URL, param, cameraIP, timeout);             
            else             
                SendPost(URL, param, cameraIP, timeout);                    
        }

        private void SendGet(string URL, string param, IPAddress cameraIp, int timeout)
        {
            byte[] buffer = null;
            int pos = 0;

            try
            {
                _client = new TcpClient();
                _client.SendTimeout = timeout;
                _client.ReceiveTimeout = timeout;
                // BeginConnect plus WaitOne caps the connect wait at timeout milliseconds; a
                // connect not finished by then leaves Connected false.
                _client.BeginConnect(cameraIp, 80, null, null).AsyncWaitHandle.WaitOne(timeout);

                if (!_client.Connected)
                    throw new SocketException();

                var sb = new StringBuilder();
                sb.AppendLine("GET " + URL + param + " HTTP/1.1");
                sb.AppendLine("Host: " + cameraIp.ToString());
                sb.AppendLine("Connection: Keep-Alive");
                sb.AppendLine();

                byte[] sendBytes = Encoding.ASCII.GetBytes(sb.ToString());
                NetworkStream stream = _client.GetStream();
                stream.Write(sendBytes, 0, sendBytes.Length);
                // The reply is capped at ReceiveBufferSize bytes: once pos reaches buffer.Length,
                // Read is asked for zero bytes, returns 0 and the loop ends.
                buffer = new byte[_client.ReceiveBufferSize];

                using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                {
                    int readBytes;
                    do
                    {
                        // Read returning 0 means the camera closed the connection, which is the
                        // normal end of the loop.
                        readBytes = reader.Read(buffer, pos, buffer.Length - pos);
                        pos += readBytes;
                    }
                    while (readBytes > 0);
                }

                _response = Encoding.ASCII.GetString(buffer, 0, pos);
            }
            catch (SocketException)
            {
                // Raised by the failed-connect check above or by a socket call; either way the
                // caller sees null.
                _response = null;
            }
            catch (IOException)
            {
                // A camera that keeps the connection open ends the read by the receive timeout.
                _response = pos > 0 ? Encoding.ASCII.GetString(buffer, 0, pos) : null;
            }
            finally
            {
                _client.Close();
            }
        }

        private void SendPost(string URL, string param, IPAddress cameraIp, int timeout)
        {
            byte[] buffer = null;
            int pos = 0;

            try
            {
                _client = new TcpClient();
                _client.SendTimeout = timeout;
                _client.ReceiveTimeout = timeout;
                _client.BeginConnect(cameraIp, 80, null, null).AsyncWaitHandle.WaitOne(timeout);

                if (!_client.Connected)
                    throw new SocketException();

                var sb = new StringBuilder();
                sb.AppendLine("POST " + URL + " HTTP/1.1");
                sb.AppendLine("Host: " + cameraIp.ToString());
                // Content-Length is param.Length, e.g. 20 for cmd=isp;func=getxml;.
                sb.AppendLine("Content-Length: " + param.Length.ToString());
                sb.AppendLine();
                sb.AppendLine(param);

                byte[] sendBytes = Encoding.ASCII.GetBytes(sb.ToString());
                NetworkStream stream = _client.GetStream();
                stream.Write(sendBytes, 0, sendBytes.Length);
                buffer = new byte[_client.ReceiveBufferSize];

                using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                {
                    int readBytes;
                    do
                    {
                        readBytes = reader.Read(buffer, pos, buffer.Length - pos);
                        pos += readBytes;
                    }
                    while (readBytes > 0);
                }
                _response = Encoding.ASCII.GetString(buffer, 0, pos);
            }
            catch (SocketException)
            {
                _response = null;
            }
            catch (IOException)
            {
                // A camera that keeps the connection open ends the read by the receive timeout.
                _response = pos > 0 ? Encoding.ASCII.GetString(buffer, 0, pos) : null;
            }
            finally
            {
                _client.Close();
            }
        }
    }
}
