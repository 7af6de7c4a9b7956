/*
 * Small helpers: a build flag that always reports false, and a check of whether the current
 * Windows identity is in the local Administrators role.
 */
using System.Security.Principal;

namespace PelriRia.SharePoint.Statistics.altarel
{
    internal class MLUtils
    {
        public static bool IsBuildV15
        {
            get
            {
                return false;
            }
        }

        public static bool IsCurrentUserMachineAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
