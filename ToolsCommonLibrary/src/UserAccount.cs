using System;
using System.DirectoryServices;
using System.Runtime;
using System.Runtime.Serialization.Formatters.Soap;

namespace ToolsCommonLibrary
{
    public class UserAccount
    {
        public UserAccount() { }

        public UserAccount(string accountName)
        {
            UserFinder uf;
            //See if this is a "Full Name (domain\username)" or a domain\username
            System.Text.RegularExpressions.Match domainMatch = System.Text.RegularExpressions.Regex.Match(accountName, @"(.*)\((.[^\\]*)\\(.[^)]*)\)");
            System.Text.RegularExpressions.Match domainMatch1 = System.Text.RegularExpressions.Regex.Match(accountName, @"(.[^\\]*)\\(.*)");
            if (domainMatch.Success)
            {
                m_Domain = domainMatch.Groups[2].Value;
                m_Username = domainMatch.Groups[3].Value;
            }
            else if (domainMatch1.Success)
            {
                m_Domain = domainMatch1.Groups[1].Value;
                m_Username = domainMatch1.Groups[2].Value;
            }
            else//Try Getting Info from Active Directory
            {
                uf = new UserFinder();
                m_Domain = "MELMEDEX";
                m_Username = uf.GetUserName(accountName);
            }

            //For now, only Active Directory lookup will get us the full name, email, etc...
            if (m_Domain.ToUpper() == "MELMEDEX")
            {
                uf = new UserFinder();
            }
            else
            {
                m_Domain = null;
                return;
            }

            // If the lookup returned no username, FullName and Email stay null.
            if (m_Username != null)
            {
                m_Email = uf.GetEmailFromUserName(m_Username);
                m_FullName = uf.GetFullNameFromUserName(m_Username);
            }

        }

        public override bool Equals(object obj)
        {
            UserAccount other = obj as UserAccount;
            if (other == null) return false;
            // Compares the normalized properties, so "dom\ABC" equals "DOM\abc".
            if (Domain == other.Domain && Username == other.Username) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // The hash uses Domain and Username, so equal accounts hash alike in a
            // dictionary.
            int hash = (Domain == null) ? 0 : Domain.GetHashCode();
            return hash ^ ((Username == null) ? 0 : Username.GetHashCode());
        }

        public override string ToString()
        {
            if (FullName == null || Email == null || Username == null) return null;
            return FullName + " (" + Domain + @"\" + Username + ")";
        }

        #region DBInfo
        private string m_Username;
        private string m_Domain;
        private string m_FullName;
        private string m_Email;

        public string FullName { get { return m_FullName; } }
        public string Email { get { return m_Email; } }
        /// <summary>
        /// Usernames are lowercased and domains uppercased here, which is what makes Equals and
        /// GetHashCode ignore case.
        /// </summary>
        public string Username { get { return (m_Username == null) ? null : m_Username.ToLower(); } }
        public string Domain { get { return (m_Domain == null) ? null : m_Domain.ToUpper(); } }
        #endregion

    }
}
