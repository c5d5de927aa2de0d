using System;
using System.Security.Principal;

namespace RenmeLin.vpn
{
    /// <summary>
    /// Whether an account holds administrator rights.
    /// </summary>
    public static class DriverProbe
    {
        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The same check for the account named by the first argument, which can only be the
        /// account this program runs as; any other name throws ArgumentException. The other three
        /// arguments are not read.
        /// </summary>
        public static bool IsAdmin(string account, object x, object y, object z)
        {
            if (account != Environment.UserName)
            {
                throw new ArgumentException("cannot check the account " + account, "account");
            }
            return IsAdmin();
        }
    }
}
