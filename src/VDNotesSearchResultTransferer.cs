/*
 * Adapts the generic search-result transferer to Notes. Each transfer also carries two constant
 * virtual values, one for record info and one for edit info. The document reference entries point
 * to the document's web link when the record has a universal ID, and otherwise the base entries
 * are used after a debug log line.
 */
using System;
using System.Collections.Generic;

using CALBEREL.Atlas.Document;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public class VDNotesSearchResultTransferer : VDAdapterSearchResultTransferer
    {
        private readonly string m_nameForLog;

        public VDNotesSearchResultTransferer(IVDTransferStrategyFactory a_tsf, IVDAdapterSupportTransferer a_adapter, string a_nameForLog)
            : base(a_tsf, a_adapter)
        {
            m_nameForLog = a_nameForLog;
        }

        public override bool BeginTransfer(VDMapping a_mapping, Mapping.IVDRecord a_sourceVals, object a_param)
        {
            // The base runs first, and its result is returned unchanged after the virtual values
            // are set.
            bool res = base.BeginTransfer(a_mapping, a_sourceVals, a_param);

            // A new list is built on each call, replacing the virtual values for this transfer.
            List<IVDValue> transConst = new List<IVDValue>();
            transConst.Add(new VDValue(new VDConstColumnRecordInfo()));
            transConst.Add(new VDValue(new VDConstColumnEditInfo()));
            base.SetVirtualValues(transConst);
            return res;
        }

        protected override List<ATDocumentRefEntry> GetATDocRefEntries(VDMapping a_mapping, IVDRecord a_sourceVals, object a_param)
        {
            try
            {
                NotesTransferStrategyData dbNotes = a_param as NotesTransferStrategyData;
                IVDValue uniqueId = null;

                // Needs both the Notes transfer parameter and a UniversalID on the record; only
                // the first value of that ID is used.
                if (dbNotes != null && a_sourceVals.TryGetValue("UniversalID", out uniqueId))
                {
                    NotesDBConfig notesConfig = dbNotes.NotesConfig;
                    string universalID = uniqueId.GetStringValue(0);
                    string webLink = NotesLinkBuilder.CreateNotesPublicWebLink(notesConfig, universalID);
                    // The result is a single entry labelled "Internet".
                    return new List<ATDocumentRefEntry>() { new ATDocumentRefEntry("Internet", webLink) };
                }
            }
            catch (Exception a_ex)
            {
                Log.NotesCommon.LOG_WARNING(ATLogEventType.Afw, "VDNotesSearchResultTransferer.GetATDocRefEntries", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, a_ex.ToString()));
            }
            // Reached when the parameter or the ID is missing and also after an exception, so
            // every fallback writes this debug line.
            Log.NotesCommon.LOG_DEBUG("VDNotesSearchResultTransferer.GetATDocRefEntries", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "UniversalID nicht vorhanden !!! "));
            return base.GetATDocRefEntries(a_mapping, a_sourceVals, a_param);
        }
    }
}
