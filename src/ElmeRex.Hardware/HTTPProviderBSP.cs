namespace ElmeRex.Hardware
{
    /// <summary>
    /// Wraps HTTPCreatorBSP and sends one request per SendMessageBSP call over a fresh connection.
    /// </summary>
    public class HTTPProviderBSP
    {
        HTTPCreatorBSP hTTPCreator;
        int _timeout;

        public HTTPProviderBSP(string defaultURL, string ip, int timeout)
        {
            hTTPCreator = new HTTPCreatorBSP(defaultURL, ip);
            _timeout = timeout;
        }

        public string URL
        {
            get
            {
                return hTTPCreator.URL;
            }
            set
            {
                hTTPCreator.URL = value;
            }
        }

        public string Method
        {
            get
            {
                return hTTPCreator.Method;
            }
            set
            {
                hTTPCreator.Method = value;
            }
        }

        public void AddParameter(string param, string value)
        {
            hTTPCreator.AddParameter(param, value);
        }

        /// <summary>
        /// Returns the raw response text, headers included, or null when the connection or an I/O
        /// step failed.
        /// </summary>
        public string SendMessageBSP(System.Net.IPAddress cameraIp)
        {
            // The sender does its whole exchange inside its constructor, so Response is ready when
            // this line returns.
            var hTTPSender = new HTTPSenderBSP(hTTPCreator.getResultURL(), hTTPCreator.GetParamBSP(), hTTPCreator.Method, cameraIp, _timeout);
            return hTTPSender.Response;
        }
    }
}
