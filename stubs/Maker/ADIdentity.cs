// Stand-in for the maker's Active Directory identity library (namespace Dalvavia.ADIdentity), which is not
// available: the SID prefix of Azure AD (Entra ID) accounts, and ADUser, which describes a Windows account
// by handing on to System.DirectoryServices.AccountManagement (domain lookup) and WindowsIdentity.
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Text;

namespace Dalvavia.ADIdentity
{
    public static class Constants
    {
        public static class SidPrefix
        {
            /// <summary>Accounts of Azure Active Directory (Entra ID) have SIDs in the S-1-12-1 authority.</summary>
            public const string AzureActiveDirectory = "S-1-12-1-";
        }
    }

    public enum ActiveDomainType
    {
        None,
        Local,
        ActiveDirectory,
        AzureActiveDirectory,
    }

    public class ADUser
    {
        private readonly StringBuilder mInnerLog = new StringBuilder();

        public string DomainName { get; private set; }
        public ActiveDomainType ActiveDomainType { get; private set; }
        public string Name { get; private set; }
        public string SID { get; private set; }
        public string ObjectGuid { get; private set; }
        public string ConsistencyGuid { get; private set; }
        /// <summary>What went wrong while looking the account up; empty when nothing did.</summary>
        public string InnerLog => mInnerLog.ToString();

        public static ADUser Get(WindowsIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            var user = new ADUser();
            string accountName = identity.Name ?? string.Empty;
            int slash = accountName.IndexOf('\\');
            user.DomainName = slash > 0 ? accountName.Substring(0, slash) : Environment.UserDomainName;
            user.SID = identity.User?.Value;

            if (user.SID != null && user.SID.StartsWith(Constants.SidPrefix.AzureActiveDirectory, StringComparison.OrdinalIgnoreCase))
            {
                user.ActiveDomainType = ActiveDomainType.AzureActiveDirectory;
                return user;
            }

            if (string.Equals(user.DomainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                user.ActiveDomainType = ActiveDomainType.Local;
                return user;
            }

            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, user.DomainName))
                using (var principal = UserPrincipal.FindByIdentity(context, IdentityType.Sid, user.SID))
                {
                    if (principal == null)
                    {
                        user.mInnerLog.Append("account not found in the domain; ");
                        return user;
                    }

                    user.ActiveDomainType = ActiveDomainType.ActiveDirectory;
                    user.Name = principal.DisplayName ?? principal.Name;
                    user.ObjectGuid = principal.Guid?.ToString();

                    if (principal.GetUnderlyingObject() is DirectoryEntry entry
                        && entry.Properties.Contains("mS-DS-ConsistencyGuid")
                        && entry.Properties["mS-DS-ConsistencyGuid"].Value is byte[] consistency
                        && consistency.Length == 16)
                    {
                        user.ConsistencyGuid = new Guid(consistency).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                user.ActiveDomainType = ActiveDomainType.None;
                user.mInnerLog.Append("domain lookup failed: " + ex.Message + "; ");
            }

            return user;
        }
    }
}
