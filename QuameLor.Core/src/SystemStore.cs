using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using QuameLor.Core.FormFlow;
using QuameLor.Core.HSM;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
    /// <summary>
    /// The user's personal certificate store (CurrentUser\My), into which the certificates of the
    /// remote signing service are imported. An imported certificate is linked to its remote key
    /// through the key provider info (CryptoAPI property), naming the service's provider and the
    /// key container; that step exists only on Windows.
    /// </summary>
    public class SystemStore
    {
        /// <summary>
        /// The provider the store's certificates of the service use. The registry keeps it as a
        /// number: 1 for the key storage provider (KSP, "software"), 2 for the cryptographic
        /// provider (CSP, "hardware"). The tray program names the two in several ways.
        /// </summary>
        public enum ProviderType
        {
            KSP_Microsoft = 1,
            CSP = 2,

            MicrosoftKeyStorageProvider = KSP_Microsoft,
            MicrosoftBaseCryptographicProvider = CSP,
            Software = KSP_Microsoft,
            Hardware = CSP,
        }

        private X509Store mStore;

        public bool Opened { get; private set; }

        /// <summary>
        /// The CryptoAPI handle of the open store (HCERTSTORE).
        /// </summary>
        public IntPtr hSysStore => mStore != null ? mStore.StoreHandle : IntPtr.Zero;

        private static bool RunsOnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Windows 7 and older have no key storage provider of the service.
        /// </summary>
        public static bool RunsOnWindows7OrLower()
        {
            return RunsOnWindows && Environment.OSVersion.Version < new Version(6, 2);
        }

        public bool Open()
        {
            try
            {
                mStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                mStore.Open(OpenFlags.ReadWrite);
                Opened = true;
            }
            catch (Exception ex)
            {
                Logger.Log("SystemStore.Open failed: " + ex.Message, Logger.Verbosity.DEFAULT);
                mStore = null;
                Opened = false;
            }
            return Opened;
        }

        public void Close()
        {
            mStore?.Close();
            mStore = null;
            Opened = false;
        }

        /// <summary>
        /// Adds the certificate, or replaces it when it is there already, and links it to its
        /// remote key. The key container is the certificate's alias, prefixed with the FormFlow
        /// organization ID and '#' for an organization's certificate. storeProviderType is the
        /// registry value of the provider (2 = CSP, another positive value = KSP); -1 or 0 takes
        /// the provider this Windows version has. Failures are thrown.
        /// </summary>
        public void AddCert(HSMCertificate cert, FFOrganization organization, int storeProviderType)
        {
            if (!Opened)
            {
                throw new InvalidOperationException("The system store is not open.");
            }

            ProviderType provider;
            if (storeProviderType > 0)
            {
                provider = storeProviderType == (int)ProviderType.CSP ? ProviderType.CSP : ProviderType.KSP_Microsoft;
            }
            else
            {
                provider = RunsOnWindows7OrLower() ? ProviderType.CSP : ProviderType.KSP_Microsoft;
            }

            string container = organization == null
                ? cert.Alias
                : organization.ID + FFOrganization.CONTAINER_NAME_DELIMITER + cert.Alias;

            // Not disposed: Mono's store keeps the added instance in its certificate list.
            X509Certificate2 storeCert = new X509Certificate2(cert.RawData);
            if (RunsOnWindows)
            {
                // Set on the context before adding: the store copies the context's properties.
                SetKeyProvInfo(storeCert.Handle, container, provider);
                cert.UpdateProviderName(ProviderName(provider));
            }
            mStore.Add(storeCert);
            Logger.Log($"SystemStore.AddCert: '{cert.Alias}' added under {provider}", Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Adds the certificate with the default provider; false when that failed (logged).
        /// </summary>
        public bool AddCert(HSMCertificate cert, FFOrganization organization)
        {
            try
            {
                AddCert(cert, organization, -1);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("SystemStore.AddCert failed: " + ex, Logger.Verbosity.DEFAULT);
                return false;
            }
        }

        /// <summary>
        /// Moves every certificate of the service in the store (those whose key provider is the
        /// service's CSP or KSP) to the given provider, keeping its key container. Returns how
        /// many certificates were changed; 0 when there are none (or the system has no
        /// CryptoAPI).
        /// </summary>
        public int ChangeHSMProvider(ProviderType providerType)
        {
            if (!Opened || !RunsOnWindows)
            {
                return 0;
            }

            int changed = 0;
            foreach (X509Certificate2 storeCert in mStore.Certificates)
            {
                Native.CRYPT_KEY_PROV_INFO info = GetKeyProvInfo(storeCert.Handle);
                if (info != null && Util.IsETokenProvider(info.pwszProvName))
                {
                    SetKeyProvInfo(storeCert.Handle, info.pwszContainerName, providerType);
                    changed++;
                }
            }
            Logger.Log($"SystemStore.ChangeHSMProvider({providerType}): {changed} certificate(s) changed", Logger.Verbosity.DEFAULT);
            return changed;
        }

        /// <summary>
        /// Gives each listed certificate that is in the store the provider name its store copy
        /// names now.
        /// </summary>
        public void UpdateProviderNames(ref List<HSMCertificate> certificates)
        {
            if (!Opened || !RunsOnWindows || certificates == null)
            {
                return;
            }

            foreach (HSMCertificate cert in certificates)
            {
                X509Certificate2Collection found = mStore.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false);
                if (found.Count > 0)
                {
                    Native.CRYPT_KEY_PROV_INFO info = GetKeyProvInfo(found[0].Handle);
                    if (info != null)
                    {
                        cert.UpdateProviderName(info.pwszProvName);
                    }
                }
            }
        }

        private static string ProviderName(ProviderType providerType)
        {
            return providerType == ProviderType.CSP ? Constants.CSP_Name : Constants.KSP_Name;
        }

        private static void SetKeyProvInfo(IntPtr certContext, string container, ProviderType providerType)
        {
            var info = new Native.CRYPT_KEY_PROV_INFO
            {
                pwszContainerName = container,
                pwszProvName = ProviderName(providerType),
                // A CNG (KSP) key has no CryptoAPI provider type and no key spec.
                dwProvType = providerType == ProviderType.CSP ? Native.PROV_RSA_FULL : 0,
                dwKeySpec = providerType == ProviderType.CSP ? Native.AT_KEYEXCHANGE : 0,
            };
            if (!Native.CertSetCertificateContextProperty(certContext, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, 0, info))
            {
                throw new ExternalException("CertSetCertificateContextProperty failed", Marshal.GetLastWin32Error());
            }
        }

        private static Native.CRYPT_KEY_PROV_INFO GetKeyProvInfo(IntPtr certContext)
        {
            uint size = 0;
            if (!Native.CertGetCertificateContextProperty(certContext, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref size))
            {
                return null;
            }
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                if (!Native.CertGetCertificateContextProperty(certContext, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, buffer, ref size))
                {
                    return null;
                }
                return Marshal.PtrToStructure<Native.CRYPT_KEY_PROV_INFO>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
