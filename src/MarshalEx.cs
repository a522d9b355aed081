/*
 * Releases COM wrappers completely, or disposes ordinary disposable objects, swallowing any
 * exception either way.
 */
using System;
using System.Runtime.InteropServices;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class MarshalEx
    {
        public static void ReleaseComObjectSafe(object a_obj)
        {
            if (a_obj == null)
                return;

            try
            {
                if (Marshal.IsComObject(a_obj))
                {
                    // FinalReleaseComObject drops the wrapper's reference count to zero, so other
                    // managed references to the same wrapper become unusable.
                    Marshal.FinalReleaseComObject(a_obj);
                }
                else
                {
                    if (a_obj is IDisposable disp)
                        disp.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the caller's variable before releasing, so it ends up at default even when
        /// release throws or the object was null.
        /// </summary>
        public static void ReleaseComObject<TOBJ>(ref TOBJ a_object)
        {
            var tmpObj = a_object;
            a_object = default(TOBJ);

            if (tmpObj == null) return;

            try
            {
                if (Marshal.IsComObject(tmpObj))
                {
                    Marshal.FinalReleaseComObject(tmpObj);
                }
                else
                {
                    if (tmpObj is IDisposable disp)
                        disp.Dispose();
                }
            }
            catch { }
        }
    }
}
