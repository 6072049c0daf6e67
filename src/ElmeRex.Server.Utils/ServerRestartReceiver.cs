/*
 * Listens in a background task on a loopback TCP port and, when a connection's text equals the
 * restart command, runs the callback registered through OnRestartRequest. The constructor starts
 * listening at once, and each connection is read once and then closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeRex.Server.Utils;

public class ServerRestartReceiver
{
    private readonly TcpListener _tcpListener;
    private CancellationTokenSource _cancellationTokenSource;
    private Action _onRestartCallback;
    private Task _listenTask;

    public ServerRestartReceiver()
    {
        _tcpListener = new TcpListener(IPAddress.Loopback, ServerRestartConfig.ReceiverPort);
        
        StartListen();
    }
    
    public void StartListen()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;
        
        _listenTask = Task.Run(async () =>
        {
            _tcpListener.Start();

            while (true)
            {
                if (token.IsCancellationRequested)
                    break;

                var client = await _tcpListener.AcceptTcpClientAsync();
                // A single read of at most 512 bytes, so text split across reads won't match.
                var buffer = new byte[512];

                await client.GetStream().ReadAsync(buffer, 0, buffer.Length);
                
                client.Close();

                // Unfilled buffer bytes stay zero, so trimming NUL leaves only the sent text, e.g.
                // "restart".
                OnMessage(Encoding.UTF8.GetString(buffer)
                    .Trim('\0'));
            }
        }, token);
    }

    public void OnRestartRequest(Action action) => _onRestartCallback = action;

    private void OnMessage(string msg)
    {
        if (msg == ServerRestartConfig.RestartCommand)
        {
            // With no callback registered, a matching message is ignored.
            _onRestartCallback?.Invoke();
        }
    }
}
