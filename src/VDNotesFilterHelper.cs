using System;
using System.Collections.Generic;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Utilclass;
using Log = CALBEREL.Atlas.VDir.Adapter.Notes.Log;
using System.Linq;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Helper for notes search requests.
    /// </summary>
    public static class VDNotesFilterHelper
    {
        #region private data
        /// <summary>
        /// Fields that are not read from the notes document.
        /// </summary>
        private static HashSet<string> s_virtualFields = new HashSet<string>();
        #endregion

        #region public functions
        static VDNotesFilterHelper()
        {
            // These attributes are produced by the adapter, so they are never asked for as
            // document fields. Note that "editInfo" is included here but is not one of the
            // adapter's fixed columns.
            s_virtualFields = new HashSet<string>(new[] { "adapter", "distinguishedName", "objectClass", "editInfo", "docref", "vdir" });
        }

        /// <summary>
        /// Determines whether the column is a virtual field.
        /// </summary>
        private static bool IsVirtualField(string a_column)
        {
            return s_virtualFields.Contains(a_column);
        }

        /// <summary>
        /// Gets the requested attributes.
        /// </summary>
        /// <param name="a_searchRequest">The search request.</param>
        /// <returns></returns>
        public static HashSet<string> GetRequestedAttributes(RfcSearchRequest a_searchRequest, VDMapping a_mapping)
        {
            var returnValue = new HashSet<string>();

            string[] requestedAttributes = a_searchRequest.attributesArray;
            // No attributes or a "*" among them selects every mapped source field.
            if (requestedAttributes.Length == 0 || requestedAttributes.Contains("*"))  /* get all attributes --> structured mode */
            {
                /* use attributes configured for mapping */
                foreach (VDMappingEntry currEntry in a_mapping)
                {
                    if (currEntry.Source != null && currEntry.Source.Count() != 0)
                    {
                        foreach (IVDColumn column in currEntry.Source)
                        {
                            string fieldID = column.ID.ToString();
                            if (!IsVirtualField(fieldID) && !returnValue.Contains(fieldID))
                            {
                                returnValue.Add(fieldID);
                            }
                        }
                    }
                }
            }
            else if (requestedAttributes.Length == 1 && requestedAttributes[0] == "1.1") /* do nothing */
            {
            }
            else
            {
                /* use attributes intersection of requested and configured attributes; LDAP names ignore case */
                var requestedAttributesSet = new HashSet<string>(requestedAttributes, StringComparer.OrdinalIgnoreCase);

                /* use attributes configured for mapping */
                foreach (VDMappingEntry currEntry in a_mapping)
                {
                    if (currEntry.Source != null && currEntry.Source.Count() != 0)
                    {
                        foreach (IVDColumn column in currEntry.Source)
                        {
                            string fieldID = column.ID.ToString();
                            if (!IsVirtualField(fieldID) && 
                                !returnValue.Contains(fieldID) &&
                                requestedAttributesSet.Contains(currEntry.Destination.ID.ToString()))
                            {
                                returnValue.Add(fieldID);
                            }
                        }
                    }
                }
            }
            // UniversalID is always read because every entry needs it, even when the request asks
            // for none.
            if(!returnValue.Contains("UniversalID"))
            {
                returnValue.Add("UniversalID");
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified RFC search request is valid.
        /// </summary>
        /// <param name="a_searchRequest">The RFC search request.</param>
        /// <param name="a_baseDN">The base dn.</param>
        /// <returns></returns>
        public static bool IsValid(RfcSearchRequest a_searchRequest, RfcLdapDN a_baseDN)
        {
            // A null request is treated as invalid instead of throwing.
            if (a_searchRequest == null)
            {
                return false;
            }

            List<RDN> rDNValues = a_searchRequest.baseObject.GetRelativeRDNList(a_baseDN);
            // Only the base itself or one level below it can be answered. A single RDN combined
            // with scope 1 (one level) is rejected, because a document has no children.
            if (rDNValues.Count > 1
                || (rDNValues.Count == 1 && a_searchRequest.scope == 1)
                )
            {
                return false;
            }
            return true;
        }
        #endregion     
    }
}
