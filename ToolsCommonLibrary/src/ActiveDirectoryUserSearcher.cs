/*
 * Loads person accounts from the directory that the current machine is joined to and copies
 * selected attributes into MELMEDEXUser records. LoadAllMELMEDEXUsers runs one paged search for
 * every person-user object. It keeps only entries that have an account name.
 * GetAllMELMEDEXUsersFromGroup reloads that full list first. It then makes one separate directory
 * lookup per user to test group membership, so its cost grows with the number of users. Both
 * result lists are created once in the constructor and cleared and refilled in place, so the
 * AllMELMEDEXUsers and AllMELMEDEXUsersInGroup properties always return the same list instances.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace ToolsCommonLibrary
{
    public class ActiveDirectoryUserSearcher
    {
        /// <summary>
        /// Holder for one directory user's attributes. Every backing field starts as an empty
        /// string, so an attribute the directory did not return reads as "" rather than null.
        /// </summary>
        public class MELMEDEXUser
        {
            private string m_distinguishedName = "";

            private string m_FullName = "";

            public String FullName
            {
                get { return m_FullName; }
                set { m_FullName = value; }
            }

            private string m_Email = "";

            public String Email
            {
                get { return m_Email; }
                set { m_Email = value; }
            }

            private string m_UserName = "";

            public String UserName
            {
                get { return m_UserName; }
                set { m_UserName = value; }
            }

            private string m_TelephoneNumber = "";
            public String TelephoneNumber
            {
                get { return m_TelephoneNumber; }
                set { m_TelephoneNumber = value; }
            }

            private string m_StreetAddress = "";

            public String StreetAddress
            {
                get { return m_StreetAddress; }
                set { m_StreetAddress = value; }
            }

            private string m_Department = "";

            public String Department
            {
                get { return m_Department; }
                set { m_Department = value; }
            }

            private string m_PhysicalDeliveryOfficeName = "";

            public String PhysicalDeliveryOfficeName
            {
                get { return m_PhysicalDeliveryOfficeName; }
                set { m_PhysicalDeliveryOfficeName = value; }
            }

            private string m_DisplayName = "";

            public String DisplayName
            {
                get { return m_DisplayName; }
                set { m_DisplayName = value; }
            }

            private string m_Country = "";

            public String Country
            {
                get { return m_Country; }
                set { m_Country = value; }
            }

            private string m_Manager = "";

            public String Manager
            {
                get { return m_Manager; }
                set { m_Manager = value; }
            }

            public String DistinguishedName
            {
                get { return m_distinguishedName; }
                set { m_distinguishedName = value; }
            }
        }

        /// <summary>
        /// Holds MELMEDEXUser objects. LoadAllMELMEDEXUsers clears and refills it, and
        /// GetAllMELMEDEXUsersFromGroup calls that load, so a caller keeping this reference sees
        /// its contents replaced by either call.
        /// </summary>
        private ArrayList m_AllMELMEDEXUsers = null;
        public ActiveDirectoryUserSearcher()
        {
            m_AllMELMEDEXUsers = new ArrayList();
            m_AllMELMEDEXUsersInGroup = new ArrayList();
        }

        public void LoadAllMELMEDEXUsers()
        {
            // Clearing first means each call starts over instead of appending duplicates of users
            // loaded earlier.
            m_AllMELMEDEXUsers.Clear();
            DirectoryEntry entry = new DirectoryEntry(); // default is AD
            entry.AuthenticationType = AuthenticationTypes.Secure;
            DirectorySearcher Search = new DirectorySearcher(entry);
            // A nonzero PageSize makes FindAll request results page by page, so the server's size
            // limit does not cap how many users come back. With a value of 1, each page holds one
            // entry.
            Search.PageSize = 1;
            // Person users only: computer accounts also have objectClass user, but their
            // objectCategory is not Person, so they are excluded.
            Search.Filter = "(&(objectClass=user)(objectCategory=Person))";
            Search.PropertiesToLoad.Add("samaccountname");
            Search.PropertiesToLoad.Add("givenName");
            Search.PropertiesToLoad.Add("sn");
            Search.PropertiesToLoad.Add("mail");
            Search.PropertiesToLoad.Add("telephoneNumber");
            Search.PropertiesToLoad.Add("co");
            Search.PropertiesToLoad.Add("streetAddress");
            Search.PropertiesToLoad.Add("cn");
            Search.PropertiesToLoad.Add("department");
            Search.PropertiesToLoad.Add("physicalDeliveryOfficeName");
            Search.PropertiesToLoad.Add("displayName");
            Search.PropertiesToLoad.Add("manager");
            Search.PropertiesToLoad.Add("distinguishedName");

            MELMEDEXUser user = null;

            // Each attribute is read separately inside its own try. A missing attribute makes the
            // [0] index throw, and the empty catch leaves that field at its default "" while the
            // other attributes are still read.
            foreach (SearchResult result in Search.FindAll())
            {
                user = new MELMEDEXUser();
                try
                {
                    user.DistinguishedName = result.Properties["distinguishedName"][0].ToString();
                }
                catch { }
                try
                {
                    user.Email = result.Properties["mail"][0].ToString();
                }
                catch { }
                try
                {
                    user.UserName = result.Properties["samaccountname"][0].ToString();
                }
                catch { }
                try
                {
                    user.TelephoneNumber = result.Properties["telephoneNumber"][0].ToString();
                }
                catch { }
                try
                {
                    user.Country = result.Properties["co"][0].ToString();
                }
                catch { }
                try
                {
                    user.StreetAddress = result.Properties["streetAddress"][0].ToString();
                }
                catch { }
                try
                {
                    user.FullName = result.Properties["cn"][0].ToString();
                }
                catch { }
                try
                {
                    user.Department = result.Properties["department"][0].ToString();
                }
                catch { }
                try
                {
                    user.PhysicalDeliveryOfficeName = result.Properties["physicalDeliveryOfficeName"][0].ToString();
                }
                catch { }
                try
                {
                    user.DisplayName = result.Properties["displayName"][0].ToString();
                }
                catch { }
                try
                {
                    user.Manager = result.Properties["manager"][0].ToString();
                }
                catch { }

                // Entries without a samaccountname are dropped, because IsUserInGroup looks users
                // up by that name.
                if (user.UserName != "")
                {
                    m_AllMELMEDEXUsers.Add(user);
                }
            }

        }

        /// <summary>
        /// Searches the directory for the account with this sAMAccountName and scans its memberOf
        /// values. A value matches if it equals groupName as a whole DN, or begins with "CN=" +
        /// groupName + ",". For example, "Testers" matches "CN=Testers,OU=Groups,DC=corp,DC=local".
        /// Both comparisons ignore case. An unknown user, a missing memberOf attribute, or any
        /// exception during the search all yield false.
        /// </summary>
        private bool IsUserInGroup(string username, string groupName)
        {
            try
            {

                DirectoryEntry oDE = createDirectoryEntry();
                
                DirectorySearcher oDS = new DirectorySearcher(oDE);
                // The user name is escaped so characters such as * or ( in it are matched
                // literally rather than changing the filter's meaning.
                oDS.Filter = "(sAMAccountName=" + escapeLdapFilterValue(username) + ")";
                SearchResult oDSResult = oDS.FindOne();
                if (oDSResult != null)
                {
                    ResultPropertyCollection memberList = oDSResult.Properties;
                    foreach (String propertyname in memberList.PropertyNames)
                    {
                        if (!String.Equals(propertyname, "memberof", StringComparison.OrdinalIgnoreCase))
                            continue;
                        foreach (object resultVal in memberList[propertyname])
                        {
                            String groupDn = resultVal.ToString();
                            if (groupDn.Equals(groupName, StringComparison.OrdinalIgnoreCase) ||
                                groupDn.StartsWith("CN=" + groupName + ",", StringComparison.OrdinalIgnoreCase))
                            {

                                return true;
                            }
                        }
                    }
                }
                else { return false; }
            }
            catch (Exception e)
            {

                return false;
            }

            return false;
        }

        /// <summary>
        /// Replaces each filter-special character with a backslash and its two-digit hex code, and
        /// copies every other character unchanged. For example, "a*b(c)" becomes "a\2ab\28c\29". A
        /// null input yields an empty string.
        /// </summary>
        internal static string escapeLdapFilterValue(string value)
        {
            if (value == null)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // The backslash must be escaped too; otherwise an input backslash would be
                    // read as the start of an escape sequence.
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Define Directory Entry
        /// </summary>
        /// <returns>DirectoryEntry</returns>
        internal static DirectoryEntry createDirectoryEntry()
        {
            // create and return new LDAP connection with desired settings 
            DirectoryEntry ldapConnection = new DirectoryEntry();
            // The parameterless DirectoryEntry binds with the current process's credentials, and
            // Secure requests authenticated binding.
            ldapConnection.AuthenticationType = AuthenticationTypes.Secure;

            return ldapConnection;
        }

        /// <summary>
        /// Subset of m_AllMELMEDEXUsers that passed the membership test. It is filled only by
        /// GetAllMELMEDEXUsersFromGroup.
        /// </summary>
        ArrayList m_AllMELMEDEXUsersInGroup = null;
        public void GetAllMELMEDEXUsersFromGroup(String group)
        {
            m_AllMELMEDEXUsersInGroup.Clear();
            // Reloading first means the filter runs over a fresh user list. A side effect is that
            // AllMELMEDEXUsers is also refilled.
            LoadAllMELMEDEXUsers();
            foreach (MELMEDEXUser user in m_AllMELMEDEXUsers)
            {
                // IsUserInGroup makes one directory query per user, so this loop makes N extra
                // round trips for N loaded users.
                if (IsUserInGroup(user.UserName, group))
                {
                    m_AllMELMEDEXUsersInGroup.Add(user);
                }
            }
        }

        public ArrayList AllMELMEDEXUsers
        {
            get { return m_AllMELMEDEXUsers; }
        }

        public ArrayList AllMELMEDEXUsersInGroup
        {
            get { return m_AllMELMEDEXUsersInGroup; }
        }
    }
}
