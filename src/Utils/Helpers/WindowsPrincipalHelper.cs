/*
 * Captures the process's Windows identity once and exposes it through read-only properties:
 * whether it runs as LocalSystem, the user SID, its account-domain SID, the account name and the
 * machine SID. The machine SID comes from up to three attempts in order, each tried only if the
 * earlier ones left the result empty: a native lookup of the computer name, the local
 * Administrator among the built-in Administrators group, and an account named dpapi. Failures are
 * only traced, so MachineSid can end up an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace Utils.Helpers
{
    public static class WindowsPrincipalHelper
    {
        private static readonly bool m_IsSystem;
        private static readonly string m_UserSid;
        private static readonly string m_DomainSid;
        private static readonly string m_Name;
        private static readonly string m_MachineSid;
        private static readonly SecurityIdentifier m_SecurityIdentifier;

        /// <summary>
        /// Runs once, when the class is first used, so every property holds the identity current at
        /// that moment; later impersonation does not change the values.
        /// </summary>
        static WindowsPrincipalHelper()
        {
            var identity = WindowsIdentity.GetCurrent();

            m_IsSystem = identity.IsSystem;

            // When User is null, UserSid, DomainSid and SecurityIdentifier are all null.
            m_UserSid = identity.User != null ? identity.User.Value : null;

            // AccountDomainSid is null for SIDs without an account domain, such as LocalSystem's
            // S-1-5-18, so DomainSid can be null even when UserSid is set.
            m_DomainSid = identity.User != null && identity.User.AccountDomainSid != null ? identity.User.AccountDomainSid.Value : null;

            m_SecurityIdentifier = identity.User;

            m_MachineSid = GetMachineSid();

            m_Name = identity.Name;
        }

        public static SecurityIdentifier SecurityIdentifier => m_SecurityIdentifier;

        public static bool IsSystem => m_IsSystem;

        public static string UserSid => m_UserSid;

        public static string DomainSid => m_DomainSid;

        public static string Name => m_Name;

        public static string MachineSid => m_MachineSid;

        private static string GetMachineSid()
        {
            var machineName = Environment.MachineName;

            var netApiMachineSid = string.Empty;
            try
            {
                string referencedDomainName;
                short eUse;
                // Passes the computer name both as the system to query and as the account to look
                // up.
                GetNetApiMachineSid(machineName, machineName, out netApiMachineSid, out referencedDomainName, out eUse);
            }
            catch (Exception)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Failed to retrieve domain SID using net API, trying to determine through local admin account.");
            }

            // Reached when the native lookup threw or left its SID output empty.
            if (string.IsNullOrEmpty(netApiMachineSid))
            {
                try
                {
                    var localAdminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                    var machineContext = new PrincipalContext(ContextType.Machine);

                    var localAdmin = GroupPrincipal.FindByIdentity(machineContext, localAdminSid.Value);

                    var localAdmins = localAdmin.Members;

                    // First throws when no member matches, and the catch turns that into a trace,
                    // so control falls through to the next attempt.
                    var firstLocalAdmin = localAdmins.First(IsLocalAdminPrincipal);

                    // The domain part of the Administrator's SID is taken as the machine SID; for
                    // example, S-1-5-21-1-2-3-500 gives S-1-5-21-1-2-3.
                    netApiMachineSid = firstLocalAdmin.Sid.AccountDomainSid.ToString();
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Failed to retrieve domain SID trough local admin account, using local non admin account.");
                }
            }

            // Length can be read without a null check because every assignment above leaves a
            // non-null string.
            if (netApiMachineSid.Length < 1)
            {
                var _user = Environment.MachineName + "\\" + "dpapi";
                try
                {
                    // Translate throws when no such account exists, and the catch absorbs that,
                    // leaving the result empty.
                    var univSid = GetSIDForAccount(_user);

                    netApiMachineSid = univSid.AccountDomainSid.ToString();
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Failed to retrieve domain SID using local non admin account.");
                }
            }

            return netApiMachineSid;
        }

        /// <summary>
        /// Resolves a MACHINE\name account to its SID through NTAccount.Translate, which throws
        /// IdentityNotMappedException for an unknown name.
        /// </summary>
        private static SecurityIdentifier GetSIDForAccount(string _Account)
        {
            var account = new NTAccount(_Account);
            var SID = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
            return SID;
        }

        #region NetApiSidHider

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code of the native call.
        /// </summary>
        private static class AccountLookupNative
        {
            // Retrieves local machine SID

            [DllImport("Advapi32.dll", EntryPoint = "LookupAccountName", SetLastError = true)]
            public static extern int LookupAccountName(string lpSystemName, string lpAccountName, IntPtr Sid, ref int cbSid, StringBuilder ReferencedDomainName, ref int cbReferencedDomainName, ref short peUse);
        }

        /// <summary>
        /// Uses the two-call pattern: a first call with no SID buffer and a zero size fails and
        /// reports the sizes it needs in cbSid and cchReferencedDomainName, then a second call
        /// fills buffers of those sizes. The outputs stay empty unless both steps go as expected.
        /// </summary>
        private static void GetNetApiMachineSid(string system, string Account, out string SID, out string referencedDomainName, out short eUse)
        {
            var cchReferencedDomainName = 256;
            SID = string.Empty;
            referencedDomainName = string.Empty;
            eUse = 0;
            var cbSid = 0;
            var lpSid = IntPtr.Zero;

            //Determine the size of the ReferencedDomainName buffer

            var sizingCallSucceeded = AccountLookupNative.LookupAccountName(system, Account, lpSid, ref cbSid, null, ref cchReferencedDomainName, ref eUse) != 0;

            // A successful sizing call leaves SID empty, as does any failure code other than 122,
            // the Win32 insufficient-buffer error.
            if (!sizingCallSucceeded)
            {
                var errorCode = Marshal.GetLastWin32Error();
                if (122 == errorCode)
                {
                    //Allocate ReferencedDomainName buffer
                    var sbRefDomain = new StringBuilder(cchReferencedDomainName);

                    // Hey, we need to know the SID as well....
                    lpSid = Marshal.AllocHGlobal(cbSid);

                    // Second call, to get the SID translated
                    var lookupSucceeded = AccountLookupNative.LookupAccountName(system, Account, lpSid, ref cbSid, sbRefDomain, ref cchReferencedDomainName, ref eUse) != 0;

                    if (lookupSucceeded)
                    {
                        // cbSid now holds the actual SID length, so exactly that many bytes are
                        // copied out of unmanaged memory and parsed as a binary SID.
                        var binarySid = new byte[cbSid];
                        referencedDomainName = sbRefDomain.ToString();
                        Marshal.Copy(lpSid, binarySid, 0, cbSid);
                        var sidObj = new SecurityIdentifier(binarySid, 0);
                        SID = sidObj.ToString();
                    }
                }
            }

            //Release IntPtr memory
            Marshal.FreeHGlobal(lpSid);
        }

        #endregion

        /// <summary>
        /// Matches account-domain SIDs of the form S-1-5-21-x-y-z that end in relative ID 500, the
        /// built-in Administrator account, whatever name that account now has.
        /// </summary>
        private static bool IsLocalAdminPrincipal(Principal principal)
        {
            return Regex.IsMatch(principal.Sid.ToString(), "^S-1-5-21-\\d+-\\d+-\\d+-500$", RegexOptions.IgnoreCase);
        }
    }
}
