/*
 * A thread-safe FIFO of pool tasks. A semaphore counts queued items so consumers can block with a
 * timeout until work arrives, and a lock guards the queue itself. Clear releases every pending
 * task with a closing exception.
 */
using System.Collections.Generic;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{

    internal class NotesThreadPoolQueue
    {
        private Semaphore m_semItems = new Semaphore(0, int.MaxValue);

        private object m_queueLock = new object();
        private Queue<NotesThreadPoolTask> m_queue = new Queue<NotesThreadPoolTask>();
        public void AddTask(NotesThreadPoolTask a_task)
        {
            lock (this.m_queueLock)
            {
                this.m_queue.Enqueue(a_task);
            }
            // The task is enqueued before the release, so a waiter woken by this release finds the
            // item.
            this.m_semItems.Release();
        }

        public NotesThreadPoolTask WaitForNextTask(int a_timeout)
        {
            // The wait result is not checked; the queue, read under the lock, decides the outcome.
            // Null therefore means the queue was empty, whether the wait timed out or was
            // signalled.
            this.m_semItems.WaitOne(a_timeout);
            lock (this.m_queueLock)
            {
                if (this.m_queue.Count > 0)
                {
                    return this.m_queue.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (this.m_queueLock)
                {
                    return this.m_queue.Count;
                }
            }
        }

        public void Clear()
        {
            lock (this.m_queueLock)
            {
                foreach (var item in this.m_queue)
                {
                    try
                    {
                        item.LastException = new VDirAdapterNotesException(ResXNotesCommon.Ids_Exception_ThreadPoolClosingObj);
                        item.CompletedEvent.Set();
                    }
                    catch
                    {

                    }
                }
                // The semaphore count is not lowered here, so waits after a Clear can return at
                // once with null.
                this.m_queue.Clear();
            }
        }
    }
}
