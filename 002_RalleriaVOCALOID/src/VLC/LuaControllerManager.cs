/*
 * Owns one native controller pointer and releases it through LuaControllerIF.DestroyController,
 * either from Dispose or from the finalizer. A zero pointer given to the constructor leaves
 * CppObjPtr at zero, so nothing is destroyed later.
 */
using System;

namespace Ralleria.VOCALOID.VLC
{
    /// <summary>
    /// Lua Controller Manager
    /// </summary>
    public class LuaControllerManager : IDisposable
    {
        public IntPtr CppObjPtr { get; private set; }

        public static explicit operator IntPtr(LuaControllerManager obj) => obj != null ? obj.CppObjPtr : IntPtr.Zero;

        internal LuaControllerManager(IntPtr cppObjPtr)
        {
            if (cppObjPtr == IntPtr.Zero)
                return;

            CppObjPtr = cppObjPtr;
        }

        ~LuaControllerManager()
        {
            Dispose(false);
        }

        private bool disposed = false;

        /// <summary>
        /// リソースを解放する
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Clearing CppObjPtr afterwards makes
        /// the explicit IntPtr conversion yield zero instead of a released address.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (CppObjPtr != IntPtr.Zero)
                {
                    LuaControllerIF.DestroyController(CppObjPtr);
                    CppObjPtr = IntPtr.Zero;
                }
                disposed = true;
            }
        }
    }
}
