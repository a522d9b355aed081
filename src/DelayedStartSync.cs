/*
 * Runs a fixed five-second startup delay one adapter at a time through a single shared instance.
 * Each caller of WaitUntilOtherAdapterFinishedDelay queues on a static lock and sleeps 5000 ms
 * while holding it, so two callers arriving together finish about five and ten seconds later. Each
 * phase is logged at debug level with the adapter name and a timestamp.
 */
using CALBEREL.Atlas.Log;
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public class DelayedStartSync
    {
        private static readonly object _sync = new object();

        public static DelayedStartSync Instance { get; } = new DelayedStartSync();

        private DelayedStartSync()
        {
        }

        public void WaitUntilOtherAdapterFinishedDelay(IATLoggingEx a_logging, string a_adapterName)
        {
            LogStartWaitingOnLock(a_logging, a_adapterName);
            lock (_sync)
            {
                LogStartDelay(a_logging, a_adapterName);
                System.Threading.Thread.Sleep(5000);
            }
            LogEnd(a_logging, a_adapterName);
        }

        private void LogStartWaitingOnLock(IATLoggingEx a_logging, string a_adapterName)
        {
            string msg = a_adapterName + "-" + GetCurrentTime() + " START LOCK waiting";
            Log(a_logging, msg);
        }

        private void LogStartDelay(IATLoggingEx a_logging, string a_adapterName)
        {
            string msg = a_adapterName + "-" + GetCurrentTime() + " START DELAY waiting";
            Log(a_logging, msg);
        }

        private void LogEnd(IATLoggingEx a_logging, string a_adapterName)
        {
            string msg = a_adapterName + "-" + GetCurrentTime() + " FINISHED waiting";
            Log(a_logging, msg);
        }

        private void Log(IATLoggingEx a_logging, string a_msg)
        {
            a_logging.LOG_DEBUG(nameof(DelayedStartSync), a_msg);
        }

        private string GetCurrentTime()
        {
            var now = DateTime.Now;
            // Fields are not zero-padded and are joined by colons, so 9:05:03.007 prints as
            // "9:5:3:7".
            return string.Format("{0}:{1}:{2}:{3}", now.Hour, now.Minute, now.Second, now.Millisecond);
        }
    }
}
