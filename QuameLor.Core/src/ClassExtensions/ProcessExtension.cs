using System;
using System.Diagnostics;
using System.Security.Principal;

namespace QuameLor.Core.ClassExtensions
{
    public static class ProcessExtension
    {
        /// <summary>
        /// The account the process runs under ("DOMAIN\user"), read from its access token; null
        /// when the token can't be read. Without Windows tokens (Mono) only the current process's
        /// user is known.
        /// </summary>
        public static string GetUser(this Process process)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return process.Id == Process.GetCurrentProcess().Id ? WindowsIdentity.GetCurrent().Name : null;
            }

            IntPtr token = IntPtr.Zero;
            try
            {
                if (!Native.OpenProcessToken(process.Handle, Native.TOKEN_QUERY, out token))
                {
                    return null;
                }
                using (WindowsIdentity identity = new WindowsIdentity(token))
                {
                    return identity.Name;
                }
            }
            catch (Exception)
            {
                // No access to another user's process.
                return null;
            }
            finally
            {
                if (token != IntPtr.Zero)
                {
                    Native.CloseHandle(token);
                }
            }
        }
    }
}
