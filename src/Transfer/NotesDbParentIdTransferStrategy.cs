/*
 * Sets the mapped destination column and gives it one empty string for every record, so Notes
 * documents carry no parent id; the call always succeeds.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Tranfers the ParenId for Notes DB.
    /// </summary>
    internal class NotesDbParentIdTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            a_destVal.Column = a_mappingEntry.Destination;
            a_destVal.AddValue(string.Empty);
            return true;
        }
    }
}
