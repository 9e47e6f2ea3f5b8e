using System;
using System.Security.Principal;

namespace TalreRix.SharedLocalBLL.Utils
{
    public static class UserEnvironment
    {
        /// <summary>
        /// True only if the current Windows identity is in the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return false;
        }

        public static string GetServiceUserName()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                SecurityIdentifier sid = identity.User;
                if (sid.IsWellKnown(WellKnownSidType.LocalSystemSid))
                    return @"NT AUTHORITY\SYSTEM";
                if (sid.IsWellKnown(WellKnownSidType.LocalServiceSid))
                    return @"NT AUTHORITY\LOCAL SERVICE";
                if (sid.IsWellKnown(WellKnownSidType.NetworkServiceSid))
                    return @"NT AUTHORITY\NETWORK SERVICE";
            }
            if (String.IsNullOrEmpty(Environment.UserDomainName))
                return Environment.UserName;
            return Environment.UserDomainName + @"\" + Environment.UserName;
        }
    }
}
