/*
 * Tests three small helpers: the delayed-start wait, ProcessDelegateLogger forwarding, and the
 * MarshalEx release calls. The logger tests capture output in a StringWriter, either through an
 * ATTextLogger from TestData.Logger or through a Trace listener when no logger is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using CALBEREL.Atlas.Log;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void DelayedStart_WaitsFiveSeconds_AndLogsThreeLines()
        {
            var log = new StringWriter();
            Stopwatch watch = Stopwatch.StartNew();
            // The call must block for about five seconds (4900 ms allows for timer slack) and log
            // exactly three lines, the first tagged with the adapter name.
            DelayedStartSync.Instance.WaitUntilOtherAdapterFinishedDelay(TestData.Logger(log), "adapterA");

            string[] lines = log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.True(watch.ElapsedMilliseconds >= 4900);
            Assert.Equal(3, lines.Length);
            Assert.Contains(": adapterA-", lines[0]);
            Assert.EndsWith(" START LOCK waiting", lines[0]);
            Assert.EndsWith(" START DELAY waiting", lines[1]);
            Assert.EndsWith(" FINISHED waiting", lines[2]);
        }

        /// <summary>
        /// Lets a test set the Logger that ProcessDelegateLogger forwards to.
        /// </summary>
        private class ForwardingLogger : ProcessDelegateLogger
        {
            public void Use(IATLog a_logger)
            {
                Logger = a_logger;
            }
        }

        /// <summary>
        /// CallerLineNumber fills a_line with the calling line, so lineHere() - 1 is the line of
        /// the WARNING call just above it.
        /// </summary>
        private static int lineHere([CallerLineNumber] int a_line = 0)
        {
            return a_line;
        }

        [Fact]
        public void ProcessDelegateLogger_ForwardsTheCallersMemberFileAndLine()
        {
            var log = new StringWriter();
            var logger = new ForwardingLogger();
            logger.Use(TestData.Logger(log));
            logger.WARNING("careful {0}", new object[] { 1 });
            int line = lineHere() - 1;

            // The expected text is the level, the calling member, the file name with that line,
            // and then the formatted message "careful 1".
            Assert.Contains("WARNING ProcessDelegateLogger_ForwardsTheCallersMemberFileAndLine (UtilityTests.cs:" + line + "): careful 1", log.ToString());
        }

        [Fact]
        public void ProcessDelegateLogger_WithoutALogger_WritesThroughTrace()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                new ForwardingLogger().ERROR("to the verifier");
                // Flush pushes the listener's buffered text into log before it is read.
                listener.Flush();
            }
            finally
            {
                // Removed in finally, so a throwing call cannot leave the listener attached to
                // Trace for later tests.
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("to the verifier", log.ToString());
        }

        private class Disposable : IDisposable
        {
            public bool Disposed;
            public bool Throws;

            /// <summary>
            /// Disposed is set before the optional throw, so a throwing Dispose still shows that it
            /// ran.
            /// </summary>
            public void Dispose()
            {
                Disposed = true;
                if (Throws)
                    throw new InvalidOperationException();
            }
        }

        [Fact]
        public void Release_ClearsTheVariable_DisposesAndNeverThrows()
        {
            var disposable = new Disposable();
            var variable = disposable;
            var throwing = new Disposable { Throws = true };
            var throwingVariable = throwing;

            // Both calls null the ref variable and call Dispose; the exception from a throwing
            // Dispose does not reach the test, and the Safe form also accepts null.
            MarshalEx.ReleaseComObject(ref variable);
            MarshalEx.ReleaseComObject(ref throwingVariable);
            MarshalEx.ReleaseComObjectSafe(null);
            MarshalEx.ReleaseComObjectSafe(new Disposable { Throws = true });

            Assert.Null(variable);
            Assert.True(disposable.Disposed);
            Assert.Null(throwingVariable);
            Assert.True(throwing.Disposed);
        }
    }
}
