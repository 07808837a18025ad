using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using QuameLor.Core.Logging;

namespace QuameLor.Core.WinInet
{
    /// <summary>
    /// HTTP through the Windows Internet API (wininet.dll), which answers Basic, NTLM and
    /// Negotiate challenges itself with the given or the logged-on user's credentials and uses the
    /// system proxy.
    /// </summary>
    public static class WinINET
    {
        private const int INTERNET_OPEN_TYPE_PRECONFIG = 0;
        private const int INTERNET_SERVICE_HTTP = 3;
        private const uint INTERNET_FLAG_RELOAD = 0x80000000;
        private const uint INTERNET_FLAG_NO_CACHE_WRITE = 0x04000000;
        private const uint INTERNET_FLAG_KEEP_CONNECTION = 0x00400000;
        private const uint INTERNET_FLAG_SECURE = 0x00800000;
        private const int HTTP_QUERY_STATUS_CODE = 19;
        private const int HTTP_QUERY_STATUS_TEXT = 20;
        private const int HTTP_QUERY_RAW_HEADERS_CRLF = 22;
        private const int HTTP_QUERY_FLAG_NUMBER = 0x20000000;

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr InternetOpen(string lpszAgent, int dwAccessType, string lpszProxy, string lpszProxyBypass, int dwFlags);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr InternetConnect(IntPtr hInternet, string lpszServerName, short nServerPort, string lpszUserName, string lpszPassword, int dwService, int dwFlags, IntPtr dwContext);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr HttpOpenRequest(IntPtr hConnect, string lpszVerb, string lpszObjectName, string lpszVersion, string lpszReferrer, string[] lplpszAcceptTypes, uint dwFlags, IntPtr dwContext);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool HttpSendRequest(IntPtr hRequest, string lpszHeaders, int dwHeadersLength, byte[] lpOptional, int dwOptionalLength);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool HttpQueryInfo(IntPtr hRequest, int dwInfoLevel, ref int lpBuffer, ref int lpdwBufferLength, IntPtr lpdwIndex);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool HttpQueryInfo(IntPtr hRequest, int dwInfoLevel, StringBuilder lpBuffer, ref int lpdwBufferLength, IntPtr lpdwIndex);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetReadFile(IntPtr hFile, byte[] lpBuffer, int dwNumberOfBytesToRead, out int lpdwNumberOfBytesRead);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetCloseHandle(IntPtr hInternet);

        /// <summary>
        /// Sends one request and reads the whole reply. Returns null and sets error when the
        /// request cannot be sent; an HTTP error status is a reply like any other.
        /// </summary>
        public static WinINETResponse Request(string method, string url, byte[] data, string headers, string user, string pass, out string error)
        {
            error = null;
            IntPtr hInternet = IntPtr.Zero, hConnect = IntPtr.Zero, hRequest = IntPtr.Zero;
            try
            {
                Uri uri = new Uri(url);
                bool secure = uri.Scheme == Uri.UriSchemeHttps;

                hInternet = InternetOpen(Common.AppUserAgent, INTERNET_OPEN_TYPE_PRECONFIG, null, null, 0);
                if (hInternet == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                hConnect = InternetConnect(hInternet, uri.Host, (short)uri.Port, string.IsNullOrEmpty(user) ? null : user, string.IsNullOrEmpty(user) ? null : pass, INTERNET_SERVICE_HTTP, 0, IntPtr.Zero);
                if (hConnect == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                uint flags = INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE | INTERNET_FLAG_KEEP_CONNECTION | (secure ? INTERNET_FLAG_SECURE : 0);
                hRequest = HttpOpenRequest(hConnect, method, uri.PathAndQuery, null, null, null, flags, IntPtr.Zero);
                if (hRequest == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                if (!HttpSendRequest(hRequest, headers, headers == null ? 0 : headers.Length, data, data == null ? 0 : data.Length))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                int code = 0;
                int size = sizeof(int);
                if (!HttpQueryInfo(hRequest, HTTP_QUERY_STATUS_CODE | HTTP_QUERY_FLAG_NUMBER, ref code, ref size, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                string statusText = QueryString(hRequest, HTTP_QUERY_STATUS_TEXT);
                string rawHeaders = QueryString(hRequest, HTTP_QUERY_RAW_HEADERS_CRLF);

                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] buffer = new byte[8192];
                    int read;
                    while (InternetReadFile(hRequest, buffer, buffer.Length, out read) && read > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return new WinINETResponse(uri, new HttpStatus(code, statusText), rawHeaders, ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log("WinINET " + method + " " + url + ": " + ex.Message, Logger.Verbosity.DEFAULT);
                error = ex.Message;
                return null;
            }
            finally
            {
                if (hRequest != IntPtr.Zero) InternetCloseHandle(hRequest);
                if (hConnect != IntPtr.Zero) InternetCloseHandle(hConnect);
                if (hInternet != IntPtr.Zero) InternetCloseHandle(hInternet);
            }
        }

        private static string QueryString(IntPtr hRequest, int infoLevel)
        {
            int size = 1024;
            StringBuilder sb = new StringBuilder(size);
            if (!HttpQueryInfo(hRequest, infoLevel, sb, ref size, IntPtr.Zero))
            {
                // size now holds the bytes needed (UTF-16).
                sb = new StringBuilder(size / 2 + 1);
                if (!HttpQueryInfo(hRequest, infoLevel, sb, ref size, IntPtr.Zero))
                    return null;
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A reply read in full by WinINET: the status, the raw header block ("Name: value" lines
    /// after the status line, CRLF-separated) and the body.
    /// </summary>
    public class WinINETResponse : WebResponse
    {
        private readonly Uri mUri;
        private readonly WebHeaderCollection mHeaders = new WebHeaderCollection();

        public WinINETResponse(Uri uri, HttpStatus status, string responseHeaders, byte[] responseData)
        {
            mUri = uri;
            Status = status;
            ResponseHeaders = responseHeaders;
            ResponseData = responseData ?? new byte[0];

            if (!string.IsNullOrEmpty(responseHeaders))
            {
                foreach (string line in responseHeaders.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        mHeaders.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
        }

        public HttpStatus Status { get; }

        public string ResponseHeaders { get; }

        public byte[] ResponseData { get; }

        /// <summary>
        /// The value of the named header, null when the reply has none.
        /// </summary>
        public string GetResponseHeader(string name)
        {
            return mHeaders[name];
        }

        public override WebHeaderCollection Headers => mHeaders;

        public override long ContentLength => ResponseData.Length;

        public override Uri ResponseUri => mUri;

        public override Stream GetResponseStream()
        {
            return new MemoryStream(ResponseData, false);
        }
    }
}
