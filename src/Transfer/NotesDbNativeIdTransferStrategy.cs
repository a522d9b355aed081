/*
 * Copies the record's universal ID into the destination; for a VDNotesRecord the "UniversalID" key
 * is answered as a special column from the Notes document itself.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    /// <summary>
    /// Transfers the NativeId for Notes DB.
    /// </summary>
    internal class NotesDbNativeIdTransferStrategy : IVDTransferStrategy
    {
        public bool Transfer(IVDRecord a_sourceVals, VDMappingEntry a_mappingEntry, int a_recordNo, bool a_skipOnMissingSource, object a_param, IVDValue a_destVal, ref bool a_moreValuesAvailable, AddPostRecordProzessing a_addPostRecordProzessing)
        {
            IVDValue uniqueId;
            if (a_sourceVals.TryGetValue("UniversalID", out uniqueId))
            {
                // Only the first value of the source is taken.
                string val = uniqueId.GetStringValue(0);

                a_destVal.AddValue(val);
                
                return true;
            }
            // A record without the key gives false and leaves the destination empty.
            return false;
        }
    }
}
