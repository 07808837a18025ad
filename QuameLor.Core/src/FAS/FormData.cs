namespace QuameLor.Core.FAS
{
    /// <summary>
    /// The data of one task handed over by the form server. Every response to the task names the
    /// task by DocID and is posted to BaseUrl and RespUrl joined with no separator, so one of them
    /// must supply the '/'.
    /// </summary>
    public abstract class FormData
    {
        public string DocID { get; set; }

        public string BaseUrl { get; set; }

        public string RespUrl { get; set; }
    }

    /// <summary>
    /// A request to choose a certificate; the response carries the chosen certificate.
    /// </summary>
    public class FormChooseCertData : FormData
    {
    }

    /// <summary>
    /// A request for a file to attach; the response carries the file.
    /// </summary>
    public class FormAttachData : FormData
    {
    }

    /// <summary>
    /// A request for the plug-in's name and version.
    /// </summary>
    public class FormPluginInfoData : FormData
    {
    }

    /// <summary>
    /// A request for a key pair and a certificate request; sPub64 is the public key in Base64.
    /// </summary>
    public class FormCertRequestData : FormData
    {
        public string sPub64 { get; set; }
    }

    /// <summary>
    /// A request to sign Data; the response carries the signature and the signing certificate.
    /// </summary>
    public class FormSignData : FormData
    {
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The signing area chosen in a PDF: either a named empty signature field or the page and the
    /// two corners of a rectangle.
    /// </summary>
    public class FormGetAreaData : FormData
    {
        public CustomUrlScheme.CUSResult Result { get; set; }

        public string EmptySignatureFieldId { get; set; }

        public int Page { get; set; }

        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }
    }

    /// <summary>
    /// The anonymized (redacted) document; Output is sent only with an OK result.
    /// </summary>
    public class FormAnonymizeData : FormData
    {
        public CustomUrlScheme.CUSResult Result { get; set; }

        public byte[] Output { get; set; }
    }
}
