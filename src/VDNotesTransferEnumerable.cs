/*
 * Turns a document source into search result entries lazily, and nothing is read until enumeration
 * starts. Each step reads one document, wraps it in a VDNotesRecordRestricted limited to the
 * requested attributes, passes it with the caller's parameter object to the transferer, and
 * disposes the document before yielding the entry. Every enumeration starts again at position 0.
 * The document source itself is not disposed here; it stays its creator's to dispose, as in
 * ExampleSearchWorker's using block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The entries of a search: each document, read through the requested attributes, is handed
    /// to the transferer. A document whose transfer throws is logged and skipped.
    /// </summary>
    public class VDNotesTransferEnumerable : IEnumerable<RfcSearchResultEntry>
    {
        private readonly VDMapping m_mapping;
        private readonly IVDNotesDocEnumerable m_enumerable;
        private readonly VDAdapterSearchResultTransferer m_transferer;
        private readonly object m_transfererParamObject;
        private readonly HashSet<string> m_requestedAttributes;
        private readonly INotesAtlasConfig m_debugConfig;
        private readonly IATLog m_log;
        private readonly string m_nameForLog;

        public VDNotesTransferEnumerable(VDMapping a_mapping, IVDNotesDocEnumerable a_enumerable, VDAdapterSearchResultTransferer a_transferer, object a_transfererParamObject, HashSet<string> a_requestedAttributes, INotesAtlasConfig a_debugConfig, IATLog a_log, string a_nameForLog)
        {
            m_mapping = a_mapping;
            m_enumerable = a_enumerable;
            m_transferer = a_transferer;
            m_transfererParamObject = a_transfererParamObject;
            m_requestedAttributes = a_requestedAttributes;
            m_debugConfig = a_debugConfig;
            // A null log falls back to the shared NotesCommon logger.
            m_log = a_log ?? Log.NotesCommon;
            m_nameForLog = a_nameForLog;
        }

        /// <summary>
        /// Each entry is written to the log when the debug config traces the mailbox of the
        /// search. Every document is disposed once its entry is made.
        /// </summary>
        public IEnumerator<RfcSearchResultEntry> GetEnumerator()
        {
            // A null source gives an empty sequence instead of throwing.
            if (m_enumerable == null)
                yield break;

            NotesTransferStrategyData data = m_transfererParamObject as NotesTransferStrategyData;
            // Decided once per enumeration; a null debug config, or a parameter that is not
            // NotesTransferStrategyData, turns tracing off.
            bool trace = m_debugConfig != null && data != null && m_debugConfig.HasTraceMailbox(data.Mail);
            IEnumerator<VDNotesDocument> documents = m_enumerable.GetDocEnumerator(0);
            while (documents.MoveNext())
            {
                RfcSearchResultEntry entry = null;
                // The using disposes the document even when the transfer throws, and before the
                // entry is yielded.
                using (VDNotesDocument document = documents.Current)
                {
                    try
                    {
                        // m_log as IATLoggingEx is null when the log lacks that interface.
                        var record = new VDNotesRecordRestricted(m_requestedAttributes, document, null, m_log as IATLoggingEx);
                        entry = m_transferer.Transfer(m_mapping, record, m_transfererParamObject);
                    }
                    catch (Exception e)
                    {
                        m_log.WARNING(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                    }
                }
                // A throwing transfer and a null result both end here, so that document adds no
                // entry.
                if (entry == null)
                    continue;
                if (trace)
                    m_log.INFO(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, entry.ToString()));
                yield return entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
