using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace QuameLor.Core.FormFlowSignerInfoService {

    /// <summary>
    /// SOAP client of the FormFlow signer-info service (the proxy half of the service reference
    /// whose delegates are in Delegates.cs). The caller sets Url.
    /// </summary>
    [WebServiceBinding(Name = "SignerInfoSoap", Namespace = SignerInfo.NS)]
    public class SignerInfo : SoapHttpClientProtocol {

        internal const string NS = "http://tempuri.org/";

        /// <summary>
        /// Returns the service components; the user, the organizations, the status (0 = success)
        /// with its message and the two server flags come back as out values.
        /// </summary>
        [SoapDocumentMethod(NS + "GetInfo", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("GetInfoResult")]
        public Components GetInfo(out User user, out Organization[] organizations, out int status, out string statusMessage, out bool useMultiCompanySoftcardId, out bool isFFVersionEngine) {
            object[] results = Invoke("GetInfo", new object[0]);
            user = (User)results[1];
            organizations = (Organization[])results[2];
            status = (int)results[3];
            statusMessage = (string)results[4];
            useMultiCompanySoftcardId = (bool)results[5];
            isFFVersionEngine = (bool)results[6];
            return (Components)results[0];
        }

        /// <summary>
        /// Returns a new token for the signed-in user; status 0 means success.
        /// </summary>
        [SoapDocumentMethod(NS + "GetToken", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("GetTokenResult")]
        public string GetToken(out int status, out string statusMessage) {
            object[] results = Invoke("GetToken", new object[0]);
            status = (int)results[1];
            statusMessage = (string)results[2];
            return (string)results[0];
        }
    }

    [XmlType(Namespace = SignerInfo.NS)]
    public class User {
        public int id_user { get; set; }
    }

    [XmlType(Namespace = SignerInfo.NS)]
    public class Organization {
        public string name { get; set; }
        public string organizationRsmId { get; set; }
    }

    /// <summary>
    /// Service addresses the FormFlow server hands out.
    /// </summary>
    [XmlType(Namespace = SignerInfo.NS)]
    public class Components {
        public string LtdSdkUrl { get; set; }
        public string LansaTroSdkUrl { get; set; }
    }

    public class GetInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetInfoCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public class GetTokenCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTokenCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
}
