using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.MIDIInput
{
    /// <summary>
    /// The MIDI input devices of the system, through the Windows multimedia API.
    /// </summary>
    public static class MIDIInputDevice
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MIDIINCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwSupport;
        }

        [DllImport("winmm.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint midiInGetNumDevs();

        [DllImport("winmm.dll", EntryPoint = "midiInGetDevCapsW", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern MMResult midiInGetDevCaps(UIntPtr uDeviceID, out MIDIINCAPS pmic, uint cbmic);

        /// <summary>
        /// The names of the devices, in device-ID order; a device whose capabilities cannot be
        /// read is left out.
        /// </summary>
        public static List<string> DeviceNames
        {
            get
            {
                var names = new List<string>();
                uint count = midiInGetNumDevs();
                for (uint id = 0; id < count; id++)
                {
                    if (midiInGetDevCaps((UIntPtr)id, out MIDIINCAPS caps, (uint)Marshal.SizeOf<MIDIINCAPS>()) == MMResult.NoError)
                    {
                        names.Add(caps.szPname);
                    }
                }
                return names;
            }
        }
    }
}
