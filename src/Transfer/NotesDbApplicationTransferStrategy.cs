using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfers the Application enum for Notes DB.
    /// </summary>
    internal class NotesDbApplicationTransferStrategy : IVDTransferStrategy
    {
        /// <summary>
        /// Ignores the source record and always writes "NOTES" to the mapping's destination column.
        /// </summary>
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            // no source values => always Notes
            a_destVal.Column = a_mappingEntry.Destination;
            a_destVal.AddValue("NOTES");
            return true;
        }
    }
}
