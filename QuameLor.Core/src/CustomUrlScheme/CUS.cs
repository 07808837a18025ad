/*
 * Turns custom-scheme URLs into task objects and builds the replies sent back for each task kind.
 * Parse unescapes the text, strips the scheme, tries Base64, loads the XML and wraps the first
 * task or request element in a FASTask. Most replies come in two forms: a Create method returns a
 * short response string, while the matching Send method fills the envelope from InitResponseDoc,
 * sets results through SetResultAttribute and posts it to BaseUrl plus RespUrl via
 * SendCUSResponse. SendClientDataNTLM sends client data through Post or WinINET, retrying with the
 * shared _LoginDlg as status codes and challenges pick the next auth method; Post leaves its last
 * failure in _RequestError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using SBX509;
using SBUtils;
using QuameLor.Properties;
using QuameLor.Core.Exceptions;
using QuameLor.Core.Logging;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.FAS;
using QuameLor.Core.WinInet;
using QuameLor.Core.SignLog;
using SBPublicKeyCrypto;
using System.Security.Authentication;

namespace QuameLor.Core.CustomUrlScheme
{
    public partial class CUS
    {
        /// <summary>
        /// The numeric values 1, 2 and 3 are the same codes the string builders write as
        /// result="1", "2" and "3"; SetResultAttribute turns each into the matching Common.RESULT_*
        /// text for the posted documents.
        /// </summary>
        enum AppResponseResult { OK = 1, CANCEL = 2, ERROR = 3 };

        /// <summary>
        /// Size limit in bytes (100 × 1024) above which GetSignatureImage scales the image down
        /// before Base64-encoding it; files at or below it are sent byte for byte.
        /// </summary>
        const int MAX_SIGNATURE_IMAGE_SIZE = 102400;

        /// <summary>
        /// Login dialog kept between calls of SendClientDataNTLM. The first call, or any call with
        /// canRetry true, builds a new one; retries with canRetry false reuse it and only hand it
        /// the current send data through SetSendData.
        /// </summary>
        static ServiceLoginDlg _LoginDlg = null;
        public static Func<bool> LoginCallback;

        /// <summary>
        /// Message of the last failed Post call. Post clears it to null on entry and fills it from
        /// the exception or from WinINET's out parameter; because it is static, a second request
        /// started before it is read overwrites it.
        /// </summary>
        static string _RequestError = null;
        public static string RequestError { get { return _RequestError; } }

        /// <summary>
        /// True only when the list exists, holds at least one node and its first node is not null;
        /// Parse uses it to tell whether a tag name occurs anywhere in the document.
        /// </summary>
        private static bool isAvailableXMLData(XmlNodeList xmlNodeList)
        {
            return xmlNodeList != null && xmlNodeList.Count > 0 && xmlNodeList[0] != null;
        }

        /// <summary>
        /// Returns a FASTask for the first task element, or, when bAllowRequestElement is true, for
        /// the first request element. A missing root, missing elements and most exceptions give
        /// null; ArgumentNullException, FormatException and XmlException are logged and then
        /// rethrown, so callers must handle those three themselves. The log indentation opened here
        /// is closed in the finally block on every path out of the try block, including early
        /// returns and rethrows.
        /// </summary>
        public static CUSTask Parse(string cus, bool bAllowRequestElement = false)
        {
            Logger.Log(Resources.CUS_ParsingStart, Logger.Verbosity.DEFAULT);
            Logger.Indent();

            Util.CheckInitialized();

            try
            {
                Logger.DebugLog(Resources.CUS_ReceivedCUS + cus);

                // UnescapeDataString turns percent escapes back into characters, for example %3D
                // into '=' and %2F into '/'. Replace then removes every occurrence of the scheme
                // text, not only a leading one.
                string tryCUS = Uri.UnescapeDataString(cus);
                tryCUS = tryCUS.Replace(Common.APP_PROTOCOL_SCHEME, "");
                // Only the "//" left after the scheme and a trailing '/' are trimmed; the Base64
                // payload and the raw XML keep their own slashes.
                tryCUS = tryCUS.Trim('/');       // *** trim a possible trailing '/' inserted by browser
                // Only a single '=' is dropped: a payload ending in 'xyz==' keeps one and becomes
                // 'xyz='.
                if (tryCUS.EndsWith("="))
                {
                    tryCUS = tryCUS.Substring(0, tryCUS.Length - 1);
                }

                string tmp;
                // When the text is not valid Base64 it is left unchanged and parsed as raw XML
                // below; if it is neither, XmlDocument.Load throws an XmlException, which the
                // catch rethrows.
                if (Util.TryDecodeFromBase64ToString(tryCUS, out tmp))
                {
                    tryCUS = tmp;
                    Logger.DebugLog(Resources.CUS_Decoded + tryCUS);
                }
                else
                {
                    Logger.DebugLog(Resources.Error_CUS_Base64Decode + tryCUS);
                }

                // The document is loaded through a reader built with
                // Util.CreateXMLInjectionPreventingSettings rather than straight from the string,
                // so the restrictions in those settings apply to the incoming text.
                using (XmlReader reader = XmlReader.Create(new StringReader(tryCUS), Util.CreateXMLInjectionPreventingSettings()))
                {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(reader);

                            // The first node is skipped only when it is the XML declaration; root
                            // serves only the null check, because the task element is looked up by
                            // tag name below and need not be the root.
                            XmlNode root = doc.FirstChild;
                            if (root is XmlDeclaration )
                            {
                                root = root.NextSibling;
                            }

                            if (root == null)
                            {
                                Logger.Log(Resources.Error_CUS_NoRootNode, Logger.Verbosity.DEFAULT);
                                return null;
                            }

                            // GetElementsByTagName matches elements at any depth in document
                            // order, so when several task elements exist only the first one
                            // becomes the task.
                            XmlNodeList taskElementList = doc.GetElementsByTagName(Common.TaskRootElement);
                            if (!isAvailableXMLData(taskElementList))
                            {
                                if (!bAllowRequestElement)
                                {
                                    Logger.Log(Resources.Error_CUS_WrongRootElementTag, Logger.Verbosity.DEFAULT);
                                    return null;
                                }
                                else
                                {
                                    // Fallback taken only when the caller allows it: the same list
                                    // variable then holds request elements, and the FASTask below
                                    // is built from the first of those instead.
                                    taskElementList = doc.GetElementsByTagName(Common.RequestRootElement);
                                    if (!isAvailableXMLData(taskElementList))
                                    {
                                        Logger.Log(Resources.Error_CUS_NoRequestOrTaskElement, Logger.Verbosity.DEFAULT);
                                        return null;
                                    }
                                }
                            }

                            // *** x. Communication starts
                            Common.SetInvokedByFAS();

                            // The cast holds because GetElementsByTagName returns only element
                            // nodes.
                            return new FASTask((XmlElement)taskElementList[0]);
                }
            }
            catch (Exception ex)
            {
                // Everything is logged first; the three exception types tested below are rethrown
                // to the caller, while every other exception, including any raised while building
                // the FASTask, is turned into a null result.
                Logger.Log(Resources.Error_CUS_ExceptionInParsing + ex.ToString(), Logger.Verbosity.DEFAULT);

                // *** Strusctural error operators
                if (ex is ArgumentNullException || ex is FormatException || ex is XmlException)
                {
                    throw;
                }
                return null;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(Resources.CUS_ParsingEnd, Logger.Verbosity.DEFAULT);
            }
        }

        #region Generic XML Response generation helpers

        /// <summary>
        /// Creates an element in Common.FAS_XML_NAMESPACE with Common.FAS_XML_PREFIX. Text is set
        /// only for a non-empty val, so null and "" both yield an empty element. InitResponseDoc
        /// uses it only for the two outer elements; the inner ones are made with doc.CreateElement
        /// and carry no namespace URI.
        /// </summary>
        private static XmlElement CreateElement(XmlDocument doc, string element, string val = null)
        {
            XmlElement e = doc.CreateElement(Common.FAS_XML_PREFIX, element, Common.FAS_XML_NAMESPACE);
            if (!String.IsNullOrEmpty(val))
                e.InnerText = val;
            return e;
        }

        /// <summary>
        /// Builds the envelope every Send method posts and hands back, through exportElement, the
        /// innermost response element where callers put result attributes and payload. Nesting,
        /// outermost first: export root with version and namespace attributes, task element, an
        /// element named rootName, two nested elements both named Common.APPMESSAGEElement, the
        /// data element, then the response element. A null taskId is written as an empty attribute.
        /// </summary>
        private static XmlDocument InitResponseDoc(string rootName, string taskId, out XmlElement exportElement)
        {
            // Space-separated feature:version pairs, written both on the rootName element and on
            // the inner message element; extending the advertised features means editing this one
            // string.
            string protocolVersions = "sign:1.0 text:1.0 send:1.0 area:1.0 anonymize:1.0 listcerts:1.0 makecert:1.0 makepfx:1.0 attach:1.0";

            XmlDocument doc = new XmlDocument();
            // The declaration is appended before the root element so it stays the document's first
            // node, as XML requires.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));

            XmlElement el_ETag = CreateElement(doc, Common.ExportRootElement);
            el_ETag.SetAttribute(Common.Version, Common.CURRENT_FAS_PROTOCOL_VER);
            el_ETag.SetAttribute(Common.XMLNameSpaceDeclaration, Common.FAS_XML_NAMESPACE);

            XmlElement el_Task = CreateElement(doc, Common.TaskElement);

            XmlElement el_Export = doc.CreateElement(rootName);
            el_Export.SetAttribute(Common.APPVERSION_PROTOCOLVERSIONS_ATTRIBUTE, protocolVersions);

            XmlElement el_AppMessage = doc.CreateElement(Common.APPMESSAGEElement);

            XmlElement el_MessageTag = doc.CreateElement(Common.APPMESSAGEElement);
            el_MessageTag.SetAttribute(Common.APPVERSION_PROTOCOLVERSIONS_ATTRIBUTE, protocolVersions);
            el_MessageTag.SetAttribute(Common.TaskID, taskId ?? "");

            XmlElement el_Data = doc.CreateElement(Common.AppDataElement);

            exportElement = doc.CreateElement(Common.ResponseNode);

            // Children are attached from the inside out and the finished tree is added to doc
            // last; detached elements can be built up first, so only the declaration's position
            // depends on order.
            el_Data.AppendChild(exportElement);
            el_MessageTag.AppendChild(el_Data);
            el_AppMessage.AppendChild(el_MessageTag);
            el_Export.AppendChild(el_AppMessage);
            el_Task.AppendChild(el_Export);
            el_ETag.AppendChild(el_Task);
            doc.AppendChild(el_ETag);

            return doc;
        }

        /// <summary>
        /// Builds a fixed error envelope as plain text, independent of InitResponseDoc: errInfo is
        /// placed as is inside a response element whose result is the word ERROR rather than a
        /// numeric code.
        /// </summary>
        public static string CreateGeneralErrorResponse(string errInfo)
        {
            return "<Export xmlns='http://www.vendor.example/securitytoken/Identification.asmx' version='1.0'>" +
                        "<task>" +
                            "<appmessage>" +
                                "<response result='ERROR'>" +
                                    errInfo +
                                "</response>" +
                            "</appmessage>" +
                        "</task>" +
                    "</Export>";
        }
        #endregion

        #region Choose Cert

        /// <summary>
        /// Returns the image file as Base64, or null when the name is empty, the file is missing or
        /// any step throws. Files over MAX_SIGNATURE_IMAGE_SIZE are scaled by the rounded-up ratio
        /// of file size to that limit and re-encoded; smaller files are passed on unchanged. The
        /// finally block closes the log indentation on every return.
        /// </summary>
        private static string GetSignatureImage(string signImgFile)
        {
            string signImage = null;
            Logger.Log(Resources.CUS_GetSignatureImage + signImgFile + "'", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                if (String.IsNullOrEmpty(signImgFile))
                {
                    Logger.Log(Resources.Error_GetSignatureImage_NoFileName, Logger.Verbosity.DEFAULT);
                    return null;
                }
                if (!File.Exists(signImgFile))
                {
                    Logger.Log(Resources.Error_GetSignatureImage_FileNotFound, Logger.Verbosity.DEFAULT);
                    return null;
                }
                FileInfo fi = new FileInfo(signImgFile);
                if (fi.Length > MAX_SIGNATURE_IMAGE_SIZE)
                {
                    // *** 1. Resize:
                    Logger.Log(String.Format(Resources.CUS_GetSignatureImage_ResizeImage, fi.Length, MAX_SIGNATURE_IMAGE_SIZE), Logger.Verbosity.DEFAULT);
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(signImgFile))
                    {
                        // Example: a 250,000-byte file gives 250000 / 102400 ≈ 2.44, rounded up to
                        // 3, so a 900×300 image becomes 300×100. Both sides shrink by rf, so the
                        // pixel count falls by about rf squared.
                        double rf = Math.Ceiling((double)fi.Length / MAX_SIGNATURE_IMAGE_SIZE);
                        // The int casts truncate; a side that divides down to 0 makes the Bitmap
                        // constructor throw, and the catch then returns null.
                        int newWidth = (int)(img.Width / rf);
                        int newHeight = (int)(img.Height / rf);

                        Logger.Log(String.Format(Resources.CUS_GetSignatureImage_ResizedImageParams, newWidth, newHeight), Logger.Verbosity.DEFAULT);

                        using (Image ri = new Bitmap(img, new Size(newWidth, newHeight)))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // Saving with img.RawFormat keeps the encoding of the source file
                                // for the resized copy.
                                ri.Save(ms, img.RawFormat);
                                signImage = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                }
                else
                {
                    Logger.Log(Resources.CUS_GetSignatureImage_NoResize, Logger.Verbosity.DEFAULT);
                    byte[] buffer = File.ReadAllBytes(signImgFile);
                    signImage = Convert.ToBase64String(buffer);
                }
                return signImage;
            }
            catch (Exception ex)
            {
                Logger.Log(Resources.Error_CUS_GetSignatureImage + ex.ToString(), Logger.Verbosity.DEFAULT);
                return null;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(Resources.CUS_GetSignatureImage_End, Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// String form of the choose-cert reply: result 3 when data is null, 2 when cancelled,
        /// otherwise 1 with a certificate element holding the id, reason, location and the Base64
        /// certificate. Null reason or location become empty attributes. cert is dereferenced only
        /// on the non-cancel path, so it must be non-null there; data is checked for null but not
        /// read further.
        /// </summary>
        public static string CreateChooseCertResponse(FormChooseCertData data, TElX509Certificate cert, bool bCanceled = false, string reason = null, string location = null, string signImgFile = null)
        {
            if (data == null)
            {
                Logger.Log(Resources.Error_CreateChooseCertResponse_DataNull, Logger.Verbosity.DEFAULT);
                return "<response result=\"3\"/>";
            }

            string doc;
            if (bCanceled)
            {
                doc = "<response result=\"2\"/>";
            }
            else
            {
                doc = "<response result=\"1\">";
                doc += String.Format("<certificate id=\"{0}\" reason=\"{1}\" location='{2}'>{3}</certificate>",
                        cert.CreateCertificateID(),
                        Util.StringOrEmpty(reason),
                        Util.StringOrEmpty(location),
                        Convert.ToBase64String(cert.CertificateBinary));

                // *** add si image
                if (!String.IsNullOrEmpty(signImgFile))
                {
                    // If the image cannot be loaded the reply still reports result 1, just without
                    // the attachment; the failure is only logged.
                    string signImg = GetSignatureImage(signImgFile);
                    if (!String.IsNullOrEmpty(signImg))
                    {
                        doc += "<attachment mimetype=\"image/jpg\">" + signImg + "</attachment>";
                    }
                    else
                    {
                        Logger.Log(Resources.FAS_EXIT_PARAMETER_IS_NOT_VALID, Logger.Verbosity.DEFAULT);
                    }
                }

                doc += "</response>";
            }
            return doc;
        }

        /// <summary>
        /// Posted form of the same reply, built on InitResponseDoc and sent to BaseUrl + RespUrl.
        /// Unlike the string form, reason and location are left out when null instead of written
        /// empty, and the image goes into a Common.ContentElement child. Returns the server's
        /// response, or null for null data or when SendCUSResponse gets none.
        /// </summary>
        public static HttpWebResponse SendChooseCertResponse(FormChooseCertData data, TElX509Certificate cert, bool bCanceled = false, string reason = null, string location = null, string signImgFile = null)
        {
            if (data == null)
            {
                Logger.Log(Resources.Error_SendChooseCertResponse_DataNull, Logger.Verbosity.DEFAULT);
                return null;
            }

            XmlElement response;
            XmlDocument doc = InitResponseDoc(Common.ChooseCertRootElement, data.DocID, out response);

            SetResultAttribute(response, bCanceled ? AppResponseResult.CANCEL : AppResponseResult.OK);
            if (!bCanceled)
            {
                XmlElement certEl = doc.CreateElement(Common.ResponseCertElement);
                certEl.SetAttribute(Common.CertIdAttribute, cert.CreateCertificateID());
                if (reason != null)
                    certEl.SetAttribute(Common.REASON_ATTRIBUTE, reason);
                if (location != null)
                    certEl.SetAttribute(Common.LOCATION_ATTRIBUTE, location);
                certEl.InnerText = Convert.ToBase64String(cert.CertificateBinary);
                response.AppendChild(certEl);

                // *** add si image
                if (!String.IsNullOrEmpty(signImgFile))
                {
                    string signImg = GetSignatureImage(signImgFile);
                    if (!String.IsNullOrEmpty(signImg))
                    {
                        XmlElement attEl = doc.CreateElement(Common.ContentElement);
                        attEl.InnerText = signImg;
                        response.AppendChild(attEl);
                    }
                    else
                    {
                        Logger.Log(Resources.FAS_EXIT_PARAMETER_IS_NOT_VALID, Logger.Verbosity.DEFAULT);
                    }
                }
                
            }
            // The URL is plain concatenation, so the slash between the parts must come from
            // BaseUrl or RespUrl: 'a/' and 'b' give 'a/b', while 'a' and 'b' give 'ab'.
            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }
        #endregion

        #region Attachment
        /// <summary>
        /// Cancel gives result 2 and a missing or unnamed file result 3. The success reply carries
        /// no result attribute, only an attachment named by name or, when that is null, by
        /// Util.ExtractFileName. The whole file is read into memory and Base64 grows it by a third,
        /// so a 3 MB file becomes about 4 MB of text; read errors are not caught here.
        /// </summary>
        public static string CreateAttachmentResponse(string filePath, string name = null, bool bCanceled = false)
        {
            string doc = "";
            if (bCanceled)
            {
                Logger.Log(Resources.FAS_REQUEST_CANCELLED_BY_USER, Logger.Verbosity.DEFAULT);
                doc = "<response result=\"2\"/>";
            }
            else
            {
                if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    Logger.Log(Resources.CUS_AttachmentResponse_NoAttachmentToSend, Logger.Verbosity.DEFAULT);
                    doc = "<response result=\"3\"/>";
                }
                else
                {
                    doc = String.Format("<response><attachment name=\"{0}\">{1}</attachment></response>",
                                             name ?? Util.ExtractFileName(filePath, true),
                                             Convert.ToBase64String(File.ReadAllBytes(filePath)));
                }
            }
            return doc;
        }

        /// <summary>
        /// Posted attachment reply; data must be non-null because DocID and the URL are read from
        /// it. A null or missing path makes File.Exists false and gives an error with the not-found
        /// text as detail, a read failure puts the exception message into the detail attribute, and
        /// OK is set only after the attachment element is appended.
        /// </summary>
        public static HttpWebResponse SendAttachmentResponse(FormAttachData data, string filePath, string name = null, bool bCanceled = false)
        {
            XmlElement root;
            XmlDocument doc = InitResponseDoc(Common.AttachRootElement, data.DocID, out root);
            if (bCanceled)
                SetResultAttribute(root, AppResponseResult.CANCEL);
            else
            {
                if (!File.Exists(filePath))
                    SetResultAttribute(root, Resources.File_Operation_File_Not_Found);
                else
                {
                    try
                    {
                        byte[] buffer = File.ReadAllBytes(filePath);
                        string att64 = Convert.ToBase64String(buffer);
                        XmlElement el = doc.CreateElement(Common.ResponseAttachmentElement);
                        el.SetAttribute(Common.NameAttribute, name ?? Util.ExtractFileName(filePath, true));
                        el.InnerText = att64;
                        root.AppendChild(el);
                        SetResultAttribute(root, AppResponseResult.OK);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Resources.CUS_AttachmentResponse_ExceptionWhileSending + ex.ToString(), Logger.Verbosity.DEFAULT);
                        SetResultAttribute(root, ex.Message);
                    }
                }
            }
            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }
        #endregion

        #region Create and Send Cert Request

        /// <summary>
        /// Checks run in order: cancellation first, so a cancelled call with a null req still
        /// answers 2; then a null req or an empty Base64 request both answer 3; only a non-empty
        /// request gives 1 with an application/pkcs10 content element.
        /// </summary>
        public static string CreateCertRequestResponse(FormCertRequest req, bool bCancelled = false)
        {
            string data;
            if (bCancelled)
            {
                data = "<response result=\"2\"></response>";
            }
            else if (req == null)
            {
                data = "<response result=\"3\"></response>";
            }
            else
            {
                string sreq = req.GetRequestInBase64();
                if (String.IsNullOrEmpty(sreq))
                {
                    data = "<response result=\"3\"></response>";
                }
                else
                {
                    data = "<response result=\"1\"><content mimetype=\"application/pkcs10\">" + sreq + "</content></response>";
                }
            }
            return data;
        }

        /// <summary>
        /// Marks both the response element and a child named by Common.REQUEST_ATTRIBUTE. Error
        /// texts go only on the response element as detail, while the child gets a plain ERROR. The
        /// child is appended in every case and holds text only when the request succeeded; data
        /// must be non-null.
        /// </summary>
        public static HttpWebResponse SendCreateCertResponse(FormCertRequestData data, FormCertRequest req, bool bCanceled = false)
        {
            XmlElement rootRespEl;
            XmlDocument doc = InitResponseDoc(Common.MakeCertRootElement, data.DocID, out rootRespEl);
            XmlElement respContent = doc.CreateElement(Common.REQUEST_ATTRIBUTE);

            if (bCanceled)
            {
                SetResultAttribute(rootRespEl, AppResponseResult.CANCEL);
                SetResultAttribute(respContent, AppResponseResult.CANCEL);
            }
            else if (req == null)
            {
                SetResultAttribute(rootRespEl, Resources.Error_Request_Null);
                SetResultAttribute(respContent, AppResponseResult.ERROR);
            }
            else
            {
                string sreq = req.GetRequestInBase64();
                if (string.IsNullOrEmpty(sreq))
                {
                    SetResultAttribute(rootRespEl, Resources.Error_Request_EmptyOrNull);
                    SetResultAttribute(respContent, AppResponseResult.ERROR);
                }
                else
                {
                    respContent.InnerText = sreq;
                    SetResultAttribute(rootRespEl, AppResponseResult.OK);
                    SetResultAttribute(respContent, AppResponseResult.OK);
                }
            }


            rootRespEl.AppendChild(respContent); 

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }
        #endregion

        #region Create and Send Pfx
        /// <summary>
        /// After the cancel check, result 1 depends only on data.sPub64 being non-empty, and the
        /// success reply carries an empty content element.
        /// </summary>
        public static string CreateMakePfxResponse(FormCertRequestData data, bool bCanceled = false)
        {
            string rval;
            if (bCanceled)
            {
                rval = "<response result=\"2\"></response>";
            }
            else if (data == null || String.IsNullOrEmpty(data.sPub64))
            {
                rval = "<response result=\"3\"></response>";
            }
            else
            {
                rval = "<response result=\"1\"><content mimetype=\"application/pkcs12\"></content></response>";
            }
            return rval;
        }

        /// <summary>
        /// Same three outcomes as the string form, set on the response element and on its child;
        /// data is read before any check, so it must be non-null.
        /// </summary>
        public static HttpWebResponse SendMakePfxResponse(FormCertRequestData data, bool bCanceled = false)
        {
            XmlElement rootRespEl;
            XmlDocument doc = InitResponseDoc(Common.MakePFXRootElement, data.DocID, out rootRespEl);
            XmlElement respContent = doc.CreateElement(Common.REQUEST_ATTRIBUTE);

            if (bCanceled)
            {
                SetResultAttribute(rootRespEl, AppResponseResult.CANCEL);
                SetResultAttribute(respContent, AppResponseResult.CANCEL);
            }
            else if (String.IsNullOrEmpty(data.sPub64))
            {
                SetResultAttribute(rootRespEl, Resources.Error_Request_EmptyOrNull);
                SetResultAttribute(respContent, AppResponseResult.ERROR);
            }
            else
            {
                SetResultAttribute(rootRespEl, AppResponseResult.OK);
                SetResultAttribute(respContent, AppResponseResult.OK);
            }
            rootRespEl.AppendChild(respContent);

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }
        #endregion

        #region Plugin Info
        /// <summary>
        /// Ignores data; the reply is fixed apart from the application's short name and version
        /// taken from Common.
        /// </summary>
        public static string CreatePluginInfoResponse(FormPluginInfoData data)
        {
            return "<response result=\"1\"><client name=\"" + Common.APP_NAME_SHORT + "\" version=\"" + Common.AppVersion + "\"/></response>";
        }

        /// <summary>
        /// Null data is logged and returns null without posting; otherwise the reply always reports
        /// OK with the client element.
        /// </summary>
        public static HttpWebResponse SendPluginInfoResponse(FormPluginInfoData data)
        {
            if (data == null)
            {
                Logger.Log(Resources.Error_SendPluginInfoResponse_DataNull, Logger.Verbosity.DEFAULT);
                return null;
            }

            XmlElement respRootEl;
            XmlDocument doc = InitResponseDoc(Common.InfoRootElement, data.DocID, out respRootEl);
            SetResultAttribute(respRootEl, AppResponseResult.OK);

            XmlElement infoEl = doc.CreateElement(Common.ResponseClientElement);
            infoEl.SetAttribute(Common.VersionAttribute, Common.AppVersion);
            infoEl.SetAttribute(Common.NameAttribute, Common.APP_NAME_SHORT);

            respRootEl.AppendChild(infoEl);

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }

        #endregion

        /// <summary>
        /// Signs through GetSignature and returns the reply as a string. Cancellation skips all
        /// signing and gives result 2, and null data gives result 3 with an error text. Otherwise
        /// the loop repeats signing until verification succeeds or the user decides, and any
        /// exception ends with result 2. After a normal exit the optional signing history is
        /// written and CreateSignResponse builds the final string.
        /// </summary>
        public static string SignAndCreateResponse(FormSignData data, TElX509Certificate cert, bool bCancelled, CertDlg certDlg, IWin32Window owner)
        {
            string reason = null, locality = null;

            byte[] signedData = null;
            string certAsBase64 = null;

            string err = null;

            if (!bCancelled)
            {
                if (data == null)
                {
                    err = Resources.Error_CreateSignResponse_DataNull;
                }
                else
                {
                    CertDlg certDlgLocal = null;

                    while (true)
                    {
                        // Reason and locality come from the dialog only after it has been shown
                        // once; on the first pass both are null. The cert argument is never
                        // replaced in this method, so a new pass signs with the same certificate
                        // and only these two values can change.
                        reason = certDlgLocal != null ? certDlgLocal.Reason : null;
                        locality = certDlgLocal != null ? certDlgLocal.Locality : null;

                        try
                        {
                            TSBPublicKeyVerificationResult verificationResult;
                            GetSignature(data, cert, out signedData, out certAsBase64, out verificationResult);

                            // *** 4. Signature Check Result Evaluation

                            if (verificationResult == TSBPublicKeyVerificationResult.pkvrSuccess)
                            {
                                break;
                            }
                            else
                            {
                                // Yes shows the certificate dialog and signs again, No keeps the
                                // signature that failed verification, and Cancel returns result 2.
                                DialogResult dureslt = Util.InvokeMessageBox(owner, Resources.Error_SignHash_SignatureVerification, Util.CreateErrorTitle(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);
                                if (dureslt == DialogResult.Yes)
                                {
                                    if (certDlgLocal == null)
                                    {
                                        // The caller's dialog is used when given, otherwise a
                                        // choose-cert dialog is made; either way it is set up once
                                        // and reused on later passes.
                                        certDlgLocal = certDlg ?? new CertDlg(CertDlg.CertDlgOptions.DialogConfiguration.ChooseCert);
                                        certDlgLocal.ShowInTaskbar = true;
                                    }
                                    if ( certDlgLocal.ShowDialog(owner) != DialogResult.OK )
                                    {
                                        return "<response result=\"2\"/>";
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else if (dureslt == DialogResult.No)
                                {
                                    // *** no action, we pass through with partial result
                                    break;
                                }
                                else if (dureslt == DialogResult.Cancel)
                                {
                                    return "<response result=\"2\"/>";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A cancelled PIN entry and a wrong PIN are only logged, an algorithm
                            // mismatch gets a plain message box, and everything else gets the
                            // detailed dialog; all branches then reach the result-2 return below.
                            if (Util.IsProviderException_Cancelled(ex))
                            {
                                Logger.Log(Resources.Warn_Pkcs11Error_Cancel, Logger.Verbosity.DEFAULT);
                            }
                            else if (Util.IsProviderException_WrongPIN(ex))
                            {
                                Logger.Log(Resources.Error_Pkcs11Error_WrongPIN, Logger.Verbosity.DEFAULT);
                            }
                            else if (ex is AlgorithmMismatchException)
                            {
                                Util.InvokeMessageBox(owner, ex.Message, Util.CreateErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                string exMsg;
                                // This message text is matched literally and replaced by
                                // Resources.Error_FailedToAcquireKeyContext; any other message is
                                // shown as is, with ex.ToString() as the details.
                                if (ex.Message.Contains("Unable to get Key Context"))
                                {
                                    exMsg = Resources.Error_FailedToAcquireKeyContext;
                                }
                                else
                                {
                                    exMsg = ex.Message;
                                }
		                        Util.InvokeDetailedMessage(owner, string.Format(Resources.Error_SignHash_Exception, exMsg), Util.CreateMsgBoxTitle(Resources.Error), ex.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                            }
                            return "<response result=\"2\"/>";  // *** cancel signature in all cases
                        }
                    } // while

                    // HISTORY
                    if (RegistrySettings.LogSignaturesHistory)
                    {
                        // Runs when the loop ends by break, whether verification passed or the
                        // user accepted a failed one with No. The record stores an empty document
                        // input and local time, and certificate fields are filled only for a
                        // non-null cert.
                        SignRecord record = new SignRecord { DocumentInput = "", SigningTime = DateTime.Now };
                        if (cert != null)
                        {
                            record.SigningCertSubjectCN = cert.SubjectName.CommonName;
                            record.SigningCertSerial = BitConverter.ToString(cert.SerialNumber);
                            record.SigningCertID = cert.CreateCertificateID();
                        }
                        record.Save();
                    }
                }
            }

            return CreateSignResponse(signedData, cert, reason, locality, bCancelled, err);
        }

        /// <summary>
        /// Precedence: cancellation, then an error text, then missing signed data or certificate,
        /// then success. The error text is placed as is between the response tags. Success carries
        /// the Base64 signature followed by a certificate element of the same shape as in
        /// CreateChooseCertResponse, with null reason or locality written empty.
        /// </summary>
        public static string CreateSignResponse(byte[] signedData, TElX509Certificate cert, string reason, string locality, bool bCancelled, string error)
        {
            string doc;
            if (bCancelled)
            {
                doc = "<response result=\"2\"/>";
            }
            else
            {
                if (error != null)
                {
                    doc = "<response result=\"3\">" + error + "</response>";
                }
                else
                {
                    if (signedData == null || cert == null)
                    {
                        doc = "<response result=\"3\"/>";
                    }
                    else
                    {
                        doc = String.Format("<response result=\"1\"><signedData mimetype=\"application/octet-stream\">{0}</signedData><certificate id=\"{1}\" reason=\"{2}\" location='{3}'>{4}</certificate></response>",
                            Convert.ToBase64String(signedData),
                            cert.CreateCertificateID(),
                            Util.StringOrEmpty(reason),
                            Util.StringOrEmpty(locality),
                            Convert.ToBase64String(cert.CertificateBinary));
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Posted counterpart of SignAndCreateResponse. Cancellation, null data and a null cert are
        /// answered before any signing; null data makes SendSignResponse return null without
        /// posting. The retry loop and exception handling match the string version, but every exit
        /// from the loop other than break posts a cancel reply. History is written only when
        /// signing produced data.
        /// </summary>
        public static HttpWebResponse SignAndSendResponse(FormSignData data, TElX509Certificate cert, bool bCancelled, CertDlg certDlg, IWin32Window owner)
        {
            XmlElement response;
            XmlDocument doc = InitResponseDoc(Common.SignRootElement, data != null ? data.DocID : "", out response);

            if (bCancelled)
            {
                return SendSignResponse(data, null, cert, null, null, true, null);
            }
            if (data == null)
            {
                return SendSignResponse(null, null, null, null, null, false, null);   // ***
            }
            if (cert == null)
            {
                return SendSignResponse(data, null, null, null, null, false, null);
            }

            byte[] signedData = null;
            CertDlg certDlgLocal = null;

            string reason;
            string locality;

            while (true)
            {
                // First pass reads null for both; after the dialog has been shown they take its
                // Reason and Locality, which SendSignResponse writes only when not null.
                reason = certDlgLocal != null ? certDlgLocal.Reason : null;
                locality = certDlgLocal != null ? certDlgLocal.Locality : null;

                try
                {
                    TSBPublicKeyVerificationResult verificationResult;
                    string certAsBase64;
                    GetSignature(data, cert, out signedData, out certAsBase64, out verificationResult);

                    // *** 4. Signature Check Result Evaluation
                    if (verificationResult == TSBPublicKeyVerificationResult.pkvrSuccess)
                    {
                        break;
                    }
                    else
                    {
                        DialogResult dureslt = Util.ShowMessage(owner, Resources.Error_SignHash_SignatureVerification, Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);
                        if (dureslt == DialogResult.Yes)
                        {
                            if (certDlgLocal == null)
                            {
                                certDlgLocal = certDlg ?? new CertDlg(CertDlg.CertDlgOptions.DialogConfiguration.ChooseCert);
                                certDlgLocal.ShowInTaskbar = true;
                            }

                            if (certDlgLocal.ShowDialog(owner) == DialogResult.OK)
                            {
                                continue;
                            }
                            // Closing the dialog without OK cancels, as in SignAndCreateResponse.
                            return SendSignResponse(data, null, cert, null, null, true, null);
                        }
                        else if (dureslt == DialogResult.No)
                        {
                            // *** no action, we pass through with partial result
                            break;
                        }
                        else if (dureslt == DialogResult.Cancel)
                        {
                            return SendSignResponse(data, null, cert, null, null, true, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Util.IsProviderException_Cancelled(ex))
                    {
                        Logger.Log(Resources.Warn_Pkcs11Error_Cancel, Logger.Verbosity.DEFAULT);
                    }
                    else if (Util.IsProviderException_WrongPIN(ex))
                    {
                        Logger.Log(Resources.Error_Pkcs11Error_WrongPIN, Logger.Verbosity.DEFAULT);
                    }
                    else if (ex is AlgorithmMismatchException)
                    {
                        Util.InvokeMessageBox(owner, ex.Message, Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        string exMsg;
                        if (ex.Message.Contains("Unable to get Key Context"))
                        {
                            exMsg = Resources.Error_FailedToAcquireKeyContext;
                        }
                        else
                        {
                            exMsg = ex.Message;
                        }
                        Util.InvokeDetailedMessage(owner, string.Format(Resources.Error_SignHash_Exception, exMsg), Util.CreateMsgBoxTitle(Resources.Error), ex.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                    }
                    // Every exception posts a cancel response and ends the operation.
                    return SendSignResponse(data, null, cert, null, null, true, null);  // *** cancel signature in all cases
                }
            } // while

            // HISTORY
            if (signedData != null && RegistrySettings.LogSignaturesHistory)
            {
                // Same record as in SignAndCreateResponse; the signedData check above keeps a pass
                // that produced no data out of the history.
                SignRecord record = new SignRecord { DocumentInput = "", SigningTime = DateTime.Now };
                if (cert != null)
                {
                    record.SigningCertSubjectCN = cert.SubjectName.CommonName;
                    record.SigningCertSerial = BitConverter.ToString(cert.SerialNumber);
                    record.SigningCertID = cert.CreateCertificateID();
                }
                record.Save();
            }

            // Reached only through break, so signedData holds the last signature, whether verified
            // or accepted with No.
            return SendSignResponse(data, signedData, cert, reason, locality, false, null);
        }

        /// <summary>
        /// Builds and posts the sign reply. Checks run in order: cancel, null data, null cert, then
        /// missing signed data, each failure giving an error result with a resource text as detail.
        /// A document is built even for null data, but then no URL exists, so the method returns
        /// null without posting.
        /// </summary>
        public static HttpWebResponse SendSignResponse(FormSignData data, byte[] signedData, TElX509Certificate cert, string reason, string locality, bool bCancelled, string error)
        {
            XmlElement response;
            XmlDocument doc = InitResponseDoc(Common.SignRootElement, data != null ? data.DocID : "", out response);

            if (bCancelled)
            {
                SetResultAttribute(response, AppResponseResult.CANCEL);
            }
            else if (data == null)
            {
                SetResultAttribute(response, Resources.Error_CreateSignResponse_DataNull);
            }
            else if (cert == null)
            {
                SetResultAttribute(response, Resources.Error_SendSignResponse_CertNull);
            }
            else
            {
                string certAsBase64 = Convert.ToBase64String(cert.CertificateBinary);
                // certAsBase64 is empty only for an empty CertificateBinary; either that or a null
                // signedData gives the no-signed-data error.
                if (signedData == null || String.IsNullOrEmpty(certAsBase64))
                {
                    SetResultAttribute(response, Resources.Error_SendSignResponse_NoSignedData);
                }
                else
                {
                    SetResultAttribute(response, AppResponseResult.OK);

                    XmlElement signedEl = doc.CreateElement(Common.ResponseSignedDataElement);
                    signedEl.InnerText = Convert.ToBase64String(signedData);
                    response.AppendChild(signedEl);

                    XmlElement certEl = doc.CreateElement(Common.ResponseCertElement);
                    certEl.SetAttribute(Common.CertIdAttribute, cert.CreateCertificateID());
                    if (reason != null)
                        certEl.SetAttribute(Common.REASON_ATTRIBUTE, reason);
                    if (locality != null)
                        certEl.SetAttribute(Common.LOCATION_ATTRIBUTE, locality);
                    certEl.InnerText = certAsBase64;
                    response.AppendChild(certEl);
                }
            }

            if (data == null)
            {
                return null;
            }
            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc);
        }

        #region Send HTTP Request
        /// <summary>
        /// Posts data.sBase64in, decoded from Base64, to data.sUrl with the stored headers,
        /// cookies, credentials and optional client certificate; the NTLM flag makes Post use
        /// NetworkCredential instead of the custom auth header. Invalid Base64 makes
        /// Convert.FromBase64String throw FormatException before any request. data must be
        /// non-null, since data.auth is read first.
        /// </summary>
        public static WebResponse SendClientData(FormSendData data, string token, bool useWinInet = false)
        {
            if (data.auth == AuthMethod.NONE)
            {
                 Logger.Log(Resources.CUS_SendClientData_NoPrompt, Logger.Verbosity.DEFAULT);
            }
            else
            {
                 Logger.Log(Resources.CUS_SendClientData_LoginMethod + data.auth.ToString() + " '" + data.AuthUsername + "'", Logger.Verbosity.DEFAULT);
            }

            return Post(Common.HTTP_POST_METHOD, data.sUrl, Convert.FromBase64String(data.sBase64in), data.sHeadersIn, data.Cookies, data.AuthUsername, data.AuthPassword, data.auth== AuthMethod.NTLM, data != null && data.AuthCertificate != null ? data.AuthCertificate.ToX509Certificate2(true) : null, token, true, useWinInet);
        }

        /// <summary>
        /// Sends data and, on failure, asks for credentials and calls itself again with canRetry
        /// false. WinINET is used only when bForceLogin is set and the method is BASIC or NTLM, and
        /// then the login dialog is skipped; recursive calls leave bForceLogin at its default
        /// false. Returns true only when some call in the chain copied a successful response into
        /// data.
        /// </summary>
        private static bool SendClientDataNTLM(FormSendData data, IWin32Window owner, bool canRetry = true, bool bForceLogin = false)
        {
            bool useWinInet = bForceLogin && (data.auth == AuthMethod.BASIC || data.auth == AuthMethod.NTLM);
            // The two ifs nest without braces: the dialog block below runs only when WinINET is
            // not used and the method is neither NONE nor ERROR.
            if (!useWinInet)
            if (data.auth != AuthMethod.NONE && data.auth != AuthMethod.ERROR)
            {
                // A fresh dialog is built on first use or when canRetry is true; retries reuse the
                // existing one and pass it the current data.
                if (_LoginDlg == null || canRetry)
                {
                    _LoginDlg = new ServiceLoginDlg(data)
                    {
                        ShowInTaskbar = true
                    };
                }
                else
                {
                    _LoginDlg.SetSendData(data);
                }

                Logger.Log(Resources.CUS_SendClientData_Show_DLG, Logger.Verbosity.DEFAULT);

                if (_LoginDlg.ShowDialog(owner) != DialogResult.OK)
                {
                    Logger.Log(Resources.CUS_SendClientData_Close_DLG_Cancel, Logger.Verbosity.DEFAULT);
                    return false;
                }
                else
                {
                    data.AuthUsername = _LoginDlg.Username;
                    data.AuthPassword = _LoginDlg.Password;
                    data.AuthCertificate = _LoginDlg.Certificate;
                    data.LoginSetByUser = true;
                    // For SMS and TOKEN the local data is replaced by the dialog's NewSendData;
                    // this changes only this call's variable, so the caller's object keeps the
                    // credentials set just above, while later writes such as Status and the output
                    // go to the new object.
                    if (data.auth == AuthMethod.SMS || data.auth == AuthMethod.TOKEN)
                        data = _LoginDlg.NewSendData;
                }
            }

            // No OTP token is passed here, so Post builds its auth header from user and password
            // only.
            WebResponse resp = SendClientData(data, null, useWinInet);

            // A null response means Post got no response object at all; the message it left in
            // RequestError is shown below.
            if (resp == null)
            {
                data.Status = null;
                
                // With a client certificate the certificate error is shown and the method retries
                // with canRetry false, reusing the dialog when it is shown.
                if (data.AuthCertificate != null)
                {
                    Logger.Log(Resources.Error_RemoteLogin_Cert, Logger.Verbosity.DEFAULT);
                    Util.ShowMessage(owner, Resources.Error_RemoteLogin_Cert, Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                  
                    return SendClientDataNTLM(data, owner, false);
                }
                else if (data.auth == AuthMethod.ERROR)
                {
                    Util.ShowMessage(owner, String.Format(Resources.Error_RemoteLogin_ConnectionError, data.OutputRaw ?? string.Empty), Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                    
                // For a known method the error is wrapped in the connection-error text; for
                // UNKNOWN only a non-empty RequestError is shown. Either way auth becomes UNKNOWN,
                // so a later call on this data shows the login dialog unless WinINET is used.
                if (data.auth != AuthMethod.UNKNOWN)
                {
                    Util.ShowMessage(owner, String.Format(Resources.Error_RemoteLogin_ConnectionError, RequestError ?? string.Empty), Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    if (!String.IsNullOrEmpty(RequestError))
                    {
                        Util.ShowMessage(owner, RequestError, Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                data.auth = AuthMethod.UNKNOWN;
                return false;
            }
            if (resp is HttpWebResponse)
            {
                HttpWebResponse response = resp as HttpWebResponse;
                Logger.Log(Resources.CUS_SendClientData_Response + response.StatusCode, Logger.Verbosity.DEFAULT);

                // Status is recorded before any retry, so it holds the status of the most recent
                // response.
                data.Status = new HttpStatus(((int)response.StatusCode), response.StatusDescription);

                // Any status but 200 OK leads to a retry: for a known method the user first
                // confirms, then a 401 challenge picks the next method and any other status resets
                // it to UNKNOWN.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (data.auth != AuthMethod.UNKNOWN)
                    {
                        if (Util.ShowMessage(owner, string.Format(Resources.Error_RemoteLogin_Basic_Prompt, response.StatusCode.ToString()), Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The header is lowercased before matching, so the Common scheme names and
                        // the cert realm label only match when written in lowercase. Example:
                        // 'Basic realm="x"' gives BASIC, or CERT when the realm contains
                        // Common.CERT_AUTHENTICATION_LABEL; 'Negotiate' or 'NTLM' give NTLM; an
                        // unknown scheme leaves auth as it was.
                        string authType = response.GetResponseHeader(Common.WWW_AUTHENTICATE);
                        if (authType != null)
                        {
                            authType = authType.ToLower();
                            if (authType.Contains(Common.BASIC_AUTHENTICATION))
                            {
                                string authRealm = Util.GetRealm(authType);
                                if (authRealm != null && authRealm.Contains(Common.CERT_AUTHENTICATION_LABEL))
                                {
                                    data.auth = AuthMethod.CERT;
                                }
                                else
                                {
                                    data.auth = AuthMethod.BASIC;
                                }
                            }
                            else if (authType.Contains(Common.NTLM_AUTHENTICATION) || authType.Contains(Common.NEGOTIATE_AUTHENTICATION))
                            {
                                data.auth = AuthMethod.NTLM;
                            }
                        }
                    }
                    else
                    {
                        data.auth = AuthMethod.UNKNOWN;
                    }
                    
                    return SendClientDataNTLM(data, owner, false);
                }

                if (data.auth == AuthMethod.SMS || data.auth == AuthMethod.TOKEN)
                {
                    // For SMS and TOKEN a background GET replays the session cookies after a
                    // successful send; its outcome does not affect this method.
                    SendEmptyRequest(data);
                }

                data.nRetCode = (int)response.StatusCode;
                
                // Each header is written as 'Key: value' plus CRLF, using only the first value of
                // a header with several; lines are appended to sHeadersOut, so any earlier content
                // stays in front.
                for (int i = 0; i < resp.Headers.Count; i++)
                {
                    string HeaderKey = resp.Headers.GetKey(i);
                    data.sHeadersOut += HeaderKey + ": " + resp.Headers.GetValues(i)[0] + "\r\n";                   
                }

                // The response stream is passed to data.SetOutput; this method does not read it
                // itself.
                data.SetOutput(resp.GetResponseStream());
                return true;
            }
            else if (resp is WinINETResponse)
            {
                // WinINET responses follow the same plan with some differences: the failure
                // message appears only when a username is set, a Basic challenge always means
                // BASIC with no realm check, and any non-401 status asks Yes/No whatever the
                // current method before resetting to UNKNOWN.
                WinINETResponse response = resp as WinINETResponse;
                Logger.Log(Resources.CUS_SendClientData_Response + response.Status.Code, Logger.Verbosity.DEFAULT);

                data.Status = response.Status;

                if (response.Status.Code != 200)
                {
                    if (data.auth != AuthMethod.UNKNOWN)
                    {
                        if (!String.IsNullOrEmpty(data.AuthUsername))
                        {
                            Util.ShowMessage(owner, string.Format(Resources.Error_RemoteLogin_Basic, response.Status.Code), Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (response.Status.Code == 401)
                    {
                        string authType = response.GetResponseHeader(Common.WWW_AUTHENTICATE);
                        if (authType != null)
                        {
                            authType = authType.ToLower();
                            if (authType.Contains(Common.BASIC_AUTHENTICATION))
                            {
                                data.auth = AuthMethod.BASIC;
                            }
                            else if (authType.Contains(Common.NTLM_AUTHENTICATION) || authType.Contains(Common.NEGOTIATE_AUTHENTICATION))
                            {
                                data.auth = AuthMethod.NTLM;
                            }
                         }
                    }
                    else
                    {
                        if (Util.ShowMessage(owner, string.Format(Resources.Error_RemoteLogin_Basic_Prompt, response.Status.Code.ToString()), Util.CreateMsgBoxTitle(Resources.Error), MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                        {
                            return false;
                        }
                        data.auth = AuthMethod.UNKNOWN;
                    }
                    
                    return SendClientDataNTLM(data, owner, false);
                }

                if (data.auth == AuthMethod.SMS || data.auth == AuthMethod.TOKEN)
                {
                    SendEmptyRequest(data);
                }

                data.nRetCode = response.Status.Code;

                if (!string.IsNullOrEmpty(response.ResponseHeaders))
                {
                    // The raw header block is split into lines, and each line on ': ' with empty
                    // parts dropped; only the first two parts are kept. Example: 'X-A: b: c'
                    // splits into X-A, b and c and is written as 'X-A: b'; a line without ': ' is
                    // copied whole.
                    var headers = response.ResponseHeaders.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var separator = new string[] { ": " };
                    foreach (var h in headers)
                    {
                        var hData = h.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (hData.Length > 1)
                            data.sHeadersOut += hData[0] + ": " + hData[1] + "\r\n";
                        else
                            data.sHeadersOut += hData[0] + "\r\n";
                    }
                }
                data.SetOutput(response.ResponseData);
                return true;
            }
            // A response of any other type is treated as failure.
            return false;
        }

        /// <summary>
        /// Fire-and-forget GET that replays data.Cookies on a BackgroundWorker; it is skipped when
        /// data or its cookies are null or empty. The caller does not wait for it, its response is
        /// not read, and failures are only logged. The delegate captures data, so changes made to
        /// it before the worker runs are seen by the request.
        /// </summary>
        private static void SendEmptyRequest(FormSendData data)
        {
            if (data == null || data.Cookies == null || data.Cookies.Count == 0)
                return;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                try
                {
                    Uri uriData = new Uri(data.sUrl);
                    HttpWebRequest emptyRequest = (HttpWebRequest)WebRequest.Create(Common.HTTPS_PREFIX + uriData.Host + "/" + data.sUrl);
                    emptyRequest.Method = Common.HTTP_GET_METHOD;
                    emptyRequest.UserAgent = Common.AppUserAgent;
                    // Each call generates a fresh traceparent header value.
                    emptyRequest.Headers.Add(Common.TRACEPARENT, Traceparent.GenerateNew(false).ToString());
                    
                    Util.ApplyProxy(emptyRequest);
                    if (emptyRequest.CookieContainer == null)
                        emptyRequest.CookieContainer = new CookieContainer();

                    // Adding a collection without a URI needs each cookie to carry its own domain;
                    // otherwise Add throws and the catch only logs it.
                    emptyRequest.CookieContainer.Add(data.Cookies);
                    var response = (HttpWebResponse)emptyRequest.GetResponse();
                }
                catch (Exception x)
                {
                    Logger.Log(Resources.Error_RemoteLogin_EmptyGetRequest + x.Message, QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Probes data.sUrl with a HEAD request to choose an auth method. A 200 answer means NONE;
        /// TLS-level failures (secure channel, trust or send) mean CERT; a WebException carrying an
        /// HTTP response is judged by the overload below; anything else stores the message as
        /// output and ends in ERROR. GetResponse throws for error statuses, so most non-200 answers
        /// arrive through the catch, and a non-200 status that does not throw falls through to
        /// ERROR.
        /// </summary>
        private static void ResolveAuthMethod(ref FormSendData data)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(data.sUrl);
                req.Method = Common.HTTP_HEAD_METHOD;
                Util.ApplyProxy(req);
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    data.auth = AuthMethod.NONE;
                    return;
                }
                
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.SecureChannelFailure || ex.Status == WebExceptionStatus.TrustFailure || ex.Status == WebExceptionStatus.SendFailure)
                {
                    data.auth = AuthMethod.CERT;
                    return;
                }
                else if (ex.Response is HttpWebResponse)
                {
                    data.auth = ResolveAuthMethod(ex.Response as HttpWebResponse);
                    return;
                }
                else
                {
                    data.SetOutput(ex.Message);
                }
            }
            catch (Exception ex)
            {
                // A WebException wrapped in another exception is unwrapped once and judged the
                // same way.
                if (ex.InnerException is WebException)
                {
                    var wex = ex.InnerException as WebException;
                    if (wex.Response is HttpWebResponse)
                    {
                        data.auth = ResolveAuthMethod(wex.Response as HttpWebResponse);
                        return;
                    }
                }
                data.SetOutput(ex.Message);
            }
            data.auth = AuthMethod.ERROR;
        }

        /// <summary>
        /// 403 maps to BASIC; 401 maps to NTLM when the lowercased WWW-Authenticate header names
        /// NTLM or Negotiate, and to BASIC otherwise, including when the header is absent; any
        /// other status gives ERROR.
        /// </summary>
        static AuthMethod ResolveAuthMethod(HttpWebResponse resp)
        {
            if (resp.StatusCode == HttpStatusCode.Forbidden)
            {
                return AuthMethod.BASIC;
            }
            if (resp.StatusCode == HttpStatusCode.Unauthorized)
            {
                string authType = resp.GetResponseHeader(Common.WWW_AUTHENTICATE);
                if (authType != null)
                {
                    authType = authType.ToLower();
                    if (authType.Contains(Common.NTLM_AUTHENTICATION) || authType.Contains(Common.NEGOTIATE_AUTHENTICATION))
                    {
                        return AuthMethod.NTLM;
                    }
                }
                return AuthMethod.BASIC;
            }
            return AuthMethod.ERROR;
        }

        /// <summary>
        /// The success reply's result attribute is the HTTP status code itself, such as
        /// result="404", not one of the 1/2/3 codes. Placeholders are reordered so content ({2})
        /// precedes header ({1}); both are inserted as is.
        /// </summary>
        public static string CreateClientResponse(FormSendData data, bool bCanceled = false)
        {
            string doc;
            if (bCanceled)
            {
                doc = "<response result=\"2\"></response>";
            }
            else
            {
                if (data == null)
                {
                    doc = "<response result=\"3\"></response>";
                }
                else
                {
                    doc = String.Format("<response result=\"{0}\"><content>{2}</content><header>{1}</header></response>",
                                             data.nRetCode, data.sHeadersOut, data.OutputBase64);
                }
            }
            return doc;
        }

        /// <summary>
        /// Posted client reply: result codes go on the response element and on a content element
        /// that carries the Base64 output and, unless cancelled, the headers and
        /// Common.DefaultReturnCode. The return-code attribute is that fixed default, not
        /// data.nRetCode, which only the string form reports.
        /// </summary>
        public static HttpWebResponse SendClientResponse(FormSendData data, bool bCanceled = false)
        {
            XmlElement rootEl;
            XmlDocument doc = InitResponseDoc(Common.SendRootElement, data == null ? "" : data.DocID, out rootEl);
            XmlElement contentEl = doc.CreateElement(Common.ResponseContentElement);

            if (bCanceled)
            {
                SetResultAttribute(rootEl, AppResponseResult.CANCEL);
                SetResultAttribute(contentEl, AppResponseResult.CANCEL);
            }
            else
            {
                if (data == null)
                {
                    SetResultAttribute(rootEl, AppResponseResult.ERROR);
                    SetResultAttribute(contentEl, AppResponseResult.ERROR);
                }
                else
                {
                    SetResultAttribute(rootEl, AppResponseResult.OK);
                    SetResultAttribute(contentEl, AppResponseResult.OK);
                    contentEl.InnerText = data.OutputBase64;
                }
            }
            contentEl.SetAttribute(Common.IdAttribute, data.DocID);
            contentEl.SetAttribute(Common.ReturnCodeAttribute, bCanceled ? "" : Common.DefaultReturnCode);
            contentEl.SetAttribute(Common.HeaderAttribute, bCanceled ? "" : data.sHeadersOut);
            rootEl.AppendChild(contentEl);

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc); 
        }

        #endregion

        #region Create/Send PDF Area Response
        /// <summary>
        /// Result decides the reply: null or ERROR gives 3, CANCEL gives 2, and OK gives 1 with
        /// either the empty signature field id or, when that is blank, the page and corner
        /// coordinates. A field id takes precedence over coordinates. Any other Result value is
        /// written by its enum name, and the whole reply is logged.
        /// </summary>
        public static string CreatePdfAreaResponse(FormGetAreaData data)
        {
            Logger.Log(Resources.CUS_PDF_Start, Logger.Verbosity.DEFAULT);

            string resp;

            if (data == null || data.Result == CUSResult.ERROR)
            {
                Logger.Log(Resources.CUS_PDF_Error, Logger.Verbosity.DEFAULT);
                resp = "<response result=\"3\"></response>";
            }
            else if (data.Result == CUSResult.CANCEL)
            {
                Logger.Log(Resources.CUS_PDF_Cancel, Logger.Verbosity.DEFAULT);
                resp = "<response result=\"2\"></response>";  // Cancel
            }
            else if (data.Result == CUSResult.OK)
            {
                if (!String.IsNullOrWhiteSpace(data.EmptySignatureFieldId))
                {
                    resp = "<response result=\"1\"><signature_field_id value=\"" + data.EmptySignatureFieldId + "\" /></response>";
                }
                else
                {
                    resp = String.Format("<response result=\"1\"><coordinates page=\"{0}\" x1=\"{1}\" y1=\"{2}\" x2=\"{3}\" y2=\"{4}\"></coordinates></response>",
                                         data.Page, data.X1, data.Y1, data.X2, data.Y2);
                }
            }
            else
            {
                resp = "<response result=\"" + data.Result + "\"></response>";
            }

            Logger.Log(resp, Logger.Verbosity.DEFAULT);

            return resp;
        }

        /// <summary>
        /// Same choices as CreatePdfAreaResponse, except that any Result other than ERROR and
        /// CANCEL is treated as OK. The area goes into one field element: a field id as its value
        /// attribute, or coordinates joined with commas in the order page, x1, y1, x2, y2, so page
        /// 2 with corners (10, 20) and (110, 70) gives '2,10,20,110,70'.
        /// </summary>
        public static HttpWebResponse SendGetAreaResponse(FormGetAreaData data)
        {
            Logger.Log(Resources.CUS_PDF_Start, Logger.Verbosity.DEFAULT);

            XmlElement elRespRoot;
            XmlDocument doc = InitResponseDoc(Common.GetAreaRootElement, data != null ? data.DocID : "", out elRespRoot);
            XmlElement elResponse = doc.CreateElement(Common.ResponseCoordinatesElement);

            if (data == null || data.Result == CUSResult.ERROR)
            {
                Logger.Log(Resources.CUS_PDF_Error, Logger.Verbosity.DEFAULT);
                SetResultAttribute(elRespRoot, AppResponseResult.ERROR);
                SetResultAttribute(elResponse, AppResponseResult.ERROR);
            }
            else if (data.Result == CUSResult.CANCEL)
            {
                Logger.Log(Resources.CUS_PDF_Cancel, Logger.Verbosity.DEFAULT);
                SetResultAttribute(elRespRoot, AppResponseResult.CANCEL);
                SetResultAttribute(elResponse, AppResponseResult.CANCEL);
            }
            else
            {
                // EXPORT Attributes
                SetResultAttribute(elRespRoot, AppResponseResult.OK);
                SetResultAttribute(elResponse, AppResponseResult.OK);

                XmlElement elCord = doc.CreateElement(Common.FIELDElement);
                if (!String.IsNullOrWhiteSpace(data.EmptySignatureFieldId))
                {
                    Logger.Log(Resources.CUS_PDF_SignatureField + data.EmptySignatureFieldId, Logger.Verbosity.DEFAULT);
                    elCord.SetAttribute(Common.ValueAttribute, data.EmptySignatureFieldId);
                }
                else
                {
                    Logger.Log(String.Format(Resources.CUS_PDF_Coordinates, data.Page, data.X1, data.Y1, data.X2, data.Y2), Logger.Verbosity.DEFAULT);
                    elCord.SetAttribute(Common.PdfCoordinatesAttribute, String.Format("{0},{1},{2},{3},{4}", data.Page, data.X1, data.Y1, data.X2, data.Y2));
                }
                elResponse.AppendChild(elCord);
            }
            elRespRoot.AppendChild(elResponse);

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc); 
        }
#endregion

#region Anonymize Message
        /// <summary>
        /// The result attribute is the lowercased enum name, such as 'ok' or 'cancel', unlike the
        /// numeric codes of most other replies; the Base64 output is added only when Result is OK
        /// and Output is set.
        /// </summary>
        public static string CreateAnonymizeResponse(FormAnonymizeData data)
        {
            Logger.Log(Resources.CUS_Anonymize_Start, Logger.Verbosity.DEFAULT);

            string rv =  "<response result=\"" + data.Result.ToString().ToLower() + "\">";
                    if (data != null && data.Output != null && data.Result == CUSResult.OK)
                    {
                        rv += Convert.ToBase64String(data.Output);
                    }
                    rv += "</response>";

            return rv;
        }

        /// <summary>
        /// A missing Output counts as an error even when Result is OK and is checked before CANCEL,
        /// so a cancelled call with no output reports ERROR. Only the OK path puts the Base64
        /// output, as a text node, into the child element, which is appended in every case.
        /// </summary>
        public static HttpWebResponse SendAnonymizeResponse(FormAnonymizeData data)
        {
            Logger.Log(Resources.CUS_Anonymize_Start, Logger.Verbosity.DEFAULT);

            XmlElement elRespRoot;
            XmlDocument doc = InitResponseDoc(Common.RedactRootElement, data != null ? data.DocID : "", out elRespRoot);
            XmlElement elResponse = doc.CreateElement(Common.ResponseOutputElement);

            if (data == null || data.Output == null || data.Result == CUSResult.ERROR)
            {
                Logger.Log(Resources.CUS_PDF_Error, Logger.Verbosity.DEFAULT);
                SetResultAttribute(elRespRoot, AppResponseResult.ERROR);
            }
            else if (data.Result == CUSResult.CANCEL)
            {
                Logger.Log(Resources.CUS_PDF_Cancel, Logger.Verbosity.DEFAULT);
                SetResultAttribute(elRespRoot, AppResponseResult.CANCEL);
            }
            else
            {
                // EXPORT Attributes
                SetResultAttribute(elRespRoot, AppResponseResult.OK);
                elResponse.AppendChild(doc.CreateTextNode(Convert.ToBase64String(data.Output)));
            }
            elRespRoot.AppendChild(elResponse);

            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc); 
        }
        #endregion

        #region List Certificates

        /// <summary>
        /// Always reports OK. The format attribute echoes data.Format, and a JSON body is added
        /// only when that format equals Common.CertificateListFormatJSON ignoring case; other
        /// formats give an empty certificates element.
        /// </summary>
        public static HttpWebResponse SendListCertsResponse(FormListCertsData data)
        {
            Logger.Log(Resources.CUS_ListCertificates_Start, Logger.Verbosity.DEFAULT);

            XmlElement elRespRoot;
            XmlDocument doc = InitResponseDoc(Common.ListCertsRootElement, data != null ? data.DocID : "", out elRespRoot);
            SetResultAttribute(elRespRoot, AppResponseResult.OK);

            XmlElement respContent = doc.CreateElement(Common.ResponseCertsElement);
            respContent.SetAttribute(Common.CUSFormatAttribute, data.Format);

            if (Common.CertificateListFormatJSON.EqualsIgnoreCase(data.Format))
            {
                respContent.AppendChild(doc.CreateTextNode(data.GetJSONString()));
            }

            elRespRoot.AppendChild(respContent);
            return SendCUSResponse(data.BaseUrl + data.RespUrl, doc); 
        }

        /// <summary>
        /// Returns null for any format other than JSON; the JSON text is inserted as is and the
        /// format attribute is the literal 'json'.
        /// </summary>
        public static string CreateListCertsResponse(FormListCertsData data)
        {
            string xml = null;
            if (Common.CertificateListFormatJSON.EqualsIgnoreCase(data.Format))
            {
                xml = "<response result=\"1\"><certificates format=\"json\">" + data.GetJSONString() + "</certificates></response>";
            }
            return xml;
        }

        #endregion

#region Common methods
        /// <summary>
        /// Null elements are ignored, and an enum value outside the three cases leaves the element
        /// unchanged.
        /// </summary>
        private static void SetResultAttribute(XmlElement el, AppResponseResult result)
        {
            if (el == null)
            {
                return;
            }

            switch (result)
            {
                case AppResponseResult.OK:
                    el.SetAttribute(Common.RESULT_ATTRIBUTE, Common.RESULT_OK);
                    break;
                case AppResponseResult.CANCEL:
                    el.SetAttribute(Common.RESULT_ATTRIBUTE, Common.RESULT_CANCEL);
                    break;
                case AppResponseResult.ERROR:
                    el.SetAttribute(Common.RESULT_ATTRIBUTE, Common.RESULT_ERROR);
                    break;
            }
        }

        /// <summary>
        /// Any call marks an error: result becomes Common.RESULT_ERROR, and the text goes into the
        /// detail attribute only when non-empty, which is how callers attach an error reason.
        /// </summary>
        private static void SetResultAttribute(XmlElement el, string detail)
        {
            if (el == null)
            {
                return;
            }
            el.SetAttribute(Common.RESULT_ATTRIBUTE, Common.RESULT_ERROR);
            if (!string.IsNullOrEmpty(detail))
            {
                el.SetAttribute(Common.DETAIL_ATTRIBUTE, detail);
            }
        }

        /// <summary>
        /// Posts doc as XML to URL and returns the server's HttpWebResponse. Cookies are added when
        /// given, and a failure while adding them is ignored so the post still goes out. Only an
        /// exception whose InnerException is a WebException yields a response, taken from that
        /// WebException; any other failure is logged and gives null.
        /// </summary>
        private static HttpWebResponse SendCUSResponse(string URL, XmlDocument doc, CookieCollection cookies = null)
        {
            try
            {
                // new Uri throws for an address that is not a valid absolute URI, such as a badly
                // joined BaseUrl and RespUrl, which lands in the catch and yields null.
                Uri uri = new Uri(URL);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = Common.HTTP_POST_METHOD;
                req.ContentType = Common.ContentTypeXML;
                req.UserAgent = Common.AppUserAgent;

                Util.ApplyProxy(req);

                if (cookies != null)
                {
                    try
                    {
                        CookieContainer c = new CookieContainer();
                        c.Add(uri, cookies);
                        req.CookieContainer = c;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Disposing the writer closes the request stream, which completes the body before
                // GetResponse sends the request and waits for the answer.
                using (StreamWriter sw = new StreamWriter(req.GetRequestStream()))
                {
                    doc.Save(sw);
                }

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();

                if (response != null)
                {
                    Logger.Log(Resources.CUS_SendChooseCertResponse_Response + response.StatusCode, Logger.Verbosity.DEFAULT);
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Log(Resources.Error_CUS_SendResponseException + ex.ToString(), Logger.Verbosity.DEFAULT);

                if (ex.InnerException is System.Net.WebException)
                {
                    return (System.Net.HttpWebResponse)((ex.InnerException as System.Net.WebException).Response);
                }
                return null;
            }
        }
#endregion

        /// <summary>
        /// GET through the shared Post: no body is sent and the other arguments pass through
        /// unchanged.
        /// </summary>
        public static WebResponse Get(string url, string headers, CookieCollection cookies, string user, string pass, bool ntlm, X509Certificate2 authCert = null, string otpToken = null, bool bAllowRedirect = true, bool useWinInet = false, int timeoutSeconds = -1)
        {
            return Post(Common.HTTP_GET_METHOD, url, null, headers, cookies, user, pass, ntlm, authCert, otpToken, bAllowRedirect, useWinInet, timeoutSeconds);
        }

        /// <summary>
        /// POST through the shared Post, with NTLM off unless asked for.
        /// </summary>
        public static WebResponse Post(string url, Byte[] data, string headers, CookieCollection cookies, string user, string pass, bool ntlm = false, X509Certificate2 authCert = null, string otpToken = null, bool bAllowRedirect = true, bool useWinInet = false, int timeoutSeconds = -1)
        {
            return Post(Common.HTTP_POST_METHOD, url, data, headers, cookies, user, pass, ntlm, authCert, otpToken, bAllowRedirect, useWinInet, timeoutSeconds);
        }

        /// <summary>
        /// Shared request routine for GET and POST. It clears _RequestError, then either hands the
        /// call to WinINET, which receives no cookies, client certificate, OTP token, timeout or
        /// redirect flag, or builds an HttpWebRequest with headers, credentials, certificate and
        /// cookies. Failures are logged and stored in _RequestError, and a WebException's response,
        /// when present, is still returned for callers such as SendClientDataNTLM to read.
        /// Util.CheckInitialized runs before the try, so its failure skips this handling.
        /// </summary>
        static WebResponse Post(string method, string url, byte[] data, string headers, CookieCollection cookies, string user, string pass, bool ntlm, X509Certificate2 authCert = null, string otpToken = null, bool bAllowRedirect = true, bool useWinInet = false, int timeoutSeconds = -1)
        {
            Util.CheckInitialized();

            try
            {
                Logger.Indent();
                _RequestError = null;
            
                if (useWinInet)
                {
                    return WinINET.Request(method, url, data, headers, user, pass, out _RequestError);
                }

                Uri uriData = new Uri(url);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uriData);
                req.Method = method;
                req.UserAgent = Common.AppUserAgent;
                req.ContentLength = data != null ? data.Length : 0;
                req.AllowAutoRedirect = bAllowRedirect;
                // Seconds to milliseconds: 30 becomes 30000; zero or a negative value keeps the
                // default timeout.
                if (timeoutSeconds > 0)
                {
                    req.Timeout = timeoutSeconds * 1000;
                }

                Util.ApplyProxy(req);

                if (!String.IsNullOrEmpty(headers))
                {
                    // Header lines split on either Common separator; each line is then split on ':
                    // ' with empty parts dropped, and only the first two parts are used. Example:
                    // 'X-A: b: c' sets X-A to 'b', and a line without ': ' is skipped.
                    string[] hs = new string[] { Common.HTTP_HEADER_SEPARATOR, Common.HTTP_HEADER_SEPARATOR2 };
                    string[] headerSeps = new string[] { ": " };

                    foreach (string header in headers.Split(hs , StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] r = header.Split(headerSeps, StringSplitOptions.RemoveEmptyEntries);
                        if (r != null && r.Length > 1)
                        {
                            Util.SetRequestHeader(ref req, r[0], r[1].TrimStart());
                        }
                    }
                }

                if (!String.IsNullOrEmpty(user))
                {
                    // With ntlm the credentials go to the request's Credentials for the framework
                    // to negotiate; otherwise the custom auth header is built by hand.
                    if (ntlm)
                    {
                        req.Credentials = new NetworkCredential(user, pass);
                    }
                    else
                    {
                        // The OTP token is appended directly after the password with no separator:
                        // user 'u', password 'p' and token '123' encode 'u:p123' as UTF-8 Base64.
                        // A null password becomes empty.
                        String credentials = user + ":" + Util.StringOrEmpty(pass);
                        if (otpToken != null)
                            credentials = credentials + otpToken;
                        req.Headers.Add(Common.CUSTOM_AUTH_HEADER, Common.CUSTOM_AUTH_BASIC + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials)));
                    }
                }

                if (authCert != null)
                {
                    req.ClientCertificates = new X509CertificateCollection() { authCert };
                }

                // A cookie that cannot be added, for example one whose domain does not match the
                // URL, makes Add throw before the container is assigned, so the request goes out
                // without any of the cookies.
                if (cookies != null)
                {
                    try
                    {
                        CookieContainer c = new CookieContainer();
                        c.Add(uriData, cookies);
                        req.CookieContainer = c;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Only POST writes a body; for POST with null data the request stream is still
                // opened, so an empty body is sent with the zero ContentLength set above.
                if (Common.HTTP_POST_METHOD.Equals(method, StringComparison.OrdinalIgnoreCase))
                {
                    if (data != null)
                    {
                        req.GetRequestStream().Write(data, 0, data.Length);
                    }
                    else
                    {
                        req.GetRequestStream();
                    }
                }

                HttpWebResponse response = (HttpWebResponse)req.GetResponse();

                if (response == null)
                {
                    Logger.Log(Resources.CUS_SendClientData_Response_Error, Logger.Verbosity.DEFAULT);
                }
                else
                {
                    Logger.Log(Resources.CUS_SendClientData_Response + response.StatusCode.ToString(), Logger.Verbosity.DEFAULT);
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Log(Resources.Error_Http + method + ": " + ex.ToString(), Logger.Verbosity.DEFAULT);
                _RequestError = ex.Message;

                // GetResponse throws WebException for error statuses; its Response, if any, is
                // returned so the caller still sees the status, while connection-level failures
                // carry a null Response.
                if (ex is System.Net.WebException)
                {
                    return (System.Net.HttpWebResponse)(ex as System.Net.WebException).Response;
                }
                else if (ex.InnerException is System.Net.WebException)
                {
                    return (System.Net.HttpWebResponse)(ex.InnerException as System.Net.WebException).Response;
                }
                return null;
            }
            finally
            {
                Logger.Unindent();
            }
        }
    }
}
