/*
 * Collects request parts in an HTTPCreatorBSP and, on SendMessageBSP, hands them to a new
 * HTTPSenderBSP, returning its reply text.
 */
namespace ElmeRex.Hardware
{
    public class HTTPProviderBSP
    {
        HTTPCreatorBSP _httpCreator;
        int _timeout;

        public HTTPProviderBSP(string defaultURL, string ip, int timeout)
        {
            _httpCreator = new HTTPCreatorBSP(defaultURL, ip);
            _timeout = timeout;
        }

        public string URL
        {
            get
            {
                return _httpCreator.URL;
            }
            set
            {
                _httpCreator.URL = value;
            }
        }

        public string Method
        {
            get
            {
                return _httpCreator.Method;
            }
            set
            {
                _httpCreator.Method = value;
            }
        }

        public void AddParameter(string param, string value)
        {
            _httpCreator.AddParameter(param, value);
        }

        public string SendMessageBSP(System.Net.IPAddress cameraIp)
        {
            // The whole exchange runs synchronously inside the HTTPSenderBSP constructor. cameraIp
            // picks the socket endpoint and Host header, while the URL text uses the ip given to
            // this constructor. Null means failure.
            return new HTTPSenderBSP(_httpCreator.GetResultURL(), _httpCreator.GetParamBSP(), _httpCreator.Method, cameraIp, _timeout).Response;
        }
    }
}
