// Stand-in for SecureBlackbox's SBCustomCertStorage (TElCustomCertStorage, TElMemoryCertStorage): a list of certificates,
// chains built with the framework's X509Chain over the storage's certificates, PEM output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SBX509;

namespace SBCustomCertStorage
{
    public class TElCustomCertStorage : IDisposable
    {
        protected readonly List<TElX509Certificate> m_list = new List<TElX509Certificate>();

        public int Count => m_list.Count;

        public IList<TElX509Certificate> Certificates => m_list.AsReadOnly();

        public TElX509Certificate get_Certificates(int index)
        {
            return m_list[index];
        }

        public TElX509Certificate this[int index] => m_list[index];

        /// <summary>Adds a copy of the certificate; the copy keeps the private key link only with copyPrivateKey.</summary>
        public virtual void Add(TElX509Certificate certificate, bool copyPrivateKey)
        {
            m_list.Add(certificate.Clone(copyPrivateKey));
        }

        public virtual void Remove(int index)
        {
            m_list.RemoveAt(index);
        }

        /// <summary>Whether a certificate with the same encoding is in the storage.</summary>
        public bool Contains(TElX509Certificate certificate)
        {
            return IndexOf(certificate) >= 0;
        }

        protected int IndexOf(TElX509Certificate certificate)
        {
            var binary = certificate.CertificateBinary;
            return m_list.FindIndex(c => c.CertificateBinary.SequenceEqual(binary));
        }

        /// <summary>Adds every certificate of this storage, with its private key link, to the other one.</summary>
        public void ExportTo(TElCustomCertStorage storage)
        {
            foreach (var certificate in m_list)
                storage.Add(certificate, true);
        }

        /// <summary>
        /// The chain from the certificate up to its root, found with X509Chain among this storage's certificates (and
        /// the system's). Certificates of the chain that are in this storage are given as the storage holds them.
        /// </summary>
        public TElX509CertificateChain BuildChain(TElX509Certificate certificate)
        {
            var result = new List<TElX509Certificate>();
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                foreach (var c in m_list)
                    chain.ChainPolicy.ExtraStore.Add(c.Certificate);
                chain.Build(certificate.Certificate);
                foreach (var element in chain.ChainElements)
                {
                    var held = m_list.FirstOrDefault(c => c.CertificateBinary.SequenceEqual(element.Certificate.RawData));
                    result.Add(held ?? new TElX509Certificate(element.Certificate, null));
                }
            }
            return new TElX509CertificateChain(result);
        }

        /// <summary>Writes every certificate as a PEM block. The password would protect private keys, which are not written.</summary>
        public bool SaveToStreamPEM(Stream stream, string password)
        {
            var pem = new StringBuilder();
            foreach (var certificate in m_list)
            {
                pem.Append("-----BEGIN CERTIFICATE-----\r\n");
                pem.Append(Convert.ToBase64String(certificate.CertificateBinary, Base64FormattingOptions.InsertLineBreaks));
                pem.Append("\r\n-----END CERTIFICATE-----\r\n");
            }
            var bytes = Encoding.ASCII.GetBytes(pem.ToString());
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        public virtual void Dispose()
        {
        }
    }

    public class TElMemoryCertStorage : TElCustomCertStorage
    {
        public IList<TElX509Certificate> CertificateList => m_list.AsReadOnly();

        public void Clear()
        {
            m_list.Clear();
        }
    }
}
