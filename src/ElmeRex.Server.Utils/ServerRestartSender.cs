/*
 * Connects to the receiver's loopback port, sends the restart command once as UTF-8, then closes
 * the connection.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ElmeRex.Server.Utils;

public class ServerRestartSender
{
    private TcpClient _tcpClient;

    public async Task RestartServer()
    {
        try
        {
            _tcpClient = new TcpClient();

            await _tcpClient.ConnectAsync(IPAddress.Loopback, ServerRestartConfig.ReceiverPort);

            _tcpClient.Client.Send(Encoding.UTF8.GetBytes(ServerRestartConfig.RestartCommand));
        }
        finally
        {
            // Also runs when connecting or sending throws.
            _tcpClient.Close();
        }
    }
}
