// Stand-in for the host framework (CALBEREL.Atlas.*): values, records, mappings and the default
// transfer strategies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Mapping
{
    public interface IVDValue
    {
        IVDColumn Column { get; set; }
        int ValueCount { get; }
        void AddValue(object a_value);
        string GetStringValue(int a_index);
    }

    /// <summary>
    /// The values of one column, in the order added.
    /// </summary>
    public class VDValue : IVDValue
    {
        private readonly List<object> m_values = new List<object>();

        public VDValue(IVDColumn a_column)
        {
            Column = a_column;
        }

        public IVDColumn Column { get; set; }

        public int ValueCount
        {
            get { return m_values.Count; }
        }

        public void AddValue(object a_value)
        {
            m_values.Add(a_value);
        }

        public string GetStringValue(int a_index)
        {
            return Convert.ToString(m_values[a_index], CultureInfo.InvariantCulture);
        }

        public void Clear()
        {
            m_values.Clear();
        }
    }

    public interface IVDRecord
    {
        bool TryGetValue(object a_key, out IVDValue a_value);
        bool TryGetValue(object a_key, out IVDValue a_value, object a_param);
        void AddValue(IVDValue a_value);
    }

    public delegate void AddPostRecordProzessing(IVDRecord a_record);

    public interface IVDTransferStrategy
    {
        bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing);
    }

    public interface IVDTransferStrategySettings
    {
        string StrategyType { get; }
    }

    public interface IVDTransferStrategyFactory
    {
        IVDTransferStrategy GetStrategy(IVDTransferStrategySettings a_settings);
    }

    public class VDAppendTransferStrategySettings : IVDTransferStrategySettings
    {
        public string StrategyType { get { return "VDAppendTransferStrategy"; } }
    }

    public class VDCopyTransferStrategySettings : IVDTransferStrategySettings
    {
        public string StrategyType { get { return "VDCopyTransferStrategy"; } }
    }

    public class VDDocRefTransferStrategySettings : IVDTransferStrategySettings
    {
        public string StrategyType { get { return "VDDocRefTransferStrategy"; } }
    }

    public class VDImageTransferStrategySettings : IVDTransferStrategySettings
    {
        public VDImageTransferStrategySettings(bool a_skipOnMissingSource)
        {
            SkipOnMissingSource = a_skipOnMissingSource;
        }

        public bool SkipOnMissingSource { get; private set; }

        public string StrategyType { get { return "VDImageTransferStrategy"; } }
    }

    public class VDApplicationIdTransferStrategySettings : IVDTransferStrategySettings
    {
        public VDApplicationIdTransferStrategySettings(string a_applicationId)
        {
            ApplicationId = a_applicationId;
        }

        public string ApplicationId { get; private set; }

        public string StrategyType { get { return "VDApplicationIdTransferStrategy"; } }
    }

    /// <summary>
    /// Append and docref add the source's values to the destination's; copy and image replace
    /// them. A missing source is no error when skip-on-missing is set.
    /// </summary>
    internal class VDSourceTransferStrategy : IVDTransferStrategy
    {
        private readonly bool m_replace;

        public VDSourceTransferStrategy(bool a_replace)
        {
            m_replace = a_replace;
        }

        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            IVDValue source = null;
            if (!a_mappingEntry.Source.Any(a_column => a_sourceVals.TryGetValue(a_column.ID, out source, a_param)))
            {
                var image = a_mappingEntry.Settings as VDImageTransferStrategySettings;
                if (a_skipOnMissingSource || (image != null && image.SkipOnMissingSource))
                    return false;
                throw new InvalidOperationException("No source value for " + a_mappingEntry.Destination.ID + ".");
            }
            a_destVal.Column = a_mappingEntry.Destination;
            if (m_replace)
                (a_destVal as VDValue)?.Clear();
            for (int i = 0; i < source.ValueCount; i++)
                a_destVal.AddValue(source.GetStringValue(i));
            return true;
        }
    }

    internal class VDApplicationIdTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            a_destVal.Column = a_mappingEntry.Destination;
            a_destVal.AddValue(((VDApplicationIdTransferStrategySettings)a_mappingEntry.Settings).ApplicationId);
            return true;
        }
    }

    public class VDDefaultTransferStrategyFactory : IVDTransferStrategyFactory
    {
        private static readonly IVDTransferStrategy s_append = new VDSourceTransferStrategy(false);
        private static readonly IVDTransferStrategy s_copy = new VDSourceTransferStrategy(true);
        private static readonly IVDTransferStrategy s_applicationId = new VDApplicationIdTransferStrategy();

        /// <summary>
        /// Throws for a strategy type it doesn't know.
        /// </summary>
        public IVDTransferStrategy GetStrategy(IVDTransferStrategySettings a_settings)
        {
            switch (a_settings.StrategyType)
            {
                case "VDAppendTransferStrategy":
                case "VDDocRefTransferStrategy":
                    return s_append;
                case "VDCopyTransferStrategy":
                case "VDImageTransferStrategy":
                    return s_copy;
                case "VDApplicationIdTransferStrategy":
                    return s_applicationId;
                default:
                    throw new NotSupportedException("Unknown transfer strategy " + a_settings.StrategyType + ".");
            }
        }
    }

    [Flags]
    public enum VDMappingEntryFlags
    {
        None = 0,
        InProcessDataRecordEntry = 1,
        FailOnTransferError = 2,
        DoNotRollbackPreviousUpdatesOnFailure = 4,
        DefaultCheck = 8
    }

    public class VDMappingEntry
    {
        public VDMappingEntry(string a_source, string a_destination, IVDTransferStrategySettings a_settings, VDMappingEntryFlags a_flags)
            : this(new VDColumn(a_source), a_destination, a_settings, a_flags)
        {
        }

        /// <summary>
        /// A null source makes an entry that reads nothing from the record.
        /// </summary>
        public VDMappingEntry(IVDColumn a_source, string a_destination, IVDTransferStrategySettings a_settings, VDMappingEntryFlags a_flags)
        {
            Source = a_source == null ? new IVDColumn[0] : new[] { a_source };
            Destination = new VDColumn(a_destination);
            Settings = a_settings;
            Flags = a_flags;
        }

        public IEnumerable<IVDColumn> Source { get; private set; }
        public IVDColumn Destination { get; private set; }
        public IVDTransferStrategySettings Settings { get; private set; }
        public VDMappingEntryFlags Flags { get; private set; }
    }

    /// <summary>
    /// Keeps every entry it is given, in the order added.
    /// </summary>
    public class VDMapping : IEnumerable<VDMappingEntry>
    {
        private readonly List<VDMappingEntry> m_entries = new List<VDMappingEntry>();

        public string Name { get; set; }

        public int Count
        {
            get { return m_entries.Count; }
        }

        public void AddMappingEntry(VDMappingEntry a_entry)
        {
            m_entries.Add(a_entry);
        }

        public IEnumerator<VDMappingEntry> GetEnumerator()
        {
            return m_entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class VDMappingDashboardHelper
    {
        public const string ApplicationIdColumn = "applicationId";

        public static VDMappingEntry CreateDefaultApplicationIdMappingEntry(string a_applicationId)
        {
            return new VDMappingEntry((IVDColumn)null, ApplicationIdColumn, new VDApplicationIdTransferStrategySettings(a_applicationId), VDMappingEntryFlags.InProcessDataRecordEntry);
        }
    }
}
