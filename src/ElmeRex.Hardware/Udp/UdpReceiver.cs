/*
 * Listens on one UDP port and routes each incoming datagram by sender IP in one of two modes.
 * Normally a reply completes the waiter that WaitResponse registered for that IP. In buffering
 * mode, between StartBuffering and StopBuffering, every datagram is collected instead. The
 * listener loop starts in the constructor and runs on the thread pool.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace ElmeRex.Hardware.Udp
{
    public class UdpResponse
    {
        public UdpResponse()
        {
        }

        /// <summary>
        /// Copy constructor used when handing out the buffer, so callers get their own objects.
        /// </summary>
        public UdpResponse(UdpResponse response)
        {
            Ip = response.Ip;
            Message = response.Message;
        }

        public UdpResponse(string ip, string message)
        {
            Ip = ip;
            Message = message;
        }

        public string Ip { get; set; }

        public string Message { get; set; }
    }

    class UdpReceiver
    {                
        UdpClient _udpClient;
        /// <summary>
        /// Cancelling it closes the UDP socket through the callback registered in RunListening.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// At most one waiter per IP; concurrent waits on the same IP share it.
        /// </summary>
        readonly ConcurrentDictionary<string, ResponseAwaiter> _responseAwaiters;
        bool _isBufferingMode;
        readonly IList<UdpResponse> _responsesBuffer;

        public UdpReceiver(int port)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _udpClient = new UdpClient(port);
            _responseAwaiters = new ConcurrentDictionary<string, ResponseAwaiter>();
            _responsesBuffer = new List<UdpResponse>();
            // Binds the port and starts the listener; the returned task is not kept, and the loop
            // runs until the token is cancelled.
            RunListening();
        }

        public async Task<UdpResponse> WaitResponse(string ip, int ms)
        {
            // GetOrAdd makes a caller that waits on an IP already being waited on share the same
            // awaiter and reply.
            var responseAwaiter = _responseAwaiters.GetOrAdd(ip, new ResponseAwaiter());
            await Task.WhenAny(Task.Delay(ms), responseAwaiter.Awaiter);
            // Removed after a timeout too, so a late reply finds no waiter and is dropped.
            _responseAwaiters.TryRemove(ip, out _);

            // Completed means a reply came in; a timeout returns a response with Ip set and
            // Message null.
            if (responseAwaiter.Awaiter.IsCompleted)
            {
                // This lock pairs with the one in ReceiveMessage, which writes Message before
                // starting the task.
                lock (responseAwaiter)
                {
                    return new UdpResponse
                    {
                        Ip = ip,
                        Message = responseAwaiter.Message
                    };
                }
            }

            return new UdpResponse
            {
                Ip = ip
            };
        }

        public void StartBuffering()
        {
            // The buffer is a plain List filled from the listener thread, so each use locks it.
            lock (_responsesBuffer)
                _responsesBuffer.Clear();
            _isBufferingMode = true;
        }

        public IEnumerable<UdpResponse> StopBuffering()
        {
            // Cleared before copying, so datagrams arriving from now on take the waiter path
            // instead.
            _isBufferingMode = false;

            lock (_responsesBuffer)
                return _responsesBuffer.Select(item => new UdpResponse(item)).ToList();
        }

        Task RunListening()
        {
            var ct = _cancellationTokenSource.Token;
            ct.Register(() => _udpClient.Close());

            return Task.Run(async () =>
            {
                while (true)
                {
                    if (ct.IsCancellationRequested)
                        break;

                    var receiveResult = await _udpClient.ReceiveAsync();
                    if (receiveResult.Buffer == null || receiveResult.Buffer.Length == 0)
                        continue;

                    // Only NUL padding is trimmed; a trailing CRLF stays in the message.
                    var message = Encoding.ASCII.GetString(receiveResult.Buffer).Trim('\0');
                    if (_isBufferingMode)
                        BufferMessage(receiveResult.RemoteEndPoint.Address.ToString(), message);
                    else
                        ReceiveMessage(receiveResult.RemoteEndPoint.Address.ToString(), message);
                }

            }, ct);
        }

        void ReceiveMessage(string ip, string message)
        {
            // A datagram from an IP with no registered waiter is dropped.
            if (_responseAwaiters.TryGetValue(ip, out ResponseAwaiter responseAwaiter) && responseAwaiter.Awaiter.Status == TaskStatus.Created)
                lock (responseAwaiter)
                {
                    responseAwaiter.Message = message;
                    // Running the no-op task marks the waiter complete. Only a waiter not yet
                    // started takes a reply, so Start is never called twice.
                    responseAwaiter.Awaiter.Start();
                }
        }

        void BufferMessage(string ip, string message)
        {
            lock (_responsesBuffer)
                _responsesBuffer.Add(new UdpResponse(ip, message));
        }
    }

    class ResponseAwaiter
    {
        public ResponseAwaiter()
        {
            // An unstarted no-op task: its Status stays Created until a reply calls Start, and
            // awaiting it completes once that run finishes.
            Awaiter = new Task(() => { });
        }

        public ResponseAwaiter(Task awaiter)
        {
            Awaiter = awaiter;
        }

        public Task Awaiter { get; set; }

        public string Message { get; set; }
    }
}
