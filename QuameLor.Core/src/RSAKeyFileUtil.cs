/*
 * Works out where Windows keeps the file of a named RSA key container, either machine-wide or for
 * the current user. GetRsaKeyContainerFilename joins three parts. The first is a hex MD5 of the
 * lowercased container name from GetRsaKeyContainerPrefix. The second is the MachineGuid from the
 * registry, and the third is the folder from GetRsaKeyPath. For user keys that folder needs the
 * current user's SID string, which is read from the process token through P/Invoke calls into
 * Kernel32 and Advapi32, and their buffers are released in a finally block.
 */
using QuameLor.Core.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;


namespace QuameLor.Core
{
    public class RSAKeyFileUtil
    {
        // Win API

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr pHandle);

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr pProcessHandle, Int32 dwDesiredAccess, out IntPtr pTokenHandle);

        /// <summary>
        /// Mirrors the Win32 SID_NAME_USE values, which start at 1, as the out value of
        /// LookupAccountNameW.
        /// </summary>
        private enum SidNameUse : int
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// The error GetTokenInformation sets when the buffer is too small. The first, sizing call
        /// in GetCurrentUserSidString expects exactly this code.
        /// </summary>
        private const Int32 ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountNameW(
                string pSystemName,
                string pAccountName,
                IntPtr pSid,
                ref Int32 cbSid,
                IntPtr pReferencedDomainName,
                ref Int32 cchReferencedDomainName,
                out SidNameUse peUse
            );

        private const Int32 TOKEN_QUERY = 8;
        /// <summary>
        /// Value of the TokenUser information class, not an access right. It asks
        /// GetTokenInformation for a TOKEN_USER structure.
        /// </summary>
        private const Int32 TOKEN_USER = 1;

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr UserToken, Int32 tokenInfoClass, IntPtr pTokenInformation, Int32 tokeInfoLength, out Int32 returnLength);

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool ConvertSidToStringSidW(IntPtr pSID, out IntPtr ptrSid);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr ptrMem);

        private RSAKeyFileUtil()
        {
        }

        /// <summary>
        /// Every step's outcome is logged between Indent and Unindent. The finally block also runs
        /// on the early return, so the indentation stays balanced. Any exception is logged and
        /// yields null. The result has the shape &lt;key folder&gt;\\&lt;32 hex
        /// chars&gt;_&lt;MachineGuid&gt;.
        /// </summary>
        public static string GetRsaKeyContainerFilename(string keyContainerName, bool isMachineKey)
        {
            string filename = null;

            Logger.Indent();

            Logger.Log("Getting RSA key container filename for " + keyContainerName + " (machine key: " + isMachineKey + ")", Logger.Verbosity.DEFAULT);

            try
            {
                string csp = GetRsaKeyContainerPrefix(keyContainerName).ToLower();
                Logger.Log("Container prefix: " + csp, Logger.Verbosity.DEFAULT);
                if (string.IsNullOrEmpty(csp))
                {
                    return null;
                }

                // A missing MachineGuid value gives null here, and string concatenation turns it
                // into an empty string, so the container hash ends with a bare underscore.
                string machineGuid = GetMachineGuid();
                Logger.Log("Machine GUID: " + machineGuid, Logger.Verbosity.DEFAULT);
                string containerHash = csp + "_" + machineGuid;
                Logger.Log("Container hash: " + containerHash, Logger.Verbosity.DEFAULT);

                string rsaPath = GetRsaKeyPath(isMachineKey);
                Logger.Log("RSA key path: " + rsaPath, Logger.Verbosity.DEFAULT);

                filename = Path.Combine(rsaPath, containerHash);
            }
            catch (Exception e)
            {
                Logger.Log("Error getting key container filename: " + e.ToString(), Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Log("Returned RSA key container filename: " + filename + " (machine key: " + isMachineKey + ")", Logger.Verbosity.DEFAULT);
                Logger.Unindent();
            }

            return filename;
        }

        public static string GetRsaKeyPath(bool isMachineKey)
        {
            string rsaPath;
            if (isMachineKey)
            {
                // Machine keys live in one shared folder under common application data. User keys
                // sit in a per-user folder under the roaming application data, named after the
                // user's SID string.
                rsaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft\\Crypto\\RSA\\MachineKeys");
            }
            else
            {
                rsaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Crypto\\RSA");
                rsaPath = Path.Combine(rsaPath, GetCurrentUserSidString());
            }
            return rsaPath;
        }

        /// <summary>
        /// The name is lowercased and a terminating NUL is added before it is encoded as ASCII,
        /// where characters outside ASCII become '?'. Each of the four 4-byte words of the 16-byte
        /// MD5 is then byte-reversed, so hash bytes 00 01 02 03 come out as 03 02 01 00. The result
        /// is always 32 lowercase hex characters, and a null name throws.
        /// </summary>
        public static string GetRsaKeyContainerPrefix(string keyContainerName)
        {
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();

            byte[] bytes = Encoding.ASCII.GetBytes(keyContainerName.ToLower() + "\0");
            bytes = provider.ComputeHash(bytes);

            for (int i = 0; i < 4; i++)
            {
                Array.Reverse(bytes, i * 4, 4);
            }

            return BinaryToHexString(bytes);
        }

        public static string GetMachineGuid()
        {
            string machineGuid;
            // OpenSubKey returns null when the key is missing, and the GetValue call then throws.
            // GetRsaKeyContainerFilename catches that and returns null.
            using (RegistryKey cryptoKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
            {
                object cryptoKeyValue = cryptoKey.GetValue("MachineGuid");
                if (cryptoKeyValue != null)
                {
                    machineGuid = cryptoKeyValue.ToString();
                }
                else
                {
                    machineGuid = null;
                }
            }

            return machineGuid;
        }

        public static string BinaryToHexString(byte[] binary)
        {
            StringBuilder builder = new StringBuilder(binary.Length * 2);
            foreach (var b in binary)
            {
                // The x2 format writes two lowercase hex digits per byte and keeps leading zeros,
                // so 0x0A becomes 0a.
                builder.AppendFormat("{0:x2}", b);
            }
            return builder.ToString();
        }

        public static string GetCurrentUserSidString()
        {
            IntPtr ptrProcessToken = IntPtr.Zero;

            IntPtr ptrUser = IntPtr.Zero;
            IntPtr ptrSid = IntPtr.Zero;
            Int32 TokenInformationLength = 0;

            try
            {
                // GetCurrentProcess returns a pseudo-handle that needs no closing, so only the
                // token handle is closed in the finally block.
                bool result = OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out ptrProcessToken);
                if (!result)
                {
                    throw new ApplicationException("OpenProcessToken failed: " + Marshal.GetLastWin32Error().ToString());
                }

                // Sizing call: with a zero-length buffer it is expected to fail with
                // ERROR_INSUFFICIENT_BUFFER and to put the needed size into
                // TokenInformationLength. Any other error aborts. SetLastError = true on the
                // imports is what lets GetLastWin32Error report these codes.
                GetTokenInformation(ptrProcessToken, TOKEN_USER, ptrUser, TokenInformationLength, out TokenInformationLength);
                int lastError = Marshal.GetLastWin32Error();
                if (lastError != ERROR_INSUFFICIENT_BUFFER)
                {
                    throw new ApplicationException("GetTokenInformation failed: " + lastError.ToString());
                }

                ptrUser = Marshal.AllocHGlobal(TokenInformationLength);
                if (!GetTokenInformation(ptrProcessToken, TOKEN_USER, ptrUser, TokenInformationLength, out TokenInformationLength))
                {
                    throw new ApplicationException("GetTokenInformation failed: " + Marshal.GetLastWin32Error().ToString());
                }

                // TOKEN_USER begins with a SID_AND_ATTRIBUTES whose first field is the pointer to
                // the SID, so reading one pointer at the start of the buffer yields the SID.
                if (!ConvertSidToStringSidW(Marshal.ReadIntPtr(ptrUser), out ptrSid))
                {
                    throw new ApplicationException("ConvertSidToStringSidW failed: " + Marshal.GetLastWin32Error().ToString());
                }

                return Marshal.PtrToStringUni(ptrSid);
            }
            finally
            {
                // Each resource is released only if its step got that far: the SID string with
                // LocalFree, the HGlobal buffer with FreeHGlobal, and the token with CloseHandle.
                // The return value has already been copied into a managed string before these run.
                if (ptrSid != IntPtr.Zero)
                {
                    IntPtr result = LocalFree(ptrSid);
                }
                if (ptrUser != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrUser);
                }
                if (ptrProcessToken != IntPtr.Zero)
                {
                    bool result = CloseHandle(ptrProcessToken);
                }
            }
        }
    }
}
