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

        private delegate void MidiInProc(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern MMResult midiInOpen(out IntPtr lphMidiIn, UIntPtr uDeviceID, MidiInProc dwCallback, IntPtr dwInstance, uint dwFlags);

        [DllImport("winmm.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern MMResult midiInStart(IntPtr hMidiIn);

        [DllImport("winmm.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern MMResult midiInStop(IntPtr hMidiIn);

        [DllImport("winmm.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern MMResult midiInClose(IntPtr hMidiIn);

        /// <summary>CALLBACK_FUNCTION: the driver calls a function</summary>
        private const uint CallbackFunction = 0x00030000;

        /// <summary>MIM_DATA: a short message came in</summary>
        private const uint MimData = 0x3C3;

        /// <summary>Kept here so the driver's callback is not collected while a device is open.</summary>
        private static readonly MidiInProc callback = OnMidiIn;

        private static readonly List<IntPtr> openDevices = new List<IntPtr>();

        private static Action<int, bool> noteReceiver;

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
                    if (midiInGetDevCaps(id, out MIDIINCAPS caps, (uint)Marshal.SizeOf<MIDIINCAPS>()) == MMResult.NoError)
                    {
                        names.Add(caps.szPname);
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Opens and starts every device; each note-on (true) or note-off (false) goes to receiver,
        /// on the driver's thread, until Close. A device that fails throws (MMResultExtensions.Throw).
        /// </summary>
        public static void Open(Action<int, bool> receiver)
        {
            noteReceiver = receiver;
            uint count = midiInGetNumDevs();
            for (uint id = 0; id < count; id++)
            {
                midiInOpen(out IntPtr handle, id, callback, IntPtr.Zero, CallbackFunction).Throw();
                openDevices.Add(handle);
                midiInStart(handle).Throw();
            }
        }

        /// <summary>
        /// Stops and closes the devices Open opened.
        /// </summary>
        public static void Close()
        {
            noteReceiver = null;
            foreach (var handle in openDevices)
            {
                midiInStop(handle);
                midiInClose(handle);
            }
            openDevices.Clear();
        }

        /// <summary>
        /// A short message as a note: 0x9n with a velocity is a note-on; 0x8n, or 0x9n with velocity
        /// 0, a note-off. Other messages are no note.
        /// </summary>
        public static bool TryGetNote(uint message, out int noteNumber, out bool isOn)
        {
            uint status = message & 0xF0;
            noteNumber = (int)((message >> 8) & 0x7F);
            isOn = status == 0x90 && ((message >> 16) & 0x7F) != 0;
            return status == 0x90 || status == 0x80;
        }

        private static void OnMidiIn(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            if (wMsg == MimData && TryGetNote((uint)dwParam1, out int noteNumber, out bool isOn))
            {
                noteReceiver?.Invoke(noteNumber, isOn);
            }
        }
    }
}
