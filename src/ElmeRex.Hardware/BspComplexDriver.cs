/*
 * Sends single HTTP commands to BSP cameras and reduces each reply to success or failure. Every
 * command builds an HTTPProviderBSP, sets the path before adding parameters, then sends
 * synchronously. Each Async method runs its synchronous twin on the thread pool. A reply counts as
 * success when it is empty or contains "200 OK". A null reply, meaning no connection or no data
 * before the timeout, is failure.
 */
using System.Net;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public class BspComplexDriver : IBspComplexDriver
    {
        /// <summary>
        /// Milliseconds; bounds the connect wait and each socket send and receive of every request
        /// this driver makes.
        /// </summary>
        readonly int _responseTimeout;

        public BspComplexDriver(HardwareNetworkOptions opts)
        {
            _responseTimeout = opts.ResponseTimeout;
        }

        public bool ReloadCamera(string cameraIP)
        {
            var sender = new HTTPProviderBSP("http://", cameraIP, _responseTimeout)
            {
                URL = "cgi-bin/senddata.cgi?",
                Method = "GET"
            };
            sender.AddParameter("cmd", "RebootDevice");
           
            // cameraIP must be a literal IP address: IPAddress.Parse throws otherwise, and the
            // exception reaches the caller, or faults the task of the Async wrapper.
            var strResult = sender.SendMessageBSP(IPAddress.Parse(cameraIP));
            if (strResult == null)
                return false;

            // An empty string means the camera closed the connection without sending anything,
            // which is counted as success here.
            if (strResult.Contains("200 OK") || strResult == "")            
                return true;
            else           
                return false;
        }

        public Task<bool> ReloadCameraAsync(string ip)
        {
            // Task.Run only moves the blocking socket work off the caller's thread; it adds no
            // timeout beyond _responseTimeout.
            return Task.Run(() => ReloadCamera(ip));
        }

        public bool ActivateScreenWiper(string cameraIP)
        {
            var sender = new HTTPProviderBSP("http://", cameraIP, _responseTimeout)
            {
                URL = "cgi-bin/senddata.cgi?",
                Method = "GET"
            };
            sender.AddParameter("cmd", "ptz");
            sender.AddParameter("func", "AD");
            sender.AddParameter("value1", "SA");
            sender.AddParameter("value2", "WIPER");

            var strResult = sender.SendMessageBSP(IPAddress.Parse(cameraIP));
            if (strResult == null)
                return false;

            if (strResult.Contains("200 OK") || strResult == "")
                return true;
            else
                return false;

        }

        public Task<bool> ActivateScreenWiperAsync(string ip)
        {
            return Task.Run(() => ActivateScreenWiper(ip));
        }

        public bool SwitchLight(string cameraIP, bool light)
        {
            var sender = new HTTPProviderBSP("http://", cameraIP, _responseTimeout);
            sender.URL = "cgi-bin/senddata.cgi?";
            sender.Method = "GET";
            sender.AddParameter("cmd", "ptz");
            sender.AddParameter("func", "AD");
            // True sends value1=SA and false sends value1=CA; the other parameters match
            // ActivateScreenWiper except value2=LIGHT.
            if (light)
                sender.AddParameter("value1", "SA");
            else
                sender.AddParameter("value1", "CA");
            sender.AddParameter("value2", "LIGHT");

            var strResult = sender.SendMessageBSP(IPAddress.Parse(cameraIP));
            if (strResult == null)
                return false;

            if (strResult.Contains("200 OK") || strResult == "")
                return true;
            else
                return false;
        }

        public Task<bool> SwitchLightAsync(string ip, bool light)
        {
            return Task.Run(() => SwitchLight(ip, light));
        }

        public bool SetCameraMode(string cameraIP, int modeId)
        {
            var sender = new HTTPProviderBSP("http://", cameraIP, _responseTimeout)
            {
                URL = "cgi-bin/senddata.cgi?",
                Method = "GET"
            };
            sender.AddParameter("cmd", "isp");
            sender.AddParameter("func", "DN");
            // modeId is sent as its decimal text, e.g. 2 gives value1=2, with no range check.
            sender.AddParameter("value1", modeId.ToString());
           
            var strResult = sender.SendMessageBSP(IPAddress.Parse(cameraIP));
            if (strResult == null)
                return false;

            if (strResult.Contains("200 OK") || strResult == "")
                return true;
            else
                return false;
        }

        public Task<bool> SetCameraModeAsync(string ip, int mode)
        {
            return Task.Run(() => SetCameraMode(ip, mode));
        }
    }
}
