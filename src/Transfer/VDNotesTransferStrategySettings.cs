/*
 * Gives each Notes transfer strategy a settings object whose only content is the StrategyType
 * string its constructor fixes. Every subclass has a parameterless constructor and a static
 * CreateFromXml that ignores the XElement and returns a new instance, so columns using the same
 * strategy get equal but separate settings objects. Each StrategyType comes from nameof, so it
 * follows a rename of the named type at compile time.
 */
using System.Xml.Linq;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Settings of the Notes strategies; StrategyType is the name that
    /// NotesTransferStrategyFactory gives the strategy under. They carry no further settings, so
    /// CreateFromXml reads nothing from the column's configuration.
    /// </summary>
    public abstract class VDNotesTransferStrategySettings : IVDTransferStrategySettings
    {
        /// <summary>
        /// Protected, so only subclasses pick the string.
        /// </summary>
        protected VDNotesTransferStrategySettings(string a_strategyType)
        {
            StrategyType = a_strategyType;
        }

        /// <summary>
        /// The private setter means the value from the constructor cannot be changed from outside
        /// the class.
        /// </summary>
        public string StrategyType { get; private set; }
    }

    public class VDNotesRecordInfoTransferStrategySettings : VDNotesTransferStrategySettings
    {
        /// <summary>
        /// Named after the strategy class VDNotesRecordInfoTransferStrategy, not after this
        /// settings class.
        /// </summary>
        public VDNotesRecordInfoTransferStrategySettings() : base(nameof(VDNotesRecordInfoTransferStrategy)) { }
        /// <summary>
        /// a_columnConfig is never read, so a null element works as well.
        /// </summary>
        public static VDNotesRecordInfoTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesRecordInfoTransferStrategySettings(); }
    }

    public class VDNotesDbAppVersionTransferStrategySettings : VDNotesTransferStrategySettings
    {
        /// <summary>
        /// From here on each StrategyType is the settings class's own name, for example
        /// "VDNotesDbServerTransferStrategySettings". Renaming such a class changes the string, so
        /// anything compared against the old string no longer matches.
        /// </summary>
        public VDNotesDbAppVersionTransferStrategySettings() : base(nameof(VDNotesDbAppVersionTransferStrategySettings)) { }
        public static VDNotesDbAppVersionTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbAppVersionTransferStrategySettings(); }
    }

    public class VDNotesDbApplicationTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbApplicationTransferStrategySettings() : base(nameof(VDNotesDbApplicationTransferStrategySettings)) { }
        public static VDNotesDbApplicationTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbApplicationTransferStrategySettings(); }
    }

    public class VDNotesDbDataBaseTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbDataBaseTransferStrategySettings() : base(nameof(VDNotesDbDataBaseTransferStrategySettings)) { }
        public static VDNotesDbDataBaseTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbDataBaseTransferStrategySettings(); }
    }

    public class VDNotesDbEntityTypeTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbEntityTypeTransferStrategySettings() : base(nameof(VDNotesDbEntityTypeTransferStrategySettings)) { }
        public static VDNotesDbEntityTypeTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbEntityTypeTransferStrategySettings(); }
    }

    public class VDNotesDbInstanceTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbInstanceTransferStrategySettings() : base(nameof(VDNotesDbInstanceTransferStrategySettings)) { }
        public static VDNotesDbInstanceTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbInstanceTransferStrategySettings(); }
    }

    public class VDNotesDbNativeIdTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbNativeIdTransferStrategySettings() : base(nameof(VDNotesDbNativeIdTransferStrategySettings)) { }
        public static VDNotesDbNativeIdTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbNativeIdTransferStrategySettings(); }
    }

    public class VDNotesDbParentIdTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbParentIdTransferStrategySettings() : base(nameof(VDNotesDbParentIdTransferStrategySettings)) { }
        public static VDNotesDbParentIdTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbParentIdTransferStrategySettings(); }
    }

    public class VDNotesDbServerTransferStrategySettings : VDNotesTransferStrategySettings
    {
        public VDNotesDbServerTransferStrategySettings() : base(nameof(VDNotesDbServerTransferStrategySettings)) { }
        public static VDNotesDbServerTransferStrategySettings CreateFromXml(XElement a_columnConfig) { return new VDNotesDbServerTransferStrategySettings(); }
    }
}
