/*
 * Marks where a pending certificate request is processed. The HSM target fills its pending data
 * from the account's URL and user name, and keeps the PINs and the response data out of JSON.
 */
using QuameLor.Core.HSM;
using Newtonsoft.Json;

namespace QuameLor.Core.PS.Targets {
    public abstract class PSCertTarget {
    }

    public class HSMTarget : PSCertTarget {
        public HSMTarget(CurrentUserData account) {
            // With a null account, URL and User both stay null instead of throwing.
            this.PendingData = new HSMPendingData(account?.URL, account?.UserName);
        }

        public HSMPendingData PendingData { get; set; }
        [JsonIgnore] public HSM.HSMCertRequestResponseData ResponseData;

        public override string ToString() => @"HSM";

        public class HSMPendingData {
            public HSMPendingData(string url, string username) {
                this.URL = url;
                this.User = username;
            }

            public string User { get; set; } = null;
            public string URL { get; set; } = null;
            [JsonIgnore] public string CurrentPIN;
            [JsonIgnore] public string NewCertPIN;
            [JsonIgnore] public string NewCertPUK;
        }
    }
}
