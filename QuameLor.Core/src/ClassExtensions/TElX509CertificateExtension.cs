/*
 * Adds extension methods to TElX509Certificate that answer questions about a certificate's private
 * key, its qualified status, its allowed usages and its display text. IsOnHardware first checks
 * the Common.HWCertsInfo cache, then the .NET CSP container info. Only if that throws does it fall
 * back to the CryptoAPI/CNG probe in IsOnHardware_Native, which HSM_LOCK serialises, or to a
 * provider-name check built on GetCryptoProviderName and the registry. Qualified-status checks
 * parse the QCStatements extension with ASN1Parser and look for ETSI OIDs inside it. Storage
 * origin is kept in PKCS11Label as an "hsm:" or "sbt:" prefix, which the alias methods and
 * CreateCertificateID read back.
 */
using QuameLor.Core.ASN1;
using QuameLor.Core.ASN1.Model;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using Microsoft.Win32;
using SBAlgorithmIdentifier;
using SBCustomCertStorage;
using SBX509;
using SBX509Ext;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace QuameLor.Core.ClassExtensions {

    /// <summary>
    /// Třída obsahující extenze k certifikátům.
    /// </summary>
    public static class TElX509CertificateExtension {

        /// <summary>
        /// Prefix written into PKCS11Label by SetNativeHSMAlias and recognised by IsFromNativeHSM,
        /// GetNativeHSMAlias and CreateCertificateID; e.g. alias "key1" becomes the label
        /// "hsm:key1".
        /// </summary>
        public const string HSM_PREFIX = "hsm:";
        /// <summary>
        /// Counterpart of HSM_PREFIX for SBT containers, written by SetSBTAlias and read by
        /// IsFromSBT, GetSBTAlias and CreateCertificateID; e.g. alias "slot2" becomes "sbt:slot2".
        /// </summary>
        public const string SBT_PREFIX = "sbt:";

        private const int CMARKER_ENCRYPTED_KEY_CARD = 20;

        /// <summary>
        /// Příznak rozšíření Key Usage v masce Included.
        /// </summary>
        private const int EXTENSION_KEY_USAGE = 4;

        /// <summary>
        /// Příznak rozšíření Extended Key Usage v masce Included.
        /// </summary>
        private const int EXTENSION_EXTENDED_KEY_USAGE = 2048;

        /// <summary>
        /// Lock pro synchronizaci nativních volání HW tokenu
        /// </summary>
        private static readonly object HSM_LOCK = new object();

        /// <summary>
        /// Ověří pomocí kryptografického API, jestli je soukromý klíč certifikátu uložen na HW tokenu.
        /// </summary>
        /// <param name="cert">Certifikát, u kterého se má testovat, jestli je uložen na Hw tokenu.</param>
        /// <param name="canceled">Uživatel zrušil PIN pro otevření úložiště.</param>
        /// <returns>True pokud, klíč je na HW</returns>
        public static bool IsOnHardware(this TElX509Certificate cert, out bool canceled) {
            Logger.Log("Ověřuji, jestli je na HW tokenu uložen certifikát (" + GetSerialNumberAsHexString(cert, true) + ")", Logger.Verbosity.DEFAULT);
            // The Indent is balanced by the Unindent in the finally block, so every return path,
            // including the early ones, restores log indentation.
            Logger.Indent(1);
            bool result = false;
            // An out parameter must be assigned before any return, so it starts as false and only
            // the smart-card cancellation branch sets it to true.
            canceled = false;
            try {
                if (cert == null) {
                    return result;
                }
                {
                    // An answer cached by an earlier call wins over any probing; a null return
                    // means nothing is cached for this certificate yet, so the full probe runs.
                    var optResult = Common.HWCertsInfo.GetForCertID(cert);
                    if (optResult != null) {
                        return optResult.Value;
                    }
                }

                // Dash-separated hex of the serial number, e.g. bytes 0x01, 0xAB give "01-AB"; it
                // is used only in log messages.
                string certInfo = BitConverter.ToString(cert.SerialNumber);

                try {
                    X509Certificate2 x509certificate2 = cert.ToX509Certificate2(true);
                    if (x509certificate2 == null) {
                        Logger.Log("Certifikát se nepodařilo transformovat do typu X509Certificate2: " + certInfo, Logger.Verbosity.DEFAULT);
                        return result;
                    }
                    // Without a private key there is nothing to locate, so false is returned. This
                    // early return, like the one above, skips the cache update at the end.
                    if (x509certificate2.PrivateKey == null) {
                        Logger.Log("X509Certificate2 nemá privátní klíč, certifikát: " + certInfo, Logger.Verbosity.DEFAULT);
                        return result;
                    }

                    // Only CSP-backed DSA and RSA keys expose CspKeyContainerInfo. Any other key
                    // type leaves ci null, so result is false without raising an exception, and
                    // that false is cached below.
                    CspKeyContainerInfo ci =
                        (x509certificate2.PrivateKey as DSACryptoServiceProvider)?.CspKeyContainerInfo ??
                        (x509certificate2.PrivateKey as RSACryptoServiceProvider)?.CspKeyContainerInfo;
                    result = ci != null && ci.HardwareDevice;
                } catch (Exception ex) {
                    // Reaching this catch means the CSP path threw, for example while reading
                    // PrivateKey. result is still false here and is decided by the steps below.
                    Logger.Log("Certifikát " + certInfo + " není považován za soft-cert, protože se nepodařilo určit jeho ci.HardwareDevice.\n" +
                               Util.TrimEndingNewline(ex.Message) + ".", Logger.Verbosity.DEFAULT);

                    //Výpis certifikátu z registrů ...
                    var info = GetCryptoProviderInfoFromRegistry(cert);
                    // Provider name, type and DLL path from the registry are logged for diagnosis
                    // and kept in info for the provider-name check further down.
                    Logger.Log(string.Format("{0}: název providera: \"{1}\" , typ providera: \"{2}\" , cesta k dll: \"{3}\"", certInfo, info.Name, info.Type, info.DLL), Logger.Verbosity.DEFAULT);
                    // GetHRForException yields a signed HRESULT; the unchecked cast reinterprets
                    // its bits as uint so it can be compared with the hexadecimal constant below.
                    var hr = unchecked((uint)Marshal.GetHRForException(ex));
                    canceled = hr == 0x8010006E; //SCARD_W_CANCELLED_BY_USER: Akce byla zrušena uživatelem
                    // A cancelled PIN prompt returns before the cache update, so the next call
                    // probes again instead of reusing this negative answer.
                    if (canceled) {
                        return false;
                    }
                    // The native probe runs only outside VELDAREN mode and when the registry
                    // setting enables it; otherwise the result stays false. The provider-name
                    // check is used only when the native probe throws. A native result of false is
                    // kept as is.
                    if (Common.SpecMode != SpecialMode.VELDAREN && RegistrySettings.NativeHWCertCheck) {
                        // The lock lets only one thread at a time run the native CryptoAPI/CNG
                        // calls of IsOnHardware_Native.
                        lock (HSM_LOCK) {
                            try {
                                result = cert.IsOnHardware_Native();
                            } catch (Exception) {
                                Logger.Log("IsOnHardware_Native() pro certifikát " + certInfo + " spadla na Exception, došlo k fallbacku na IsOnHardware_ProviderName().", Logger.Verbosity.DEFAULT);
                                // When the native probe throws, the answer rests only on whether
                                // HasNameOfKnownHardwareProvider recognises the provider name read
                                // from the registry.
                                result = info.HasNameOfKnownHardwareProvider();
                            }
                        }
                    }
                }

                // Stores the decision so later calls return at the cache lookup above. Both the
                // CSP path and the exception path reach this line; the early returns and the
                // cancellation return do not.
                Common.HWCertsInfo.Set(cert, result);
                return result;
            } finally {
                Logger.Unindent(1);
                Logger.Log(string.Format("Certifikát {0} je na HW? {1} (zrušeno uživatelem: {2})", GetSerialNumberAsHexString(cert, true), result, canceled), Logger.Verbosity.DEFAULT);
            }

        }


        /// <summary>
        /// Ověří pomocí nativního WINAPI, jestli je soukromý klíč certifikátu uložen na HW tokenu.
        /// </summary>
        /// <param name="cert">Certifikát, u kterého se má testovat, jestli je uložen na Hw tokenu.</param>
        public static bool IsOnHardware_Native(this TElX509Certificate cert) {
            Logger.Log("Ověřuji nativními voláními, jestli je na HW tokenu certifikát (" + GetSerialNumberAsHexString(cert, true) + ")", Logger.Verbosity.DEFAULT);
            // Balanced by the Unindent in the finally block, which also logs the final result on
            // every path, including rethrown exceptions.
            Logger.Indent(1);
            IntPtr ptrKeyProvInfo = IntPtr.Zero;
            IntPtr hProv = IntPtr.Zero;
            IntPtr providerHandle = IntPtr.Zero;
            IntPtr ptrProvInfo = IntPtr.Zero;
            bool result = false;
            uint pcbData = 0;
            bool isSet = false;
            byte[] byteAttribVal = null;
            try {

                // A certificate without a native context handle cannot be queried through
                // CryptoAPI, so false is returned before any native call.
                if (cert == null || cert.CertHandle == IntPtr.Zero) {
                    return false;
                }

                // Dash-separated serial number, used only to identify the certificate in error and
                // log texts.
                var certId = BitConverter.ToString(cert.SerialNumber);

                //Nejdřív zjistím velikost bufferu na infoStruct, v parametru pcbData je pak velikost bufferu.
                if (Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData)) {
                    // Sized from the length the first call reported; the buffer is freed in the
                    // finally block.
                    ptrKeyProvInfo = Marshal.AllocHGlobal((int)pcbData);
                    if (Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, ptrKeyProvInfo, ref pcbData)) {

                        //Získám informace o certifikátu privátním klíču (jméno provideru atd.)
                        var struc = (Native.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(ptrKeyProvInfo, typeof(Native.CRYPT_KEY_PROV_INFO));
                        // Opens the CryptoAPI provider and container named in the key provider
                        // info; hProv is released in finally. If opening fails, the else branch
                        // retries through CNG with the same provider name.
                        if (Native.CryptAcquireContext(ref hProv, struc.pwszContainerName, struc.pwszProvName, struc.dwProvType, 0)) {
                            // byteAttribVal is still null, so this call only writes the required
                            // length into pcbData. Its return value is not checked; only the
                            // length decides the next step.
                            var resSet = Native.CryptGetProvParam(hProv, 3u, byteAttribVal, ref pcbData, 0);
                            // A zero length becomes an Error, which the catch below logs and
                            // rethrows, so IsOnHardware falls back to the provider-name check.
                            if (pcbData == 0) {
                                throw new Error("Velikost bufferu u KeyContainerPermissionFlags.KP_CERTIFICATE nabyla 0x00. Certifikát serialNo: " + certId, null);
                            } else {
                                byteAttribVal = new byte[pcbData];
                                if (!Native.CryptGetProvParam(hProv, 3u, byteAttribVal, ref pcbData, 0)) {
                                    throw new Error(string.Format("KP_CERTIFICATE: Serial No: {0}, winApiLastResult: 0x{1:x08}", certId, Marshal.GetLastWin32Error()), null);
                                }
                                // Keeps only the first pcbData/4 bytes of the returned data; e.g.
                                // 8 returned bytes leave 2, and those 2 are read as the flag
                                // value.
                                Array.Resize(ref byteAttribVal, (int)(pcbData / 4));
                                isSet = true;
                                Logger.Log("KeyContainerPermissionFlags.KP_CERTIFICATE: " + Util.BytesToHex(byteAttribVal, true, false), Logger.Verbosity.DEFAULT);
                            }
                        } else {
                            Logger.Log(String.Format("Serial No: {0}, winApiLastResult: 0x{1:x08} &{1}:u", certId, Marshal.GetLastWin32Error()), Logger.Verbosity.DEFAULT);

                            //CryptAcquireContext selhal, zkusím CNG provider
                            var scRes = Native.NCryptOpenStorageProvider(out providerHandle, struc.pwszProvName, 0);
                            // A non-success status from opening the CNG storage provider is raised
                            // as Error. providerHandle is released in finally whenever it was set.
                            if (scRes != Native.SECURITY_STATUS.ERROR_SUCCESS) {
                                throw new Error(string.Format("SerialNo: {0}: NCryptOpenStorageProvider: SECURITY_STATUS: {1}", certId, scRes), null);
                            }

                            /*
                             * Nejdřív je potřeba zjistit délku pole atributu KP_CERTIFICATE.
                             * Vrácená hodnota metody není brána v potaz.
                             * Do pcbByte by měla být přiřazena délka pole KP_CERTIFICATE.
                             * Pokud bude pcbByte == 0 pak držitel certifikátu nemá definován KP_CERTIFICATE.
                             */
                            int pcbByte = 0;
                            scRes = Native.NCryptGetProperty(providerHandle, Native.KP_CERTIFICATE, ptrProvInfo, 0, ref pcbByte, 0);
                            if (pcbByte == 0) {
                                throw new Error("Velikost bufferu KP_CERTIFICATE nabyla 0x00. Certifikát serialNo: " + certId, null);
                            }
                            // Allocated with the length from the size query and freed in finally.
                            ptrProvInfo = Marshal.AllocHGlobal(pcbByte);
                            scRes = Native.NCryptGetProperty(providerHandle, Native.KP_CERTIFICATE, ptrProvInfo, pcbByte, ref pcbByte, 0);
                            if (scRes != Native.SECURITY_STATUS.ERROR_SUCCESS) {
                                throw new Error(string.Format("NCryptGetProperty: Serial No: {0}, SECURITY_STATUS: {1}", certId, scRes), null);
                            }
                            // As in the CryptoAPI branch, only a quarter of the reported length is
                            // copied; e.g. pcbByte 8 copies 2 bytes from the start of the buffer.
                            var str = pcbByte / 4;
                            byteAttribVal = new byte[str];
                            Marshal.Copy(ptrProvInfo, byteAttribVal, 0, str);

                            isSet = true;
                            Logger.Log($"KeyContainerPermissionFlags.KP_CERTIFICATE. int32={str}: hex=[{Util.BytesToHex(byteAttribVal, true, false)}]", Logger.Verbosity.DEFAULT);
                        }
                    }
                }

                // Flags are evaluated only when one of the two branches actually filled
                // byteAttribVal; otherwise the method returns false.
                if (isSet && byteAttribVal != null && byteAttribVal.Length > 0) {
                    var flagD = Util.BytesToLongBE(ref byteAttribVal);
                    Logger.Log($"OnHardware flagy: 0x{flagD}", Logger.Verbosity.DEFAULT);
                    // Only the lowest bit of the value Util.BytesToLongBE builds decides the
                    // answer; e.g. values 1 or 3 give true, 0 or 2 give false.
                    result = (flagD & 1L) != 0;
                    Logger.Log($"Certifikát {certId} na HW je? {result}", Logger.Verbosity.DEFAULT);
                }
                return result;
            } catch (Exception ex) {
                // Both kinds of exception are only logged, with Error told apart from others. The
                // rethrow hands them to IsOnHardware, which then uses the provider-name check.
                if (ex is Error cex) {
                    Logger.Log("IsOnHardware_Native(): Chybka!! | Zmatek v API. | Certifikát asi není na HW | " + cex.Message, Logger.Verbosity.DEFAULT);
                } else if (ex != null) {
                    Logger.Log("IsOnHardware_Native(): Chybka!! | Nějaké nečekané nečekaná zmatek | " + ex.Message, Logger.Verbosity.DEFAULT);
                }
                //pokud se sem dopadne, je potřeba propadnout výš
                throw;
            } finally {
                // Each handle and buffer is released only if it was acquired, so partial failures
                // at any step leave nothing open; the result of the CNG release is not inspected.
                if (hProv != IntPtr.Zero) {
                    Native.CryptReleaseContext(hProv, 0);
                }
                if (providerHandle != IntPtr.Zero) {
                    var rt = Native.NCryptFreeObject(providerHandle);
                }
                if (ptrProvInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(ptrProvInfo);
                }
                if (ptrKeyProvInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(ptrKeyProvInfo);
                }
                Logger.Unindent(1);
                Logger.Log($"Certifikát je na HW je = {result}", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Zkontroluje jestli je certifikát na HW zařízení pomocí jména poviderovy knihovny.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsOnHardware_ProviderName(this TElX509Certificate cert) {
            // Uses only the provider name from the certificate's key info and the registry entry
            // for it; no key container is opened and no PIN prompt can occur.
            return cert.GetCryptoProviderInfoFromRegistry().HasNameOfKnownHardwareProvider();
        }

        /// <summary>
        /// Zjistí, zda je přístup k soukromému klíči certifikátu chráněný heslem, tj. například jestli úložiště vyžaduje heslo pro načtení.
        /// </summary>
        /// <param name="cert">Certifikát, u kterého se má testovat, jestli je uložen na Hw tokenu nebo protected storage.</param>
        /// <param name="allowFallback"></param>
        /// <returns></returns>
        public static bool IsKeyProtected(this TElX509Certificate cert, bool allowFallback) {
            Logger.Log("Zjišťuji, jestli je přístup k soukromému klíči chráněný heslem ...", Logger.Verbosity.DEFAULT);
            // Balanced by the Unindent in finally, which also logs the final result.
            Logger.Indent(1);
            bool result = false;
            // Starts as an empty string so the outer catch can log an identifier even if the
            // serial number was never read.
            string certId = "";
            try {

                if (cert == null) {
                    return result;
                }

                certId = BitConverter.ToString(cert.SerialNumber);

                X509Certificate2 x509certificate2 = cert.ToX509Certificate2(true);
                if (x509certificate2 == null) {
                    Logger.Log("Certifikát se nepodařilo transformovat do typu X509Certificate2: " + certId, Logger.Verbosity.DEFAULT);
                    return result;
                }
                if (x509certificate2.PrivateKey == null) {
                    Logger.Log("X509Certificate2 nemá privátní klíč, certifikát: " + certId, Logger.Verbosity.DEFAULT);
                    return result;
                }

                // cki stays null for keys that are neither DSA nor RSA CSP objects. The property
                // reads below then throw a NullReferenceException, which only the outer catch
                // handles, so the method returns false.
                CspKeyContainerInfo cki = null;
                var dsaPrivateKey = x509certificate2.PrivateKey as DSACryptoServiceProvider;
                if (dsaPrivateKey != null) {
                    cki = dsaPrivateKey.CspKeyContainerInfo;
                } else {
                    var rsaPrivateKey = x509certificate2.PrivateKey as RSACryptoServiceProvider;
                    if (rsaPrivateKey != null) {
                        cki = rsaPrivateKey.CspKeyContainerInfo;
                    }
                }

                try {
                    // The CNG view of the same container is tried first. MachineKey must mirror
                    // the CSP's machine-store flag so CngKey.Open looks in the store that holds
                    // the key.
                    CngKeyOpenOptions options = cki.MachineKeyStore
                        ? CngKeyOpenOptions.MachineKey
                        : CngKeyOpenOptions.None;
                    CngProvider provider = new CngProvider(cki.ProviderName);
                    using (CngKey key = CngKey.Open(cki.KeyContainerName, provider, options)) {
                        // Any UI protection level other than None, such as a required password
                        // prompt, counts as protected.
                        result = key.UIPolicy.ProtectionLevel != CngUIProtectionLevels.None;
                        return result;
                    }
                } catch (CryptographicException cEx) {
                    // With allowFallback false, a CNG failure is rethrown. The outer catch logs it
                    // and the method returns false instead of trying the CSP route.
                    if (!allowFallback) {
                        Logger.Log("CngKey.Open() vyhodil chybu, ale fallback není povolen (" + cEx.Message + ")", Logger.Verbosity.DEFAULT);
                        throw;
                    }

                    Logger.Log($"CngKey.Open() vyhodil chybu \"{cEx.Message}\", zkouším fallback na standardní Csp alg.", Logger.Verbosity.DEFAULT);
                }

                //Fallback na standardní Csp
                try {
                    // UseExistingKey with NoPrompt opens the existing container without creating a
                    // key or showing UI, so the Protected flag can be read without user
                    // interaction.
                    CspParameters cspParameters = new CspParameters {
                        KeyContainerName = cki.KeyContainerName,
                        KeyNumber = (int)cki.KeyNumber,
                        ProviderType = cki.ProviderType,
                        ProviderName = cki.ProviderName,
                        Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt
                    };

                    // Mirrors the original container's machine-store location; without this flag
                    // the user store would be searched instead.
                    if (cki.MachineKeyStore) {
                        cspParameters.Flags |= CspProviderFlags.UseMachineKeyStore;
                    }

                    // The wrapper type follows the original private key's type; for any other key
                    // type result stays false.
                    if (x509certificate2.PrivateKey is RSACryptoServiceProvider) {
                        using (var rsaCsp = new RSACryptoServiceProvider(cspParameters)) {
                            result = rsaCsp.CspKeyContainerInfo.Protected;
                        }
                    } else if (x509certificate2.PrivateKey is DSACryptoServiceProvider) {
                        using (var dsaCsp = new DSACryptoServiceProvider(cspParameters)) {
                            result = dsaCsp.CspKeyContainerInfo.Protected;
                        }
                    }
                } catch (CryptographicException ex) {
                    // This single HRESULT, named by the comment below, is taken to mean the key is
                    // protected. Any other cryptographic error is rethrown to the outer catch,
                    // which returns false.
                    if (Marshal.GetHRForException(ex) == -2146893790) {
                        //Neplatný Parametr 
                        result = true;
                    } else {
                        Logger.Log("CspParameters() vyhodil chybu", Logger.Verbosity.DEFAULT);
                        throw;
                    }
                }

            } catch (Exception ex) {
                // Exceptions from the try body, including those rethrown above, are logged here
                // and not passed on to the caller; result keeps the value it had when the
                // exception occurred.
                Logger.Log("Certifikát " + Util.StringValueOrNullStr(certId) + ": chyba při zjišťování ochrany heslem. Důvod: " + ex.Message, Logger.Verbosity.DEFAULT);
            } finally {
                Logger.Unindent(1);
                Logger.Log(string.Format("Přístup ke klíči chráněný heslem: {0}", result), Logger.Verbosity.DEFAULT);
            }
            return result;
        }

        /// <summary>
        /// Metoda zjistí, zda je certifikát QSCD kvalifikovaný.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsQualifiedOnQSCD(this TElX509Certificate cert) {
            bool result = false;
            // Only the "other" extensions are scanned, since QCStatements has no dedicated
            // property; a null cert or Extensions gives false.
            if (cert?.Extensions != null) {
                for (int i = 0; i < cert.Extensions.OtherCount; i++) {
                    try {
                        var extensionI = cert.Extensions.get_OtherExtensions(i);
                        string typeStr = SBStrUtils.__Global.OIDToStr(extensionI?.OID);
                        if (Constant.ExtensionQualifiedStatements.Equals(typeStr)) {
                            var extValue = extensionI?.Value;
                            if (extValue != null) {
                                // Parses the raw DER value of the extension; both ETSI OIDs must
                                // be found in it for a true result, so a qualified certificate
                                // without the QSCD statement gives false.
                                var ext = ASN1Parser.GetObject(ref extValue, 0, 0, null);
                                var foundQualified = ext.FindInnerObjectByOID(Constant.OID_etsi_qct_esign, true);
                                var foundQSCD = ext.FindInnerObjectByOID(Constant.OID_etsi_qcp_n_qscd, true);
                                result = foundQualified != null && foundQSCD != null;
                            } else {
                                Logger.Log("Pokus vyhledat QCStatements vrátil prázdný výsledek (extValue == null).", Logger.Verbosity.DEFAULT);
                            }
                            // break ends the scan after the first QCStatements extension, even
                            // when its value was null. An exception before this line skips the
                            // break, so the scan moves on to the next extension.
                            break;
                        }
                    } catch (Exception) {
                        //nic to nebylo
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same scan as IsQualifiedOnQSCD, but the result is true as soon as the QSCD OID is
        /// present, without requiring the e-sign OID.
        /// </summary>
        [System.Obsolete]
        public static bool IsForQSCD(this TElX509Certificate cert) {
            bool result = false;
            if (cert?.Extensions != null) {
                for (int i = 0; i < cert.Extensions.OtherCount; i++) {
                    try {
                        var extensionI = cert.Extensions.get_OtherExtensions(i);
                        string typeStr = SBStrUtils.__Global.OIDToStr(extensionI?.OID);
                        if (Constant.ExtensionQualifiedStatements.Equals(typeStr)) {
                            var extValue = extensionI?.Value;
                            if (extValue != null) {
                                var ext = ASN1Parser.GetObject(ref extValue, 0, 0, null);
                                result = ext.FindInnerObjectByOID(Constant.OID_etsi_qcp_n_qscd, true) != null;
                            } else {
                                Logger.Log("Pokus vyhledat QCStatements vrátil prázdný výsledek (extValue == null).", Logger.Verbosity.DEFAULT);
                            }
                            break;
                        }
                    } catch (Exception) {
                        //nic to nebylo
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Zjištuje, jestli certifikát může být použit k podepisování (kontroluje KeyUsage.DigitalSignature == True).
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool CanBeUsedForDigitalSignature(this TElX509Certificate cert) {
            // The null-conditional chain gives false when cert, its Extensions or its KeyUsage is
            // null instead of throwing.
            return cert?.Extensions?.KeyUsage != null && cert.Extensions.KeyUsage.DigitalSignature;
        }

        /// <summary>
        /// Nastavení aliasu certifikátu, pokud je na HW tokenu.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="alias"></param>
        public static void SetNativeHSMAlias(this TElX509Certificate cert, string alias) {
            // Overwrites any existing label, including an "sbt:" one, so a certificate carries at
            // most one of the two origin prefixes.
            cert.PKCS11Label = HSM_PREFIX + alias;
        }

        /// <summary>
        /// Testuje, jestli je to certifikát z nativního HSM storage.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsFromNativeHSM(this TElX509Certificate cert) {
            var label = cert.PKCS11Label;
            return label != null && label.StartsWith(HSM_PREFIX);
        }

        /// <summary>
        /// Zjistí jestli je certíffikát z eToken
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsFromEToken(this TElX509Certificate cert) {
            try {
                // Any failure while reading the provider name is logged and treated as not an
                // eToken certificate.
                return Util.IsETokenProvider(cert.GetCryptoProviderName());
            } catch (Exception e) {
                Logger.Log($"Exception v metodě IsETokenCertificate. Certifikát: {cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonNameAndOrg)}. Problém: {e.Message}", Logger.Verbosity.DEFAULT);
                return false;
            }
        }

        /// <summary>
        /// Vrátí alias certifikátu na HW. Pokud to není HW certifikát, vrací prázdný řetězec.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="keepHSMPrefix"></param>
        /// <returns></returns>
        public static string GetNativeHSMAlias(this TElX509Certificate cert, bool keepHSMPrefix) {
            var label = cert.PKCS11Label;
            if (label != null && label.StartsWith(HSM_PREFIX)) {
                if (keepHSMPrefix) {
                    return label;
                }
                // Replace removes every occurrence of the prefix, not only the leading one; e.g.
                // "hsm:card" gives "card".
                return label.Replace(HSM_PREFIX, string.Empty);
            }
            // Certificates without the prefix yield an empty string, so the result is never null.
            return string.Empty;
        }

        /// <summary>
        /// Testuje, jestli je to certifikát z SBT storage.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsFromSBT(this TElX509Certificate cert) {
            var label = cert.PKCS11Label;
            return label != null && label.StartsWith(SBT_PREFIX);
        }

        /// <summary>
        /// Nastavení aliasu certifikátu, pokud je na SBT tokenu.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="alias"></param>
        public static void SetSBTAlias(this TElX509Certificate cert, string alias) {
            // Overwrites any existing label, including an "hsm:" one.
            cert.PKCS11Label = SBT_PREFIX + alias;
        }

        /// <summary>
        /// Vrátí alias certifikátu na SBT tokenu. Pokud to není SBT certifikát, vrací prázdný řetězec.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="keepSBTPrefix"></param>
        /// <returns></returns>
        public static string GetSBTAlias(this TElX509Certificate cert, bool keepSBTPrefix) {
            var label = cert.PKCS11Label;
            if (label != null && label.StartsWith(SBT_PREFIX)) {
                if (keepSBTPrefix) {
                    return label;
                }
                // As in GetNativeHSMAlias, every occurrence of the prefix is removed; e.g.
                // "sbt:slot2" gives "slot2".
                return label.Replace(SBT_PREFIX, string.Empty);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the CryptoAPI provider name from the key provider info of the certificate context;
        /// null when the certificate or its handle is missing or the second query reports failure.
        /// </summary>
        public static string GetCryptoProviderName(this TElX509Certificate cert) {

            IntPtr ptrKeyProvInfo = IntPtr.Zero;
            try {
                if (cert == null || cert.CertHandle == IntPtr.Zero) {
                    return null;
                }

                uint optSize = 0;
                // The first call only reports the required size into optSize; its return value is
                // overwritten before it is checked.
                bool res = Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref optSize);
                ptrKeyProvInfo = Marshal.AllocHGlobal((int)optSize);

                res = Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, ptrKeyProvInfo, ref optSize);
                // Only a successful second query is parsed. The buffer is released in finally
                // whether or not parsing happens.
                if (res) {
                    Native.CRYPT_KEY_PROV_INFO info = (Native.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(ptrKeyProvInfo, typeof(Native.CRYPT_KEY_PROV_INFO));
                    return info.pwszProvName;

                }
                return null;

            } finally {
                if (ptrKeyProvInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(ptrKeyProvInfo);
                }
            }


        }


        /// <summary>
        /// Builds a ProviderInfo from the provider name plus what the registry records about that
        /// provider; with no name, only Name is set.
        /// </summary>
        public static ProviderInfo GetCryptoProviderInfoFromRegistry(this TElX509Certificate cert) {
            var result = new ProviderInfo();
            result.Name = cert.GetCryptoProviderName();
            if (!string.IsNullOrWhiteSpace(result.Name)) {
                RegistryKey registryKey = null;
                try {
                    // Native-view provider key: it supplies the DLL path and the numeric provider
                    // type, and Type becomes -1 when that value is absent.
                    using (registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Cryptography\\Providers\\" + result.Name)) {
                        if (registryKey != null) {
                            result.DLL = (string)registryKey.GetValue("Image Path", null);
                            result.Type = (int)registryKey.GetValue("Type", -1);
                        }
                    }
                } catch (Exception) {
                    //nic to nebylo
                }
                //Pokud jsem nenašel Provider v registrech, zkusím to ještě ve 32bitové větvi registrů ...
                if (registryKey == null) {
                    // The 32-bit branch runs only when registryKey was never assigned, meaning
                    // OpenSubKey above returned null or threw. A key that opened but failed while
                    // its values were read skips it. Here only the DLL path is read, from the
                    // Function value of the Encryption subkey, and Type is not assigned.
                    try {
                        using (registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion\\Cryptography\\Providers\\" + result.Name)) {
                            if (registryKey != null) {
                                using (var encryptionKey = registryKey.OpenSubKey("Encryption")) {
                                    if (encryptionKey != null) {
                                        result.DLL = (string)encryptionKey.GetValue("Function", null);
                                    }
                                }
                            }
                        }
                    } catch (Exception) {
                        //nic to nebylo
                    }
                }
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey.Dispose();
                }
            }

            return result;

        }

        /// <summary>
        /// Testuje, jestli se jedná o kvalifikovaný certifikát pro elektronické pečetě.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsQcSeal(this TElX509Certificate cert) {
            // Compares with the nullable result, so a certificate with no qualified type (null) is
            // not a seal.
            return QualifiedCertificateType.ESEAL == cert.GetQualifiedCertificateType();
        }

        /// <summary>
        /// Testuje, jestli se jedná o kvalifikovaný certifikát pro elektronické podpisy.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsQcSign(this TElX509Certificate cert) {
            // Same comparison as IsQcSeal, for the e-signature type.
            return QualifiedCertificateType.ESIGN == cert.GetQualifiedCertificateType();
        }

        /// <summary>
        /// Testuje, zda je certifikát kvalifikovaný podle rozšíření QCStatements. Pokud rozšíření chybí, vrací false.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsQualified(this TElX509Certificate cert) {
            // Unlike IsQualifiedOnQSCD, a QCStatements extension with a null value does not end
            // the scan; the first one with a value decides the result.
            if (cert?.Extensions != null) {
                for (int i = 0; i < cert.Extensions.OtherCount; i++) {
                    try {
                        var extensionI = cert.Extensions.get_OtherExtensions(i);
                        string typeStr = SBStrUtils.__Global.OIDToStr(extensionI?.OID);
                        if (Constant.ExtensionQualifiedStatements.Equals(typeStr)) {

                            var extValue = extensionI?.Value;
                            if (extValue != null) {
                                var ext = ASN1Parser.GetObject(ref extValue, 0, 0, null);
                                return ext.FindInnerObjectByOID(Constant.OID_etsi_qct_esign, true) != null;
                            } else {
                                Logger.Log("IsQualified: rozšíření QCStatements nemá hodnotu (extValue == null).", Logger.Verbosity.DEFAULT);
                            }
                        }
                    } catch (Exception ex) {
                        // A failure on one extension is logged and the scan continues with the
                        // next extension.
                        Logger.Log("Exception v metodě IsQualified (Certifikát: " + cert.SubjectName.CommonName + ", Issue: " + ex.ToString() + ")", Logger.Verbosity.DEFAULT);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Testuje, jestli certifikát není kvalifikovaný pro elektronické podpisy ani pro elektronické pečetě.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsPublic(this TElX509Certificate cert) {
            // True for every type other than ESIGN and ESEAL, including WEB, Unknown and null;
            // each call scans and parses the extensions twice.
            return !cert.IsQcSign() && !cert.IsQcSeal();
        }

        /// <summary>
        /// Certifikát zobrazený v listboxu s političkama
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static ListViewItem ToListViewItem(this TElX509Certificate cert, string storage) {
            // Column order: subject CN with organisation, issuer CN or organisation, local
            // valid-from, local valid-to, friendly name, then the storage text; the list view's
            // columns must follow this order.
            string[] lvItemNames = { cert.GetCertDisplayName(1, CertDisplayNameOptions.CommonNameAndOrg),
                cert.GetCertDisplayName(2, CertDisplayNameOptions.CommonNameOrOrg),
                cert.ValidFrom.ToLocalTime().ToString(Resources.Format_DateTime_HM),
                cert.ValidTo.ToLocalTime().ToString(Resources.Format_DateTime_HM),
                cert.GetFriendlyName(),
                storage
            };
            return new ListViewItem(lvItemNames);
        }

        /// <summary>
        /// Testuje, zda je daný certifikák právě platný.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsValid(this TElX509Certificate cert) {
            // Evaluates at the current local time; see the overload for the boundary rule.
            return IsValid(cert, DateTime.Now);
        }

        /// <summary>
        /// Testuje, zda je certifikát platný v daném čase.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsValid(this TElX509Certificate cert, DateTime point) {
            // The interval is half-open: valid from ValidFrom inclusive up to ValidTo exclusive,
            // so at exactly ValidTo the result is false. DateTime.CompareTo compares ticks only,
            // so point must use the same time kind as the certificate dates.
            return cert.ValidFrom.CompareTo(point) <= 0 && cert.ValidTo.CompareTo(point) > 0;
        }

        /// <summary>
        /// Vrátí zobrazované jméno certifikátu.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="person">Typ vlastníka (SubjectName,
        /// IssuerName). Hodnota je z trídy SBX509.TSBX500NameType</param>
        /// <param name="options">Jakou informaci o certifikátu
        /// vrátit</param>
        /// <returns></returns>
        public static string GetCertDisplayName(this TElX509Certificate cert, short person, CertDisplayNameOptions options = CertDisplayNameOptions.CommonName) {
            var name = string.Empty;
            try {
                // person 1 selects the subject; any other value, not only 2, selects the issuer.
                var commonName = (person == 1) ? cert.SubjectName.CommonName
                        : cert.IssuerName.CommonName;
                var organization = (person == 1) ? cert.SubjectName.Organization
                        : cert.IssuerName.Organization;

                switch (options) {
                    case CertDisplayNameOptions.CommonName:
                        if (!string.IsNullOrEmpty(commonName)) {
                            name = commonName;
                        }
                        break;
                    // Example: CN "Alpha" with O "Beta Ltd" gives "Alpha (Beta Ltd)"; an empty CN
                    // gives just "Beta Ltd".
                    case CertDisplayNameOptions.CommonNameAndOrg:
                        if (!string.IsNullOrEmpty(commonName)) {
                            name = commonName;
                        }
                        if (!string.IsNullOrEmpty(organization)) {
                            if (string.IsNullOrEmpty(name)) {
                                name = organization;
                            } else {
                                name = name + " (" + organization + ")";
                            }
                        }
                        break;
                    // Falls back to the organisation only when the common name is null or empty.
                    case CertDisplayNameOptions.CommonNameOrOrg:
                        if (!string.IsNullOrEmpty(commonName)) {
                            name = commonName;
                        } else {
                            if (!string.IsNullOrEmpty(organization)) {
                                name = organization;
                            }
                        }
                        break;
                    case CertDisplayNameOptions.Org:
                        if (!string.IsNullOrEmpty(organization)) {
                            name = organization;
                        }
                        break;
                };

            } catch (Exception e) {
                // Errors while reading the names are logged instead of thrown, and the method
                // returns the empty string it started with.
                Logger.Log($"Ve funkci GetCertDisplayName vznikla při získávání informací o certifikátu {GetSerialNumberAsHexString(cert, true)} chyba: {e.ToString()}", Logger.Verbosity.DEFAULT);
            }
            // Empty string when the chosen parts are empty or when options is none of the four
            // handled values.
            return name;
        }

        /// <summary>
        /// Vytvoří ID certifikátu
        /// </summary>
        /// <returns></returns>
        public static string CreateCertificateID(this TElX509Certificate cert) {
            // Priority is HSM label, then SBT label, then the SHA1 thumbprint. Prefixes are kept,
            // so equal aliases from the two sources give different IDs.
            if (cert.IsFromNativeHSM()) {
                return cert.GetNativeHSMAlias(true);
            } else if (cert.IsFromSBT()) {
                return cert.GetSBTAlias(true);
            } else {
                return cert.GetSHA1AsHexString();
            }
        }

        /// <summary>
        /// Testuje, jestli je certifikát pro přihlášení k webu (pro prostředek klientské identifikace).
        /// </summary>
        /// <returns></returns>
        public static bool IsForClientAuthentication(this TElX509Certificate cert) {
            // A missing extension set or a missing Extended Key Usage extension gives false rather
            // than being read as "any usage allowed".
            if (cert.Extensions == null) {
                return false;
            }
            if (cert.Extensions.ExtendedKeyUsage == null) {
                return false;
            }
            return cert.Extensions.ExtendedKeyUsage.ClientAuthentication;
        }

        /// <summary>
        /// Reports the EmailProtection purpose of Extended Key Usage; false when either extension
        /// object is null.
        /// </summary>
        public static bool IsForCiphering(this TElX509Certificate cert) {
            if (cert.Extensions == null) {
                return false;
            }
            if (cert.Extensions.ExtendedKeyUsage == null) {
                return false;
            }
            return cert.Extensions.ExtendedKeyUsage.EmailProtection;
        }

        /// <summary>
        /// Vytvoří jeden řetězec obsahující informace o vystavitelích (všechny dostupné)
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string ComposeFullIssuerString(this TElX509Certificate cert) {
            return ComposeFullIssuerOrOwnerString(cert.IssuerName);
        }

        /// <summary>
        /// Vytvoří jeden řetězec obsahující informace o subjektu (všechny dostupné)
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string ComposeFullSubjectString(this TElX509Certificate cert) {
            return ComposeFullIssuerOrOwnerString(cert.SubjectName);
        }

        /// <summary>
        /// Builds a distinguished-name-like text from the non-empty attributes of name, shared by
        /// the issuer and subject variants.
        /// </summary>
        private static string ComposeFullIssuerOrOwnerString(TName name) {
            List<string> parts = new List<string>();
            if (!string.IsNullOrEmpty(name.CommonName)) {
                parts.Add("CN=" + Util.StringOrEmpty(name.CommonName));
            }
            if (!string.IsNullOrEmpty(name.EMailAddress)) {
                parts.Add("E=" + Util.StringOrEmpty(name.EMailAddress));
            }
            if (!string.IsNullOrEmpty(name.Organization)) {
                parts.Add("O=" + Util.StringOrEmpty(name.Organization));
            }
            if (!string.IsNullOrEmpty(name.OrganizationUnit)) {
                parts.Add("OU=" + Util.StringOrEmpty(name.OrganizationUnit));
            }
            if (!string.IsNullOrEmpty(name.Country)) {
                parts.Add("C=" + Util.StringOrEmpty(name.Country));
            }
            if (!string.IsNullOrEmpty(name.StateOrProvince)) {
                parts.Add("S=" + Util.StringOrEmpty(name.StateOrProvince));
            }
            if (!string.IsNullOrEmpty(name.Locality)) {
                parts.Add("L=" + Util.StringOrEmpty(name.Locality));
            }
            // Parts are joined with ", " in the fixed order CN, E, O, OU, C, S, L; e.g. CN
            // "Alpha", O "Beta", C "CZ" give "CN=Alpha, O=Beta, C=CZ", and an all-empty name gives
            // an empty string.
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Vrátí typ kvalifikovaného certifikátu, případně pokud je certifikát chybný nebo nemá popis typu, pak null.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static QualifiedCertificateType? GetQualifiedCertificateType(this TElX509Certificate cert) {
            // Scans the other extensions for QCStatements; the first one whose parsed content has
            // an OID right after the OID_etsi_qct marker decides the type.
            if (cert.Extensions != null) {
                for (int i = 0; i < cert.Extensions.OtherCount; i++) {
                    try {
                        var extensionI = cert.Extensions.get_OtherExtensions(i);
                        string typeStr = SBStrUtils.__Global.OIDToStr(extensionI.OID);
                        if (Constant.ExtensionQualifiedStatements.Equals(typeStr)) {

                            byte[] extValue = extensionI.Value;
                            var etsiPolicy = ASN1Parser.GetObject(ref extValue, 0, 0, null);
                            // The type OID is taken as the object that follows the OID_etsi_qct
                            // marker. If either is missing or the object is not an OID, the loop
                            // moves on to later extensions.
                            var oidObj = etsiPolicy?.FindInnerObjectByOID(Constant.OID_etsi_qct, false)?.GetNextInnerObject();
                            if (oidObj is ASN1ObjectIdentifier oid) {
                                if (Constant.OID_etsi_qct_esign_1.Equals(oid.OIDStr)) {
                                    return QualifiedCertificateType.ESIGN;
                                }
                                if (Constant.OID_etsi_qct_eseal_2.Equals(oid.OIDStr)) {
                                    return QualifiedCertificateType.ESEAL;
                                }
                                if (Constant.OID_etsi_qct_web.Equals(oid.OIDStr)) {
                                    return QualifiedCertificateType.WEB;
                                }
                                // A type marker followed by an unlisted OID gives Unknown, which
                                // callers can tell apart from null (no marker found).
                                return QualifiedCertificateType.Unknown;
                            }
                        }
                    } catch (Exception ex) {
                        Logger.Log("Exception v metodě GetQualifiedCertificateType (Certifikát: " + cert.SubjectName.CommonName + ", Issue: " + ex.ToString() + ")", Logger.Verbosity.DEFAULT);
                    }
                }
            }
            // Also reached when Extensions is null or every extension failed to parse.
            return null;
        }

        /// <summary>
        /// Compare the certificate certificate key length with refistry settings.
        /// </summary>
        /// <param name="cert">Certificate whose key length is to be compared. It must have the publicKeyAlgorithmIdentifier property set.</param>
        /// <param name="showWarning">Show a message box warning about insufficient length</param>
        /// <param name="parentForm">Form to which the warning is associated</param>
        /// <param name="minLength">Minimal length of key</param>
        /// <returns>Length is OK</returns>
#pragma warning disable BEAN0035
        public static bool CompareKeyLengthWithRegistry(this TElX509Certificate cert, bool showWarning, IWin32Window parentForm, out int minLength) {
#pragma warning restore BEAN0035
            minLength = 0;
            var keyLength = cert.GetPublicKeySize();
            Logger.Log($"Certifikát má velikost klíče {keyLength} b", Logger.Verbosity.DEFAULT);
            // Only RSA keys are compared with the registry minimum; keys of any other algorithm
            // pass.
            if (cert.PublicKeyAlgorithmIdentifier is TElRSAAlgorithmIdentifier) {
                var certKeyLength = RegistrySettings.DocumentSignatures.MinimumSignatureKeyLength;
                // A minimum of 0 or less turns the check off. Example: a 1024-bit key against a
                // minimum of 2048 returns false and, when showWarning is set, shows an error box
                // owned by parentForm.
                if (certKeyLength > 0) {
                    Logger.Log($"     Minimální délka klíče je {certKeyLength} b", Logger.Verbosity.DEFAULT);
                    minLength = 0;
                    if (keyLength < certKeyLength) {
                        Logger.Log("Certifikát nemá dostatečnou délku klíče", Logger.Verbosity.DEFAULT);
                        if (showWarning) {
                            var m = Util.InvokeMessageBox(parentForm, string.Format(Resources.Error_CertKeyTooShort_Detail, certKeyLength), Resources.Error,
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                } else {
                    Logger.Log("Ověření velikosti klíče nemá omezeno nastavením regsitrů.", Logger.Verbosity.DEFAULT);
                }
            } else {
                Logger.Log("Certifikát používá klíče odlišné od RSA. Není třeba testovat jejich velikost: " + cert.PublicKeyAlgorithmIdentifier, Logger.Verbosity.DEFAULT);

            }
            return true;
        }


        /// <summary>
        /// Vrátí v HEX formátu série certifikátu
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string GetSerialNumberAsHexString(this TElX509Certificate cert, bool withDashes = false) {
            return Util.BytesToHex(cert.SerialNumber, withDashes, false);
        }

        public static bool IsCodeSigning(this TElX509Certificate cert) {
            // False when there are no extensions or no Extended Key Usage extension.
            if (cert.Extensions?.ExtendedKeyUsage == null) {
                return false;
            }
            return cert.Extensions.ExtendedKeyUsage.CodeSigning;
        }

        /// <summary>
        /// Pouze pro SBT kontejnery (čtečka čipových karet). Neřeší zarážku v Veldaren, protože tokeny na SBT nemají formflow prefix.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        [System.Obsolete("Pouzij GetContainerName2")]
        public static string GetContainerName(this TElX509Certificate cert) {
            // Searches the system store that SystemStore opens for a certificate with the same
            // SHA1 thumbprint, and returns the container name from the key provider info of the
            // first match.
            Logger.Log("Hledám název CryptoAPI kontejneru...", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            var certId = cert.GetSHA1AsHexString();
            Logger.Log("Porovnávám s sha1: " + certId, Logger.Verbosity.DEFAULT);

            string result = null;

            SystemStore store = new SystemStore();
            try {
                if (store.Open()) {

                    IntPtr prevCertContext = IntPtr.Zero;
                    IntPtr ptrProvInfo = IntPtr.Zero;
                    uint pcbData = 0;
                    // CertEnumCertificatesInStore takes the previous context and returns the next
                    // one, so passing prevCertContext back walks the whole store until it returns
                    // IntPtr.Zero.
                    while ((prevCertContext = Native.CertEnumCertificatesInStore(store.hSysStore, prevCertContext)) != IntPtr.Zero) {
                        try {
                            // Contexts without a SHA1 hash property are skipped. pcbData is shared
                            // by all size queries in the loop and is rewritten by each call.
                            if (!Native.CertGetCertificateContextProperty(prevCertContext, Native.CertPropertyId.CERT_SHA1_HASH_PROP_ID, IntPtr.Zero, ref pcbData)) {
                                continue;
                            }

                            var ptrSha1 = Marshal.AllocHGlobal((int)pcbData);
                            if (Native.CertGetCertificateContextProperty(prevCertContext, Native.CertPropertyId.CERT_SHA1_HASH_PROP_ID, ptrSha1, ref pcbData)) {
                                var bytes = new byte[pcbData];
                                Marshal.Copy(ptrSha1, bytes, 0, (int)pcbData);
                                Marshal.FreeHGlobal(ptrSha1);

                                // Dashes are removed before the case-insensitive comparison with
                                // certId; e.g. "0A-1B" becomes "0A1B".
                                var currentSha = BitConverter.ToString(bytes).Replace("-", "");

                                if (StringExtension.EqualsIgnoreCase(certId, currentSha)) {
                                    Logger.Log("Získávám informace o privátním klíči certifikátu.", Logger.Verbosity.DEFAULT);

                                    if (Native.CertGetCertificateContextProperty(prevCertContext, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData)) {
                                        ptrProvInfo = Marshal.AllocHGlobal((int)pcbData);
                                        if (Native.CertGetCertificateContextProperty(prevCertContext, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, ptrProvInfo, ref pcbData)) {
                                            Native.CRYPT_KEY_PROV_INFO info = new Native.CRYPT_KEY_PROV_INFO();
                                            Marshal.PtrToStructure<Native.CRYPT_KEY_PROV_INFO>(ptrProvInfo, info);
                                            Marshal.FreeHGlobal(ptrProvInfo);

                                            // Returning here still runs the finally block, which
                                            // closes the store and logs the name.
                                            result = info.pwszContainerName;
                                            return result;
                                        } else {
                                            Marshal.FreeHGlobal(ptrProvInfo);
                                        }
                                    }
                                }
                            } else {
                                Marshal.FreeHGlobal(ptrSha1);
                            }
                        } catch (Exception) {
                            //nic to nebylo
                        }
                    }
                } else {
                    Logger.Log("Nepodařilo se otevřít systémové úložiště certifikátů!", Logger.Verbosity.DEFAULT);
                }
            } catch (Exception e) {
                Logger.Log("Chyba při hledání názvu kontejneru: " + e, Logger.Verbosity.DEFAULT);
            } finally {
                // The store is closed on every path; unless a match returned earlier, the method
                // returns null.
                store?.Close();
                Logger.Unindent(1);
                Logger.Log("Název kontejneru (" + result + ")", Logger.Verbosity.DEFAULT);
            }
            return null;
        }


        /// <summary>
        /// Pouze pro SBT kontejnery (čtečka čipových karet). Neřeší zarážku v Veldaren, protože tokeny na SBT nemají formflow prefix.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string GetContainerName2(this TElX509Certificate cert, bool omitFormFlowPrefix) {
            Logger.Log("Dotaz na název CryptoAPI kontejneru pro certifikát (" + Util.StringValueOrNullStr(cert.GetSerialNumberAsHexString(true)) + ")", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);

            IntPtr ptrKeyProvInfo = IntPtr.Zero;
            string result = null;
            uint pcbData = 0;
            try {
                // A certificate without a native context handle cannot be queried, so null is
                // returned.
                if (cert == null || cert.CertHandle == IntPtr.Zero) {
                    return null;
                }

                var certId = BitConverter.ToString(cert.SerialNumber);

                // Two-step size-then-data query as in GetCryptoProviderName; if either step fails,
                // result stays null.
                if (Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData)) {
                    ptrKeyProvInfo = Marshal.AllocHGlobal((int)pcbData);
                    if (Native.CertGetCertificateContextProperty(cert.CertHandle, Native.CertPropertyId.CERT_KEY_PROV_INFO_PROP_ID, ptrKeyProvInfo, ref pcbData)) {
                        result = ((Native.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(ptrKeyProvInfo, typeof(Native.CRYPT_KEY_PROV_INFO))).pwszContainerName;

                    }
                }

                //Identifikace certifikátů ve tvaru prefix#identifikátor, vrací se část za znakem '#'.
                if (omitFormFlowPrefix && result != null) {
                    // Because index must be greater than 0, a name that starts with '#' stays
                    // unchanged; e.g. "abc#123" becomes "123", while "#123" is returned as is.
                    int index = result.IndexOf('#');
                    if (index > 0) {
                        result = result.Substring(index + 1);
                    }
                }

                return result;
            } catch (Exception ex) {
                // Failures are logged and rethrown, so callers must handle exceptions; the buffer
                // is still freed in finally.
                if (ex is Error cex) {
                    Logger.Log("IsOnHardware_Native(): Chybka!! | Zmatek v API. | Certifikát asi není na HW | " + cex.Message, Logger.Verbosity.DEFAULT);
                } else if (ex != null) {
                    Logger.Log("IsOnHardware_Native(): Chybka!! | Nějaké nečekané nečekaná zmatek | " + ex.Message, Logger.Verbosity.DEFAULT);
                }
                //pokud se sem dopadne, je potřeba propadnout výš
                throw;
            } finally {
                if (ptrKeyProvInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(ptrKeyProvInfo);
                }
                Logger.Unindent(1);
                Logger.Log("Název kontejneru (" + Util.StringValueOrNullStr(result) + ")", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Vrátí SHA1 otisk certifikátu v HEX formátu.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string GetSHA1AsHexString(this TElX509Certificate cert) {

            // GetHashSHA1 gives the 160-bit digest, which DigestToStr160 turns into text;
            // CreateCertificateID and GetContainerName use this string as the certificate's
            // identifier.
            return SBUtils.__Global.DigestToStr160(cert.GetHashSHA1(), true);
        }

        /// <summary>
        /// Vrátí string, který je vhodnej jako alias (unikatní identifikátor).
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string GetFriendlyName(this TElX509Certificate cert) {
            return cert.GetFriendlyName();
        }

        /// <summary>
        /// Pokusí se zkonstruovat TElMemoryCertStorage pro daný certifikát. Kromě samotného certifikátu se do storage přidají ještě případné certifikáty z chainu.
        /// </summary>
        /// <param name="certificate">Vstupní certifikát.</param>
        /// <param name="copyPrivateKey">Kopírovat do výstupního storage i privátní klíč, když je k dispozici.</param>
        /// <returns></returns>
        public static TElMemoryCertStorage BuildChainForLocalCertificate(this TElX509Certificate certificate, bool copyPrivateKey) {
            // The null check inside the log text avoids dereferencing certificate before the null
            // case is handled below.
            Logger.Log("Vytvářím úložiště pro certifikát (" + (certificate == null ? "null" : certificate.GetCertDisplayName(1, CertDisplayNameOptions.CommonNameAndOrg)) + ")", Logger.Verbosity.DEFAULT);
            Logger.Indent(1);
            try {
                // A null certificate yields an empty storage, while an exception yields null, so
                // callers must handle both outcomes.
                TElMemoryCertStorage result = new TElMemoryCertStorage();
                if (certificate == null) {
                    Logger.Log("Certifikát je null!", Logger.Verbosity.DEFAULT);
                    return result;
                }

                ((TElCustomCertStorage)result).Add(certificate, copyPrivateKey);
                Logger.Log("Vytvářím systémové úložiště ...", Logger.Verbosity.DEFAULT);
                // The chain is built from a Windows certificate storage that
                // CertDlg.CreateWinCertStorage creates; what its three flags select is defined
                // there.
                SBX509.TElX509CertificateChain chain = ((TElCustomCertStorage)CertDlg.CreateWinCertStorage(true, true, true)).BuildChain(certificate);

                for (int i = 0; i < chain.Count; i++) {
                    var c = chain.get_Certificates(i);
                    if (c == null) {
                        Logger.Log("TElMemoryCertStorage.CertStorage: Ignoring non existing certificate", Logger.Verbosity.DEFAULT);
                    } else {
                        // Contains prevents duplicate entries, including certificate itself if the
                        // chain returns it.
                        if (((TElCustomCertStorage)result).Contains(c)) {
                            Logger.Log($"TElMemoryCertStorage.CertStorage: Certificate@{i} already in storage", Logger.Verbosity.DEFAULT);
                        } else {
                            Logger.Log($"TElMemoryCertStorage.CertStorage: Adding certificate@{i}: subject: {c.SubjectName.CommonName}, issuer: {c.IssuerName.CommonName}, serial: {BitConverter.ToString(c.SerialNumber)}, validTo: {c.ValidTo}", Logger.Verbosity.DEFAULT);
                            ((TElCustomCertStorage)result).Add(c, copyPrivateKey);
                        }
                    }
                }

                return result;
            } catch (Exception e) {
                Logger.Log($"Chyba při vytváření úložiště. {e}", Logger.Verbosity.DEFAULT);
                return null;
            } finally {
                Logger.Unindent(1);
                // Logged on every path, including the failure path that returns null.
                Logger.Log("Úložiště vytvořeno", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Slouží pro nastavení podmínky pro breakpoint
        /// </summary>
        /// <param name="cert"></param>
        public static void Debug_BreakpointCondition(this TElX509Certificate cert) {

        }

        /// <summary>
        /// Vytvoří kopii certifikátu, která je nezávislá na původním.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static TElX509Certificate CreateCopy(this TElX509Certificate cert) {
            // The copy is loaded from the encoded bytes, so it shares no object with the source;
            // state that is not part of CertificateBinary is not carried over.
            TElX509Certificate result = new TElX509Certificate();
            result.LoadFromBuffer(cert.CertificateBinary);
            return result;
        }

        /// <summary>
        /// Returns the first RFC 822 (e-mail) entry of Subject Alternative Name that contains '@',
        /// or null when there is none.
        /// </summary>
        public static string GetSubjectAlternativeName(this TElX509Certificate cert) {
            TElGeneralName gn = null;
            // If any link of the null-conditional chain is null, the comparison k < null is false
            // and the loop body never runs.
            for (int k = 0; k < cert.Extensions?.SubjectAlternativeName?.Content?.Count; k++) {
                gn = cert.Extensions.SubjectAlternativeName.Content.get_Names(k);
                if (gn != null && gn.NameType == TSBGeneralName.gnRFC822Name) {
                    if (gn.RFC822Name != null && gn.RFC822Name.Contains("@")) {
                        return gn.RFC822Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Zkontroluje, zda certifikát obsahuje příponu Key Usage s povolením pro digitální podpis.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool HasDigitalSignatureKeyUsage(this TElX509Certificate cert) {
            // Included is a bitmask of the extensions present; KeyUsage is read only when the Key
            // Usage bit is set, so a certificate without that extension gives false.
            if ((cert.Extensions.Included & EXTENSION_KEY_USAGE) != 0) {
                if (cert.Extensions.KeyUsage.DigitalSignature) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Zkontroluje, zda certifikát obsahuje příponu Extended Key Usage s povolením pro podpis dokumentů.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool HasDocumentSigningExtendedKeyUsage(this TElX509Certificate cert) {
            // The Extended Key Usage bit must be set in Included before usages are read; only the
            // custom usages are searched, each converted with OIDToStr and compared with
            // Constant.OIDDocumentSigning.
            if ((cert.Extensions.Included & EXTENSION_EXTENDED_KEY_USAGE) != 0) {
                for (int ix = 0; ix < cert.Extensions.ExtendedKeyUsage.CustomUsageCount; ix++) {
                    string OID = SBStrUtils.__Global.OIDToStr(cert.Extensions.ExtendedKeyUsage.get_CustomUsages(ix));
                    if (Constant.OIDDocumentSigning.Equals(OID)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
