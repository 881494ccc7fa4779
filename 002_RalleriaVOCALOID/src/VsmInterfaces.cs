/*
 * Declares the shared vocabulary of the VOCALOID editor layer. It holds callback delegates for
 * active part, active track and bypass changes, and enums for editing, mixdown, view, cache and
 * parameter choices. It also holds small interfaces for progress dialogs, quarter conversion and
 * window settings, and P/Invoke entry points into the Windows DWM library. Several enums carry
 * EnumExtension attributes with display names or numeric lengths, so each value has its label and
 * length attached as metadata.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Handlers get both the newly active part and the one it replaced, so they can act on the old
    /// part at the moment of the switch.
    /// </summary>
    public delegate void ActivePartDidChangeCallback(Sequence sequence, VSM.WIVSMPart part, VSM.WIVSMPart oldPart);
    public delegate void ActiveTrackDidChangeCallback(Sequence sequence, VSM.WIVSMTrack track, VSM.WIVSMTrack oldTrack);

    public enum AudioMixdownType
    {
        MasterTrack,
        MultiTrack,
    }

    public enum AutoScrollMode
    {
        Off,
        TemporaryOff,
        On,
    }

    public delegate void BypassChangedEventHandler(bool isBypass);

    /// <summary>
    /// Groups the parameter name "Bypass" with its two states; Status.OFF is 0 and ON is 1, which
    /// follows the order of false and true.
    /// </summary>
    public static class BypassInfo
    {
        public const string ParameterName = "Bypass";

        public enum Status
        {
            OFF,
            ON,
        }
    }

    public enum CacheCapacityOption
    {
        SizeNone,
        Size1GB,
        Size2GB,
        Size4GB,
        Size8GB,
    }

    public enum CaptionButtonMode
    {
        Normal,
        Toggle,
    }

    /// <summary>
    /// Each member's value equals its channel count, so casting Mono gives 1 and Stereo gives 2.
    /// </summary>
    public enum ChannelType
    {
        Mono = 1,
        Stereo = 2
    }

    /// <summary>
    /// The values are Windows code page identifiers, and the underlying type is uint so a member
    /// can be passed where an unsigned code page is expected.
    /// </summary>
    public enum CodePage : uint
    {
        Utf8 = 65001,
        ShiftJis = 932,
    }

    /// <summary>
    /// Explicit values fix each parameter's number from 0 to 16, and ItemShortName gives a two- or
    /// three-letter tag, such as "PB" for PitchBend.
    /// </summary>
    public enum ControlParameterTypeEnum
    {
        [EnumExtension.ItemName("Velocity")]
        [EnumExtension.ItemShortName("VEL")]
        Velocity = 0,
        [EnumExtension.ItemName("Dynamics")]
        [EnumExtension.ItemShortName("DYN")]
        Dynamics = 1,
        [EnumExtension.ItemName("Pitch Bend")]
        [EnumExtension.ItemShortName("PB")]
        PitchBend = 2,
        [EnumExtension.ItemName("Pitch Bend Sensitivity")]
        [EnumExtension.ItemShortName("PBS")]
        PitchBendSensitivity = 3,
        [EnumExtension.ItemName("Exciter")]
        [EnumExtension.ItemShortName("EXT")]
        Exciter = 4,
        [EnumExtension.ItemName("Growl")]
        [EnumExtension.ItemShortName("GRW")]
        Growl = 5,
        [EnumExtension.ItemName("Breathiness")]
        [EnumExtension.ItemShortName("BRE")]
        Breathiness = 6,
        [EnumExtension.ItemName("Air")]
        [EnumExtension.ItemShortName("AIR")]
        Air = 7,
        [EnumExtension.ItemName("Mouth")]
        [EnumExtension.ItemShortName("MOU")]
        Mouth = 8,
        [EnumExtension.ItemName("Character")]
        [EnumExtension.ItemShortName("CHA")]
        Character = 9,
        [EnumExtension.ItemName("Brightness")]
        [EnumExtension.ItemShortName("BRI")]
        Brightness = 10,
        [EnumExtension.ItemName("Clearness")]
        [EnumExtension.ItemShortName("CLR")]
        Clearness = 11,
        [EnumExtension.ItemName("Portamento Timing")]
        [EnumExtension.ItemShortName("POR")]
        PortamentoTiming = 12,
        [EnumExtension.ItemName("Cross Synthesis")]
        [EnumExtension.ItemShortName("XSY")]
        XSynth = 13,
        [EnumExtension.ItemName("Expression")]
        [EnumExtension.ItemShortName("EXP")]
        Expression = 14,
        /// <summary>
        /// S5Air and S5Character repeat the display and short names of Air and Character, so only
        /// the numeric value tells them apart (15 against 7, and 16 against 9).
        /// </summary>
        [EnumExtension.ItemName("Air")]
        [EnumExtension.ItemShortName("AIR")]
        S5Air = 15,
        [EnumExtension.ItemName("Character")]
        [EnumExtension.ItemShortName("CHA")]
        S5Character = 16,
    }

    public enum CreationResult
    {
        Success,
        Cancel,
        Error,
    }

    /// <summary>
    /// Numer holds a length in which a whole note is 1920 and a quarter is 480. Triplet members are
    /// two thirds of the straight value (1/4T is 320 = 480 × 2 / 3), and the dotted "Futen" members
    /// are one and a half times it (1/4D is 720 = 480 × 1.5).
    /// </summary>
    public enum DelayTempoTypeEnum
    {
        [EnumExtension.ItemName("1/1")]
        [EnumExtension.Numer(1920)]
        One = 0,
        [EnumExtension.ItemName("1/2")]
        [EnumExtension.Numer(960)]
        Half = 1,
        [EnumExtension.ItemName("1/4")]
        [EnumExtension.Numer(480)]
        Quarter = 2,
        [EnumExtension.ItemName("1/8")]
        [EnumExtension.Numer(240)]
        Eighth = 3,
        [EnumExtension.ItemName("1/16")]
        [EnumExtension.Numer(120)]
        Sixteenth = 4,
        [EnumExtension.ItemName("1/32")]
        [EnumExtension.Numer(60)]
        ThirtySecond = 5,
        [EnumExtension.ItemName("1/1T")]
        [EnumExtension.Numer(1280)]
        One_Triplet = 6,
        [EnumExtension.ItemName("1/2T")]
        [EnumExtension.Numer(640)]
        Half_Triplet = 7,
        [EnumExtension.ItemName("1/4T")]
        [EnumExtension.Numer(320)]
        Quarter_Triplet = 8,
        [EnumExtension.ItemName("1/8T")]
        [EnumExtension.Numer(160)]
        Eighth_Triplet = 9,
        [EnumExtension.ItemName("1/16T")]
        [EnumExtension.Numer(80)]
        Sixteenth_Triplet = 10,
        [EnumExtension.ItemName("1/32T")]
        [EnumExtension.Numer(40)]
        ThirtySecond_Triplet = 11,
        [EnumExtension.ItemName("1/1D")]
        [EnumExtension.Numer(2880)]
        One_Futen = 12,
        [EnumExtension.ItemName("1/2D")]
        [EnumExtension.Numer(1440)]
        Half_Futen = 13,
        [EnumExtension.ItemName("1/4D")]
        [EnumExtension.Numer(720)]
        Quarter_Futen = 14,
        [EnumExtension.ItemName("1/8D")]
        [EnumExtension.Numer(360)]
        Eighth_Futen = 15,
        [EnumExtension.ItemName("1/16D")]
        [EnumExtension.Numer(180)]
        Sixteenth_Futen = 16,
        [EnumExtension.ItemName("1/32D")]
        [EnumExtension.Numer(90)]
        ThirtySecond_Futen = 17,
    }
    /// <summary>
    /// DllImportSearchPath.System32 makes the loader look for Dwmapi.dll only in the system
    /// directory, not beside the application or on PATH.
    /// </summary>
    public static class DwmApi
    {
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Dwmapi.dll")]
        public static extern void DwmGetColorizationColor(out int pcrColorization, out bool pfOpaqueBlend);

        /// <summary>
        /// cbAttribute must be the byte size of the RECT received through pvAttribute, as the Win32
        /// function requires for its output buffer.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Dwmapi.dll")]
        public static extern void DwmGetWindowAttribute(IntPtr hWnd, DWMWINDOWATTRIBUTE dwAttribute, out RECT pvAttribute, int cbAttribute);
    }

    public enum EditMode
    {
        Arrow,
        Pencil,
        Line,
        Scissors,
    }

    /// <summary>
    /// エディットモードの列挙体
    /// </summary>
    public enum EditModeME
    {
        /// <summary>
        /// The first four members match EditMode in name and order, so Arrow through Scissors have
        /// the values 0 to 3 in both enums.
        /// </summary>
        Arrow,
        Pencil,
        Line,
        Scissors,
        Emotion,
        Pitch,
        PitchPencil,
        PitchEraser,
        Vibrato,
        Amplitude,
        PhonemeTiming,
    }

    public enum EditorType
    {
        Musical,
        Wave,
        Empty,
    }

    /// <summary>
    /// 拡張子の列挙体
    /// </summary>
    public static class FileExtention
    {
        /// <summary>
        /// JSON形式
        /// </summary>
        public const string Json = ".json";

        /// <summary>
        /// ショートカットキー設定
        /// </summary>
        public const string ShortcutKeysPresetFile = ".vkeys";
    }
    /// <summary>
    /// Lets a progress dialog tell its owner that the user cancelled. The dialog passes itself, so
    /// one owner can serve several dialogs and still tell which one fired.
    /// </summary>
    public interface IProgressDlgDelegate
    {
        void CancelledByUser(ProgressDlg progressDlg);
    }

    public interface IQuarterViewPositionConverter
    {
        double GetQuarterFromViewPosition(double viewPosition);
    }

    public interface IWindowSettings
    {
        void Reload();
        void Save();

        /// <summary>
        /// Nullable, so a settings object can carry no placement at all.
        /// </summary>
        WINDOWPLACEMENT? Placement { get; set; }
    }
    /// <summary>
    /// Explicit values 0 to 3 pin each inspector kind to a fixed number.
    /// </summary>
    public enum InspectorTypeEnum
    {
        MidiPart = 0,
        AudioPart = 1,
        Note = 2,
        Empty = 3,
    }
    public enum LoopUpdateTypeEnum
    {
        Local,
        SendToHost,
    }
    public enum LowerZoneKindEnum
    {
        Musical,
        Wave,
        Mixer,
        Empty,
    }

    public enum LyricInputModeEnum
    {
        Letter,
        PhoneticSymbol,
    }
}
