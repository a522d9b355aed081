// Stand-in for the host framework (CALBEREL.Atlas.*): its logging interfaces and a logger that
// writes one line per call to a TextWriter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALBEREL.Atlas.Log
{
    /// <summary>
    /// Log levels, most severe first; a logger writes its own level and everything above it.
    /// </summary>
    public enum ATLogLevel
    {
        ERROR,
        WARNING,
        INFO,
        TRACE
    }

    public enum ATLogEventType
    {
        None,
        No,
        Afw,
        WARN,
        WARNING,
        ERROR,
        IGNORE
    }

    /// <summary>
    /// An activity that the log's correlation id is set to until it is disposed.
    /// </summary>
    public interface IATActivityTracer : IDisposable
    {
    }

    public interface IATLog
    {
        void ASSERT(object a_msg, IEnumerable<object> a_params = null, bool? a_condition = null,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void ERROR(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.ERROR,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void ERROR(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.ERROR,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void INFO(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.INFO,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void INFO(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.INFO,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        bool IsLogEnabled(ATLogLevel a_logLevel);
        IATActivityTracer StartTraceActivity(string a_activityName, Guid? a_guid = null);
        void TRACE(object a_msg, IEnumerable<object> a_params = null, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void TRACE(Func<object> a_msgFunc, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        IATActivityTracer UseTraceActivity(Guid a_guid);
        void WARNING(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.WARNING,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
        void WARNING(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.WARNING,
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0);
    }

    /// <summary>
    /// The method-named log calls; debug calls are written at TRACE level.
    /// </summary>
    public interface IATLoggingEx : IATLog
    {
        void LOG_DEBUG(string a_method, object a_msg, params object[] a_args);
        void LOG_DEBUGHIGH(string a_method, object a_msg, params object[] a_args);
        void LOG_INFO(ATLogEventType a_type, string a_method, string a_msg);
        void LOG_WARNING(ATLogEventType a_type, string a_method, string a_msg);
        void LOG_WARNING(string a_method, Exception a_ex);
        void LOG_ERROR(ATLogEventType a_type, string a_method, string a_msg);
        void LOG_ERROR(string a_method, Exception a_ex);
    }

    /// <summary>
    /// Writes "category LEVEL method: message" per call, to standard error unless a writer is
    /// given, and nothing below its level.
    /// </summary>
    public class ATTextLogger : IATLoggingEx
    {
        private readonly string m_category;
        private readonly ATLogLevel m_level;
        private readonly TextWriter m_writer;

        public ATTextLogger(string a_category, ATLogLevel a_level = ATLogLevel.WARNING, TextWriter a_writer = null)
        {
            m_category = a_category;
            m_level = a_level;
            m_writer = a_writer ?? Console.Error;
        }

        public bool IsLogEnabled(ATLogLevel a_logLevel)
        {
            return a_logLevel <= m_level;
        }

        private void write(ATLogLevel a_level, string a_method, Func<object> a_msg, IEnumerable<object> a_params)
        {
            if (!IsLogEnabled(a_level))
                return;
            object msg = a_msg();
            string text = Convert.ToString(msg);
            object[] args = a_params?.ToArray();
            if (!(msg is Exception) && args != null && args.Length > 0)
                text = string.Format(text, args);
            WriteLine(string.Format("{0} {1} {2}: {3}", m_category, a_level, a_method, text));
        }

        private static string caller(string a_memberName, string a_filePath, int a_lineNumber)
        {
            return string.Format("{0} ({1}:{2})", a_memberName, Path.GetFileName(a_filePath), a_lineNumber);
        }

        protected virtual void WriteLine(string a_line)
        {
            lock (m_writer)
            {
                m_writer.WriteLine(a_line);
                m_writer.Flush();
            }
        }

        public void ASSERT(object a_msg, IEnumerable<object> a_params = null, bool? a_condition = null, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            if (a_condition != true)
                write(ATLogLevel.ERROR, caller(a_memberName, a_filePath, a_lineNumber), () => a_msg, a_params);
        }

        public void ERROR(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.ERROR, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), () => a_msg, a_params);
        }

        public void ERROR(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.ERROR, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), a_msgFunc, null);
        }

        public void INFO(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.INFO, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), () => a_msg, a_params);
        }

        public void INFO(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.INFO, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), a_msgFunc, null);
        }

        public void TRACE(object a_msg, IEnumerable<object> a_params = null, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), () => a_msg, a_params);
        }

        public void TRACE(Func<object> a_msgFunc, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), a_msgFunc, null);
        }

        public void WARNING(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.WARNING, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), () => a_msg, a_params);
        }

        public void WARNING(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.WARNING, string a_memberName = "", string a_filePath = "", int a_lineNumber = 0)
        {
            write(a_level, caller(a_memberName, a_filePath, a_lineNumber), a_msgFunc, null);
        }

        public IATActivityTracer StartTraceActivity(string a_activityName, Guid? a_guid = null)
        {
            return new ATActivityTracer(a_guid ?? Guid.NewGuid());
        }

        public IATActivityTracer UseTraceActivity(Guid a_guid)
        {
            return new ATActivityTracer(a_guid);
        }

        public void LOG_DEBUG(string a_method, object a_msg, params object[] a_args)
        {
            write(ATLogLevel.TRACE, a_method, () => a_msg, a_args);
        }

        public void LOG_DEBUGHIGH(string a_method, object a_msg, params object[] a_args)
        {
            write(ATLogLevel.TRACE, a_method, () => a_msg, a_args);
        }

        public void LOG_INFO(ATLogEventType a_type, string a_method, string a_msg)
        {
            write(ATLogLevel.INFO, a_method, () => a_msg, null);
        }

        public void LOG_WARNING(ATLogEventType a_type, string a_method, string a_msg)
        {
            write(ATLogLevel.WARNING, a_method, () => a_msg, null);
        }

        public void LOG_WARNING(string a_method, Exception a_ex)
        {
            write(ATLogLevel.WARNING, a_method, () => a_ex, null);
        }

        public void LOG_ERROR(ATLogEventType a_type, string a_method, string a_msg)
        {
            write(ATLogLevel.ERROR, a_method, () => a_msg, null);
        }

        public void LOG_ERROR(string a_method, Exception a_ex)
        {
            write(ATLogLevel.ERROR, a_method, () => a_ex, null);
        }
    }

    /// <summary>
    /// Sets the correlation manager's activity id and puts the previous one back on Dispose.
    /// </summary>
    internal class ATActivityTracer : IATActivityTracer
    {
        private readonly Guid m_previous;

        public ATActivityTracer(Guid a_activityId)
        {
            m_previous = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = a_activityId;
        }

        public void Dispose()
        {
            Trace.CorrelationManager.ActivityId = m_previous;
        }
    }
}

namespace CALBEREL.Atlas.Log.TraceListenerExtensions
{
    /// <summary>
    /// The process-wide fallback log: every level, written through System.Diagnostics.Trace.
    /// </summary>
    public class ATLogVerifier : ATTextLogger
    {
        public static ATLogVerifier Instance { get; } = new ATLogVerifier();

        private ATLogVerifier()
            : base("ATLogVerifier", ATLogLevel.TRACE)
        {
        }

        protected override void WriteLine(string a_line)
        {
            Trace.WriteLine(a_line);
        }
    }
}
