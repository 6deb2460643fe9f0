// Stand-in for Active Directory's System.DirectoryServices.AccountManagement: a domain's groups and their user members,
// read from the directory data file ActiveDirectory.xml in the program's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    /// <summary>
    /// The domain of the data file's domain element of the name
    /// </summary>
    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            Name = name;
        }

        public ContextType ContextType { get; }

        public string Name { get; }

        internal IEnumerable<XElement> Groups()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActiveDirectory.xml");
            return XDocument.Load(file).Root.Elements("domain")
                .Where(domain => string.Equals((string)domain.Attribute("name"), Name, StringComparison.OrdinalIgnoreCase))
                .Elements("group");
        }
    }

    public abstract class Principal
    {
        public string SamAccountName { get; protected set; }

        public string DisplayName { get; protected set; }

        public string Description { get; protected set; }
    }

    public class UserPrincipal : Principal
    {
        internal UserPrincipal(XElement user)
        {
            SamAccountName = (string)user.Attribute("samAccountName");
            DisplayName = (string)user.Attribute("displayName");
            Description = (string)user.Attribute("description");
            GivenName = (string)user.Attribute("givenName");
            Surname = (string)user.Attribute("surname");
            EmailAddress = (string)user.Attribute("emailAddress");
        }

        public string GivenName { get; }

        public string Surname { get; }

        public string EmailAddress { get; }
    }

    /// <summary>
    /// A group of the domain: a group element whose user elements are its members
    /// </summary>
    public class GroupPrincipal : Principal
    {
        private readonly XElement _group;

        private GroupPrincipal(XElement group)
        {
            _group = group;
            SamAccountName = (string)group.Attribute("name");
        }

        /// <summary>
        /// The group of the name in the context's domain, or null
        /// </summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var group = context.Groups().FirstOrDefault(element => string.Equals((string)element.Attribute("name"), identityValue, StringComparison.OrdinalIgnoreCase));
            return group == null ? null : new GroupPrincipal(group);
        }

        public IEnumerable<Principal> GetMembers()
        {
            return _group.Elements("user").Select(user => new UserPrincipal(user)).ToList();
        }
    }
}
