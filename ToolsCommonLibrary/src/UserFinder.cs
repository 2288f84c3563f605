namespace ToolsCommonLibrary
{
    using System;
    using System.DirectoryServices;

    /// <summary>
    /// Looks users up in the directory that ActiveDirectoryUserSearcher reads (the default
    /// DirectoryEntry). Gives null when the user is not found or no directory answers.
    /// </summary>
    public class UserFinder
    {
        /// <summary>
        /// The account name (sAMAccountName) of a user given by full name, display name or e-mail.
        /// </summary>
        public string GetUserName(string accountName)
        {
            return FindProperty("(|(cn={0})(displayName={0})(mail={0}))", accountName, "samaccountname");
        }

        public string GetEmailFromUserName(string username)
        {
            return FindProperty("(sAMAccountName={0})", username, "mail");
        }

        public string GetFullNameFromUserName(string username)
        {
            return FindProperty("(sAMAccountName={0})", username, "cn");
        }

        /// <summary>
        /// An address that already holds '@' comes back unchanged; else the name is looked up as
        /// an account name, full name or display name.
        /// </summary>
        public string GetEmailAddress(string name)
        {
            if (name.Contains("@"))
                return name;
            return FindProperty("(|(sAMAccountName={0})(cn={0})(displayName={0}))", name, "mail");
        }

        private static string FindProperty(string filter, string value, string property)
        {
            try
            {
                DirectorySearcher search = new DirectorySearcher(ActiveDirectoryUserSearcher.createDirectoryEntry());
                search.Filter = "(&(objectClass=user)(objectCategory=Person)"
                    + string.Format(filter, ActiveDirectoryUserSearcher.escapeLdapFilterValue(value)) + ")";
                search.PropertiesToLoad.Add(property);
                SearchResult result = search.FindOne();
                if (result == null || result.Properties[property].Count == 0)
                    return null;
                return result.Properties[property][0].ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
