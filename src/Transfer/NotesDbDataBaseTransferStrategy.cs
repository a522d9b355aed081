/*
 * Writes the configured database file name into the destination value, taking it from the
 * NotesTransferStrategyData passed as the transfer parameter.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfers the DataBase for Notes DB.
    /// </summary>
    internal class NotesDbDataBaseTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            NotesTransferStrategyData dbNotes = a_param as NotesTransferStrategyData;
            // Any other parameter type, or null, gives false and adds nothing.
            if (dbNotes == null)
                return false;

            string filename = dbNotes.NotesConfig.DatabaseFilename;
            a_destVal.AddValue(filename);
            return true;
        }
    }
}
