/*
 * Bundles a work delegate and its argument with a cancel flag, an exception slot and a
 * manual-reset event that starts unsignalled. Callers block on that event; the manager's AddTask
 * and the queue's Clear set it when they reject or discard the task.
 */
using System;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{

    public class NotesThreadPoolTask
    {
        public bool IsCancel { get; set; }

        public Exception LastException { get; internal set; }

        public ManualResetEvent CompletedEvent { get; private set; }

        internal NotesTPTaskWorkDel WorkMethod { get; private set; }

        public object MethodParam { get; set; }

        public NotesThreadPoolTask(NotesTPTaskWorkDel a_workMethod, object a_methodParam)
        {
            this.WorkMethod = a_workMethod;
            this.IsCancel = false;
            this.CompletedEvent = new ManualResetEvent(false);
            this.LastException = null;
            this.MethodParam = a_methodParam;
        }
    }
}
