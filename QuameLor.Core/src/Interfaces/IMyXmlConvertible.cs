/*
 * Types implementing this build their own XML element inside a caller's document.
 */
namespace QuameLor.Core.Interfaces {

    public interface IMyXmlConvertible {
        System.Xml.XmlElement ToXml(ref System.Xml.XmlDocument doc, QuameLor.Core.Login.LoginEncryptionMode desiredEncryptionMode);
    }
}
