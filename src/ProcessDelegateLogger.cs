/*
 * Implements IATLog by forwarding every call unchanged to a replaceable inner logger. The Logger
 * property returns the assigned logger, or ATLogVerifier.Instance while none is set or after it is
 * set to null, so no call needs a null check. Subclasses swap the target through the protected
 * setter. Each forwarded call uses whichever logger is current at that moment.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Log.TraceListenerExtensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public class ProcessDelegateLogger : IATLog
    {
        /// <summary>
        /// Guards only the Logger setter; reads do not take this lock.
        /// </summary>
        protected readonly object m_lock = new object();

        private IATLog m_logger;
        protected IATLog Logger
        {
            get
            {
                // The field is read once into a local, so a concurrent set to null between the
                // check and the return cannot make the getter return null.
                var tmp = m_logger;
                if (tmp == null)
                    return ATLogVerifier.Instance;
                else
                    return tmp;
            }
            set
            {
                lock (m_lock)
                {
                    m_logger = value;
                }
            }
        }

        /// <summary>
        /// Caller member, file and line are passed on explicitly. The compiler fills them in where
        /// this wrapper is called, so the inner logger records the original caller rather than this
        /// class.
        /// </summary>
        public void ASSERT(object a_msg, IEnumerable<object> a_params = null, bool? a_condition = null, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.ASSERT(a_msg, a_params, a_condition, a_memberName, a_filePath, a_lineNumber);
        }

        public void ERROR(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.ERROR, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.ERROR(a_msg, a_params, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        /// <summary>
        /// The Func overloads pass the delegate through unevaluated, so whether the message is ever
        /// built is left to the inner logger.
        /// </summary>
        public void ERROR(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.ERROR, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.ERROR(a_msgFunc, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        public void INFO(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.INFO, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.INFO(a_msg, a_params, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        public void INFO(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.INFO, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.INFO(a_msgFunc, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        /// <summary>
        /// Answers for the inner logger current at this call, so the result can change after Logger
        /// is reassigned.
        /// </summary>
        public bool IsLogEnabled(ATLogLevel a_logLevel)
        {
            return Logger.IsLogEnabled(a_logLevel);
        }

        /// <summary>
        /// Starts the activity on the inner logger current at this call and returns that logger's
        /// tracer.
        /// </summary>
        public IATActivityTracer StartTraceActivity(string a_activityName, Guid? a_guid = null)
        {
            return Logger.StartTraceActivity(a_activityName, a_guid);
        }

        public void TRACE(object a_msg, IEnumerable<object> a_params = null, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.TRACE(a_msg, a_params, a_type, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        public void TRACE(Func<object> a_msgFunc, ATLogEventType a_type = ATLogEventType.None, ATLogLevel a_level = ATLogLevel.TRACE, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.TRACE(a_msgFunc, a_type, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        public IATActivityTracer UseTraceActivity(Guid a_guid)
        {
            return Logger.UseTraceActivity(a_guid);
        }

        public void WARNING(object a_msg, IEnumerable<object> a_params = null, ATLogLevel a_level = ATLogLevel.WARNING, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.WARNING(a_msg, a_params, a_level, a_memberName, a_filePath, a_lineNumber);
        }

        public void WARNING(Func<object> a_msgFunc, ATLogLevel a_level = ATLogLevel.WARNING, 
            [CallerMemberName] string a_memberName = "", [CallerFilePath] string a_filePath = "", [CallerLineNumber] int a_lineNumber = 0)
        {
            Logger.WARNING(a_msgFunc, a_level, a_memberName, a_filePath, a_lineNumber);
        }
    }
}
