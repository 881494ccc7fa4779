using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// A mutable wrapper around a native singing skill pointer that belongs to a note. It adds
    /// setters for duration and weights, and a link back to the owning note.
    /// </summary>
    public class MutableSingingSkill : SingingSkillBase
    {
        /// <summary>
        /// These private static methods are external C-style functions imported from a DLL file with the library name "vmm".
        /// They are marked with the DllImport attribute specifying the entry point for each function in the DLL.
        /// The functions correspond directly to methods in the MutableSingingSkill class and allow the C# code to interact with native code.
        /// For example:
        /// - VIS_VMM_MutableSingingSkill_parent gets the parent note of this singing skill
        /// - VIS_VMM_MutableSingingSkill_setPreWeight sets the pre-weight value
        /// - VIS_VMM_MutableSingingSkill_setPostWeight sets the post-weight value
        /// - VIS_VMM_MutableSingingSkill_setDuration sets the duration value
        /// These methods use "nint" (native int) to represent pointers to the native mutable singing skill object,
        /// along with standard data types for parameters like integers.
        /// </summary>

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableSingingSkill_parent"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VMM_MutableSingingSkill_parent(nint mutableSingingSkill);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableSingingSkill_setDuration"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableSingingSkill_setDuration(nint mutableSingingSkill, int duration);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableSingingSkill_setPreWeight"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableSingingSkill_setPreWeight(nint mutableSingingSkill, int preWeight);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableSingingSkill_setPostWeight"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableSingingSkill_setPostWeight(nint mutableSingingSkill, int postWeight);


        /// <summary>
        /// Wrappers are built from raw engine pointers only inside the assembly, so outside code
        /// cannot wrap arbitrary addresses.
        /// </summary>
        internal MutableSingingSkill(nint pMutableSingingSkill) : base(pMutableSingingSkill)
        {

        }

        public MutableSingingSkill(MutableSingingSkill mutableSingingSkill) : base(mutableSingingSkill)
        {

        }

        // These public properties and methods provide a managed interface for working with mutable singing skills.
        // They call the native methods defined above, passing the C++ pointer and parameters as needed.
        // The MutableSingingSkill class serves as the main managed wrapper for singing skill operations in the system.

        /// <summary>
        /// Get the parent note object of this singing skill.
        /// </summary>
        public MutableNote Parent
        {
            get
            {
                // The engine is asked for the owning note on every read. A zero pointer means
                // there is no owner and gives null.
                nint parent = VIS_VMM_MutableSingingSkill_parent(this.CppObjPtr);
                if (parent != nint.Zero)
                {
                    // This yields a new MutableNote each time, distinct from whatever note
                    // instance produced this skill.
                    return new MutableNote(parent);
                }

                return null;
            }
        }

        /// <summary>
        /// Set the duration of the singing skill.
        /// </summary>
        /// <param name="duration">The duration of the singing skill</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetDuration(int duration)
        {
            // The duration is forwarded without checks. Its unit and its limits against the note
            // length are enforced only by the engine, which signals rejection with false.
            return VIS_VMM_MutableSingingSkill_setDuration(this.CppObjPtr, duration);
        }

        /// <summary>
        /// Set the pre-weight of the singing skill.
        /// </summary>
        /// <param name="preWeight">The pre-weight value to set for the singing skill</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPreWeight(int preWeight)
        {
            // The weight is sent as a plain 32-bit integer. Out-of-range weights are left for the
            // engine to refuse.
            return VIS_VMM_MutableSingingSkill_setPreWeight(this.CppObjPtr, preWeight);
        }

        /// <summary>
        /// Set the post-weight of the singing skill.
        /// </summary>
        /// <param name="postWeight">The post-weight value to set for the singing skill</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPostWeight(int postWeight)
        {
            return VIS_VMM_MutableSingingSkill_setPostWeight(this.CppObjPtr, postWeight);
        }

    }
}
