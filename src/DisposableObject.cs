using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Wraps a Notes object and releases it once, on the first Dispose.
    /// </summary>
    public class DisposableObject<T> : IDisposable where T : class
    {
        private T m_objectRef;

        protected DisposableObject(T a_objectRef)
        {
            m_objectRef = a_objectRef;
        }

        /// <summary>
        /// Null after Dispose.
        /// </summary>
        public T ObjectRef
        {
            get { return m_objectRef; }
        }

        public virtual void Dispose()
        {
            MarshalEx.ReleaseComObject(ref m_objectRef);
        }
    }
}
