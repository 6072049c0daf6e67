namespace ElmeRex.Hardware.Udp
{
    /// <summary>
    /// ASCII commands, each ending in CRLF.
    /// </summary>
    static class ControllerMessages
    {
        public static string GetState => "get_condition\r\n";

        public static string RestartCamera => "restart_camera\r\n";

        public static string OK => "OK\r\n";

        public static string GetNetConfig => "get_net_conf\r\n";

        public static string Echo => "piran_system_echo\r\n";

        public static string SetNetConfig(string ip, string netMask, string gateway)
        {
            // Values are inserted unescaped, so '&' inside a value would break the field layout.
            return $"set_net_conf&ip={ip}&m={netMask}&gw={gateway}\r\n";
        }
    }
}
