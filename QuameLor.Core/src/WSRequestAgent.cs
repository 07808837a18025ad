/*
 * Measures how long web service requests take by pairing a start call and an end call through each
 * request's traceparent header value. WsRequestExecuting stores the start tick count in a static
 * concurrent dictionary shared by all threads. WsResponseReceived removes that entry and logs the
 * elapsed milliseconds, so for a given request the start call must come first. Requests without
 * the header are ignored, and errors are logged rather than thrown.
 */
using QuameLor.Core.ClassExtensions;

using System;
using System.Collections.Concurrent;
using System.Net;

namespace QuameLor.Core
{
    public class WSRequestAgent
    {
        /// <summary>
        /// Keys compare case-insensitively; an entry stays until the matching response call removes
        /// it.
        /// </summary>
        private static ConcurrentDictionary<string, long> _wsRequestTimes = new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public static bool WsRequestExecuting(WebRequest request)
        {
            var result = false;
            try
            {
                var traceparenHeaderValue = request.GetTraceparentHeaderValue();
                if (traceparenHeaderValue != null)
                {
                    // TryAdd returns false if the same header value is already pending. In that
                    // case the first start time is kept and the method returns false.
                    result = _wsRequestTimes.TryAdd(traceparenHeaderValue, DateTime.UtcNow.Ticks);
                    Logging.Logger.Log("started WS request with traceparent header value: " + traceparenHeaderValue,
                        Logging.Logger.Verbosity.DEFAULT);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log("WsRequestExecuting failed: " + ex.Message, Logging.Logger.Verbosity.DEFAULT);
            }
            return result;
        }

        public static void WsResponseReceived(WebRequest request, WebResponse response = null)
        {
            // The end time is taken before the header lookup, so that lookup is not counted in the
            // duration.
            var endTicks = DateTime.UtcNow.Ticks;
            try
            {
                var traceparenHeaderValue = request.GetTraceparentHeaderValue();
                if (traceparenHeaderValue != null)
                {
                    if (_wsRequestTimes.TryRemove(traceparenHeaderValue, out var startTicks))
                    {
                        // A tick is 100 ns, so dividing by 10000 gives milliseconds; for example,
                        // 25,000,000 ticks becomes 2500 ms.
                        Logging.Logger.Log(string.Format("WS request traceparent header value: {0} duration: {1} ms",
                            traceparenHeaderValue, (endTicks - startTicks) / 10000), Logging.Logger.Verbosity.DEFAULT);
                    }
                    else
                    {
                        Logging.Logger.Log("end of WS request with start unknown for traceparent header value: " + traceparenHeaderValue
                            + " known starts: ", Logging.Logger.Verbosity.DEFAULT);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log("WsRequestExecuting failed: " + ex.Message, Logging.Logger.Verbosity.DEFAULT);
            }
        }
    }
}
