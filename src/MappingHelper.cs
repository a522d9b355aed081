/*
 * Builds the field mappings the Notes adapter uses to fill directory attributes from Notes
 * document columns, and checks mappings it is given. CreateDefaultMapping makes the fixed base:
 * identity, adapter, photo and database-info entries, then one application-link entry.
 * CreateDefaultMappingForNotesPrivate starts from that base and adds contact fields whose source
 * names come from Defines. IsMappingValid treats a mapping as usable only when it holds more
 * entries than a freshly built default, so the base alone never passes. CheckMapping turns that
 * test into an exception.
 */
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.Mapping;
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class MappingHelper
    {
        #region public members

        /// <summary>
        /// The key name of the mapping of the Notes adapter to use
        /// </summary>
        public const string KeyMapping = "NotesMapping";

        /// <summary>
        /// Returns a new mapping named KeyMapping on each call, so callers can add entries without
        /// affecting other results; only m_appendTSS is shared between them. It adds 25 base
        /// entries and then the application-link entry. IsMappingValid uses the Count of this
        /// result as its threshold, so adding or removing a base entry here moves that threshold
        /// for every caller.
        /// </summary>
        public static VDMapping CreateDefaultMapping()
        {
            var mapping = new VDMapping()
            {
                Name = KeyMapping
            };

            // Every base entry gets this same combination of flags, unlike the contact entries in
            // CreateDefaultMappingForNotesPrivate, which use DefaultCheck.
            var flags = VDMappingEntryFlags.InProcessDataRecordEntry |
                        VDMappingEntryFlags.FailOnTransferError |
                        VDMappingEntryFlags.DoNotRollbackPreviousUpdatesOnFailure;

            // some minmal defaults
            mapping.AddMappingEntry(new VDMappingEntry("UniversalID", "entryID", m_appendTSS, flags));
            // From here on the source is a VDConstColumn object rather than a column-name string
            // as in the previous entry, still paired with the shared append settings.
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnAdapter(), "adapter", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDistinguishedName(), "distinguishedName", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnVDir(), "vdir", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnObjectClass(), "objectClass", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnAdapterDisplayName(), "adapterDisplayName", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnAdapterType(), "adapterType", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnAdapterId(), "adapterId", m_appendTSS, flags));
            // The document reference and record info entries get their own new settings objects
            // instead of the shared append settings.
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDocRef(), "docref", new VDDocRefTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnRecordInfo(), "recordInfo", new VDNotesRecordInfoTransferStrategySettings(), flags));
            // hasPhoto is the only base entry that uses copy settings rather than append settings.
            mapping.AddMappingEntry(new VDMappingEntry("hasPhoto", "hasPhoto", new VDCopyTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry("adapterClassification", "adapterClassification", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry("priority", "priority", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry("fuzzyMatch", "fuzzyMatch", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry("aggregatedMatch", "aggregatedMatch", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry("iconIndex", "iconIndex", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnJpgPhoto(), "jpegPhoto", new VDImageTransferStrategySettings(true), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnJpgPhotoSource(), "jpegPhotoSource", m_appendTSS, flags));
            // Each of the seven db entries gets its own Notes-specific settings type.
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbAppVersion(), "dbAppVersion", new VDNotesDbAppVersionTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbDataBase(), "dbDataBase", new VDNotesDbDataBaseTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbEntityType(), "dbEntityType", new VDNotesDbEntityTypeTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbInstance(), "dbInstance", new VDNotesDbInstanceTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbNativeId(), "dbNativeId", new VDNotesDbNativeIdTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbParentId(), "dbParentId", new VDNotesDbParentIdTransferStrategySettings(), flags));
            mapping.AddMappingEntry(new VDMappingEntry(new VDConstColumnDbServer(), "dbServer", new VDNotesDbServerTransferStrategySettings(), flags));

            // add application linking
            var mappingEntry = VDMappingDashboardHelper.CreateDefaultApplicationIdMappingEntry("NOTES");
            // Added last, after all fixed entries; the dashboard helper builds it from the adapter
            // tag "NOTES".
            mapping.AddMappingEntry(mappingEntry);

            return mapping;
        }

        /// <summary>
        /// Builds on a new default mapping and adds 32 contact-field entries whose source names
        /// come from Defines. Because it adds to the default, its result can pass IsMappingValid,
        /// which the default alone cannot. Several sources feed numbered targets: email_1, email_5
        /// and Work3Email go to mail, mail2 and mail3.
        /// </summary>
        public static VDMapping CreateDefaultMappingForNotesPrivate()
        {
            var mapping = MappingHelper.CreateDefaultMapping();
            // DefaultCheck applies only to the entries added below; entries already taken from the
            // default keep their flags.
            var flags = VDMappingEntryFlags.DefaultCheck;

            mapping.AddMappingEntry(new VDMappingEntry(Defines.CellPhoneNumber, "mobile", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.City, "privateAddressCity", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.Comment, "notice", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.CompanyName, "company", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.country, "privateAddressCountry", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.Department, "department", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.email_1, "mail", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.email_5, "mail2", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.FirstName, "givenName", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.FullName, "displayName", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.JobTitle, "personalTitle", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.LastName, "sn", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeCity, "l", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeCountry, "co", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeFAXPhoneNumber, "facsimileTelephoneNumber", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeState, "st", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeStreetAddress, "streetAddress", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficeZIP, "postalCode", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OtherCity, "otherAddressCity", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OtherCountry, "otherAddressCountry", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OtherState, "otherAddressState", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OtherStreetAddress, "otherAddressStreet", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OtherZip, "otherAddressPostalCode", m_appendTSS, flags));
            // PhoneNumber goes to telephoneNumber2, while OfficePhoneNumber goes to
            // telephoneNumber and primaryPhoneNumber goes to telephoneNumber3 below.
            mapping.AddMappingEntry(new VDMappingEntry(Defines.PhoneNumber, "telephoneNumber2", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.PhoneNumber_6, "pager", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.OfficePhoneNumber, "telephoneNumber", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.State, "privateAddressState", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.StreetAddress, "privateAddressStreet", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.WebSite, "url", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.Work3Email, "mail3", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.Zip, "privateAddressPostalCode", m_appendTSS, flags));
            mapping.AddMappingEntry(new VDMappingEntry(Defines.primaryPhoneNumber, "telephoneNumber3", m_appendTSS, flags));

            return mapping;
        }

        /// <summary>
        /// Compares entry counts only, not contents. A mapping is valid when it is non-null and its
        /// Count exceeds that of a newly built default. Example: if the default yields N entries, a
        /// mapping of N entries fails even with different columns. A mapping of N+1 entries passes
        /// even if it is just the default plus one entry. A full default mapping is rebuilt on
        /// every call to get N.
        /// </summary>
        public static bool IsMappingValid(VDMapping a_mapping)
        {
            var defaultMappingCount = MappingHelper.CreateDefaultMapping().Count;
            // Null is tested first in the same condition, so a null argument returns false before
            // Count is read.
            if (a_mapping == null || a_mapping.Count <= defaultMappingCount)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throws VDirAdapterNotesException with the resource text Ids_Exception_MappingInvalidObj
        /// whenever IsMappingValid returns false, including for null. Otherwise it returns without
        /// effect.
        /// </summary>
        public static void CheckMapping(VDMapping a_mapping)
        {
            if (IsMappingValid(a_mapping) == false)
            {
                throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_MappingInvalidObj);
            }
        }

        #endregion

        #region private members

        // transfer strategy settings for appending, if value alread exists in destination attribute
        private static IVDTransferStrategySettings m_appendTSS = new VDAppendTransferStrategySettings();
        #endregion

        #region nested classes

        // the names of the known data columsn of the mapping 
        public static class Defines
        {
            /// <summary>
            /// Each value equals its constant's own name. These strings are the Notes column names
            /// read by CreateDefaultMappingForNotesPrivate, so changing a value changes which
            /// column is read.
            /// </summary>
            public const string Department = "Department";
            public const string FullName = "FullName";
            public const string Comment = "Comment";
            public const string OfficeState = "OfficeState";
            public const string email_1 = "email_1";
            public const string email_5 = "email_5";
            public const string Work3Email = "Work3Email"; // yes, that is valid!
            public const string CompanyName = "CompanyName";
            public const string OfficeCountry = "OfficeCountry";
            public const string LastName = "LastName";
            public const string OfficeCity = "OfficeCity";
            public const string PhoneNumber_6 = "PhoneNumber_6";
            public const string JobTitle = "JobTitle";
            public const string OfficeZIP = "OfficeZIP";
            public const string State = "State";
            public const string country = "country";
            public const string City = "City";
            public const string Zip = "Zip";
            public const string StreetAddress = "StreetAddress";
            public const string primaryPhoneNumber = "primaryPhoneNumber";
            public const string OfficeFAXPhoneNumber = "OfficeFAXPhoneNumber";
            public const string CellPhoneNumber = "CellPhoneNumber";
            public const string PhoneNumber = "PhoneNumber";
            public const string OfficeStreetAddress = "OfficeStreetAddress";
            public const string WebSite = "WebSite";
            public const string OtherState = "OtherState";
            public const string OtherCountry = "OtherCountry";
            public const string OtherCity = "OtherCity";
            public const string OtherZip = "OtherZip";
            public const string OtherStreetAddress = "OtherStreetAddress";
            public const string FirstName = "FirstName";
            public const string OfficePhoneNumber = "OfficePhoneNumber";
        }
        #endregion
    }
}
