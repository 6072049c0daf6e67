/*
 * Polls BSP cameras one after another for their mode setting and returns a state for each camera
 * that answered. GetCameraMode POSTs a getxml request and turns the reply into a single digit,
 * using 5 for no reply and 4 for an unreadable reply. RequestStates drops 5 and reports 4 as mode
 * 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public class BspComplexStateDriver : IBspComplexStateDriver
    {
        readonly int _responseTimeout;

        public BspComplexStateDriver(HardwareNetworkOptions opts)
        {
            _responseTimeout = opts.ResponseTimeout;
        }

        public Task<IEnumerable<BspCameraState>> RequestStates(IEnumerable<string> cameraIps)
        {
            return Task.Run(() =>
            {
                var result = new List<BspCameraState>();
                // Cameras are queried sequentially, so each unreachable camera adds about one
                // connect timeout to the whole poll.
                foreach (var ip in cameraIps)
                {
                    var cameraMode = GetCameraMode(ip);
                    var state = new BspCameraState
                    {
                        Ip = ip
                    };
                    if (cameraMode != 5)
                    {
                        if (cameraMode == 4)
                            state.CameraMode = 0;
                        else
                            state.CameraMode = cameraMode;

                        result.Add(state);
                    }
                }
                return result.AsEnumerable();
            });
        }

        private int GetCameraMode(string ip)
        {
            var sender = new HTTPProviderBSP("http://", ip, _responseTimeout)
            {
                URL = "cgi-bin/getxml",
                Method = "POST"
            };
            sender.AddParameter("cmd", "isp");
            sender.AddParameter("func", "getxml");

            string strResult = sender.SendMessageBSP(IPAddress.Parse(ip));

            if (strResult == null)
                return 5;

            else
            {
                // "<moduledaynight>" is 16 characters, so Substring reads the single character
                // after the tag: ...<moduledaynight>2</moduledaynight>... gives 2, and a
                // multi-digit value keeps only its first digit.
                if (strResult.Contains("200 OK") && strResult.Contains("<moduledaynight>")
                    && int.TryParse(strResult.Substring(strResult.IndexOf("<moduledaynight>") + 16, 1), out var mode))
                    return mode;
                else
                    return 4;
            }
        }
    }
}
