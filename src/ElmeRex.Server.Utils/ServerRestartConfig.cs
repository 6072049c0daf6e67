/*
 * Port and command text that the restart sender and receiver must agree on.
 */
namespace ElmeRex.Server.Utils;

internal class ServerRestartConfig
{
    public static int ReceiverPort => 32411;

    public static string RestartCommand => "restart";
}
