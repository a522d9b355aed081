/*
 * Holds the per-transfer context for the Notes adapter, the strategy that writes the server
 * column, and the factory that maps strategy-type names to the Notes strategies. The transferer's
 * caller passes a NotesTransferStrategyData as the transfer parameter, and the strategies that
 * need the database config cast it and return false for anything else. The factory resolves a
 * strategy from a settings object's StrategyType string, while CreateTSSFromXml builds that
 * settings object from a column's XML using the same names, so both switches have to be extended
 * together.
 */
using CALBEREL.Atlas.Document;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Adapter.Notes;

using Domino;
using System.Xml.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfer parameter shared by the Notes strategies and VDNotesSearchResultTransferer;
    /// NotesConfig must be set, because its readers dereference it directly.
    /// </summary>
    public class NotesTransferStrategyData
    {
        public NotesDBConfig NotesConfig { get; set; }
        public string AdapterType { get; set; }
        public string Mail { get; set; }
        public IATLoggingEx Logger { get; set; }
    }

    /// <summary>
    /// Transfers the Server for Notes DB.
    /// </summary>
    internal class NotesDbServerTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            // A missing or wrong-typed parameter gives false and writes nothing.
            NotesTransferStrategyData dbNotes = a_param as NotesTransferStrategyData;
            if (dbNotes == null)
                return false;

            // Example: Servername "CN=Server1/O=Org" with AdapterType "Notes" writes
            // "Server1|Notes"; a null AdapterType leaves "Server1|".
            string val = NotesLinkBuilder.ExtractServername(dbNotes.NotesConfig.Servername) + "|" + dbNotes.AdapterType;
            a_destVal.AddValue(val);
            return true;
        }
    }

}

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Resolves the strategy for a column's settings and falls back to the default factory for any
    /// type it does not know.
    /// </summary>
    public class NotesTransferStrategyFactory : IVDTransferStrategyFactory
    {
        /// <summary>
        /// These instances are static and shared by every factory and every record, so they must
        /// keep no per-call state; none of the strategies here has fields.
        /// </summary>
        static readonly IVDTransferStrategy m_recordInfoTransferStrategy = new VDNotesRecordInfoTransferStrategy();
        static readonly IVDTransferStrategy m_dbApplicationTransferStrategy = new NotesDbApplicationTransferStrategy();
        static readonly IVDTransferStrategy m_dbAppVersionTransferStrategy = new NotesDbAppVersionTransferStrategy();
        static readonly IVDTransferStrategy m_dbDataBaseTransferStrategy = new NotesDbDataBaseTransferStrategy();
        static readonly IVDTransferStrategy m_dbEntityTypeTransferStrategy = new NotesDbEntityTypeTransferStrategy();
        static readonly IVDTransferStrategy m_dbInstanceTransferStrategy = new NotesDbInstanceTransferStrategy();
        static readonly IVDTransferStrategy m_dbNativeIdTransferStrategy = new NotesDbNativeIdTransferStrategy();
        static readonly IVDTransferStrategy m_dbParentIdTransferStrategy = new NotesDbParentIdTransferStrategy();
        static readonly IVDTransferStrategy m_dbServerTransferStrategy = new NotesDbServerTransferStrategy();

        /// <summary>
        /// Handles every strategy type outside the Notes set.
        /// </summary>
        static readonly IVDTransferStrategyFactory m_defaultTransferStrategyFactory = new VDDefaultTransferStrategyFactory();

        public IVDTransferStrategy GetStrategy(IVDTransferStrategySettings a_settings)
        {
            // Matching is exact and case-sensitive; the record-info name has no "Settings" suffix,
            // unlike the others, and must be written that way in both switches.
            switch (a_settings.StrategyType)
            {
                case "VDNotesRecordInfoTransferStrategy":
                    return m_recordInfoTransferStrategy;
                case "VDNotesDbAppVersionTransferStrategySettings":
                    return m_dbAppVersionTransferStrategy;
                case "VDNotesDbApplicationTransferStrategySettings":
                    return m_dbApplicationTransferStrategy;
                case "VDNotesDbDataBaseTransferStrategySettings":
                    return m_dbDataBaseTransferStrategy;
                case "VDNotesDbEntityTypeTransferStrategySettings":
                    return m_dbEntityTypeTransferStrategy;
                case "VDNotesDbInstanceTransferStrategySettings":
                    return m_dbInstanceTransferStrategy;
                case "VDNotesDbNativeIdTransferStrategySettings":
                    return m_dbNativeIdTransferStrategy;
                case "VDNotesDbParentIdTransferStrategySettings":
                    return m_dbParentIdTransferStrategy;
                case "VDNotesDbServerTransferStrategySettings":
                    return m_dbServerTransferStrategy;
                default:
                    return m_defaultTransferStrategyFactory.GetStrategy(a_settings);
            }
        }

        /// <summary>
        /// Creates the settings object for a strategy type from the column's XML config by
        /// delegating to that settings type's CreateFromXml.
        /// </summary>
        public static IVDTransferStrategySettings CreateTSSFromXml(string a_strategyType, XElement a_columnConfig)
        {
            switch (a_strategyType)
            {
                case "VDNotesRecordInfoTransferStrategy":
                    return VDNotesRecordInfoTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbAppVersionTransferStrategySettings":
                    return VDNotesDbAppVersionTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbApplicationTransferStrategySettings":
                    return VDNotesDbApplicationTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbDataBaseTransferStrategySettings":
                    return VDNotesDbDataBaseTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbEntityTypeTransferStrategySettings":
                    return VDNotesDbEntityTypeTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbInstanceTransferStrategySettings":
                    return VDNotesDbInstanceTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbNativeIdTransferStrategySettings":
                    return VDNotesDbNativeIdTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbParentIdTransferStrategySettings":
                    return VDNotesDbParentIdTransferStrategySettings.CreateFromXml(a_columnConfig);
                case "VDNotesDbServerTransferStrategySettings":
                    return VDNotesDbServerTransferStrategySettings.CreateFromXml(a_columnConfig);
                default:
                    // Unknown types give null rather than a default, so the caller sees null for
                    // any non-Notes type.
                    return null;
            }
        }
    }
}
