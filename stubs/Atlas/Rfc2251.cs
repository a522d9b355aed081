// Stand-in for the host framework (CALBEREL.Atlas.*): the LDAP request and result types. DN
// parsing is Novell.Directory.Ldap's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Novell.Directory.Ldap.Utilclass;

namespace CALBEREL.Atlas.VDir.LDAP.Rfc2251
{
    public class RfcLdapDN
    {
        private readonly DN m_dn;

        public RfcLdapDN(string a_dn)
        {
            m_dn = new DN(a_dn);
        }

        /// <summary>
        /// The RDNs of this DN below the base, in the DN's own order; none for the base itself.
        /// Throws for a DN that is not at or below the base.
        /// </summary>
        public List<RDN> GetRelativeRDNList(RfcLdapDN a_baseDN)
        {
            if (m_dn.Equals(a_baseDN.m_dn))
                return new List<RDN>();
            if (!m_dn.isDescendantOf(a_baseDN.m_dn))
                throw new ArgumentException(m_dn + " is not below " + a_baseDN.m_dn + ".");
            return m_dn.RDNs.Cast<RDN>().Take(m_dn.countRDNs() - a_baseDN.m_dn.countRDNs()).ToList();
        }
    }

    public class RfcSearchRequest
    {
        public RfcSearchRequest(RfcLdapDN a_baseObject, int a_scope, string[] a_attributes)
        {
            baseObject = a_baseObject;
            scope = a_scope;
            attributesArray = a_attributes ?? new string[0];
        }

        public RfcLdapDN baseObject { get; private set; }

        /// <summary>
        /// 0 base, 1 one level, 2 subtree.
        /// </summary>
        public int scope { get; private set; }

        public string[] attributesArray { get; private set; }
    }

    public class RfcSearchResultEntry
    {
        public RfcSearchResultEntry(string a_dn, IDictionary<string, string[]> a_attributes)
        {
            DN = a_dn;
            Attributes = new Dictionary<string, string[]>(a_attributes);
        }

        public string DN { get; private set; }

        public IReadOnlyDictionary<string, string[]> Attributes { get; private set; }

        /// <summary>
        /// LDIF-like: the dn line, then one line per attribute value.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("dn: " + DN);
            foreach (KeyValuePair<string, string[]> attribute in Attributes)
                foreach (string value in attribute.Value)
                    sb.AppendLine(attribute.Key + ": " + value);
            return sb.ToString();
        }
    }
}
