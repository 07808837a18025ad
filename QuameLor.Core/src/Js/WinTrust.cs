/*
 * Checks a file's embedded Authenticode signature by calling WinVerifyTrust. It checks revocation
 * along the chain but leaves out the root. It copies the path, a file-info struct and a trust-data
 * struct into unmanaged memory, runs the Verify action, then sends Close if the call kept state.
 * The outer finally frees each buffer. A system other than Windows, or a missing library or entry
 * point, gives ProviderUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace QuameLor.Core.Js
{
    /// <summary>
    /// Checks the Authenticode signature embedded in a file through the Windows trust API
    /// (WinVerifyTrust with the generic verify action), without any UI.
    /// </summary>
    public static class WinTrust
    {
        /// <summary>
        /// The Verify call and the Close call must pass the same action identifier, or the provider
        /// won't release the state that Verify opened.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout keeps the fields in native order. cbStruct must hold this struct's own
        /// marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            /// <summary>
            /// Points to the UTF-16 copy of the path. hFile stays zero, so the API opens the file
            /// by its path.
            /// </summary>
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public WinTrustDataUIChoice dwUIChoice;
            public WinTrustDataRevocationChecks fdwRevocationChecks;
            public WinTrustDataChoice dwUnionChoice;
            public IntPtr pFile;
            public WinTrustDataStateAction dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public WinTrustDataProvFlags dwProvFlags;
            public WinTrustDataUIContext dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Success only when Windows trusts the file's embedded signature. Where the Windows trust
        /// API is not present (Mono on Linux, macOS) the answer is ProviderUnknown, never Success.
        /// </summary>
        public static WinVerifyTrustResult VerifyEmbeddedSignature(string fileName)
        {
            // Returning here comes before any allocation, so the finally has nothing to free.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return WinVerifyTrustResult.ProviderUnknown;
            }

            // Allocated before the try, so a failure here leaves nothing to free. pFile and pData
            // start at zero so the finally frees only what was allocated.
            IntPtr pPath = Marshal.StringToHGlobalUni(fileName);
            IntPtr pFile = IntPtr.Zero;
            IntPtr pData = IntPtr.Zero;
            try
            {
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    pcwszFilePath = pPath,
                };
                // WINTRUST_DATA carries only a pointer to the file info, so the file info must sit
                // in unmanaged memory for the whole call.
                pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(fileInfo, pFile, false);

                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WinTrustDataUIChoice.None,
                    fdwRevocationChecks = WinTrustDataRevocationChecks.WholeChain,
                    dwUnionChoice = WinTrustDataChoice.File,
                    pFile = pFile,
                    dwStateAction = WinTrustDataStateAction.Verify,
                    dwProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot,
                    dwUIContext = WinTrustDataUIContext.Execute,
                };
                pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
                Marshal.StructureToPtr(data, pData, false);

                uint result;
                try
                {
                    // Zero means the signature is trusted. Any other value passes through
                    // unchanged to the cast below.
                    result = Native.WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    // The finally still runs after this return. hWVTStateData is still zero there,
                    // so no Close call is tried against the missing library.
                    return WinVerifyTrustResult.ProviderUnknown;
                }
                finally
                {
                    // The Verify call keeps state until the same data comes back with Close.
                    data = (WINTRUST_DATA)Marshal.PtrToStructure(pData, typeof(WINTRUST_DATA));
                    // The API writes the state handle into the unmanaged copy, not into the
                    // managed data, so it must be read back from pData.
                    if (data.hWVTStateData != IntPtr.Zero)
                    {
                        data.dwStateAction = WinTrustDataStateAction.Close;
                        Marshal.StructureToPtr(data, pData, false);
                        Native.WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);
                    }
                }
                return (WinVerifyTrustResult)result;
            }
            finally
            {
                // Frees in reverse order of allocation. pPath is freed unconditionally because it
                // was allocated before the try.
                if (pData != IntPtr.Zero) Marshal.FreeHGlobal(pData);
                if (pFile != IntPtr.Zero) Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(pPath);
            }
        }
    }
}
