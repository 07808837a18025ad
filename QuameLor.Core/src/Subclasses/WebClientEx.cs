/*
 * WebClient that targets the one URL given at construction, sends the app's user agent, and
 * applies a per-call timeout when requests are created.
 */
using System;
using System.IO;
using System.Net;

namespace QuameLor.Core.Subclasses
{
    public class WebClientEx : WebClient
    {
        public WebClientEx(string url)
        {
            Headers.Add("User-Agent", Common.AppUserAgent);
            BaseAddress = url;
        }

        public int TimeOut { get; private set; }

        public byte[] DownloadData(int timeout = 100)
        {
            TimeOut = timeout;
            return DownloadData(BaseAddress);
        }

        public Stream OpenRead(int timeout = 100)
        {
            TimeOut = timeout;
            return OpenRead(BaseAddress);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                // The timeout is in seconds, so the default 100 becomes 100000 ms; zero or a
                // negative value keeps the request's own timeout.
                if (TimeOut > 0) request.Timeout = TimeOut * 1000;
            }
            WebRequest webRequest = Util.ApplyProxy(request);
            return request;
        }
    }
}
