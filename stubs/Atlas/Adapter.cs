// Stand-in for the host framework (CALBEREL.Atlas.*): what an adapter tells the transferer, the
// search result transferer, and the search worker interface.
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Document;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter
{
    /// <summary>
    /// Implemented by the adapter: its base DN and the values of its constant columns.
    /// </summary>
    public interface IVDAdapterSupportTransferer
    {
        string BaseDN { get; }

        /// <summary>
        /// The value of the constant column with this ID, or null where the adapter has none.
        /// </summary>
        object GetConstColumnValue(string a_columnId);
    }

    /// <summary>
    /// Turns a record into a search result entry through a mapping: each entry's strategy
    /// transfers into the value of the entry's destination. Constant columns are answered from
    /// the virtual values, the document references (docref) and the adapter before the record.
    /// </summary>
    public class VDAdapterSearchResultTransferer
    {
        public const string EntryIdColumn = "entryID";
        public const string DocRefColumn = "docref";

        private readonly IVDTransferStrategyFactory m_factory;
        private readonly IVDAdapterSupportTransferer m_adapter;
        private List<IVDValue> m_virtualValues = new List<IVDValue>();

        public VDAdapterSearchResultTransferer(IVDTransferStrategyFactory a_tsf, IVDAdapterSupportTransferer a_adapter)
        {
            m_factory = a_tsf;
            m_adapter = a_adapter;
        }

        public virtual bool BeginTransfer(VDMapping a_mapping, IVDRecord a_sourceVals, object a_param)
        {
            m_virtualValues = new List<IVDValue>();
            return true;
        }

        protected void SetVirtualValues(List<IVDValue> a_values)
        {
            m_virtualValues = a_values ?? new List<IVDValue>();
        }

        protected virtual List<ATDocumentRefEntry> GetATDocRefEntries(VDMapping a_mapping, IVDRecord a_sourceVals, object a_param)
        {
            return new List<ATDocumentRefEntry>();
        }

        /// <summary>
        /// A strategy that returns false leaves its destination out; one that throws fails the
        /// record only for an entry flagged FailOnTransferError. The DN is uid=entryID below the
        /// adapter's base DN.
        /// </summary>
        public RfcSearchResultEntry Transfer(VDMapping a_mapping, IVDRecord a_sourceVals, object a_param)
        {
            BeginTransfer(a_mapping, a_sourceVals, a_param);
            var record = new TransferRecord(this, a_mapping, a_sourceVals, a_param);
            var values = new Dictionary<string, IVDValue>();
            foreach (VDMappingEntry entry in a_mapping)
            {
                IVDValue destVal;
                if (!values.TryGetValue(entry.Destination.ID, out destVal))
                    destVal = new VDValue(entry.Destination);
                bool moreValues = false;
                try
                {
                    if (m_factory.GetStrategy(entry.Settings).Transfer(record, entry, 0, true, a_param, destVal, ref moreValues, null) && destVal.ValueCount > 0)
                        values[entry.Destination.ID] = destVal;
                }
                catch (Exception) when ((entry.Flags & VDMappingEntryFlags.FailOnTransferError) == 0)
                {
                }
            }

            IVDValue entryId;
            string dn = values.TryGetValue(EntryIdColumn, out entryId)
                ? "uid=" + entryId.GetStringValue(0) + "," + m_adapter.BaseDN
                : m_adapter.BaseDN;
            return new RfcSearchResultEntry(dn, values.ToDictionary(
                a_pair => a_pair.Key,
                a_pair => Enumerable.Range(0, a_pair.Value.ValueCount).Select(a_pair.Value.GetStringValue).ToArray()));
        }

        private class TransferRecord : IVDRecord
        {
            private readonly VDAdapterSearchResultTransferer m_owner;
            private readonly VDMapping m_mapping;
            private readonly IVDRecord m_source;
            private readonly object m_param;

            public TransferRecord(VDAdapterSearchResultTransferer a_owner, VDMapping a_mapping, IVDRecord a_source, object a_param)
            {
                m_owner = a_owner;
                m_mapping = a_mapping;
                m_source = a_source;
                m_param = a_param;
            }

            public bool TryGetValue(object a_key, out IVDValue a_value)
            {
                return TryGetValue(a_key, out a_value, m_param);
            }

            public bool TryGetValue(object a_key, out IVDValue a_value, object a_param)
            {
                string key = Convert.ToString(a_key);
                a_value = m_owner.m_virtualValues.FirstOrDefault(a_virtual => a_virtual.Column.ID == key);
                if (a_value != null)
                    return true;
                if (key == DocRefColumn)
                {
                    a_value = new VDValue(new VDConstColumnDocRef());
                    foreach (ATDocumentRefEntry docRef in m_owner.GetATDocRefEntries(m_mapping, m_source, a_param))
                        a_value.AddValue(docRef.Type + ";" + docRef.Link);
                    return true;
                }
                object constValue = m_owner.m_adapter.GetConstColumnValue(key);
                if (constValue != null)
                {
                    a_value = new VDValue(new VDColumn(key));
                    a_value.AddValue(constValue);
                    return true;
                }
                return m_source.TryGetValue(a_key, out a_value, a_param);
            }

            public void AddValue(IVDValue a_value)
            {
                m_source.AddValue(a_value);
            }
        }
    }
}

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
    public interface IVDSearchWorkerProcessEx
    {
    }
}
