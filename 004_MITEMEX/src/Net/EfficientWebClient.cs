using System;
using System.Net;

namespace MITEMEX.Net {
    /// <summary>
    /// WebClient asking for compressed responses, with an optional proxy and the user's credentials.
    /// </summary>
    public class EfficientWebClient : WebClient {
        /// <param name="proxy">proxy to use; null keeps the system proxy</param>
        /// <param name="useDefaultCredentials">send the current user's credentials</param>
        public EfficientWebClient(IWebProxy proxy, bool useDefaultCredentials) {
            if (proxy != null) Proxy = proxy;
            UseDefaultCredentials = useDefaultCredentials;
        }

        protected override WebRequest GetWebRequest(Uri address) {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest http)
                http.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
    }
}
