/*
 * Adds one empty string as the instance value for every record, whatever the source or parameter,
 * and always returns true.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfers the Instance for Notes DB.
    /// </summary>
    internal class NotesDbInstanceTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            a_destVal.AddValue(string.Empty);
            return true;
        }
    }
}
