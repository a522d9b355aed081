/*
 * Wait outcome codes for NotesJobQueue: WaitTimeout reuses WaitHandle's value, and WaitFailed is
 * -1, distinct from handle indexes 0 and 1.
 */
using System;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public class NotesWaitResult
    {
        public const Int32 WaitTimeout = WaitHandle.WaitTimeout;

        public const Int32 WaitFailed = -1;   //WAIT_FAILED;

        #region Methods
        public NotesWaitResult()
            : base()
        {
        }
        #endregion
    }
}
