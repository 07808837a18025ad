/*
 * Runs second-factor login steps against an ISDS authentication endpoint over HTTP: asking for an
 * SMS code, sending an SMS code or a token, and a mobile-key (MEP) flow that polls a state URL.
 * Each public method is static and returns a bool, with a user-facing message from ISDSResources
 * in an out parameter. The service reports its outcome through a 302 status, Set-Cookie headers,
 * and codes in the Location header, which GetISDSErrorDescription turns into messages. The MEP
 * flow posts once, reads the cookies and state-update URL from the redirect, and polls through
 * GetStatusAndWait until a final status arrives. After approval it posts again with those cookies
 * to get the session cookies. No state is kept between calls, and each method pairs Logger.Indent
 * with an Unindent in its finally block.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using QuameLor.Core.CustomUrlScheme;
using QuameLor.Core.ISDS.AdvancedAuthentication.MEP;
using QuameLor.Core.ISDS.Resources;
using QuameLor.Core.Logging;
using Newtonsoft.Json;

namespace QuameLor.Core.ISDS.AdvancedAuthentication
{
    /// <summary>
    /// Holds no instance state; the constructor is empty and every operation is a static method.
    /// </summary>
    public class ISDSAdvancedAuthenticator
    {
        public ISDSAdvancedAuthenticator()
        {
        }

        /// <summary>
        /// Returns true only when the service answers with a Location header whose first value is
        /// "auth-loc-ok". In every other case it returns false with a message in error.
        /// </summary>
        public static bool RequestSMSCode(string authUrl, string username, string password, out string error)
        {
            Logger.Log("Request SMS code for " + username + "...");
            Logger.Indent();

            try
            {
                // Posts the same fixed form body as the OTP-sending methods, with the user's
                // credentials. The HTTP status code is only logged here and never decides the
                // result.
                HttpWebResponse response = (HttpWebResponse)CUS.Post(authUrl, Encoding.UTF8.GetBytes("cUrl=NONE&req=json"), null, null, username, password);

                if (response == null)
                {
                    Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);

                    error = ISDSResources.Error_Auth_SMSEmptyResponse;
                    return false;
                }

                Logger.Log("Response code: " + response.StatusCode, Logger.Verbosity.DEFAULT);

                // GetValues returns null when the header is absent, so the null check and the
                // empty check below both lead to the general error built from the status line.
                string[] locationValues = response.Headers.GetValues("Location");

                if (locationValues == null || locationValues.Length == 0)
                {
                    error = string.Format(ISDSResources.Error_Auth_SMSRequestError_General, response.StatusCode + ": " + response.StatusDescription);
                    return false;
                }

                Logger.Log("Location: " + locationValues[0], Logger.Verbosity.DEFAULT);

                // GetISDSErrorDescription returns null only for "auth-loc-ok", and that null
                // becomes the success result. For example, "sms-send-limit" gives
                // Error_Auth_SMSCannotSendQuickly and the method returns false.
                error = GetISDSErrorDescription(locationValues[0], AuthMethod.SMS);
                return (error == null);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("ISDSAdvancedAuthenticator.RequestSMSCode finished.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Sends the SMS code the user received. Success is decided by the status code alone, so
        /// true can come back with a null cookieCollection when the reply has no Set-Cookie header.
        /// Callers must allow for that.
        /// </summary>
        public static bool SendAuthSMS(string authUrl, string username, string password, string smsCode, int timeoutSeconds, out CookieCollection cookieCollection, out string errorMessage)
        {
            Logger.Log("Send SMS code for " + Util.StringOrNullStr(username) + "...");
            Logger.Indent();

            try
            {
                // The code goes in the same argument position that SendAuthToken uses for the
                // token. A timeout of zero or less is passed on as -1.
                HttpWebResponse response = (HttpWebResponse)CUS.Post(authUrl, Encoding.UTF8.GetBytes("cUrl=NONE&req=json"), null, null, username, password, false, null, smsCode, false, false, (timeoutSeconds > 0) ? timeoutSeconds : -1);

                // Only 302 Found counts as success here, whatever the Location header says. Any
                // other status, including 200, goes to the failure branch.
                if (response != null && response.StatusCode == HttpStatusCode.Found)
                {
                    //response.StatusCode == 302 probably means success
                    string[] cookieValues = response.Headers.GetValues("Set-Cookie");

                    // cookieCollection is null when there are no Set-Cookie values. It can also be
                    // an empty collection when every value fails to parse, because
                    // Util.CookieFromString results that are null are skipped.
                    if (cookieValues == null || cookieValues.Length == 0)
                    {
                        cookieCollection = null;
                    }
                    else
                    {
                        cookieCollection = new CookieCollection();

                        // Each Set-Cookie value is parsed on its own and added in header order.
                        foreach (string cookieString in cookieValues)
                        {
                            Cookie cookieObject = Util.CookieFromString(cookieString);

                            if (cookieObject != null)
                            {
                                cookieCollection.Add(cookieObject);
                            }
                        }
                    }

                    errorMessage = null;
                    return true; //pokud jsou odpoved 302, je autentizace uspesna
                }
                else
                {
                    // Failure messages come in three forms: an empty-response message, a service
                    // code from Location translated for SMS, or the raw status code with its
                    // description.
                    if (response == null)
                    {
                        Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);
                        errorMessage = ISDSResources.Error_Auth_OTPAuthenticationError_Empty;
                    }
                    else
                    {
                        // The service code in Location is wrapped in the
                        // OTPAuthenticationError_Detail format. For example, "auth-loc-fail"
                        // becomes that format filled with Error_Auth_OTPIntruderDetected.
                        string[] locationValues = response.Headers?.GetValues("Location");

                        if (locationValues != null && locationValues.Length > 0)
                        {
                            errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, GetISDSErrorDescription(locationValues[0], AuthMethod.SMS));
                        }
                        else
                        {
                            Logger.Log("Response code: " + response.StatusCode, Logger.Verbosity.DEFAULT);
                            errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, response.StatusCode + ": " + response.StatusDescription);
                        }
                    }

                    cookieCollection = null;
                    return false;
                }
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("ISDSAdvancedAuthenticator.SendAuthSMS finished.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Matches SendAuthSMS step for step, except that the token is sent in place of the SMS
        /// code. Location codes are also translated with AuthMethod.TOKEN, so unknown codes give
        /// Error_Auth_TokenGeneral.
        /// </summary>
        public static bool SendAuthToken(string authUrl, string username, string password, string token, int timeoutSeconds, out CookieCollection cookieCollection, out string errorMessage)
        {
            Logger.Log("Send token for " + Util.StringOrNullStr(username) + "...");
            Logger.Indent();
        
            try
            {
                // The body and timeout handling are identical to SendAuthSMS. A non-positive
                // timeoutSeconds becomes -1.
                HttpWebResponse response = (HttpWebResponse)CUS.Post(authUrl, Encoding.UTF8.GetBytes("cUrl=NONE&req=json"), null, null, username, password, false, null, token, false, false, (timeoutSeconds > 0) ? timeoutSeconds : -1);
        
                if (response != null && response.StatusCode == HttpStatusCode.Found)
                {
                    //response.StatusCode == 302 probably means success
                    string[] cookieValues = response.Headers.GetValues("Set-Cookie");
                        
                    if (cookieValues == null || cookieValues.Length == 0)
                    {
                        cookieCollection = null;
                    }
                    else
                    {
                        cookieCollection = new CookieCollection();
        
                        foreach (string cookieString in cookieValues)
                        {
                            Cookie cookieObject = Util.CookieFromString(cookieString);
        
                            if (cookieObject != null)
                            {
                                cookieCollection.Add(cookieObject);
                            }
                        }
                    }
        
                    errorMessage = null;
                    return true; //pokud jsou odpoved 302, je autentizace uspesna
                }
                else
                {
                    if (response == null)
                    {
                        Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);
                        errorMessage = ISDSResources.Error_Auth_OTPAuthenticationError_Empty;
                    }
                    else
                    {
                        string[] locationValues = response.Headers?.GetValues("Location");
        
                        if (locationValues != null && locationValues.Length > 0)
                        {
                            // With AuthMethod.TOKEN, "auth-loc-error" maps to
                            // Error_Auth_TokenNotAuthenticated instead of the SMS message.
                            errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, GetISDSErrorDescription(locationValues[0], AuthMethod.TOKEN));
                        }
                        else
                        {
                            Logger.Log("Response code: " + response.StatusCode, Logger.Verbosity.DEFAULT);
                            errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, response.StatusCode + ": " + response.StatusDescription);
                        }
                    }
        
                    cookieCollection = null;
                    return false;
                }
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("ISDSAdvancedAuthenticator.SendAuthSMS finished.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Unlike the SMS and token paths, success here needs the final reply to carry at least one
        /// parsed cookie, not just a 302. stateUpdateUrlHandler may rewrite the state-update URL
        /// before polling. statusCallback receives every status read while waiting.
        /// </summary>
        public static bool SendAuthMEP(string authUrl, string username, string mepToken, int timeoutSeconds, CancellationToken ct, Func<string, string> stateUpdateUrlHandler, Action<int, string> statusCallback, out CookieCollection cookieCollection, out string errorMessage)
        {
            Logger.Log("Send MEP token for " + Util.StringOrNullStr(username) + "...");
            Logger.Indent();

            // Both out values are set up front so the early returns below can leave them as they
            // are. A missing authUrl and a cancellation both return false with errorMessage still
            // null.
            cookieCollection = null;
            errorMessage = null;

            try
            {
                if (string.IsNullOrEmpty(authUrl))
                {
                    Logger.Log("Error: unknown AuthUrl.", Logger.Verbosity.DEFAULT);
                    return false;
                }

                // No form body and no password are sent, only the username and mepToken. A
                // non-positive timeout becomes -1, as in the other methods.
                HttpWebResponse response = (HttpWebResponse)CUS.Post(authUrl, null, null, null, username, null, false, null, mepToken, false, false, (timeoutSeconds > 0) ? timeoutSeconds : -1);

                // Cancellation is checked only after the POST has returned. A cancel during the
                // request therefore still waits for it to finish, but then returns false without
                // reading the reply.
                if (ct.IsCancellationRequested)
                {
                    Logger.Log("Warning: cancel requested.", Logger.Verbosity.DEFAULT);
                    return false;
                }

                if (response == null)
                {
                    Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);
                    errorMessage = ISDSResources.Error_Auth_OTPAuthenticationError_Empty;
                    return false;
                }

                // Only a 302 redirect can lead to approval. Any other status goes to the final
                // else and reports the raw status line.
                if (response.StatusCode == HttpStatusCode.Found)
                {
                    string[] locationValues = response.Headers?.GetValues("Location");
                    // X-Auth-RetryLoc carries a ready-made message. It is decoded by
                    // GetBase64Decoded and, when it is not empty, takes the place of the
                    // Location-based text at the end.
                    string[] xAuthRLValues = response.Headers?.GetValues("X-Auth-RetryLoc");

                    string location = (locationValues == null || locationValues.Length == 0) ? null : locationValues[0];
                    string xAuthRL = (xAuthRLValues == null || xAuthRLValues.Length == 0) ? null : GetBase64Decoded(xAuthRLValues[0]);

                    Logger.Log("Location = " + Util.StringOrEmpty(location) + "; X-Auth-RetryLoc = " + Util.StringValueOrNullStr(xAuthRL), Logger.Verbosity.DEFAULT);

                    if (location != null)
                    {
                        // The comparison is exact and case-sensitive. Any other Location value
                        // skips polling and is reported through the retry-location or error-code
                        // path below.
                        if (location.Equals("index.do?command=statusCheck"))
                        {
                            // These cookies identify the pending approval. Both the status polling
                            // and the second POST use them, so a reply without usable cookies
                            // fails before any polling.
                            CookieCollection authCookieCollection = GetCookiesFromResponse(response);

                            if (authCookieCollection == null || authCookieCollection.Count == 0)
                            {
                                Logger.Log("Warning: no response cookies.", Logger.Verbosity.DEFAULT);
                                errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck;
                                return false;
                            }
                            
                            // The state-update URL comes from this header. Only its first value is
                            // used.
                            string[] xAuthStateUpdateValues = response.Headers?.GetValues("X-Auth-StateUpdate");

                            string xAuthStateUpdate;
                            if (xAuthStateUpdateValues == null || xAuthStateUpdateValues.Length == 0)
                            {
                                Logger.Log("Warning: no X-Auth-StateUpdate value.", Logger.Verbosity.DEFAULT);
                                xAuthStateUpdate = null;
                            }
                            else
                            {
                                xAuthStateUpdate = xAuthStateUpdateValues[0];
                                Logger.Log("X-Auth-StateUpdate: " + Util.StringValueOrNullStr(xAuthStateUpdate), Logger.Verbosity.DEFAULT);
                            }

                            // The handler gets the header value even when it is null, and its
                            // return value replaces that value entirely. It can turn a relative
                            // value into a full URL, or produce one where the header had none.
                            if (stateUpdateUrlHandler != null)
                            {
                                Logger.Log("Parsing URL for state update...", Logger.Verbosity.DEFAULT);
                                xAuthStateUpdate = stateUpdateUrlHandler(xAuthStateUpdate);
                                Logger.Log("Update url = " + xAuthStateUpdate, Logger.Verbosity.DEFAULT);
                            }

                            // Polling cannot start without a URL, whether the header was missing
                            // or the handler returned null or empty.
                            if (string.IsNullOrEmpty(xAuthStateUpdate))
                            {
                                errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck_Redirect;
                                return false;
                            }

                            // Waits for the mobile key app. 2 means the user approved. 0 comes
                            // back on cancellation, by the token or reported by the service.
                            // Any other value means failure, and errorMessage has already been set
                            // for it. The strategy object holds state, so a new one is made for
                            // each call.
                            int statusResult = GetStatusAndWait(xAuthStateUpdate, authCookieCollection, statusCallback, out errorMessage, new ConstantStatusUpdateCheckStrategy(4, 40), ct);
                            if (statusResult == 2)
                            {
                                //application was approved, and now let's go for completing SMS auth

                                Logger.Log("Application was approved; now sending authentication SMS...", Logger.Verbosity.DEFAULT);
                                // After approval the request is repeated with the cookies from the
                                // first redirect. This call passes no timeout argument, unlike the
                                // first POST.
                                response = (HttpWebResponse)CUS.Post(authUrl, null, null, authCookieCollection, username, null, false, null, mepToken, false, false);

                                if (response == null)
                                {
                                    Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);
                                    errorMessage = ISDSResources.Error_Auth_OTPAuthenticationError_Empty;
                                    return false;
                                }

                                if (response.StatusCode == HttpStatusCode.Found)
                                {
                                    locationValues = response.Headers?.GetValues("Location");
                                    xAuthRLValues = response.Headers?.GetValues("X-Auth-RetryLoc");

                                    location = (locationValues == null || locationValues.Length == 0) ? null : locationValues[0];
                                    xAuthRL = (xAuthRLValues == null || xAuthRLValues.Length == 0) ? null : GetBase64Decoded(xAuthRLValues[0]);

                                    Logger.Log("Location = " + Util.StringOrEmpty(location) + "; X-Auth-RetryLoc = " + Util.StringValueOrNullStr(xAuthRL), Logger.Verbosity.DEFAULT);

                                    // The session cookies come from this second redirect. They go
                                    // straight into the out parameter, so a failed parse leaves it
                                    // null or empty.
                                    cookieCollection = GetCookiesFromResponse(response);

                                    if (cookieCollection == null || cookieCollection.Count == 0)
                                    {
                                        Logger.Log("Warning: no response cookies.", Logger.Verbosity.DEFAULT);
                                        // With no cookies, the decoded X-Auth-RetryLoc text
                                        // becomes the message. That text can be null or empty when
                                        // the header is missing.
                                        errorMessage = xAuthRL;
                                    }
                                    else
                                    {
                                        errorMessage = null;
                                    }

                                    return cookieCollection != null && cookieCollection.Count > 0;
                                }
                                else
                                {
                                    Logger.Log(string.Format("Response code: {0}.", response.StatusCode), Logger.Verbosity.DEFAULT);
                                    errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, response.StatusCode + ": " + response.StatusDescription);
                                    return false;
                                }
                            }
                            else if (statusResult != 0)
                            {
                                return false;
                            }
                            else
                            {
                                Logger.Log("Warning: Timeout.", Logger.Verbosity.DEFAULT);
                                return false;
                            }
                        }
                    }

                    // The retry-location text wins when present. Otherwise the Location code is
                    // translated with AuthMethod.MEP, so a code outside the known list gives
                    // Error_Auth_Unknown, while "auth-loc-error" gives the token wording.
                    if (string.IsNullOrEmpty(xAuthRL))
                    {
                        errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, GetISDSErrorDescription(location, AuthMethod.MEP));
                    }
                    else
                    {
                        errorMessage = xAuthRL;
                    }
                }
                else
                {
                    // A non-redirect reply on the first POST is reported as the raw status code
                    // and description.
                    Logger.Log("Response code: " + response.StatusCode, Logger.Verbosity.DEFAULT);
                    errorMessage = string.Format(ISDSResources.Error_Auth_OTPAuthenticationError_Detail, response.StatusCode + ": " + response.StatusDescription);
                }

                // This point is reached after the 302 branch has set an error message without
                // returning. The out cookie value is reset so that no partial result escapes.
                cookieCollection = null;
                return false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("ISDSAdvancedAuthenticator.SendAuthMEP finished.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Polls url with GET, sending cookieCollection each time. Before each request it sleeps
        /// for the strategy's current delay, and after each non-final reply it asks the strategy
        /// for the next delay. It returns the first final status, 0 on cancellation, or the last
        /// status seen once CanWaitMore is false. The strategy is changed as it is used.
        /// </summary>
        private static int GetStatusAndWait(string url, CookieCollection cookieCollection, Action<int, string> statusCallback, out string errorMessage, StatusUpdateCheckStrategy statusUpdateCheckStrategy, CancellationToken ct)
        {
            // This starting value is what the loop reports if no reply ever parses.
            int prevStatus = MEPState.WaitingForPushSending;
            int counter = 0;

            // Two indent levels are opened here and both are closed in the finally block, so every
            // return keeps the logger balanced.
            Logger.Indent();
            Logger.Log(string.Format("Requesting status update (Strategy: {0})...", statusUpdateCheckStrategy), Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                do
                {
                    // Cancellation is checked both before and after the sleep, so a cancel during
                    // the wait never triggers another request. Cancelling returns 0 with a null
                    // errorMessage.
                    if (ct.IsCancellationRequested)
                    {
                        Logger.Log("Warning: cancel requested.", Logger.Verbosity.DEFAULT);
                        errorMessage = null;
                        return 0;
                    }

                    // A delay of zero or less skips the sleep. The value is in seconds and is
                    // multiplied by 1000 for Thread.Sleep, so a delay of 4 blocks the calling
                    // thread for 4000 ms.
                    if (statusUpdateCheckStrategy.CurrentDelay > 0)
                    {
                        Logger.Log("Waiting for " + statusUpdateCheckStrategy.CurrentDelay + " seconds...");
                        Thread.Sleep(statusUpdateCheckStrategy.CurrentDelay * 1000);
                    }

                    if (ct.IsCancellationRequested)
                    {
                        Logger.Log("Warning: cancel requested.", Logger.Verbosity.DEFAULT);
                        errorMessage = null;
                        return 0;
                    }

                    Logger.Log("Iteration " + ++counter + "...");
                    // The counter only numbers the log lines. How many requests are made is
                    // decided by the strategy alone.
                    HttpWebResponse response = (HttpWebResponse)CUS.Get(url, null, cookieCollection, null, null, false, null, null, true);

                    if (response == null)
                    {
                        Logger.Log("Warning: no response.", Logger.Verbosity.DEFAULT);
                        errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck;
                        break;
                    }

                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Log("Error: response code " + response.StatusCode, Logger.Verbosity.DEFAULT);
                        errorMessage = string.Format(ISDSResources.Error_Auth_MEP_StatusCheck_Detail, response.StatusCode, response.StatusDescription);
                        break;
                    }

                    errorMessage = null;
                    Logger.Log("Reading response stream...", Logger.Verbosity.DEFAULT);

                    // The reply is OK here. The body is read as text and parsed in one of two
                    // forms before the status is judged.
                    using (System.IO.Stream stream = response.GetResponseStream())
                    {
                        string responseString = Util.StreamToString(stream);
                        if (responseString != null)
                        {
                            // A body starting with "{" is read as JSON with status and
                            // description. A JSON object without status gives 0, the int default.
                            // A body that is neither JSON nor an integer leaves prevStatus
                            // unchanged and does not invoke the callback.
                            if (responseString.StartsWith("{"))
                            {
                                StateUpdate2Response stateUpdate2Response = JsonConvert.DeserializeObject<StateUpdate2Response>(responseString);
                                statusCallback?.Invoke(stateUpdate2Response.status, stateUpdate2Response.description);
                                prevStatus = stateUpdate2Response.status;
                                Logger.Log(string.Format("status = {0}; description = {1}", prevStatus, Util.StringValueOrNullStr(stateUpdate2Response.description)), Logger.Verbosity.DEFAULT);
                            }
                            else if (int.TryParse(responseString, out int status))
                            {
                                // A plain integer body, for example "2", is passed to the callback
                                // with no description.
                                statusCallback?.Invoke(status, null);
                                prevStatus = status;
                                Logger.Log("status = " + prevStatus, Logger.Verbosity.DEFAULT);
                            }
                        }

                        // prevStatus carries over between iterations. An unreadable reply is
                        // judged by the last status that parsed, and if nothing has parsed yet it
                        // counts as waiting (1).
                        if (MEPState.IsFinal(prevStatus))
                        {
                            // Only statuses -1, 3 and 19 get their own message here. Other final
                            // statuses, such as approval, return with errorMessage null.
                            if (prevStatus == -1)
                            {
                                errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck_NotRecognized;
                            }
                            else if (prevStatus == 3)
                            {
                                errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck_DeniedOrExpired;
                            }
                            else if (prevStatus == MEPState.PushSendingFailure)
                            {
                                errorMessage = ISDSResources.Error_Auth_MEP_Failed;
                            }

                            return prevStatus; //final response state retrieved
                        }

                        // Only non-final replies advance the strategy, so CanWaitMore is asked
                        // about the next round after the delay has been updated.
                        statusUpdateCheckStrategy.UpdateDelay();
                    }
                }
                while (statusUpdateCheckStrategy.CanWaitMore());

                // The strategy ran out of waits, so the result is the last status seen, 1 if none
                // was ever read.
                errorMessage = ISDSResources.Error_Auth_MEP_StatusCheck_Timeout;
                return prevStatus; //timeout
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("Finished.", Logger.Verbosity.DEFAULT);
                Logger.Unindent();
            }
        }

        /// <summary>
        /// Turns an X-Auth-RetryLoc value into readable text. A null or whitespace value gives an
        /// empty string, and a value without the "b64:" marker is returned unchanged. For example,
        /// "b64:SGk=" loses its marker, decodes to bytes, and comes back as "Hi".
        /// </summary>
        private static string GetBase64Decoded(string headerValueBase64)
        {
            if (string.IsNullOrWhiteSpace(headerValueBase64))
            {
                return string.Empty;
            }

            // The marker is matched anywhere in the value, not only at the start. Every occurrence
            // is removed before decoding.
            string base64Prefix = "b64:";
            if (!headerValueBase64.Contains(base64Prefix))
            {
                return headerValueBase64;
            }

            StringBuilder decodedStringBuilder = new StringBuilder();

            // RemoveEmptyEntries drops empty pieces, so a value that held only the marker gives an
            // empty string.
            foreach (string base64Part in headerValueBase64.Replace(base64Prefix, string.Empty).Split(new string[] { "; b64:" }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // Each piece is trimmed and read as UTF-8. A piece that is not valid Base64
                    // throws, is caught, and adds nothing, so the result can be shorter than the
                    // input suggests or empty.
                    decodedStringBuilder.Append(Encoding.UTF8.GetString(Convert.FromBase64String(base64Part.Trim())));
                }
                catch (Exception)
                {
                }
            }

            return decodedStringBuilder.ToString();
        }

        /// <summary>
        /// Returns null when the response, its headers, or the Set-Cookie header is missing. It
        /// returns an empty collection when every cookie string fails to parse, so callers check
        /// both null and Count.
        /// </summary>
        private static CookieCollection GetCookiesFromResponse(HttpWebResponse response)
        {
            CookieCollection cookieCollection = null;

            if (response != null)
            {
                if (response.Headers != null)
                {
                    // Each Set-Cookie value is parsed separately by Util.CookieFromString. Values
                    // that give null are skipped.
                    string[] cookieValues = response.Headers.GetValues("Set-Cookie");
                    if (cookieValues != null && cookieValues.Length > 0)
                    {
                        cookieCollection = new CookieCollection();

                        foreach (string cookieString in cookieValues)
                        {
                            Cookie cookieObject = Util.CookieFromString(cookieString);

                            if (cookieObject != null)
                            {
                                cookieCollection.Add(cookieObject);
                            }
                        }
                    }
                }
            }

            return cookieCollection;
        }

        /// <summary>
        /// Maps a service code from the Location header to a resource message, using exact,
        /// case-sensitive matches. It returns null only for "auth-loc-ok". A null or unlisted code
        /// falls through to a message chosen by authMethod.
        /// </summary>
        private static string GetISDSErrorDescription(string errorCode, AuthMethod authMethod)
        {
            if (errorCode != null)
            {
                if (errorCode.Equals("auth-loc-ok"))
                {
                    return null;
                }

                // Only SMS gets the SMS wording. TOKEN and MEP both get
                // Error_Auth_TokenNotAuthenticated.
                if (errorCode.Equals("auth-loc-error"))
                {
                    if (authMethod != AuthMethod.SMS)
                    {
                        return ISDSResources.Error_Auth_TokenNotAuthenticated;
                    }
                    else
                    {
                        return ISDSResources.Error_Auth_SMSNotAuthenticated;
                    }
                }

                if (errorCode.Equals("auth-loc-fail"))
                {
                    return ISDSResources.Error_Auth_OTPIntruderDetected;
                }

                if (errorCode.Equals("auth-loc-password-expired"))
                {
                    return ISDSResources.Error_Auth_OTPPasswordExpired;
                }

                if (errorCode.Equals("sms-send-limit"))
                {
                    return ISDSResources.Error_Auth_SMSCannotSendQuickly;
                }

                if (errorCode.Equals("scim_authn_role_mismatch"))
                {
                    return ISDSResources.Error_Auth_OTPBadRole;
                }

                if (errorCode.Equals("auth-loc-sms-send-error"))
                {
                    return ISDSResources.Error_Auth_SMSTOTPNotSent;
                }

                if (errorCode.Equals("auth-loc-mep-userid-not-set"))
                {
                    return ISDSResources.Error_Auth_MEP_UserIdNotSet;
                }

                if (errorCode.Equals("auth-loc-mep-loginapp-error"))
                {
                    return ISDSResources.Error_Auth_MEP_LoginCodeFailed;
                }

                if (errorCode.Equals("auth-loc-mep-userid-mismatch"))
                {
                    return ISDSResources.Error_Auth_MEP_UserIdMismatch;
                }

                if (errorCode.Equals("auth-loc-mep-cookie-error"))
                {
                    return ISDSResources.Error_Auth_MEP_Cookie;
                }

                if (errorCode.Equals("auth-loc-mep-timeout"))
                {
                    return ISDSResources.Error_Auth_MEP_Timeout;
                }

                if (errorCode.Equals("auth-loc-mep-failed"))
                {
                    return ISDSResources.Error_Auth_MEP_Failed;
                }

                if (errorCode.Equals("auth-loc-mep-notapproved"))
                {
                    return ISDSResources.Error_Auth_MEP_NotApproved;
                }

                if (errorCode.Equals("auth-loc-mep-cancel"))
                {
                    return ISDSResources.Error_Auth_MEP_Canceled;
                }

                if (errorCode.Equals("auth-loc-mep-state-not-recognized"))
                {
                    return ISDSResources.Error_Auth_MEP_StatusCheck_NotRecognized;
                }
            }

            // These fallbacks also cover a null errorCode. For example, a missing Location with
            // AuthMethod.SMS gives Error_Auth_SMSGeneral.
            if (authMethod == AuthMethod.SMS)
            {
                return ISDSResources.Error_Auth_SMSGeneral;
            }

            if (authMethod == AuthMethod.TOKEN)
            {
                return ISDSResources.Error_Auth_TokenGeneral;
            }

            // Reached for MEP and any other method when the code is null or not in the list above.
            return ISDSResources.Error_Auth_Unknown;
        }

        /// <summary>
        /// The shape of the JSON body returned by the state-update URL, filled by JsonConvert in
        /// GetStatusAndWait.
        /// </summary>
        public class StateUpdate2Response
        {
            /// <summary>
            /// The status number that MEPState.IsFinal judges and that is passed to statusCallback.
            /// Json.NET leaves it at 0 when the member is absent.
            /// </summary>
            public int status { get; set; }
            public string description { get; set; }
        }
    }
}
