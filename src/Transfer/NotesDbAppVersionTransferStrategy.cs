/*
 * Writes the Notes version that VDNotesSession last stored in NotesInfos into the mapped
 * destination column; the source record and the parameter are ignored.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfers the AppVersion for Notes DB.
    /// </summary>
    internal class NotesDbAppVersionTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            a_destVal.Column = a_mappingEntry.Destination;
            a_destVal.AddValue(NotesInfos.NotesVersion);
            return true;
        }
    }
}
