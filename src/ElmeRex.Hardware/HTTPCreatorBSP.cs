/*
 * Holds the parts of one camera request: base address, path, method and parameters. It renders the
 * URL and the parameter string that HTTPSenderBSP sends.
 */
using System.Collections.Generic;

namespace ElmeRex.Hardware
{
    public class HTTPCreatorBSP
    {
        string _defaultURL = string.Empty;
        string _url = string.Empty;
        string _method = string.Empty;

        Dictionary<string, string> _param = new Dictionary<string, string>();

        public HTTPCreatorBSP(string defaultUrl, string ip)
        {
            _defaultURL = defaultUrl + ip + "/";
        }

        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                // Setting the path starts a fresh parameter set, so set URL first and add
                // parameters after.
                _param = new Dictionary<string, string>();
                _url = value;
            }
        }

        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        public void AddParameter(string param, string value)
        {
            // Dictionary.Add: adding the same name twice throws ArgumentException.
            _param.Add(param, value);
        }

        private string GenerateParamBSP()
        {
            string strRes = "";
            foreach (var item in _param)
            {
                // Each pair becomes name=value; with a trailing semicolon, so cmd=isp gives
                // "cmd=isp;", and no parameters give an empty string.
                strRes += item.Key + "=" + item.Value + ";";
            }
            return strRes;
        }

        public string GetParamBSP()
        {
            return GenerateParamBSP();
        }

        public string GetResultURL()
        {
            return _defaultURL + URL;
        }
    }
}
