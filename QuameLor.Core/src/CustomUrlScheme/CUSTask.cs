/*
 * Turns a task XML element received through the custom URL scheme into a FASTask by reading its
 * attribute and child elements in a fixed order. The XML constructor first finds the browser and
 * its version in the user agent and records the language. It then marks the running version
 * unsupported if it is below the required minimum. After that it takes one of two routes. With no
 * useXHR element but a package element, it copies the package URL, id and data as given and stops;
 * otherwise it requires the package url and data, decrypts the document id and builds the package
 * download URL from them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.FAS;
using QuameLor.Core.Logging;

namespace QuameLor.Core.CustomUrlScheme
{
    //This class represent task for working with content in CUS from another process
    public abstract class CUSTask
    {

        /// <summary>
        /// Protected, so instances only come from subclasses such as FASTask and JNLPTask.
        /// </summary>
        protected CUSTask()
        {
        }
    }
    public class FASTask : CUSTask
    {
        /// <summary>
        /// Member order matters: the constructor looks each name up by its integer value, so Edge
        /// is tried before Firefox and the first match wins.
        /// </summary>
        public enum CUSBrowser
        {   
            Edge = 0,
            Firefox,
            UNKNOWN
        }

        public string Type;
        public string BrowserVersion;
        public string PackageUrl;
        public string FormUrl;
        public string FAS;
        public string UserAgent;
        public string DocId;
        /// <summary>
        /// Set only when the package has a non-empty acc element; otherwise it stays null.
        /// </summary>
        public EncryptedString Acc;
        public string Lang = "CZ";
        public string MinVersion = "1.2.0.205";
        /// <summary>
        /// Starts true and is only cleared by the constructor's minimum version check; the task is
        /// still built when it is false.
        /// </summary>
        public bool CurrentVersionSupported = true;
        private string _XHRPackageDataInBase64;
        private bool _UseXHR;
        public bool Debug;
        public FormData task;
        public CUSBrowser Browser = CUSBrowser.UNKNOWN;
        /// <summary>
        /// Leaves every field at its default; only the initialization check runs.
        /// </summary>
        public FASTask()
        {
            Util.CheckInitialized();
        }
        public FASTask(XmlElement task)
        {
            Util.CheckInitialized();
            if (task == null)
            {
                throw new ArgumentNullException("task cannot be null.");
            }
            XmlElement element = null;
           

            Type = task.GetAttribute("Type");
            element = null;
            FormUrl = element?.InnerText;
            Logger.DebugLog("Form URL: " + FormUrl);
            element = (task.GetFirstChildWithName("userAgent"));
            UserAgent = element?.InnerText;
            Logger.DebugLog("userAgent: " + UserAgent);

            // Example: for a user agent ending in "Firefox/115.0", IndexOf finds "Firefox", start
            // skips the name plus the "/" separator, no later space is found, so Browser becomes
            // Firefox and BrowserVersion "115.0". Without a match both keep their defaults,
            // UNKNOWN and null.
            if (!string.IsNullOrEmpty(UserAgent))
            {
                string[] names = Enum.GetNames(typeof(CUSBrowser));
                int len = names.Length;
                for (int i = 0; i < len; i++)
                {
                    string browserName = Enum.GetName(typeof(CUSBrowser), i);
                    int index = UserAgent.IndexOf(browserName);
                    if (index > 0)
                    {
                        Browser = (CUSBrowser)i;
                        int start = index + browserName.Length + 1; //+1 for separator
                        int end = UserAgent.IndexOf(" ", start);
                        if (end < start) //not found
                            BrowserVersion = UserAgent.Substring(start);
                        else
                            BrowserVersion = UserAgent.Substring(start, end - start);
                        break;
                    }
                }

            }
            Logger.Log("applicationCodeName: " + Browser + ", Browser version: " + BrowserVersion + " Initialization of CUSTask", Logger.Verbosity.DEFAULT);

            element = (task.GetFirstChildWithName("lang"));
            // A missing lang element leaves Lang null, replacing the "CZ" default.
            Lang = element?.InnerText;
            Logger.DebugLog("Lang: " + Lang);

            element = (task.GetFirstChildWithName("minVersion"));
            // A missing minVersion element leaves MinVersion null, which skips the check below and
            // keeps the version supported.
            MinVersion = element?.InnerText;
            if (MinVersion != null)
            {
                Logger.DebugLog("Min version: " + MinVersion);
                var compareResult = Util.CompareVersions(Common.AppVersion, MinVersion);

                // Error is handled like SecondHigher, so a minVersion that cannot be compared also
                // marks the running version unsupported.
                if (
                    compareResult == Util.CompareVersionsResult.SecondHigher ||
                    compareResult == Util.CompareVersionsResult.Error //version must be given
                )
                {
                     Logger.Log("current version is unsupported version: " + MinVersion + ". Required by CUS, CUSTask initialization", Logger.Verbosity.DEFAULT);
                     CurrentVersionSupported = false;
                }
            }


            // Whether useXHR exists decides the route. If it is present, parsing continues into
            // the encrypted package path below whatever its value. If it is missing, a package
            // element leads to the plain early return.
            element = (task.GetFirstChildWithName("useXHR"));

            if (element != null)
            {
                // Text other than "true" or "false" (case-insensitive) leaves UseXHR false.
                if (Boolean.TryParse(element.InnerText, out bool value))
                {
                    UseXHR = value;
                }

                if (UseXHR)
                {
                    Logger.Log("UseXHR is true, CUSTask Initialization.", Logger.Verbosity.DEFAULT);
                }
            }
            else
            {
                element = (task.GetFirstChildWithName("package"));

                if (element != null)
                {
                    XmlElement urlElement = (element.GetFirstChildWithName("url"));
                    PackageUrl = urlElement?.InnerText;
                    element = (element.GetFirstChildWithName("id"));
                    DocId = element?.InnerText;

                    // On this route data is read from the task element itself, not from inside
                    // package, and is kept as Base64 text without decoding.
                    element = (task.GetFirstChildWithName("data"));
                    XHRPackageDataInBase64 = element?.InnerText;

                    return;
                }
            }

            // Reached when useXHR is present or when neither useXHR nor package exists; package,
            // its url and its data are all required, and each missing one is logged and then
            // throws ArgumentNullException.
            element = (task.GetFirstChildWithName("package"));

            if (element == null)
            {
                Logger.Log("package element is null, CUSTask Initialization.", Logger.Verbosity.DEFAULT);
                throw new ArgumentNullException("package");
            }

            var url = (element.GetFirstChildWithName("url"));

            if (url == null)
            {
                Logger.Log("package url element is null, CUSTask Initialization.", Logger.Verbosity.DEFAULT);
                throw new ArgumentNullException("url");
            }

            FAS = url.InnerText;
            Logger.DebugLog("FAS: " + FAS);

            XmlElement acc = (element.GetFirstChildWithName("acc"));

            if (!string.IsNullOrEmpty(acc?.InnerText))
            {
                // The acc text is percent-decoded before it is wrapped.
                Acc = new EncryptedString(Uri.UnescapeDataString(acc.InnerText));
            }
            Logger.DebugLog("acc: " + Acc);

            element = (element.GetFirstChildWithName("data"));

            if (element == null)
            {
                Logger.Log("data element is null CUSTask Initialization.", Logger.Verbosity.DEFAULT);
                throw new ArgumentNullException("data");
            }
            String data = element.InnerText;
            Logger.DebugLog("data: " + data);

            // Convert.FromBase64String throws FormatException on text that is not Base64; a null
            // decryption result is turned into an exception, so on this route a task never exists
            // without a DocId.
            DocId = Util.DecryptTaskId(Convert.FromBase64String(data));
            if (DocId == null)
            {
                Logger.Log("Failed to decrypt docId. CUSTask Initialization.", Logger.Verbosity.DEFAULT);
                throw new Exception(
                    "Cannot decrypt docId. Check your application configuration. This exception is normal if URL contained 'wrong' CUS task.");
            }

            Logger.DebugLog("Decrypted doc id: " + DocId);
            // FAS is joined directly with no separator added, so it must already end with the path
            // separator for the query page to sit under it.
            PackageUrl = FAS + "data.asp?_task=downloadPackage&Id=" + DocId;
          
        }

        /// <summary>
        /// The private setters on this and UseXHR mean both are assigned only while the constructor
        /// parses the XML.
        /// </summary>
        public string XHRPackageDataInBase64
        {
            get => _XHRPackageDataInBase64;
            private set => _XHRPackageDataInBase64 = value;
        }

        public bool UseXHR
        {
            get => _UseXHR;
            private set => _UseXHR = value;
        }

        public string GetAppUpdateLink()
        {
            return "https://www.dalvavia.cz";
        }
        
    }

    public class JNLPTask : CUSTask
    {
        public JNLPTask()
        {
        }
    }
}
