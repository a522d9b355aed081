/*
 * Carries the previous and new alive state for an event raised when a Notes alive state changes;
 * both values are fixed at construction.
 */
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.AliveMonitor
{
    /// <seealso cref="System.EventArgs" />
    public class NotesAliveStateChangedEventArgs : EventArgs
    {
        public eNotesAliveState OldState { get; private set; }
        public eNotesAliveState NewState { get; private set; }
        public NotesAliveStateChangedEventArgs(eNotesAliveState a_oldState, eNotesAliveState a_newState)
        {
            OldState = a_oldState;
            NewState = a_newState;
        }
    }
}
