/*
 * Shows and edits the application's preferences in a WPF dialog whose dependency properties are
 * bound from XAML and mirror values held in UserSettings.Instance. The constructor loads every
 * General and Advanced value from the settings. Each control's change handler then calls
 * UpdateUserSettings with a PreferenceItemType. That method compares the dialog value with the
 * stored one, registers it if it differs, and saves. Audio handlers set
 * AudioDeviceManager.AcceptComboBoxIndexChange to false while they rebuild the device, channel,
 * buffer and rate lists, so selection events raised by that rebuild are ignored. The dialog closes
 * itself when it loses activation, unless one of its own message boxes is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.MIDIInput;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSGKit;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID;

public partial class PreferencesDlg : DialogBase
{
	/// <summary>
	/// One value per persisted preference. UpdateUserSettings switches on it to decide which dialog
	/// value to compare and register, and any value it has no case for makes it return false
	/// without saving.
	/// </summary>
	public enum PreferenceItemType
	{
		General_DefaultAiVoice,
		General_DefaultVoice,
		General_StylePresetChangeMode,
		General_ReturntoStart,
		General_PrerollPlayEnabled,
		General_ReturntoStartARA,
		General_ControlParametersV2CompatibleEnabled,
		General_CheckForUpdates,
		General_ServerTimeout,
		General_LoadSystemMediaFile,
		General_ReverseHorizontalScrollDirectionWithMouseWheel,
		General_AutoSaveEnabled,
		Audio_Device,
		Audio_StereoOutLeft,
		Audio_StereoOutRight,
		Audio_BufferSize,
		Audio_SamplingRate,
		Advanced_VocaloidAiTrackColor,
		Advanced_VocaloidTrackColor,
		Advanced_AudioTrackColor,
		Advanced_DefaultLyric,
		Advanced_LanguagePriorityList,
		Advanced_MeasureOffset,
		Advanced_CacheCapacity,
		Advanced_ARAClientEnabled
	}

	/// <summary>
	/// A reference-type default given in PropertyMetadata is a single object shared by every
	/// instance of the dialog. UpdateDefaultAiVoicePullDown clears the current list and then
	/// assigns a newly built one.
	/// </summary>
	public static readonly DependencyProperty AllAiVoiceListProperty = DependencyProperty.Register("AllAiVoiceList", typeof(List<VoiceBank>), typeof(PreferencesDlg), new PropertyMetadata(new List<VoiceBank>()));

	public static readonly DependencyProperty DefaultAiVoiceProperty = DependencyProperty.Register("DefaultAiVoice", typeof(VoiceBank), typeof(PreferencesDlg));

	public static readonly DependencyProperty AllVoiceListProperty = DependencyProperty.Register("AllVoiceList", typeof(List<VoiceBank>), typeof(PreferencesDlg), new PropertyMetadata(new List<VoiceBank>()));

	public static readonly DependencyProperty DefaultVoiceProperty = DependencyProperty.Register("DefaultVoice", typeof(VoiceBank), typeof(PreferencesDlg));

	public static readonly DependencyProperty StylePresetChangeModeListProperty = DependencyProperty.Register("StylePresetChangeModeList", typeof(List<StylePresetChangeMode>), typeof(PreferencesDlg), new PropertyMetadata(new List<StylePresetChangeMode>()));

	public static readonly DependencyProperty StylePresetChangeModeProperty = DependencyProperty.Register("StylePresetChangeMode", typeof(StylePresetChangeMode), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedReturntoStartProperty = DependencyProperty.Register("IsCheckedReturntoStart", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedPrerollPlayEnabledProperty = DependencyProperty.Register("IsCheckedPrerollPlayEnabled", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedReturntoStartARAProperty = DependencyProperty.Register("IsCheckedReturntoStartARA", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedControlParametersV2CompatibleProperty = DependencyProperty.Register("IsCheckedControlParametersV2Compatible", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedCheckForUpdatesProperty = DependencyProperty.Register("IsCheckedCheckForUpdates", typeof(bool), typeof(PreferencesDlg));

	/// <summary>
	/// The registered type is int[], while the wrapper exposes IReadOnlyList&lt;int&gt; and casts
	/// back to int[] in its getter. Anything assigned through the wrapper must therefore be an
	/// array; UpdateAPIServerTimeOutPullDown assigns apiServerTimeOutSecList.
	/// </summary>
	public static readonly DependencyProperty APIServerTimeOutSecListProperty = DependencyProperty.Register("APIServerTimeOutSecList", typeof(int[]), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedLoadSystemMediaFileProperty = DependencyProperty.Register("IsCheckedLoadSystemMediaFile", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedReverseHorizontalScrollDirectionWithMouseWheelProperty = DependencyProperty.Register("IsCheckedReverseHorizontalScrollDirectionWithMouseWheel", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedAutoSaveEnabledProperty = DependencyProperty.Register("IsCheckedAutoSaveEnabled", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty APIServerTimeOutSecProperty = DependencyProperty.Register("APIServerTimeOutSec", typeof(int), typeof(PreferencesDlg));

	public static readonly DependencyProperty AudioDeviceListProperty = DependencyProperty.Register("AudioDeviceList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty AudioDeviceProperty = DependencyProperty.Register("AudioDevice", typeof(string), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsEnabledAudioDevicePulldownProperty = DependencyProperty.Register("IsEnabledAudioDevicePulldown", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty StereoOutLeftListProperty = DependencyProperty.Register("StereoOutLeftList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty StereoOutLeftProperty = DependencyProperty.Register("StereoOutLeft", typeof(string), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsEnabledStereoOutLeftPulldownProperty = DependencyProperty.Register("IsEnabledStereoOutLeftPulldown", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty StereoOutRightListProperty = DependencyProperty.Register("StereoOutRightList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty StereoOutRightProperty = DependencyProperty.Register("StereoOutRight", typeof(string), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsEnabledStereoOutRightPulldownProperty = DependencyProperty.Register("IsEnabledStereoOutRightPulldown", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty BufferSizeListProperty = DependencyProperty.Register("BufferSizeList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty BufferSizeProperty = DependencyProperty.Register("BufferSize", typeof(string), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsEnabledBufferSizePulldownProperty = DependencyProperty.Register("IsEnabledBufferSizePulldown", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty SamplingRateListProperty = DependencyProperty.Register("SamplingRateList", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty SamplingRateProperty = DependencyProperty.Register("SamplingRate", typeof(string), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsEnabledSamplingRatePulldownProperty = DependencyProperty.Register("IsEnabledSamplingRatePulldown", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty MidiDeviceNamesProperty = DependencyProperty.Register("MidiDeviceNames", typeof(List<string>), typeof(PreferencesDlg), new PropertyMetadata(new List<string>()));

	public static readonly DependencyProperty CultureKindListProperty = DependencyProperty.Register("CultureKindList", typeof(IEnumerable), typeof(PreferencesDlg));

	public static readonly DependencyProperty CultureKindProperty = DependencyProperty.Register("CultureKind", typeof(App.CultureKindEnum), typeof(PreferencesDlg));

	public static readonly DependencyProperty VocaloidAiTrackColorIndexProperty = DependencyProperty.Register("VocaloidAiTrackColorIndex", typeof(int), typeof(PreferencesDlg));

	public static readonly DependencyProperty VocaloidTrackColorIndexProperty = DependencyProperty.Register("VocaloidTrackColorIndex", typeof(int), typeof(PreferencesDlg));

	public static readonly DependencyProperty AudioTrackColorIndexProperty = DependencyProperty.Register("AudioTrackColorIndex", typeof(int), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsOpenVocaloidAiTrackColorSelectPopupProperty = DependencyProperty.Register("IsOpenVocaloidAiTrackColorSelectPopup", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsOpenVocaloidTrackColorSelectPopupProperty = DependencyProperty.Register("IsOpenVocaloidTrackColorSelectPopup", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsOpenAudioTrackColorSelectPopupProperty = DependencyProperty.Register("IsOpenAudioTrackColorSelectPopup", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty DefaultLyricLanguagesProperty = DependencyProperty.Register("DefaultLyricLanguages", typeof(List<DefaultLyricLanguageComboBoxItem>), typeof(PreferencesDlg), new PropertyMetadata(new List<DefaultLyricLanguageComboBoxItem>()));

	/// <summary>
	/// When the selected lyric language changes, the callback points DefaultLyrics at that
	/// language's prebuilt list and then selects the lyric saved for it. Because this runs on any
	/// property change, selecting a language from code (InitializeDefaultLyricLanguage) fills the
	/// lyric list as well, not only user selection in the combo box.
	/// </summary>
	public static readonly DependencyProperty SelectedDefaultLyricLanguageProperty = DependencyProperty.Register("SelectedDefaultLyricLanguage", typeof(DefaultLyricLanguageComboBoxItem), typeof(PreferencesDlg), new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// A null new value or a dialog of another type ends the callback, leaving DefaultLyrics as
		// it was.
		if (!(d is PreferencesDlg obj) || !(e.NewValue is DefaultLyricLanguageComboBoxItem defaultLyricLanguageComboBoxItem))
		{
			return;
		}
		switch (defaultLyricLanguageComboBoxItem.LangID)
		{
		case VSMLanguageID.Japanese:
			obj.DefaultLyrics = obj.japaneseDefaultLyrics;
			break;
		case VSMLanguageID.English:
			obj.DefaultLyrics = obj.englishDefaultLyrics;
			break;
		case VSMLanguageID.Korean:
			obj.DefaultLyrics = obj.koreanDefaultLyrics;
			break;
		case VSMLanguageID.Spanish:
			obj.DefaultLyrics = obj.spanishDefaultLyrics;
			break;
		case VSMLanguageID.Chinese:
			obj.DefaultLyrics = obj.chineseDefaultLyrics;
			break;
		// Languages outside these five leave DefaultLyrics unchanged and skip the saved-lyric
		// lookup.
		default:
			return;
		}
		obj.SetSelectedDefaultLyric(defaultLyricLanguageComboBoxItem.LangID);
	}));

	public static readonly DependencyProperty DefaultLyricsProperty = DependencyProperty.Register("DefaultLyrics", typeof(List<DefaultLyricComboBoxItem>), typeof(PreferencesDlg));

	public static readonly DependencyProperty SelectedDefaultLyricProperty = DependencyProperty.Register("SelectedDefaultLyric", typeof(DefaultLyricComboBoxItem), typeof(PreferencesDlg));

	public static readonly DependencyProperty MeasureOffsetStringProperty = DependencyProperty.Register("MeasureOffsetString", typeof(string), typeof(PreferencesDlg));

	/// <summary>
	/// Maps each cache option to its display text. The combo box shows the text, and its
	/// SelectedValue is the option key, which CmbCacheCapacity_SelectionChanged casts back to
	/// CacheCapacityOption.
	/// </summary>
	public static readonly DependencyProperty CacheCapacityListProperty = DependencyProperty.Register("CacheCapacityList", typeof(Dictionary<CacheCapacityOption, string>), typeof(PreferencesDlg));

	public static readonly DependencyProperty CacheCapacityOptionProperty = DependencyProperty.Register("CacheCapacityOption", typeof(CacheCapacityOption), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedSendDataEnabledProperty = DependencyProperty.Register("IsCheckedSendDataEnabled", typeof(bool), typeof(PreferencesDlg));

	public static readonly DependencyProperty IsCheckedARAClientEnabledProperty = DependencyProperty.Register("IsCheckedARAClientEnabled", typeof(bool), typeof(PreferencesDlg));

	/// <summary>
	/// Set in OnClosing so that the Deactivated event, which can fire while the window is closing,
	/// does not call Close a second time.
	/// </summary>
	private bool isClosed;

	/// <summary>
	/// Raised around every message box the dialog shows. The message box takes activation from this
	/// window, and without the flag OnDeactivated would close the dialog under it.
	/// </summary>
	private bool isShowingModalDialog;

	/// <summary>
	/// Null when there is no current application, no main window, or the main window is not a
	/// MainWindow. vm is then null too, and the voice pulldown updates return false.
	/// </summary>
	private readonly MainWindow mainwin;

	private readonly MainViewModel vm;

	/// <summary>
	/// The measure offset range is -5000 to 5000 with a default of 0. SetMeasureOffsetText clamps
	/// to the same numbers.
	/// </summary>
	private const int measureOffsetMin = -5000;

	private const int measureOffsetMax = 5000;

	/// <summary>
	/// Five characters is just enough for the widest value, "-5000". The constructor applies the
	/// same limit to the text box's MaxLength.
	/// </summary>
	private const int maxMeasureOffsetTextLength = 5;

	private const int measureOffsetDef = 0;

	/// <summary>
	/// Used by TextBoxMeasureOffset_PreviewTextInput: a typed digit always passes, and a typed sign
	/// passes only in the positions that method allows.
	/// </summary>
	private readonly Regex measureOffsetRegexNum = new Regex("[0-9]");

	private readonly Regex measureOffsetRegexSign = new Regex("[+-]");

	/// <summary>
	/// The only timeout choices offered, in seconds. SetAPIServerTimeOutSec replaces a stored value
	/// that is not one of them with the default of 3.
	/// </summary>
	private readonly int[] apiServerTimeOutSecList = new int[3] { 3, 10, 20 };

	private const int APIServerTimeOutSecDef = 3;

	/// <summary>
	/// Null when App.AudioPlayer is null. Every audio method checks it before use, so the audio
	/// controls simply stay unfilled in that case.
	/// </summary>
	private readonly AudioDeviceManager? audioDeviceManager = App.AudioPlayer?.AudioDeviceManager;

	/// <summary>
	/// Stays false until InitializeCacheCapacity has set the bound option. Selection events raised
	/// while the combo box is first filled therefore neither write the setting nor resize the
	/// cache.
	/// </summary>
	private bool acceptCacheCapacityComboBoxIndexChange;

	/// <summary>
	/// The four language entries the user may reorder, in their default order.
	/// InitializeLanguagePriorityList appends, in this order, any of them missing from the saved
	/// list.
	/// </summary>
	private static readonly List<G2PALangParam> showG2PALangPriorityList = new List<G2PALangParam>
	{
		new G2PALangParam(1, false),
		new G2PALangParam(1, true),
		new G2PALangParam(0, false),
		new G2PALangParam(4, false)
	};

	/// <summary>
	/// Entries kept out of the visible list. They are appended after the visible entries whenever
	/// the priority list is saved, so they stay part of the stored list.
	/// </summary>
	private static readonly List<G2PALangParam> hideG2PALangPriorityList = new List<G2PALangParam>
	{
		new G2PALangParam(3, false),
		new G2PALangParam(2, false)
	};

	/// <summary>
	/// CLR wrappers over the registered dependency properties. XAML binds by the names passed to
	/// Register, so a wrapper and its registration must keep the same name.
	/// </summary>
	public List<VoiceBank> AllAiVoiceList
	{
		get
		{
			return (List<VoiceBank>)GetValue(AllAiVoiceListProperty);
		}
		private set
		{
			SetValue(AllAiVoiceListProperty, value);
		}
	}

	public VoiceBank DefaultAiVoice
	{
		get
		{
			return (VoiceBank)GetValue(DefaultAiVoiceProperty);
		}
		set
		{
			SetValue(DefaultAiVoiceProperty, value);
		}
	}

	public List<VoiceBank> AllVoiceList
	{
		get
		{
			return (List<VoiceBank>)GetValue(AllVoiceListProperty);
		}
		private set
		{
			SetValue(AllVoiceListProperty, value);
		}
	}

	public VoiceBank DefaultVoice
	{
		get
		{
			return (VoiceBank)GetValue(DefaultVoiceProperty);
		}
		set
		{
			SetValue(DefaultVoiceProperty, value);
		}
	}

	public List<StylePresetChangeMode> StylePresetChangeModeList
	{
		get
		{
			return (List<StylePresetChangeMode>)GetValue(StylePresetChangeModeListProperty);
		}
		private set
		{
			SetValue(StylePresetChangeModeListProperty, value);
		}
	}

	public StylePresetChangeMode StylePresetChangeMode
	{
		get
		{
			return (StylePresetChangeMode)GetValue(StylePresetChangeModeProperty);
		}
		set
		{
			SetValue(StylePresetChangeModeProperty, value);
		}
	}

	public bool IsCheckedReturntoStart
	{
		get
		{
			return (bool)GetValue(IsCheckedReturntoStartProperty);
		}
		set
		{
			SetValue(IsCheckedReturntoStartProperty, value);
		}
	}

	public bool IsCheckedPrerollPlayEnabled
	{
		get
		{
			return (bool)GetValue(IsCheckedPrerollPlayEnabledProperty);
		}
		set
		{
			SetValue(IsCheckedPrerollPlayEnabledProperty, value);
		}
	}

	public bool IsCheckedReturntoStartARA
	{
		get
		{
			return (bool)GetValue(IsCheckedReturntoStartARAProperty);
		}
		set
		{
			SetValue(IsCheckedReturntoStartARAProperty, value);
		}
	}

	public bool IsCheckedControlParametersV2Compatible
	{
		get
		{
			return (bool)GetValue(IsCheckedControlParametersV2CompatibleProperty);
		}
		set
		{
			SetValue(IsCheckedControlParametersV2CompatibleProperty, value);
		}
	}

	public bool IsCheckedCheckForUpdates
	{
		get
		{
			return (bool)GetValue(IsCheckedCheckForUpdatesProperty);
		}
		set
		{
			SetValue(IsCheckedCheckForUpdatesProperty, value);
		}
	}

	/// <summary>
	/// The getter casts to int[] because that is the type the property was registered with.
	/// </summary>
	public IReadOnlyList<int> APIServerTimeOutSecList
	{
		get
		{
			return (int[])GetValue(APIServerTimeOutSecListProperty);
		}
		set
		{
			SetValue(APIServerTimeOutSecListProperty, value);
		}
	}

	public bool IsCheckedLoadSystemMediaFile
	{
		get
		{
			return (bool)GetValue(IsCheckedLoadSystemMediaFileProperty);
		}
		set
		{
			SetValue(IsCheckedLoadSystemMediaFileProperty, value);
		}
	}

	public bool IsCheckedReverseHorizontalScrollDirectionWithMouseWheel
	{
		get
		{
			return (bool)GetValue(IsCheckedReverseHorizontalScrollDirectionWithMouseWheelProperty);
		}
		set
		{
			SetValue(IsCheckedReverseHorizontalScrollDirectionWithMouseWheelProperty, value);
		}
	}

	public bool IsCheckedAutoSaveEnabled
	{
		get
		{
			return (bool)GetValue(IsCheckedAutoSaveEnabledProperty);
		}
		set
		{
			SetValue(IsCheckedAutoSaveEnabledProperty, value);
		}
	}

	public int APIServerTimeOutSec
	{
		get
		{
			return (int)GetValue(APIServerTimeOutSecProperty);
		}
		set
		{
			SetValue(APIServerTimeOutSecProperty, value);
		}
	}

	public List<string> AudioDeviceList
	{
		get
		{
			return (List<string>)GetValue(AudioDeviceListProperty);
		}
		private set
		{
			SetValue(AudioDeviceListProperty, value);
		}
	}

	public string AudioDevice
	{
		get
		{
			return (string)GetValue(AudioDeviceProperty);
		}
		set
		{
			SetValue(AudioDeviceProperty, value);
		}
	}

	public bool IsEnabledAudioDevicePulldown
	{
		get
		{
			return (bool)GetValue(IsEnabledAudioDevicePulldownProperty);
		}
		set
		{
			SetValue(IsEnabledAudioDevicePulldownProperty, value);
		}
	}

	public List<string> StereoOutLeftList
	{
		get
		{
			return (List<string>)GetValue(StereoOutLeftListProperty);
		}
		private set
		{
			SetValue(StereoOutLeftListProperty, value);
		}
	}

	public string StereoOutLeft
	{
		get
		{
			return (string)GetValue(StereoOutLeftProperty);
		}
		set
		{
			SetValue(StereoOutLeftProperty, value);
		}
	}

	public bool IsEnabledStereoOutLeftPulldown
	{
		get
		{
			return (bool)GetValue(IsEnabledStereoOutLeftPulldownProperty);
		}
		set
		{
			SetValue(IsEnabledStereoOutLeftPulldownProperty, value);
		}
	}

	public List<string> StereoOutRightList
	{
		get
		{
			return (List<string>)GetValue(StereoOutRightListProperty);
		}
		private set
		{
			SetValue(StereoOutRightListProperty, value);
		}
	}

	public string StereoOutRight
	{
		get
		{
			return (string)GetValue(StereoOutRightProperty);
		}
		set
		{
			SetValue(StereoOutRightProperty, value);
		}
	}

	public bool IsEnabledStereoOutRightPulldown
	{
		get
		{
			return (bool)GetValue(IsEnabledStereoOutRightPulldownProperty);
		}
		set
		{
			SetValue(IsEnabledStereoOutRightPulldownProperty, value);
		}
	}

	public List<string> BufferSizeList
	{
		get
		{
			return (List<string>)GetValue(BufferSizeListProperty);
		}
		private set
		{
			SetValue(BufferSizeListProperty, value);
		}
	}

	public string BufferSize
	{
		get
		{
			return (string)GetValue(BufferSizeProperty);
		}
		set
		{
			SetValue(BufferSizeProperty, value);
		}
	}

	public bool IsEnabledBufferSizePulldown
	{
		get
		{
			return (bool)GetValue(IsEnabledBufferSizePulldownProperty);
		}
		set
		{
			SetValue(IsEnabledBufferSizePulldownProperty, value);
		}
	}

	public List<string> SamplingRateList
	{
		get
		{
			return (List<string>)GetValue(SamplingRateListProperty);
		}
		private set
		{
			SetValue(SamplingRateListProperty, value);
		}
	}

	public string SamplingRate
	{
		get
		{
			return (string)GetValue(SamplingRateProperty);
		}
		set
		{
			SetValue(SamplingRateProperty, value);
		}
	}

	public bool IsEnabledSamplingRatePulldown
	{
		get
		{
			return (bool)GetValue(IsEnabledSamplingRatePulldownProperty);
		}
		set
		{
			SetValue(IsEnabledSamplingRatePulldownProperty, value);
		}
	}

	/// <summary>
	/// Filled only by InitializeAudioTab from MIDIInputDevice.DeviceNames. Until then it holds the
	/// shared empty default list.
	/// </summary>
	public List<string>? MidiDeviceNames
	{
		get
		{
			return (List<string>)GetValue(MidiDeviceNamesProperty);
		}
		private set
		{
			SetValue(MidiDeviceNamesProperty, value);
		}
	}

	public IEnumerable CultureKindList
	{
		get
		{
			return (IEnumerable)GetValue(CultureKindListProperty);
		}
		set
		{
			SetValue(CultureKindListProperty, value);
		}
	}

	public App.CultureKindEnum CultureKind
	{
		get
		{
			return (App.CultureKindEnum)GetValue(CultureKindProperty);
		}
		set
		{
			SetValue(CultureKindProperty, value);
		}
	}

	public int VocaloidAiTrackColorIndex
	{
		get
		{
			return (int)GetValue(VocaloidAiTrackColorIndexProperty);
		}
		set
		{
			SetValue(VocaloidAiTrackColorIndexProperty, value);
		}
	}

	public int VocaloidTrackColorIndex
	{
		get
		{
			return (int)GetValue(VocaloidTrackColorIndexProperty);
		}
		set
		{
			SetValue(VocaloidTrackColorIndexProperty, value);
		}
	}

	public int AudioTrackColorIndex
	{
		get
		{
			return (int)GetValue(AudioTrackColorIndexProperty);
		}
		set
		{
			SetValue(AudioTrackColorIndexProperty, value);
		}
	}

	public bool IsOpenVocaloidAiTrackColorSelectPopup
	{
		get
		{
			return (bool)GetValue(IsOpenVocaloidAiTrackColorSelectPopupProperty);
		}
		set
		{
			SetValue(IsOpenVocaloidAiTrackColorSelectPopupProperty, value);
		}
	}

	public bool IsOpenVocaloidTrackColorSelectPopup
	{
		get
		{
			return (bool)GetValue(IsOpenVocaloidTrackColorSelectPopupProperty);
		}
		set
		{
			SetValue(IsOpenVocaloidTrackColorSelectPopupProperty, value);
		}
	}

	public bool IsOpenAudioTrackColorSelectPopup
	{
		get
		{
			return (bool)GetValue(IsOpenAudioTrackColorSelectPopupProperty);
		}
		set
		{
			SetValue(IsOpenAudioTrackColorSelectPopupProperty, value);
		}
	}

	public List<DefaultLyricLanguageComboBoxItem> DefaultLyricLanguages
	{
		get
		{
			return (List<DefaultLyricLanguageComboBoxItem>)GetValue(DefaultLyricLanguagesProperty);
		}
		set
		{
			SetValue(DefaultLyricLanguagesProperty, value);
		}
	}

	public DefaultLyricLanguageComboBoxItem SelectedDefaultLyricLanguage
	{
		get
		{
			return (DefaultLyricLanguageComboBoxItem)GetValue(SelectedDefaultLyricLanguageProperty);
		}
		set
		{
			SetValue(SelectedDefaultLyricLanguageProperty, value);
		}
	}

	public List<DefaultLyricComboBoxItem> DefaultLyrics
	{
		get
		{
			return (List<DefaultLyricComboBoxItem>)GetValue(DefaultLyricsProperty);
		}
		set
		{
			SetValue(DefaultLyricsProperty, value);
		}
	}

	public DefaultLyricComboBoxItem SelectedDefaultLyric
	{
		get
		{
			return (DefaultLyricComboBoxItem)GetValue(SelectedDefaultLyricProperty);
		}
		set
		{
			SetValue(SelectedDefaultLyricProperty, value);
		}
	}

	public string MeasureOffsetString
	{
		get
		{
			return (string)GetValue(MeasureOffsetStringProperty);
		}
		set
		{
			SetValue(MeasureOffsetStringProperty, value);
		}
	}

	public Dictionary<CacheCapacityOption, string> CacheCapacityList
	{
		get
		{
			return (Dictionary<CacheCapacityOption, string>)GetValue(CacheCapacityListProperty);
		}
		private set
		{
			SetValue(CacheCapacityListProperty, value);
		}
	}

	public CacheCapacityOption CacheCapacityOption
	{
		get
		{
			return (CacheCapacityOption)GetValue(CacheCapacityOptionProperty);
		}
		set
		{
			SetValue(CacheCapacityOptionProperty, value);
		}
	}

	public bool IsCheckedSendDataEnabled
	{
		get
		{
			return (bool)GetValue(IsCheckedSendDataEnabledProperty);
		}
		set
		{
			SetValue(IsCheckedSendDataEnabledProperty, value);
		}
	}

	public bool IsCheckedARAClientEnabled
	{
		get
		{
			return (bool)GetValue(IsCheckedARAClientEnabledProperty);
		}
		set
		{
			SetValue(IsCheckedARAClientEnabledProperty, value);
		}
	}

	/// <summary>
	/// One list per lyric language, filled once by InitializeDefaultLyric. DefaultLyrics is pointed
	/// at one of these lists, so it refers to the same list object rather than holding a separate
	/// one.
	/// </summary>
	private readonly List<DefaultLyricComboBoxItem> japaneseDefaultLyrics = new List<DefaultLyricComboBoxItem>();

	private readonly List<DefaultLyricComboBoxItem> englishDefaultLyrics = new List<DefaultLyricComboBoxItem>();

	private readonly List<DefaultLyricComboBoxItem> koreanDefaultLyrics = new List<DefaultLyricComboBoxItem>();

	private readonly List<DefaultLyricComboBoxItem> spanishDefaultLyrics = new List<DefaultLyricComboBoxItem>();

	private readonly List<DefaultLyricComboBoxItem> chineseDefaultLyrics = new List<DefaultLyricComboBoxItem>();

	/// <summary>
	/// Edited in place by the up and down buttons. A plain List raises no change notifications, so
	/// every edit is followed by Items.Refresh on the list box.
	/// </summary>
	public List<G2PALangParam> LanguagePriorityList { get; } = new List<G2PALangParam>();

	/// <summary>
	/// Remembers the color swatch on which the left button went down. A popup opens only when the
	/// button also comes up on that same swatch.
	/// </summary>
	private Border? mouseDownColorBorder;

	/// <summary>
	/// InitializeComponent must run first so the x-named controls exist. vm must be resolved before
	/// InitializeGeneralTab, because the voice pulldowns read the default voices from it.
	/// </summary>
	public PreferencesDlg()
	{
		InitializeComponent();
		// Limits typed input to the five characters that "-5000" needs. Longer or out-of-range
		// values are still clamped on commit.
		xTextBoxMeasureOffset.MaxLength = 5;
		base.Icon = Assets.Icon;
		mainwin = Application.Current?.MainWindow as MainWindow;
		vm = mainwin?.DataContext as MainViewModel;
		InitializeGeneralTab();
		// The Audio tab is removed only when the tab control and both tabs exist. The constructor
		// fills only the General and Advanced tabs.
		if (xTabControl != null && xAudioTab != null && xAdvancedTab != null)
		{
			xTabControl.Items?.Remove(xAudioTab);
		}
		InitializeAdvancedTab();
		// Window-level button handlers clear any pending swatch press. A press outside a swatch,
		// or a release that the swatch handlers did not claim, therefore cancels it.
		base.MouseLeftButtonDown += OnMouseLeftButtonDown;
		base.MouseLeftButtonUp += OnMouseLeftButtonUp;
		base.Deactivated += OnDeactivated;
	}

	/// <summary>
	/// Closes the dialog whenever it loses activation, except while it is already closing or is
	/// showing its own message box.
	/// </summary>
	private void OnDeactivated(object sender, EventArgs e)
	{
		if (!isClosed && !isShowingModalDialog)
		{
			Close();
		}
	}

	/// <summary>
	/// Every close reports DialogResult true. WPF allows DialogResult to be set only on a window
	/// shown with ShowDialog.
	/// </summary>
	private void OnClosing(object sender, CancelEventArgs e)
	{
		base.DialogResult = true;
		isClosed = true;
	}

	/// <summary>
	/// Writes the audio device, both stereo channels, buffer size and sampling rate to the settings
	/// on close. Each of these cases in UpdateUserSettings checks for stand-alone mode and a usable
	/// value first.
	/// </summary>
	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		UpdateUserSettings(PreferenceItemType.Audio_Device);
		UpdateUserSettings(PreferenceItemType.Audio_StereoOutLeft);
		UpdateUserSettings(PreferenceItemType.Audio_StereoOutRight);
		UpdateUserSettings(PreferenceItemType.Audio_BufferSize);
		UpdateUserSettings(PreferenceItemType.Audio_SamplingRate);
	}

	/// <summary>
	/// Writes only when a real voice bank with a component ID is selected. Selection changes to
	/// nothing, which happen while the list is being replaced, are ignored.
	/// </summary>
	private void CmbDefaultAiVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xCmbDefaultAiVoice?.SelectedItem != null && DefaultAiVoice != null && !string.IsNullOrEmpty(DefaultAiVoice.CompID))
		{
			UpdateUserSettings(PreferenceItemType.General_DefaultAiVoice);
		}
	}

	private void CmbDefaultVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xCmbDefaultVoice?.SelectedItem != null && DefaultVoice != null && !string.IsNullOrEmpty(DefaultVoice.CompID))
		{
			UpdateUserSettings(PreferenceItemType.General_DefaultVoice);
		}
	}

	private void CmbStylePresetChangeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xCmbStylePresetChangeMode?.SelectedItem != null)
		{
			UpdateUserSettings(PreferenceItemType.General_StylePresetChangeMode);
		}
	}

	private void CheckBox_ReturntoStart_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_ReturntoStart == null))
		{
			UpdateUserSettings(PreferenceItemType.General_ReturntoStart);
		}
	}

	private void CheckBox_PrerollPlayEnabled_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_PrerollPlayEnabled == null))
		{
			UpdateUserSettings(PreferenceItemType.General_PrerollPlayEnabled);
		}
	}

	private void CheckBox_ReturntoStartARA_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_ReturntoStartARA == null))
		{
			UpdateUserSettings(PreferenceItemType.General_ReturntoStartARA);
		}
	}

	private void CheckBox_ControlParametersV2Compatible_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_ControlParametersV2Compatible == null))
		{
			UpdateUserSettings(PreferenceItemType.General_ControlParametersV2CompatibleEnabled);
		}
	}

	private void CheckBox_CheckForUpdates_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_CheckForUpdates == null))
		{
			UpdateUserSettings(PreferenceItemType.General_CheckForUpdates);
		}
	}

	/// <summary>
	/// Fires while the pulldown is first filled as well. UpdateUserSettings writes only when the
	/// chosen seconds differ from the stored timeout.
	/// </summary>
	private void CmbDAPIServerTimeOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xCmbDAPIServerTimeOut?.SelectedItem != null)
		{
			UpdateUserSettings(PreferenceItemType.General_ServerTimeout);
		}
	}

	private void CheckBox_LoadSystemMediaFile_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (xCheckBox_LoadSystemMediaFile == null)
		{
			return;
		}
		// Acts only on a real change of value. The setting is stored first, then the user is told
		// about the change in a message box.
		if (UserSettings.Instance.LoadAllClipFilesOnLaunching != IsCheckedLoadSystemMediaFile)
		{
			UpdateUserSettings(PreferenceItemType.General_LoadSystemMediaFile);
			// The flag keeps the message box's activation change from closing this dialog through
			// OnDeactivated.
			isShowingModalDialog = true;
			VOCALOID.MessageBoxDeliverer.GeneralInformation(this, VOCALOID.Properties.Resources.PreferencesDlg_SettingsChangedMsg);
			isShowingModalDialog = false;
		}
	}

	private void CheckBox_ReverseHorizontalScrollDirectionWithMouseWheel_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (xCheckBox_ReverseHorizontalScrollDirectionWithMouseWheel != null && UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel != IsCheckedReverseHorizontalScrollDirectionWithMouseWheel)
		{
			UpdateUserSettings(PreferenceItemType.General_ReverseHorizontalScrollDirectionWithMouseWheel);
		}
	}

	/// <summary>
	/// Compares against the stored flag so that setting IsCheckedAutoSaveEnabled during
	/// initialization does not write it again.
	/// </summary>
	private void CheckBox_AutoSaveEnabled_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (UserSettings.Instance.AutoSaveEnabled != IsCheckedAutoSaveEnabled)
		{
			UpdateUserSettings(PreferenceItemType.General_AutoSaveEnabled);
		}
	}

	/// <summary>
	/// One handler serves all five audio combo boxes and dispatches on which box raised the event.
	/// SelectedIndex is -1 while a box's item list is cleared or replaced, and such events are
	/// dropped.
	/// </summary>
	private void AudioCmbSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!(sender is ComboBox))
		{
			return;
		}
		if ((sender as ComboBox).SelectedIndex == -1)
		{
			return;
		}
		if ((ComboBox)sender == xCmbAudioDevice)
		{
			AudioDeviceSelectionChanged((sender as ComboBox).SelectedIndex);
		}
		else if ((ComboBox)sender == xCmbStereoOutL)
		{
			StereoOutLSelectionChanged((sender as ComboBox).SelectedIndex);
		}
		else if ((ComboBox)sender == xCmbStereoOutR)
		{
			StereoOutRSelectionChanged((sender as ComboBox).SelectedIndex);
		}
		else if ((ComboBox)sender == xCmbBufferSize)
		{
			BufferSizeSelectionChanged((sender as ComboBox).SelectedIndex);
		}
		else if ((ComboBox)sender == xCmbSamplingRate)
		{
			SamplingRateSelectionChanged((sender as ComboBox).SelectedIndex);
		}
	}

	/// <summary>
	/// Playback is stopped before the audio engine's device control panel opens, so the panel is
	/// not opened while the engine is playing.
	/// </summary>
	private void OnPanelButtonClick(object sender, RoutedEventArgs e)
	{
		if (VEAudioEngine.IsPlaying())
		{
			VEAudioEngine.PlayStop();
		}
		VEAudioEngine.ShowControlPanel();
	}

	protected void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		mouseDownColorBorder = null;
	}

	protected void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		mouseDownColorBorder = null;
	}

	/// <summary>
	/// Records the pressed swatch and marks the event handled. Handlers attached with += do not
	/// receive handled events, so the window-level OnMouseLeftButtonDown cannot clear the record
	/// before the matching button-up arrives.
	/// </summary>
	private void BorderDefaultTrackColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (!(e == null) && sender is Border border)
		{
			mouseDownColorBorder = border;
			e.Handled = true;
		}
	}

	/// <summary>
	/// Opens the AI track color popup only when the press began on this same swatch. The bound
	/// index is first reset to the stored color so the popup shows the current choice.
	/// </summary>
	private void BorderDefaultMidiAiColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (e == null || xMidiAiTrackColorSelectPopup == null || mouseDownColorBorder != xBorderDefaultMidiAiColor)
		{
			mouseDownColorBorder = null;
			return;
		}
		VocaloidAiTrackColorIndex = UserSettings.Instance.VocaloidAiTrackColor;
		IsOpenVocaloidAiTrackColorSelectPopup = true;
		mouseDownColorBorder = null;
		e.Handled = true;
	}

	/// <summary>
	/// Same press-and-release check as the AI swatch, for the second track type's color popup.
	/// </summary>
	private void BorderDefaultMidiColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (e == null || xMidiTrackColorSelectPopup == null || mouseDownColorBorder != xBorderDefaultMidiColor)
		{
			mouseDownColorBorder = null;
			return;
		}
		VocaloidTrackColorIndex = UserSettings.Instance.VocaloidTrackColor;
		IsOpenVocaloidTrackColorSelectPopup = true;
		mouseDownColorBorder = null;
		e.Handled = true;
	}

	/// <summary>
	/// Same press-and-release check, for the audio track color popup.
	/// </summary>
	private void BorderDefaultAudioColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (e == null || xAudioTrackColorSelectPopup == null || mouseDownColorBorder != xBorderDefaultAudioColor)
		{
			mouseDownColorBorder = null;
			return;
		}
		AudioTrackColorIndex = UserSettings.Instance.AudioTrackColor;
		IsOpenAudioTrackColorSelectPopup = true;
		mouseDownColorBorder = null;
		e.Handled = true;
	}

	/// <summary>
	/// After the popup closes, the chosen index is painted on the swatch and persisted.
	/// UpdateTrackColorBorderByColorIndex already calls UpdateUserSettings for this item, so the
	/// call here finds the value equal and only saves again.
	/// </summary>
	private void MidiAiTrackColorSelectPopup_Closed(object sender, EventArgs e)
	{
		if (UpdateTrackColorBorderByColorIndex(VocaloidAiTrackColorIndex, VSMTrackType.MidiAi))
		{
			UpdateUserSettings(PreferenceItemType.Advanced_VocaloidAiTrackColor);
		}
	}

	private void MidiTrackColorSelectPopup_Closed(object sender, EventArgs e)
	{
		if (UpdateTrackColorBorderByColorIndex(VocaloidTrackColorIndex, VSMTrackType.Midi))
		{
			UpdateUserSettings(PreferenceItemType.Advanced_VocaloidTrackColor);
		}
	}

	private void AudioTrackColorSelectPopup_Closed(object sender, EventArgs e)
	{
		if (UpdateTrackColorBorderByColorIndex(AudioTrackColorIndex, VSMTrackType.Audio))
		{
			UpdateUserSettings(PreferenceItemType.Advanced_AudioTrackColor);
		}
	}

	/// <summary>
	/// Handles user selection with the same language-to-list mapping as the
	/// SelectedDefaultLyricLanguage property callback.
	/// </summary>
	private void DefaultLyricLanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!(xDefaultLyricLanguageComboBox?.SelectedItem is DefaultLyricLanguageComboBoxItem defaultLyricLanguageComboBoxItem))
		{
			return;
		}
		switch (defaultLyricLanguageComboBoxItem.LangID)
		{
		case VSMLanguageID.Japanese:
			DefaultLyrics = japaneseDefaultLyrics;
			break;
		case VSMLanguageID.English:
			DefaultLyrics = englishDefaultLyrics;
			break;
		case VSMLanguageID.Korean:
			DefaultLyrics = koreanDefaultLyrics;
			break;
		case VSMLanguageID.Spanish:
			DefaultLyrics = spanishDefaultLyrics;
			break;
		case VSMLanguageID.Chinese:
			DefaultLyrics = chineseDefaultLyrics;
			break;
		default:
			return;
		}
		SetSelectedDefaultLyric(defaultLyricLanguageComboBoxItem.LangID);
	}

	/// <summary>
	/// Looks up the lyric saved for the language and selects the first item whose Lyric text equals
	/// it. If there is no saved lyric, or no item matches, the current selection is kept. For
	/// example, a saved lyric equal to the second item's Lyric selects that item, even if a later
	/// item has the same text.
	/// </summary>
	private void SetSelectedDefaultLyric(VSMLanguageID langID)
	{
		if (!DefaultLyricManager.GetUserSettingDefaultLyric(langID, out string lyric, out string _))
		{
			return;
		}
		for (int i = 0; i < DefaultLyrics.Count; i++)
		{
			if (DefaultLyrics[i].Lyric == lyric)
			{
				SelectedDefaultLyric = DefaultLyrics[i];
				break;
			}
		}
	}

	/// <summary>
	/// Fires whenever DefaultLyrics is swapped to another language's list as well.
	/// UpdateUserSettings registers only when the selected lyric differs from the one stored for
	/// that language.
	/// </summary>
	private void DefaultLyricComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xDefaultLyricComboBox?.SelectedItem != null)
		{
			UpdateUserSettings(PreferenceItemType.Advanced_DefaultLyric);
		}
	}

	/// <summary>
	/// Enables the move buttons to match the selection. The top row cannot move up and the last row
	/// cannot move down. With four entries, index 0 enables only Down, and index 3 enables only Up.
	/// </summary>
	private void LanguagPriorityListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (xLanguagePriorityUpButton == null || xLanguagePriorityDownButton == null || xLanguagegPriorityListBox == null || !(sender is ListBox listBox))
		{
			return;
		}
		int selectedIndex = listBox.SelectedIndex;
		if (selectedIndex == -1)
		{
			xLanguagePriorityUpButton.IsEnabled = false;
			xLanguagePriorityDownButton.IsEnabled = false;
			return;
		}
		xLanguagePriorityUpButton.IsEnabled = selectedIndex > 0;
		xLanguagePriorityDownButton.IsEnabled = selectedIndex < LanguagePriorityList.Count - 1;
	}

	/// <summary>
	/// Moves the selected entry one place by swapping it with its neighbour, then moves the
	/// selection with it. The list box is refreshed because the plain List raises no notifications,
	/// the moved entry is scrolled into view, and the new order is saved.
	/// </summary>
	private void LanguagPriorityButton_Click(object sender, RoutedEventArgs e)
	{
		if (xLanguagePriorityUpButton == null || xLanguagePriorityDownButton == null || xLanguagegPriorityListBox == null || !(sender is Button button))
		{
			return;
		}
		int selectedIndex = xLanguagegPriorityListBox.SelectedIndex;
		if (button == xLanguagePriorityUpButton)
		{
			// Index 0 or a stale index past the end leaves the list as it is, but the method still
			// goes on to refresh and save.
			if (selectedIndex != -1 && selectedIndex != 0 && selectedIndex < LanguagePriorityList.Count)
			{
				(LanguagePriorityList[selectedIndex - 1], LanguagePriorityList[selectedIndex]) = (LanguagePriorityList[selectedIndex], LanguagePriorityList[selectedIndex - 1]);
				xLanguagegPriorityListBox.SelectedIndex = selectedIndex - 1;
			}
		}
		else if (button == xLanguagePriorityDownButton)
		{
			// With four entries, index 3 fails the check (3 + 1 is not below 4), so nothing is
			// swapped.
			if (selectedIndex != -1 && selectedIndex + 1 < LanguagePriorityList.Count)
			{
				(LanguagePriorityList[selectedIndex + 1], LanguagePriorityList[selectedIndex]) = (LanguagePriorityList[selectedIndex], LanguagePriorityList[selectedIndex + 1]);
				xLanguagegPriorityListBox.SelectedIndex = selectedIndex + 1;
			}
		}
		else
		{
			return;
		}
		xLanguagegPriorityListBox.Items.Refresh();
		xLanguagegPriorityListBox.ScrollIntoView(xLanguagegPriorityListBox.SelectedItem);
		UpdateUserSettings(PreferenceItemType.Advanced_LanguagePriorityList);
	}

	/// <summary>
	/// Filters typed characters only. Digits always pass. A '+' or '-' passes when the caret is at
	/// the start and the text holds no sign yet, or when the selection covers the whole current
	/// text and will be replaced. For example, typing '-' at position 0 of "12" gives "-12", while
	/// typing it after the '1' is blocked by setting Handled.
	/// </summary>
	private void TextBoxMeasureOffset_PreviewTextInput(object sender, TextCompositionEventArgs e)
	{
		if (xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null || measureOffsetRegexNum.IsMatch(e.Text))
		{
			return;
		}
		if (measureOffsetRegexSign.IsMatch(e.Text) && ((xTextBoxMeasureOffset.SelectionStart == 0 && !xTextBoxMeasureOffset.Text.Contains('+', StringComparison.InvariantCulture) && !xTextBoxMeasureOffset.Text.Contains('-', StringComparison.InvariantCulture)) || (xTextBoxMeasureOffset.SelectionLength != 0 && MeasureOffsetString.Length == xTextBoxMeasureOffset.SelectionLength)))
		{
			return;
		}
		e.Handled = true;
	}

	/// <summary>
	/// Enter moves focus to the next control. That raises LostFocus, which commits the typed value.
	/// </summary>
	private void TextBoxMeasureOffset_KeyDown(object sender, KeyEventArgs e)
	{
		if (xTextBoxMeasureOffset?.Text != null && MeasureOffsetString != null && e.Key == Key.Return)
		{
			xTextBoxMeasureOffset.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
	}

	/// <summary>
	/// Commits the typed offset. The text box text is copied into MeasureOffsetString in case the
	/// binding has not pushed it yet, text that does not parse becomes 0, and SetMeasureOffsetText
	/// clamps and saves. For example, "-" becomes 0 and "9999" becomes 5000. The view model is told
	/// only when the save succeeds.
	/// </summary>
	private void TextBoxMeasureOffset_LostFocus(object sender, RoutedEventArgs e)
	{
		if (xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null)
		{
			return;
		}
		if (MeasureOffsetString != xTextBoxMeasureOffset.Text)
		{
			MeasureOffsetString = xTextBoxMeasureOffset.Text;
		}
		if (!int.TryParse(MeasureOffsetString, out var result))
		{
			result = 0;
		}
		if (SetMeasureOffsetText(result))
		{
			vm?.UpdateViewModel?.Invoke(UpdateViewModelKind.MeasureOffsetChanged, null);
		}
	}

	/// <summary>
	/// Steps the offset by one. An empty or unparsable text does nothing, and SetMeasureOffsetText
	/// clamps the result, so pressing Up at 5000 computes 5001 and stores 5000 again.
	/// </summary>
	private void MeasureOffsetButton_Click(object sender, RoutedEventArgs e)
	{
		if (xMeasureOffsetUpButton == null || xMeasureOffsetDownButton == null || xTextBoxMeasureOffset?.Text == null || MeasureOffsetString == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(xTextBoxMeasureOffset.Text) || !(sender is Button button))
		{
			return;
		}
		if (button != xMeasureOffsetUpButton && button != xMeasureOffsetDownButton)
		{
			return;
		}
		if (!int.TryParse(MeasureOffsetString, out var result))
		{
			return;
		}
		if (button == xMeasureOffsetUpButton)
		{
			result++;
		}
		else
		{
			result--;
		}
		if (SetMeasureOffsetText(result))
		{
			vm?.UpdateViewModel?.Invoke(UpdateViewModelKind.MeasureOffsetChanged, null);
		}
	}

	/// <summary>
	/// Stores the chosen option, sets MainViewModel.CacheCapacity to that option's size in bytes,
	/// and flags the open sequence to shrink its cache. The flag check skips all of this while
	/// InitializeCacheCapacity is still setting things up.
	/// </summary>
	private void CmbCacheCapacity_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (acceptCacheCapacityComboBoxIndexChange && !(xCmbCacheCapacity.SelectedItem == null))
		{
			UpdateUserSettings(PreferenceItemType.Advanced_CacheCapacity);
			MainViewModel.CacheCapacity = CacheCapacity.GetBytes((CacheCapacityOption)xCmbCacheCapacity.SelectedValue);
			if (App.Shared?.Document?.Sequence is Sequence sequence)
			{
				sequence.NeedsShrinkCache = true;
			}
		}
	}

	/// <summary>
	/// Does nothing without an open sequence. The information message is shown first, with the
	/// deactivation guard raised, and only after it returns is the sequence flagged to clear its
	/// cache.
	/// </summary>
	private void ButtonClearCache_Click(object sender, RoutedEventArgs e)
	{
		if (App.Shared?.Document?.Sequence is Sequence sequence)
		{
			isShowingModalDialog = true;
			VOCALOID.MessageBoxDeliverer.GeneralInformation(this, VOCALOID.Properties.Resources.MsgBox_ClearCache);
			isShowingModalDialog = false;
			sequence.NeedsClearCache = true;
		}
	}

	/// <summary>
	/// Assigns an analytics client ID only when none is stored, so checking the box again keeps the
	/// existing ID.
	/// </summary>
	private void SendDataEnabledCheckBox_Checked(object sender, RoutedEventArgs e)
	{
		if (xSendDataEnabledCheckBox == null)
		{
			return;
		}
		string clientId = UserSettings.Instance.AnalyticsClientId;
		if (!string.IsNullOrEmpty(clientId))
		{
			return;
		}
		AnalyticsController.AssignNewClientId();
	}

	/// <summary>
	/// Unchecking revokes the client ID through AnalyticsController.
	/// </summary>
	private void SendDataEnabledCheckBox_Unchecked(object sender, RoutedEventArgs e)
	{
		if (xSendDataEnabledCheckBox != null)
		{
			AnalyticsController.RevokeClientId();
		}
	}

	/// <summary>
	/// UseShellExecute is needed for Process.Start to open a URL with the system's default handler
	/// on .NET Core and later.
	/// </summary>
	private void ButtonPrivacyPolicy_Click(object sender, RoutedEventArgs e)
	{
		Process.Start(new ProcessStartInfo(VOCALOID.Properties.Resources.PrivacyPolicy_URL)
		{
			UseShellExecute = true
		});
	}

	private void CheckBox_ARAClientEnabled_IsCheckedChanged(object sender, RoutedEventArgs e)
	{
		if (!(xCheckBox_ARAClientEnabled == null))
		{
			UpdateUserSettings(PreferenceItemType.Advanced_ARAClientEnabled);
		}
	}

	/// <summary>
	/// Fills the General tab from the stored settings. The two voice pulldowns depend on vm, and
	/// the mode-dependent rows are hidden according to the audio player's connect mode.
	/// </summary>
	private void InitializeGeneralTab()
	{
		UpdateDefaultAiVoicePullDown();
		UpdateDefaultVoicePullDown();
		UpdateStylePresetChangeMode();
		UpdateReturntoStartControl();
		UpdatePrerollPlayEnabledCheckBox();
		UpdateControlParametersV2CompatibleCheckBox();
		UpdateCheckForUpdatesCheckBox();
		UpdateAPIServerTimeOutPullDown();
		UpdateLoadSystemMediaFileCheckBox();
		UpdateReverseHorizontalScrollDirectionWithMouseWheelCheckBox();
		UpdateAutoSaveEnabledCheckBox();
	}

	/// <summary>
	/// Runs when the audio player reports an ASIO device update. Combo box events are suppressed
	/// while every audio list is rebuilt from the device manager, then allowed again.
	/// </summary>
	private void CallbackUpdateAsioDeviceSettings()
	{
		if (!(audioDeviceManager == null))
		{
			audioDeviceManager.AcceptComboBoxIndexChange = false;
			UpdateAudioDeviceComboBox();
			UpdateControlPanelButton();
			UpdateBufferSizeComboBox();
			UpdateSamplingRateComboBox();
			UpdateStereoOutComboBox();
			audioDeviceManager.AcceptComboBoxIndexChange = true;
		}
	}

	/// <summary>
	/// Fills the Audio tab. Device controls are disabled when there is no device or the player is
	/// not stand-alone. In stand-alone mode the device list is reloaded, and if devices exist but
	/// none is selected, one is chosen automatically. All combo boxes are then rebuilt with
	/// selection events suppressed.
	/// </summary>
	private void InitializeAudioTab()
	{
		if (audioDeviceManager == null)
		{
			return;
		}
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		if (App.AudioPlayer is AudioPlayer audioPlayer)
		{
			audioPlayer.AsioAudioDeviceUpdated += CallbackUpdateAsioDeviceSettings;
		}
		if (audioDeviceManager.IsNoDevice())
		{
			xCmbAudioDevice.IsEnabled = false;
			xCmbStereoOutL.IsEnabled = false;
			xCmbStereoOutR.IsEnabled = false;
			xCmbSamplingRate.IsEnabled = false;
			xCmbBufferSize.IsEnabled = false;
			xBtnDevicePanel.IsEnabled = false;
		}
		if (App.AudioPlayer?.ConnectMode != VEConnectMode.StandAlone)
		{
			xCmbAudioDevice.IsEnabled = false;
			xCmbStereoOutL.IsEnabled = false;
			xCmbStereoOutR.IsEnabled = false;
			xCmbSamplingRate.IsEnabled = false;
			xCmbBufferSize.IsEnabled = false;
			xBtnDevicePanel.IsEnabled = false;
		}
		if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
		{
			audioDeviceManager.ReloadAudioDeviceList();
			if (audioDeviceManager.AudioDeviceCount > 0 && audioDeviceManager.IsNoDevice())
			{
				audioDeviceManager.AutoSelectDevice(null, true);
			}
		}
		UpdateAudioDeviceComboBox();
		UpdateControlPanelButton();
		UpdateStereoOutComboBox();
		UpdateBufferSizeComboBox();
		UpdateSamplingRateComboBox();
		audioDeviceManager.AcceptComboBoxIndexChange = true;
		// The MIDI device names are read once here; nothing else in the dialog updates them.
		MidiDeviceNames = MIDIInputDevice.DeviceNames;
	}

	/// <summary>
	/// Loads the three track colors onto their swatches, then the default lyrics, measure offset,
	/// cache capacity, ARA checkbox and language order. The analytics checkbox takes its state from
	/// AnalyticsController.IsEnabled.
	/// </summary>
	private void InitializeAdvancedTab()
	{
		VocaloidAiTrackColorIndex = UserSettings.Instance.VocaloidAiTrackColor;
		UpdateTrackColorBorder(VSMTrackType.MidiAi);
		VocaloidTrackColorIndex = UserSettings.Instance.VocaloidTrackColor;
		UpdateTrackColorBorder(VSMTrackType.Midi);
		AudioTrackColorIndex = UserSettings.Instance.AudioTrackColor;
		UpdateTrackColorBorder(VSMTrackType.Audio);
		InitializeDefaultLyric();
		UpdateMeasureOffsetText();
		InitializeCacheCapacity();
		UpdateARAClientEnabledCheckBox();
		InitializeLanguagePriorityList();
		IsCheckedSendDataEnabled = AnalyticsController.IsEnabled;
	}

	/// <summary>
	/// Writes one preference and saves. Each case compares the dialog value with the stored one and
	/// registers it only when different, but every case that reaches break still calls Save. The
	/// method returns false when the needed input is missing, when SetDefault fails, or for an
	/// unhandled item type.
	/// </summary>
	private bool UpdateUserSettings(PreferenceItemType itemType)
	{
		switch (itemType)
		{
		case PreferenceItemType.General_DefaultAiVoice:
			if (string.IsNullOrEmpty(DefaultAiVoice?.CompID))
			{
				return false;
			}
			if (UserSettings.Instance.DefaultAiVoiceCompID != DefaultAiVoice.CompID)
			{
				// A voice bank too old or too new for this editor produces an error message, but
				// its ID is registered as the default all the same.
				if (DefaultAiVoice.IsVersionTooOld)
				{
					VOCALOID.MessageBoxDeliverer.GeneralError(this, VOCALOID.Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
				}
				else if (DefaultAiVoice.IsVersionTooNew)
				{
					VOCALOID.MessageBoxDeliverer.GeneralError(this, VOCALOID.Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
				}
				UserSettings.Instance.RegisterDefaultAiVoiceCompID(DefaultAiVoice.CompID);
				// If SetDefault fails, the method returns false without reaching Save.
				if (!DefaultAiVoice.SetDefault(VDMVoiceBankType.Dnn))
				{
					return false;
				}
			}
			break;
		case PreferenceItemType.General_DefaultVoice:
			if (string.IsNullOrEmpty(DefaultVoice?.CompID))
			{
				return false;
			}
			if (UserSettings.Instance.DefaultVoiceCompID != DefaultVoice.CompID)
			{
				UserSettings.Instance.RegisterDefaultVoiceCompID(DefaultVoice.CompID);
				if (!DefaultVoice.SetDefault(VDMVoiceBankType.Dse))
				{
					return false;
				}
			}
			break;
		case PreferenceItemType.General_StylePresetChangeMode:
			if (UserSettings.Instance.StylePresetChangeMode != StylePresetChangeMode)
			{
				UserSettings.Instance.RegisterStylePresetChangeMode(StylePresetChangeMode);
			}
			break;
		case PreferenceItemType.General_ReturntoStart:
			if (UserSettings.Instance.ReturnToStart != IsCheckedReturntoStart)
			{
				UserSettings.Instance.RegisterReturnToStart(IsCheckedReturntoStart);
			}
			break;
		case PreferenceItemType.General_PrerollPlayEnabled:
			if (UserSettings.Instance.PrerollPlayEnabled != IsCheckedPrerollPlayEnabled)
			{
				UserSettings.Instance.RegisterPrerollPlayEnabled(IsCheckedPrerollPlayEnabled);
			}
			break;
		case PreferenceItemType.General_ReturntoStartARA:
			if (UserSettings.Instance.ReturnToStartARA != IsCheckedReturntoStartARA)
			{
				UserSettings.Instance.RegisterReturnToStartARA(IsCheckedReturntoStartARA);
			}
			break;
		case PreferenceItemType.General_ControlParametersV2CompatibleEnabled:
			if (UserSettings.Instance.ControlParametersV2Compatible != IsCheckedControlParametersV2Compatible)
			{
				UserSettings.Instance.RegisterControlParametersV2Compatible(IsCheckedControlParametersV2Compatible);
			}
			break;
		case PreferenceItemType.General_CheckForUpdates:
			if (UserSettings.Instance.CheckForUpdatesOnLaunching != IsCheckedCheckForUpdates)
			{
				UserSettings.Instance.RegisterCheckForUpdatesOnLaunching(IsCheckedCheckForUpdates);
			}
			break;
		case PreferenceItemType.General_ServerTimeout:
			if (UserSettings.Instance.ApiTimeout != APIServerTimeOutSec)
			{
				UserSettings.Instance.RegisterApiTimeout(APIServerTimeOutSec);
				VSGMain.UpdateAPIServerTimeout();
			}
			break;
		case PreferenceItemType.General_LoadSystemMediaFile:
			if (UserSettings.Instance.LoadAllClipFilesOnLaunching != IsCheckedLoadSystemMediaFile)
			{
				UserSettings.Instance.RegisterLoadAllClipFilesOnLaunching(IsCheckedLoadSystemMediaFile);
			}
			break;
		case PreferenceItemType.General_ReverseHorizontalScrollDirectionWithMouseWheel:
			if (UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel != IsCheckedReverseHorizontalScrollDirectionWithMouseWheel)
			{
				UserSettings.Instance.RegisterReverseHorizontalScrollDirectionWithMouseWheel(IsCheckedReverseHorizontalScrollDirectionWithMouseWheel);
			}
			break;
		case PreferenceItemType.General_AutoSaveEnabled:
			if (UserSettings.Instance.AutoSaveEnabled != IsCheckedAutoSaveEnabled)
			{
				UserSettings.Instance.RegisterAutoSaveEnabled(IsCheckedAutoSaveEnabled);
			}
			break;
		// Stores the current device's type and ID, only in stand-alone mode and only when a device
		// is selected.
		case PreferenceItemType.Audio_Device:
			if (AudioDevice == null)
			{
				return false;
			}
			if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone && audioDeviceManager != null)
			{
				if (audioDeviceManager.IsNoDevice())
				{
					return false;
				}
				VEAudioDevice currentAudioDevice = audioDeviceManager.CurrentAudioDevice;
				if (UserSettings.Instance.AudioDeviceType != (uint)currentAudioDevice.DeviceType)
				{
					UserSettings.Instance.RegisterAudioDeviceType((uint)currentAudioDevice.DeviceType);
				}
				// The device's native GUID fields are rebuilt into a System.Guid, and its string
				// form is what the settings store.
				Guid guid = new Guid((int)currentAudioDevice.Guid.Data1, (short)currentAudioDevice.Guid.Data2, (short)currentAudioDevice.Guid.Data3, currentAudioDevice.Guid.Data4);
				string text = guid.ToString();
				if (UserSettings.Instance.AudioDeviceID != text)
				{
					UserSettings.Instance.RegisterAudioDeviceID(text);
				}
			}
			break;
		case PreferenceItemType.Audio_StereoOutLeft:
			if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone && audioDeviceManager != null)
			{
				if (StereoOutLeft == null)
				{
					return false;
				}
				// Channel position 0 is the left output and 1 the right. The stored value is the
				// device channel index reported by StereoOutChannelIndex.
				if (UserSettings.Instance.OutLeftChannel != audioDeviceManager.StereoOutChannelIndex(0))
				{
					UserSettings.Instance.RegisterOutLeftChannel((uint)audioDeviceManager.StereoOutChannelIndex(0));
				}
			}
			break;
		case PreferenceItemType.Audio_StereoOutRight:
			if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone && audioDeviceManager != null)
			{
				if (StereoOutRight == null)
				{
					return false;
				}
				if (UserSettings.Instance.OutRightChannel != audioDeviceManager.StereoOutChannelIndex(1))
				{
					UserSettings.Instance.RegisterOutRightChannel((uint)audioDeviceManager.StereoOutChannelIndex(1));
				}
			}
			break;
		case PreferenceItemType.Audio_BufferSize:
			if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
			{
				if (BufferSize == null)
				{
					return false;
				}
				// Buffer size and sampling rate are stored as the strings shown in their combo
				// boxes.
				if (UserSettings.Instance.AudioBufferSize != BufferSize)
				{
					UserSettings.Instance.RegisterAudioBufferSize(BufferSize);
				}
			}
			break;
		case PreferenceItemType.Audio_SamplingRate:
			if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
			{
				if (SamplingRate == null)
				{
					return false;
				}
				if (UserSettings.Instance.SamplingRate != SamplingRate)
				{
					UserSettings.Instance.RegisterSamplingRate(SamplingRate);
				}
			}
			break;
		case PreferenceItemType.Advanced_VocaloidAiTrackColor:
			if (UserSettings.Instance.VocaloidAiTrackColor != VocaloidAiTrackColorIndex)
			{
				UserSettings.Instance.RegisterVocaloidAiTrackColor(VocaloidAiTrackColorIndex);
			}
			break;
		case PreferenceItemType.Advanced_VocaloidTrackColor:
			if (UserSettings.Instance.VocaloidTrackColor != VocaloidTrackColorIndex)
			{
				UserSettings.Instance.RegisterVocaloidTrackColor(VocaloidTrackColorIndex);
			}
			break;
		case PreferenceItemType.Advanced_AudioTrackColor:
			if (UserSettings.Instance.AudioTrackColor != AudioTrackColorIndex)
			{
				UserSettings.Instance.RegisterAudioTrackColor(AudioTrackColorIndex);
			}
			break;
		// Saves the selected lyric for the selected language. An item with an empty lyric or
		// phoneme is rejected. The write happens only when a lyric is already stored for that
		// language and differs. The phoneme passed on is the bracketed form built in
		// InitializeDefaultLyric.
		case PreferenceItemType.Advanced_DefaultLyric:
		{
			VSMLanguageID langID = SelectedDefaultLyricLanguage.LangID;
			string lyric2 = SelectedDefaultLyric.Lyric;
			string text3 = SelectedDefaultLyric.Phoneme;
			if (string.IsNullOrEmpty(lyric2) || string.IsNullOrEmpty(text3))
			{
				return false;
			}
			if (DefaultLyricManager.GetUserSettingDefaultLyric(langID, out var lyric, out var _) && lyric != lyric2)
			{
				UserSettings.Instance.RegisterDefaultLyric(langID, lyric2, text3);
			}
			break;
		}
		case PreferenceItemType.Advanced_LanguagePriorityList:
		{
			// The stored list is the visible order followed by the hidden entries. For example,
			// four reordered visible entries plus the two hidden ones give a six-entry list.
			List<G2PALangParam> list = LanguagePriorityList.Concat(hideG2PALangPriorityList).ToList();
			if (UserSettings.Instance.G2PALangPriorityList != list)
			{
				UserSettings.Instance.RegisterLanguagePriorityList(list);
			}
			break;
		}
		case PreferenceItemType.Advanced_MeasureOffset:
		{
			// An offset string that does not parse is not stored, but the method still saves and
			// returns true.
			if (int.TryParse(MeasureOffsetString, out var result) && UserSettings.Instance.MeasureOffset != result)
			{
				UserSettings.Instance.RegisterMeasureOffset(result);
			}
			break;
		}
		case PreferenceItemType.Advanced_CacheCapacity:
			// The option is stored as its integer value.
			if (UserSettings.Instance.CacheCapacityOption != (int)CacheCapacityOption)
			{
				UserSettings.Instance.RegisterCacheCapacityOption((int)CacheCapacityOption);
			}
			break;
		case PreferenceItemType.Advanced_ARAClientEnabled:
			if (UserSettings.Instance.ARAClientEnabled != IsCheckedARAClientEnabled)
			{
				UserSettings.Instance.RegisterARAClientEnabled(IsCheckedARAClientEnabled);
			}
			break;
		default:
			return false;
		}
		UserSettings.Instance.Save();
		return true;
	}

	/// <summary>
	/// Fills the AI voice pulldown and selects the view model's default AI voice. With no AI voices
	/// the pulldown is disabled and the method reports success. It returns false when there is no
	/// view model, no default voice, or a default whose component ID is not in the list.
	/// </summary>
	private bool UpdateDefaultAiVoicePullDown()
	{
		if (vm == null)
		{
			return false;
		}
		AllAiVoiceList.Clear();
		// Assigning a new list object is what makes the binding refresh; the Clear before it
		// empties the object currently held.
		AllAiVoiceList = GetAllAiVoices();
		if (AllAiVoiceList.Count == 0)
		{
			xCmbDefaultAiVoice.IsEnabled = false;
			return true;
		}
		VoiceBank defaultAiVoiceBank = vm.GetDefaultAiVoiceBank();
		if (string.IsNullOrEmpty(defaultAiVoiceBank?.CompID))
		{
			return false;
		}
		// Finds the first entry whose CompID matches the default voice. The entry from this list
		// is selected, not the object returned by the view model, so the combo box's SelectedItem
		// matches an item it holds.
		int num = -1;
		for (int i = 0; i < AllAiVoiceList.Count; i++)
		{
			if (AllAiVoiceList[i].CompID == defaultAiVoiceBank.CompID)
			{
				num = i;
				break;
			}
		}
		if (num == -1)
		{
			return false;
		}
		DefaultAiVoice = AllAiVoiceList[num];
		return true;
	}

	/// <summary>
	/// Same steps as the AI voice pulldown, for the other voice bank type.
	/// </summary>
	private bool UpdateDefaultVoicePullDown()
	{
		if (vm == null)
		{
			return false;
		}
		AllVoiceList.Clear();
		AllVoiceList = GetAllVoices();
		if (AllVoiceList.Count == 0)
		{
			xCmbDefaultVoice.IsEnabled = false;
			return true;
		}
		VoiceBank defaultVoiceBank = vm.GetDefaultVoiceBank();
		if (string.IsNullOrEmpty(defaultVoiceBank?.CompID))
		{
			return false;
		}
		int num = -1;
		for (int i = 0; i < AllVoiceList.Count; i++)
		{
			if (AllVoiceList[i].CompID == defaultVoiceBank.CompID)
			{
				num = i;
				break;
			}
		}
		if (num == -1)
		{
			return false;
		}
		DefaultVoice = AllVoiceList[num];
		return true;
	}

	/// <summary>
	/// Asks the database for each AI voice bank by index, from 0 up to NumAiVoiceBanks - 1. Null
	/// entries and banks not available in a sequence are skipped, and the rest are sorted by name.
	/// A missing database manager gives an empty list.
	/// </summary>
	private List<VoiceBank> GetAllAiVoices()
	{
		DatabaseManager databaseManager = App.DatabaseManager;
		if (databaseManager == null)
		{
			return new List<VoiceBank>();
		}
		List<VoiceBank> list = new List<VoiceBank>();
		ulong numAiVoiceBanks = databaseManager.NumAiVoiceBanks;
		ulong num = 0uL;
		while (num < numAiVoiceBanks)
		{
			VoiceBank voiceBankByIndex = databaseManager.GetVoiceBankByIndex(num, VDMVoiceBankType.Dnn);
			if (voiceBankByIndex != null && voiceBankByIndex.IsAvailableInSequence)
			{
				list.Add(voiceBankByIndex);
			}
			num++;
		}
		list.Sort(CompareVoiceBankName);
		return list;
	}

	/// <summary>
	/// Same enumeration for the other voice bank type, with no availability filter; only null
	/// entries are skipped.
	/// </summary>
	private List<VoiceBank> GetAllVoices()
	{
		DatabaseManager databaseManager = App.DatabaseManager;
		if (databaseManager == null)
		{
			return new List<VoiceBank>();
		}
		List<VoiceBank> list = new List<VoiceBank>();
		ulong numVoiceBanks = databaseManager.NumVoiceBanks;
		ulong num = 0uL;
		while (num < numVoiceBanks)
		{
			VoiceBank voiceBankByIndex = databaseManager.GetVoiceBankByIndex(num, VDMVoiceBankType.Dse);
			if (voiceBankByIndex != null)
			{
				list.Add(voiceBankByIndex);
			}
			num++;
		}
		list.Sort(CompareVoiceBankName);
		return list;
	}

	/// <summary>
	/// Orders by name ignoring case, so "alpha" sorts before "Beta". A null on either side compares
	/// as equal.
	/// </summary>
	private int CompareVoiceBankName(VoiceBank? voiceBankX, VoiceBank? voiceBankY)
	{
		if (voiceBankX == null || voiceBankY == null)
		{
			return 0;
		}
		return string.Compare(voiceBankX.Name, voiceBankY.Name, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The choices are every StylePresetChangeMode value, in declaration order.
	/// </summary>
	private void UpdateStylePresetChangeMode()
	{
		StylePresetChangeMode = UserSettings.Instance.StylePresetChangeMode;
		StylePresetChangeModeList = Enum.GetValues(typeof(StylePresetChangeMode)).Cast<StylePresetChangeMode>().ToList();
	}

	private void UpdateControlParametersV2CompatibleCheckBox()
	{
		IsCheckedControlParametersV2Compatible = UserSettings.Instance.ControlParametersV2Compatible;
	}

	private void UpdateCheckForUpdatesCheckBox()
	{
		IsCheckedCheckForUpdates = UserSettings.Instance.CheckForUpdatesOnLaunching;
	}

	private void UpdateAPIServerTimeOutPullDown()
	{
		APIServerTimeOutSecList = apiServerTimeOutSecList;
		SetAPIServerTimeOutSec(UserSettings.Instance.ApiTimeout);
	}

	private void UpdateLoadSystemMediaFileCheckBox()
	{
		IsCheckedLoadSystemMediaFile = UserSettings.Instance.LoadAllClipFilesOnLaunching;
	}

	private void UpdateReverseHorizontalScrollDirectionWithMouseWheelCheckBox()
	{
		IsCheckedReverseHorizontalScrollDirectionWithMouseWheel = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel;
	}

	/// <summary>
	/// Auto-save is offered only in stand-alone mode. Otherwise its label and checkbox are hidden
	/// but keep their layout space.
	/// </summary>
	private void UpdateAutoSaveEnabledCheckBox()
	{
		if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
		{
			IsCheckedAutoSaveEnabled = UserSettings.Instance.AutoSaveEnabled;
			return;
		}
		xLabel_AutoSaveTitle.Visibility = Visibility.Hidden;
		xCheckBox_AutoSaveEnabled.Visibility = Visibility.Hidden;
	}

	/// <summary>
	/// Selects the stored timeout if it is one of the offered values and otherwise falls back to 3.
	/// For example, 10 stays 10 and 15 becomes 3. The result is then written back, so a replaced
	/// value also replaces the stored one.
	/// </summary>
	private void SetAPIServerTimeOutSec(int sec)
	{
		int num = sec;
		bool flag = false;
		for (int i = 0; i < apiServerTimeOutSecList.Length; i++)
		{
			if (apiServerTimeOutSecList[i] == sec)
			{
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			num = 3;
		}
		if (APIServerTimeOutSec != num)
		{
			APIServerTimeOutSec = num;
		}
		UpdateUserSettings(PreferenceItemType.General_ServerTimeout);
	}

	/// <summary>
	/// Shows only the return-to-start option that matches the connect mode: the plain one for
	/// stand-alone, the ARA one for VST with ARA, and neither for any other mode. Only the visible
	/// option's checkbox is loaded from the settings.
	/// </summary>
	private void UpdateReturntoStartControl()
	{
		if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
		{
			xTitleSongPositionARA.Visibility = Visibility.Collapsed;
			xCheckBox_ReturntoStartARA.Visibility = Visibility.Collapsed;
			IsCheckedReturntoStart = UserSettings.Instance.ReturnToStart;
		}
		else if (App.AudioPlayer?.ConnectMode == VEConnectMode.VSTWithARA)
		{
			xTitleSongPosition.Visibility = Visibility.Collapsed;
			xCheckBox_ReturntoStart.Visibility = Visibility.Collapsed;
			IsCheckedReturntoStartARA = UserSettings.Instance.ReturnToStartARA;
		}
		else
		{
			xTitleSongPosition.Visibility = Visibility.Collapsed;
			xTitleSongPositionARA.Visibility = Visibility.Collapsed;
			xCheckBox_ReturntoStart.Visibility = Visibility.Collapsed;
			xCheckBox_ReturntoStartARA.Visibility = Visibility.Collapsed;
		}
	}

	/// <summary>
	/// Preroll playback is offered only in stand-alone mode; otherwise its checkbox and title are
	/// collapsed.
	/// </summary>
	private void UpdatePrerollPlayEnabledCheckBox()
	{
		if (App.AudioPlayer?.ConnectMode == VEConnectMode.StandAlone)
		{
			IsCheckedPrerollPlayEnabled = UserSettings.Instance.PrerollPlayEnabled;
			return;
		}
		xCheckBox_PrerollPlayEnabled.Visibility = Visibility.Collapsed;
		xTitlePrerollPlayEnabled.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Builds the device list for the current connect mode. ReWire shows one disabled connection
	/// label, VST modes show one disabled empty entry, and stand-alone lists every device with the
	/// current one selected, or a disabled "No Device" entry. Any other mode leaves the list empty
	/// with an empty selection.
	/// </summary>
	private void UpdateAudioDeviceComboBox()
	{
		if (audioDeviceManager == null)
		{
			return;
		}
		string cmbPos = string.Empty;
		bool isComboBoxEnabled = false;
		List<string> list = new List<string>();
		switch (App.AudioPlayer?.ConnectMode)
		{
		case VEConnectMode.ReWireSlave:
		{
			string text = string.Format(CultureInfo.InvariantCulture, "{0}", VOCALOID.Properties.Resources.PreferencesDlg_Audio_AudioDevice_ConnectingToReWire);
			list.Add(text);
			cmbPos = text;
			isComboBoxEnabled = false;
			break;
		}
		case VEConnectMode.VST:
		case VEConnectMode.VSTWithReWire:
		{
			string empty = string.Empty;
			list.Add(empty);
			cmbPos = empty;
			isComboBoxEnabled = false;
			break;
		}
		case VEConnectMode.StandAlone:
			if (audioDeviceManager.AudioDeviceCount > 0 && !audioDeviceManager.IsNoDevice())
			{
				for (int j = 0; j < audioDeviceManager.AudioDeviceCount; j++)
				{
					string item = audioDeviceManager.GetAudioDevice(j).DisplayName();
					list.Add(item);
				}
				cmbPos = audioDeviceManager.CurrentAudioDevice.DisplayName();
				isComboBoxEnabled = true;
			}
			else
			{
				list.Add("No Device");
				cmbPos = "No Device";
				isComboBoxEnabled = false;
			}
			break;
		}
		// The new list is assigned before the selected value is set, so the selection is looked up
		// in the current items.
		AudioDeviceList.Clear();
		AudioDeviceList = list;
		IsEnabledAudioDevicePulldown = isComboBoxEnabled;
		AudioDevice = cmbPos;
	}

	private void UpdateControlPanelButton()
	{
		if (!(audioDeviceManager == null))
		{
			xBtnDevicePanel.IsEnabled = audioDeviceManager.AudioDevicePanelEnabled();
		}
	}

	/// <summary>
	/// Channel names are fetched once per side, so each combo box gets its own list. A side's
	/// pulldown is enabled only when the manager reports an assigned channel index other than -1
	/// for it.
	/// </summary>
	private void UpdateStereoOutComboBox()
	{
		if (!(audioDeviceManager == null))
		{
			StereoOutLeftList.Clear();
			StereoOutLeftList = audioDeviceManager.StereoOutChannelNames();
			IsEnabledStereoOutLeftPulldown = audioDeviceManager.StereoOutChannelIndex(0) != -1;
			StereoOutLeft = audioDeviceManager.StereoOutChannelName(0);
			StereoOutRightList.Clear();
			StereoOutRightList = audioDeviceManager.StereoOutChannelNames();
			IsEnabledStereoOutRightPulldown = audioDeviceManager.StereoOutChannelIndex(1) != -1;
			StereoOutRight = audioDeviceManager.StereoOutChannelName(1);
		}
	}

	/// <summary>
	/// Offers a choice of buffer sizes only for the DS device type, listing
	/// AudioDeviceManager.DSBufferSizes in array order and selecting the configured size. Other
	/// device types show their fixed size, disabled, and non-stand-alone modes or no device show a
	/// disabled "-".
	/// </summary>
	private void UpdateBufferSizeComboBox()
	{
		string text = string.Empty;
		bool flag = false;
		List<string> list = new List<string>();
		if (App.AudioPlayer?.ConnectMode != VEConnectMode.StandAlone)
		{
			string item = "-";
			list.Add(item);
			text = item;
			flag = false;
		}
		else if (audioDeviceManager != null)
		{
			if (audioDeviceManager.IsNoDevice())
			{
				string item2 = "-";
				list.Add(item2);
				text = item2;
				flag = false;
			}
			else if (audioDeviceManager.AudioDeviceConfig.DeviceType == VEDeviceType.DS)
			{
				// BufferSizeSelectionChanged indexes DSBufferSizes with the combo box position, so
				// this list must keep the array's order.
				uint[] dSBufferSizes = AudioDeviceManager.DSBufferSizes;
				foreach (uint num in dSBufferSizes)
				{
					string text2 = string.Format(CultureInfo.InvariantCulture, "{0}", num);
					list.Add(text2);
					if (audioDeviceManager.AudioDeviceConfig.BufferSample == num)
					{
						text = text2;
					}
				}
				flag = true;
			}
			else
			{
				string item3 = string.Format(CultureInfo.InvariantCulture, "{0}", audioDeviceManager.AudioDeviceConfig.BufferSample);
				list.Add(item3);
				text = item3;
				flag = false;
			}
		}
		BufferSizeList.Clear();
		BufferSizeList = list;
		IsEnabledBufferSizePulldown = flag;
		BufferSize = text;
	}

	/// <summary>
	/// Lists every rate the current device reports, formatted with the invariant culture, and
	/// selects the configured one. Outside stand-alone mode it shows only the configured rate,
	/// disabled. With no device or no reported rates it shows a disabled "-".
	/// </summary>
	private void UpdateSamplingRateComboBox()
	{
		string item = string.Empty;
		bool isEnabled = false;
		List<string> list = new List<string>();
		if (App.AudioPlayer?.ConnectMode != VEConnectMode.StandAlone)
		{
			string item2 = $"{audioDeviceManager?.AudioDeviceConfig.SampleRate}";
			list.Add(item2);
			item = item2;
			isEnabled = false;
		}
		else if (audioDeviceManager?.IsNoDevice() == false && 0 < audioDeviceManager.CurrentAudioDevice.SampleRateInfo.SampleRateCount)
		{
			for (int i = 0; i < audioDeviceManager.CurrentAudioDevice.SampleRateInfo.SampleRateCount; i++)
			{
				uint currentDeviceSamplingRate = audioDeviceManager.GetCurrentDeviceSamplingRate(i);
				string text = string.Format(CultureInfo.InvariantCulture, "{0}", currentDeviceSamplingRate);
				list.Add(text);
				if (audioDeviceManager.AudioDeviceConfig.SampleRate == currentDeviceSamplingRate)
				{
					item = text;
				}
			}
			isEnabled = true;
		}
		else
		{
			string item3 = "-";
			list.Add(item3);
			item = item3;
			isEnabled = false;
		}
		SamplingRateList.Clear();
		SamplingRateList = list;
		IsEnabledSamplingRatePulldown = isEnabled;
		SamplingRate = item;
	}

	/// <summary>
	/// Switches to the device at the given combo box position. The previous configuration is kept
	/// for rollback. The new one takes the device's type and GUID plus default channels, and DS
	/// devices get the fourth DSBufferSizes entry as their buffer. If applying it fails, an error
	/// is shown, the old configuration is restored and the device list rebuilt. In both cases the
	/// other lists are rebuilt and playback is restarted if it was running.
	/// </summary>
	private void AudioDeviceSelectionChanged(int index)
	{
		if (audioDeviceManager == null || index == -1 || audioDeviceManager.AudioDeviceCount <= index || !audioDeviceManager.AcceptComboBoxIndexChange)
		{
			return;
		}
		audioDeviceManager.ReloadAudioDeviceInfo(index);
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		VEDeviceConfig audioDeviceConfig = audioDeviceManager.AudioDeviceConfig;
		bool isPlaying = VEAudioEngine.IsPlaying();
		// The modified configuration takes effect only when it is written back through the
		// AudioDeviceConfig setter.
		VEDeviceConfig audioDeviceConfig2 = audioDeviceManager.AudioDeviceConfig;
		audioDeviceConfig2.DeviceType = audioDeviceManager.GetAudioDevice(index).DeviceType;
		audioDeviceConfig2.Guid = audioDeviceManager.GetAudioDevice(index).Guid;
		AudioDeviceManager.SetupDefaultChannel(ref audioDeviceConfig2);
		if (audioDeviceConfig2.DeviceType == VEDeviceType.DS)
		{
			audioDeviceConfig2.BufferSample = AudioDeviceManager.DSBufferSizes[3];
		}
		audioDeviceManager.AudioDeviceConfig = audioDeviceConfig2;
		if (!audioDeviceManager.UpdateSamplingRateAndSetDeviceConfig())
		{
			VOCALOID.MessageBoxDeliverer.GeneralError(this, VOCALOID.Properties.Resources.MsgBox_AudioDevice_FailedToSet);
			audioDeviceManager.AudioDeviceConfig = audioDeviceConfig;
			UpdateAudioDeviceComboBox();
		}
		// Reloaded again after the configuration change, so the rebuilt combo boxes read the
		// device's current state.
		audioDeviceManager.ReloadAudioDeviceInfo(index);
		UpdateControlPanelButton();
		UpdateStereoOutComboBox();
		UpdateSamplingRateComboBox();
		UpdateBufferSizeComboBox();
		if (isPlaying)
		{
			VEAudioEngine.PlayStart();
		}
		audioDeviceManager.AcceptComboBoxIndexChange = true;
	}

	/// <summary>
	/// Makes the chosen device channel the left output by swapping channel sources. The chosen
	/// channel gets source 0, and the channel that carried left until now gets whatever source the
	/// chosen channel had. For example, with left on channel 0 and channel 2 holding source X,
	/// choosing 2 gives channel 2 source 0 and channel 0 source X.
	/// </summary>
	private void StereoOutLSelectionChanged(int index)
	{
		if (index < 0 || audioDeviceManager == null || !audioDeviceManager.AcceptComboBoxIndexChange)
		{
			return;
		}
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		bool num = VEAudioEngine.IsPlaying();
		// Finds where in the channel array the current left output sits. If none is found, the old
		// left channel index stays 0.
		int indexWithMasterLR = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithMasterLR(0);
		uint num2 = 0u;
		if (indexWithMasterLR != -1)
		{
			num2 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithMasterLR].ChannelIndex;
		}
		uint num3 = 0u;
		int indexWithChannelIndex = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithChannelIndex((uint)index);
		if (indexWithChannelIndex != -1)
		{
			num3 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex].ChannelSource;
			audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex].ChannelSource = 0u;
		}
		int indexWithChannelIndex2 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithChannelIndex(num2);
		if (indexWithChannelIndex2 != -1)
		{
			audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex2].ChannelSource = num3;
		}
		if (!audioDeviceManager.SetDeviceConfig())
		{
			return;
		}
		UpdateStereoOutComboBox();
		if (num)
		{
			VEAudioEngine.PlayStart();
		}
		audioDeviceManager.AcceptComboBoxIndexChange = true;
	}

	/// <summary>
	/// Mirror of the left-side handler. The chosen channel receives source 1, and the channel that
	/// carried right until now gets the chosen channel's old source.
	/// </summary>
	private void StereoOutRSelectionChanged(int index)
	{
		if (index < 0 || audioDeviceManager == null || !audioDeviceManager.AcceptComboBoxIndexChange)
		{
			return;
		}
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		bool num = VEAudioEngine.IsPlaying();
		uint num2 = 0u;
		int indexWithMasterLR = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithMasterLR(1);
		if (indexWithMasterLR != -1)
		{
			num2 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithMasterLR].ChannelIndex;
		}
		uint num3 = 0u;
		int indexWithChannelIndex = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithChannelIndex((uint)index);
		if (indexWithChannelIndex != -1)
		{
			num3 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex].ChannelSource;
			audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex].ChannelSource = 1u;
		}
		int indexWithChannelIndex2 = audioDeviceManager.AudioDeviceConfig.ChannelInfo.GetIndexWithChannelIndex(num2);
		if (indexWithChannelIndex2 != -1)
		{
			audioDeviceManager.AudioDeviceConfig.ChannelInfo.Channels[indexWithChannelIndex2].ChannelSource = num3;
		}
		if (audioDeviceManager.SetDeviceConfig())
		{
			UpdateStereoOutComboBox();
		}
		if (num)
		{
			VEAudioEngine.PlayStart();
		}
		audioDeviceManager.AcceptComboBoxIndexChange = true;
	}

	/// <summary>
	/// Applies a buffer size by combo box position. The position indexes DSBufferSizes directly,
	/// which matches the list UpdateBufferSizeComboBox builds for DS devices. The method returns
	/// early when the device type is 0.
	/// </summary>
	private void BufferSizeSelectionChanged(int index)
	{
		if (index < 0 || audioDeviceManager == null || !audioDeviceManager.AcceptComboBoxIndexChange)
		{
			return;
		}
		if (audioDeviceManager.AudioDeviceConfig.DeviceType == 0)
		{
			return;
		}
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		bool isPlaying = VEAudioEngine.IsPlaying();
		VEDeviceConfig audioDeviceConfig = audioDeviceManager.AudioDeviceConfig;
		audioDeviceConfig.BufferSample = AudioDeviceManager.DSBufferSizes[index];
		audioDeviceManager.AudioDeviceConfig = audioDeviceConfig;
		if (!audioDeviceManager.SetDeviceConfig())
		{
			return;
		}
		if (isPlaying)
		{
			VEAudioEngine.PlayStart();
		}
		audioDeviceManager.AcceptComboBoxIndexChange = true;
	}

	/// <summary>
	/// Applies the rate at the given position of the device's rate list. The current rate is kept
	/// first. On success, the buffer and channel lists are rebuilt for the new rate. On failure, an
	/// error is shown, the old rate is applied again, and the rate list is rebuilt so the combo box
	/// shows the rate in effect.
	/// </summary>
	private void SamplingRateSelectionChanged(int index)
	{
		if (index < 0 || audioDeviceManager == null || !audioDeviceManager.AcceptComboBoxIndexChange)
		{
			return;
		}
		audioDeviceManager.AcceptComboBoxIndexChange = false;
		uint sampleRate = audioDeviceManager.AudioDeviceConfig.SampleRate;
		bool isPlaying = VEAudioEngine.IsPlaying();
		VEDeviceConfig audioDeviceConfig = audioDeviceManager.AudioDeviceConfig;
		audioDeviceConfig.SampleRate = audioDeviceManager.GetCurrentDeviceSamplingRate(index);
		audioDeviceManager.AudioDeviceConfig = audioDeviceConfig;
		if (audioDeviceManager.SetDeviceConfig())
		{
			UpdateBufferSizeComboBox();
			UpdateStereoOutComboBox();
		}
		else
		{
			VOCALOID.MessageBoxDeliverer.GeneralError(this, VOCALOID.Properties.Resources.MsgBox_AudioDevice_FailedToSet);
			audioDeviceConfig = audioDeviceManager.AudioDeviceConfig;
			audioDeviceConfig.SampleRate = sampleRate;
			audioDeviceManager.AudioDeviceConfig = audioDeviceConfig;
			audioDeviceManager.SetDeviceConfig();
			UpdateSamplingRateComboBox();
		}
		if (isPlaying)
		{
			VEAudioEngine.PlayStart();
		}
		audioDeviceManager.AcceptComboBoxIndexChange = true;
	}

	/// <summary>
	/// Paints a swatch from the stored color index of the given track type. A stored -1 leaves the
	/// swatch unpainted and returns false, and track types other than these three pass index 0 on
	/// unchanged.
	/// </summary>
	private bool UpdateTrackColorBorder(VSMTrackType trackType)
	{
		int num = 0;
		switch (trackType)
		{
		case VSMTrackType.MidiAi:
			num = UserSettings.Instance.VocaloidAiTrackColor;
			break;
		case VSMTrackType.Midi:
			num = UserSettings.Instance.VocaloidTrackColor;
			break;
		case VSMTrackType.Audio:
			num = UserSettings.Instance.AudioTrackColor;
			break;
		}
		if (num == -1)
		{
			return false;
		}
		return UpdateTrackColorBorderByColorIndex(num, trackType);
	}

	/// <summary>
	/// Fills the swatch for the track type with the color from TrackColorTable, then persists the
	/// matching preference. It returns false for index -1 or a failed save. Track types outside the
	/// three cases paint nothing and return true.
	/// </summary>
	private bool UpdateTrackColorBorderByColorIndex(int colorIndex, VSMTrackType trackType)
	{
		if (colorIndex == -1)
		{
			return false;
		}
		Color trackColor = TrackColorTable.GetTrackColor(colorIndex);
		switch (trackType)
		{
		case VSMTrackType.MidiAi:
			xBorderDefaultMidiAiColor.Background = new SolidColorBrush(trackColor);
			if (!UpdateUserSettings(PreferenceItemType.Advanced_VocaloidAiTrackColor))
			{
				return false;
			}
			break;
		case VSMTrackType.Midi:
			xBorderDefaultMidiColor.Background = new SolidColorBrush(trackColor);
			if (!UpdateUserSettings(PreferenceItemType.Advanced_VocaloidTrackColor))
			{
				return false;
			}
			break;
		case VSMTrackType.Audio:
			xBorderDefaultAudioColor.Background = new SolidColorBrush(trackColor);
			if (!UpdateUserSettings(PreferenceItemType.Advanced_AudioTrackColor))
			{
				return false;
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Builds the language list and each language's lyric list from DefaultLyricManager, going
	/// through VSMLanguageID values in declaration order. Each phoneme is wrapped in brackets for
	/// display, so "k a" becomes "[k a]". Entries that fail to load or have a null lyric are
	/// skipped.
	/// </summary>
	private void InitializeDefaultLyric()
	{
		List<DefaultLyricLanguageComboBoxItem> list = new List<DefaultLyricLanguageComboBoxItem>();
		foreach (VSMLanguageID value in Enum.GetValues(typeof(VSMLanguageID)))
		{
			int languageDefaultLyricsListCount = DefaultLyricManager.GetLanguageDefaultLyricsListCount(value);
			switch (value)
			{
			case VSMLanguageID.Japanese:
				list.Add(new DefaultLyricLanguageComboBoxItem
				{
					LangID = value,
					DisplayName = VOCALOID.Properties.Resources.PreferencesDlg_Advanced_DefaultLyricLanguage_Japanese
				});
				for (int j = 0; j < languageDefaultLyricsListCount; j++)
				{
					if (DefaultLyricManager.GetDefaultLyricsByIndex(value, j, out var lyric2, out var phoneme2) && lyric2 != null)
					{
						japaneseDefaultLyrics.Add(new DefaultLyricComboBoxItem
						{
							Lyric = lyric2,
							Phoneme = $"[{phoneme2}]"
						});
					}
				}
				break;
			case VSMLanguageID.English:
				list.Add(new DefaultLyricLanguageComboBoxItem
				{
					LangID = value,
					DisplayName = VOCALOID.Properties.Resources.PreferencesDlg_Advanced_DefaultLyricLanguage_English
				});
				for (int k = 0; k < languageDefaultLyricsListCount; k++)
				{
					if (DefaultLyricManager.GetDefaultLyricsByIndex(value, k, out var lyric, out var phoneme) && lyric != null)
					{
						englishDefaultLyrics.Add(new DefaultLyricComboBoxItem
						{
							Lyric = lyric,
							Phoneme = $"[{phoneme}]"
						});
					}
				}
				break;
			case VSMLanguageID.Korean:
				list.Add(new DefaultLyricLanguageComboBoxItem
				{
					LangID = value,
					DisplayName = VOCALOID.Properties.Resources.PreferencesDlg_Advanced_DefaultLyricLanguage_Korean
				});
				for (int l = 0; l < languageDefaultLyricsListCount; l++)
				{
					if (DefaultLyricManager.GetDefaultLyricsByIndex(value, l, out var lyric3, out var phoneme3) && lyric3 != null)
					{
						koreanDefaultLyrics.Add(new DefaultLyricComboBoxItem
						{
							Lyric = lyric3,
							Phoneme = $"[{phoneme3}]"
						});
					}
				}
				break;
			case VSMLanguageID.Spanish:
				list.Add(new DefaultLyricLanguageComboBoxItem
				{
					LangID = value,
					DisplayName = VOCALOID.Properties.Resources.PreferencesDlg_Advanced_DefaultLyricLanguage_Spanish
				});
				for (int i = 0; i < languageDefaultLyricsListCount; i++)
				{
					if (DefaultLyricManager.GetDefaultLyricsByIndex(value, i, out var lyric4, out var phoneme4) && lyric4 != null)
					{
						spanishDefaultLyrics.Add(new DefaultLyricComboBoxItem
						{
							Lyric = lyric4,
							Phoneme = $"[{phoneme4}]"
						});
					}
				}
				break;
			case VSMLanguageID.Chinese:
				list.Add(new DefaultLyricLanguageComboBoxItem
				{
					LangID = value,
					DisplayName = VOCALOID.Properties.Resources.PreferencesDlg_Advanced_DefaultLyricLanguage_Chinese
				});
				for (int m = 0; m < languageDefaultLyricsListCount; m++)
				{
					if (DefaultLyricManager.GetDefaultLyricsByIndex(value, m, out var lyric5, out var phoneme5) && lyric5 != null)
					{
						chineseDefaultLyrics.Add(new DefaultLyricComboBoxItem
						{
							Lyric = lyric5,
							Phoneme = $"[{phoneme5}]"
						});
					}
				}
				break;
			// Any language value outside the five handled ones ends the method here.
			// DefaultLyricLanguages is then not assigned and no language is selected.
			default:
				return;
			}
		}
		DefaultLyricLanguages = list;
		// The initial language is Japanese when the current culture name equals the name of the
		// Japanese culture kind, and English otherwise. Setting the selection runs the property
		// callback, which fills DefaultLyrics.
		if (CultureInfo.CurrentCulture.Name == EnumExtension.GetItemName(App.CultureKindEnum.Japanese))
		{
			InitializeDefaultLyricLanguage(VSMLanguageID.Japanese);
		}
		else
		{
			InitializeDefaultLyricLanguage(VSMLanguageID.English);
		}
	}

	/// <summary>
	/// Selects the first language entry with the given ID. If none matches, the selection is left
	/// unset.
	/// </summary>
	private void InitializeDefaultLyricLanguage(VSMLanguageID langID)
	{
		foreach (DefaultLyricLanguageComboBoxItem defaultLyricLanguage in DefaultLyricLanguages)
		{
			if (defaultLyricLanguage.LangID == langID)
			{
				SelectedDefaultLyricLanguage = defaultLyricLanguage;
				break;
			}
		}
	}

	private bool UpdateMeasureOffsetText()
	{
		int value = UserSettings.Instance.MeasureOffset;
		return SetMeasureOffsetText(value);
	}

	/// <summary>
	/// Clamps the value to -5000..5000, shows it as invariant-culture text, and saves it. For
	/// example, -6000 is shown as "-5000" and stored as -5000. It returns true when the save ran.
	/// </summary>
	public bool SetMeasureOffsetText(int value)
	{
		if (value < -5000)
		{
			value = -5000;
		}
		if (5000 < value)
		{
			value = 5000;
		}
		string verifierString = value.ToString(CultureInfo.InvariantCulture);
		if (string.IsNullOrEmpty(verifierString))
		{
			verifierString = 0.ToString(CultureInfo.InvariantCulture);
		}
		MeasureOffsetString = verifierString;
		if (!int.TryParse(MeasureOffsetString, out var _))
		{
			return false;
		}
		return UpdateUserSettings(PreferenceItemType.Advanced_MeasureOffset);
	}

	/// <summary>
	/// Offers the five cache sizes in a fixed order and selects the option derived from the user
	/// settings. That option is saved back. Only then is the selection handler allowed to act, so
	/// the initial selection does not trigger a cache resize.
	/// </summary>
	private void InitializeCacheCapacity()
	{
		CacheCapacityList = new Dictionary<CacheCapacityOption, string>
		{
			{
				CacheCapacityOption.SizeNone,
				CacheCapacity.GetDisplayName(CacheCapacityOption.SizeNone)
			},
			{
				CacheCapacityOption.Size1GB,
				CacheCapacity.GetDisplayName(CacheCapacityOption.Size1GB)
			},
			{
				CacheCapacityOption.Size2GB,
				CacheCapacity.GetDisplayName(CacheCapacityOption.Size2GB)
			},
			{
				CacheCapacityOption.Size4GB,
				CacheCapacity.GetDisplayName(CacheCapacityOption.Size4GB)
			},
			{
				CacheCapacityOption.Size8GB,
				CacheCapacity.GetDisplayName(CacheCapacityOption.Size8GB)
			}
		};
		CacheCapacityOption cacheCapacityOption = CacheCapacity.OptionFromUserSettings;
		if (CacheCapacityOption != cacheCapacityOption)
		{
			CacheCapacityOption = cacheCapacityOption;
		}
		UpdateUserSettings(PreferenceItemType.Advanced_CacheCapacity);
		acceptCacheCapacityComboBoxIndexChange = true;
	}

	private void UpdateARAClientEnabledCheckBox()
	{
		IsCheckedARAClientEnabled = UserSettings.Instance.ARAClientEnabled;
	}

	/// <summary>
	/// Builds the reorderable list from the saved order. Saved entries that are not in the visible
	/// set are dropped, and visible entries missing from the saved list are appended in default
	/// order. For example, a saved order of C, a hidden entry, A gives C, A, B, D when the visible
	/// set is A, B, C, D. Contains matches entries by G2PALangParam's equality.
	/// </summary>
	private void InitializeLanguagePriorityList()
	{
		LanguagePriorityList.Clear();
		foreach (G2PALangParam item in UserSettings.Instance.G2PALangPriorityList)
		{
			if (showG2PALangPriorityList.Contains(item))
			{
				LanguagePriorityList.Add(item);
			}
		}
		foreach (G2PALangParam item2 in showG2PALangPriorityList)
		{
			if (!LanguagePriorityList.Contains(item2))
			{
				LanguagePriorityList.Add(item2);
			}
		}
		// The list box is refreshed because the plain List raises no notifications of its own.
		xLanguagegPriorityListBox.Items.Refresh();
	}
}
