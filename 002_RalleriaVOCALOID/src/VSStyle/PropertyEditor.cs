/*
 * Wraps a non-zero native property-editor handle and forwards edits of a style's name, sub-genres
 * and colours, plus a save, to the vsstyle library. Each string goes across as a null-terminated
 * UTF-16 pointer, and each result comes back as a one-byte bool. Identity is the handle: the
 * equality operators, Equals and GetHashCode all compare or hash the pointer, so two wrappers
 * around the same native editor compare equal.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    public class PropertyEditor
    {
        /// <summary>
        /// Set once by the internal constructor and readonly afterwards, so an editor can never be
        /// pointed at a different native object.
        /// </summary>
        private readonly IntPtr unmanagedPtr;
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PropertyEditor_setStyleName(IntPtr unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        public bool SetStyleName(string name)
        {
            return PropertyEditor_setStyleName(this.unmanagedPtr, name);
        }
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PropertyEditor_addSubGenre(IntPtr unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string subGenre);
        public bool AddSubGenre(string subGenre)
        {
            return PropertyEditor_addSubGenre(this.unmanagedPtr, subGenre);
        }
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PropertyEditor_addColor(IntPtr unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string color);
        public bool AddColor(string color)
        {
            return PropertyEditor_addColor(this.unmanagedPtr, color);
        }
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PropertyEditor_save(IntPtr unmanagedPtr, [MarshalAs(UnmanagedType.U1)] bool prettify);
        /// <summary>
        /// prettify is marshalled as a single byte to match the one-byte bool on the native side.
        /// </summary>
        public bool Save(bool prettify)
        {
            return PropertyEditor_save(this.unmanagedPtr, prettify);
        }

        public static bool operator ==(PropertyEditor l, PropertyEditor r)
        {
            // Both sides lift to IntPtr?, so two null references compare equal and a null never
            // equals a non-null editor.
            return (IntPtr?)l?.unmanagedPtr == (IntPtr?)r?.unmanagedPtr;
        }
        public static bool operator !=(PropertyEditor l, PropertyEditor r)
        {
            return (IntPtr?)l?.unmanagedPtr != (IntPtr?)r?.unmanagedPtr;
        }

        /// <summary>
        /// An editor whose handle is zero can only come from the private constructor, and it equals
        /// no object, not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (unmanagedPtr == IntPtr.Zero)
            {
                return false;
            }
            return (IntPtr?)(obj as PropertyEditor)?.unmanagedPtr == unmanagedPtr;
        }
        /// <summary>
        /// Hashes the same pointer that Equals compares, so equal editors land in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return unmanagedPtr.GetHashCode();
        }

        /// <summary>
        /// Rejects a zero handle with ArgumentException, so every editor built here holds a
        /// non-zero pointer.
        /// </summary>
        internal PropertyEditor(IntPtr propertyEditorPtr)
        {
            if (propertyEditorPtr == IntPtr.Zero)
            {
                throw new ArgumentException("propertyEditorPtr is null");
            }
            unmanagedPtr = propertyEditorPtr;
        }
        private PropertyEditor() { }
    }
}
