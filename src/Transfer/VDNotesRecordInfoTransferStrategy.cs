using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfer strategy that writes a Notes record-info link, built from the source record's
    /// UniversalID, into the destination value.
    /// </summary>
    internal class VDNotesRecordInfoTransferStrategy : IVDTransferStrategy
    {
        /// <summary>
        /// Upper bound in characters for a generated record info; longer results are replaced by a
        /// placeholder link.
        /// </summary>
        public const int MaxRecordInfoLen = 4000;

        /// <summary>
        /// The Transfer implementation to create Notes RecordInfo
        /// </summary>
        /// <param name="a_sourceVals">the field values of the source field</param>
        /// <param name="a_mappingEntry">the mapping entry of the field</param>
        /// <param name="a_recordNo">the no of the record in the valuelist</param>
        /// <param name="a_skipOnMissingSource">if the field is missing: Stop or ignore field?</param>
        /// <param name="a_param">custom parameter [NotesTransferStrategyData]</param>
        /// <param name="a_destVal">value to transfer to</param>
        /// <param name="a_moreValuesAvailable">more values available</param>
        /// <param name="a_addPostRecordProzessing">if TRUE record should be postprocessed</param>
        /// <returns>TRUE:transfered, FALSE: not transfered</returns>
        public bool Transfer(
            IVDRecord a_sourceVals,
            VDMappingEntry a_mappingEntry,
            int a_recordNo,
            bool a_skipOnMissingSource,
            object a_param,
            IVDValue a_destVal,
            ref bool a_moreValuesAvailable, 
            AddPostRecordProzessing a_addPostRecordProzessing)
        {
            NotesTransferStrategyData dbNotes = a_param as NotesTransferStrategyData;
            // Without Notes strategy data there is no configuration to build the link, so nothing
            // is transferred.
            if (null == dbNotes)
            {
                return false;
            }

            IVDValue uniqueId;
            // Records without a UniversalID value are not transferred, whatever
            // a_skipOnMissingSource says.
            if (a_sourceVals.TryGetValue(@"UniversalID", out uniqueId))
            {
                string id = uniqueId.GetStringValue(0);
                string recordInfo = NotesLinkBuilder.CreateRecordInfo(dbNotes.NotesConfig, id);

                // An oversized link is not cut off; it is rebuilt around a fixed marker so the
                // stored value keeps a valid record-info form.
                if (recordInfo.Length > MaxRecordInfoLen)
                {
                    recordInfo = NotesLinkBuilder.CreateRecordInfo(dbNotes.NotesConfig, @"RecordInfo(MaxLenExceeded)");
                }

                a_destVal.AddValue(recordInfo);
                return true;
            }

            return false;
        }
    }
}
