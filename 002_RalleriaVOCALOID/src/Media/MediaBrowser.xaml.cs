/*
 * Implements a media browser that filters a clip library by search text and tag selections, lists
 * the matching clips and can preview or paste them. MediaInfo wraps a Clip for display.
 * MediaBrowser turns the tag combo boxes and list boxes into MediaTagSet filters, runs
 * MediaViewModel.SearchWithSelectedTags, and copies the visible tags and sorted clips back into
 * the view model (_vm). Selecting a clip can play a wave file from an "audio" folder next to the
 * clip's file as a guide sound on a background task. The view model's UpdateViewEvent drives
 * reloads and the rebuilding of the combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;
using FlatComboBoxN = Ralleria.VOCALOID.FlatComboBox;
using ListBoxN = System.Windows.Controls.ListBox;
using PushToggleButtonN = Ralleria.VOCALOID.PushToggleButton;
using MouseChasableSliderN = Ralleria.VOCALOID.MouseChasableSlider;

namespace Ralleria.VOCALOID.Media;

/// <summary>
/// Read-only wrapper around a Clip for the media list; every property tolerates a null Clip and
/// then falls back to an empty string, Key.None, 0 or null.
/// </summary>
public class MediaInfo
{
    public static readonly string TypeStrVocaloid = "VOCALOID";

    public static readonly string TypeStrVocaloidAi = "VOCALOIDAi";

    public static readonly string TypeStrWav = "WAV";

    public Clip Clip { get; private set; }

    public string Name => Clip?.Name ?? string.Empty;

    public Key PartKey => Clip?.PartKey ?? Key.None;

    public int PartTempo => Clip?.PartTempo ?? 0;

    public string Type
    {
        get
        {
            if (Clip == null)
            {
                return null;
            }
            // Only the three part types shown get a type string; any other part type gives null,
            // which makes IsValid return false.
            return Clip.PartType switch
            {
                VMMPartType.Midi => TypeStrVocaloid,
                VMMPartType.MidiAi => TypeStrVocaloidAi,
                VMMPartType.Audio => TypeStrWav,
                _ => null,
            };
        }
    }

    public string Vendor => Clip?.VendorName ?? string.Empty;

    public Filter Filter => Clip?.Filter;

    public MediaInfo(Clip clip)
    {
        Clip = clip;
    }

    /// <summary>
    /// A MediaInfo counts as valid only when the clip has a non-empty name and a part type mapped
    /// by Type, so a null Clip is always invalid.
    /// </summary>
    public bool IsValid()
    {
        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }
        if (string.IsNullOrEmpty(Type))
        {
            return false;
        }
        return true;
    }
}

public partial class MediaBrowser : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Index 0 of both tag combo boxes is the default entry, which ReloadMediaBrowser turns into an
    /// empty filter set for that tag type.
    /// </summary>
    private const int MediaTagComboBoxDefaultIndex = 0;

    /// <summary>
    /// Index 1 is used only by the vendor combo box, whose second entry is the "unset" item added
    /// in UpdateVendorTagComboBox.
    /// </summary>
    private const int MediaTagComboBoxUnsetIndex = 1;

    /// <summary>
    /// Expression-bodied property: each read builds a new dictionary, so callers who look up many
    /// keys should keep the result rather than read it again for each lookup.
    /// </summary>
    public static ReadOnlyDictionary<Key, string> PartKeyDictionary => new ReadOnlyDictionary<Key, string>(new Dictionary<Key, string>
    {
        { Key.None, string.Empty },
        { Key.MajorCFlat, $"C{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorC, $"C" },
        { Key.MajorCSharp, $"C{VocaloidConstants.SHARP_SYMBOL}" },
        { Key.MajorDFlat, $"D{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorD, $"D" },
        { Key.MajorEFlat, $"E{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorE, $"E" },
        { Key.MajorF, $"F" },
        { Key.MajorFSharp, $"F{VocaloidConstants.SHARP_SYMBOL}" },
        { Key.MajorGFlat, $"G{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorG, $"G" },
        { Key.MajorAFlat, $"A{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorA, $"A" },
        { Key.MajorBFlat, $"B{VocaloidConstants.FLAT_SYMBOL}" },
        { Key.MajorB, $"B" },
        { Key.MinorC, $"Cm" },
        { Key.MinorCSharp, $"C{VocaloidConstants.SHARP_SYMBOL}m" },
        { Key.MinorD, $"Dm" },
        { Key.MinorDSharp, $"D{VocaloidConstants.SHARP_SYMBOL}m" },
        { Key.MinorEFlat, $"E{VocaloidConstants.FLAT_SYMBOL}m" },
        { Key.MinorE, $"Em" },
        { Key.MinorF, $"Fm" },
        { Key.MinorFSharp, $"F{VocaloidConstants.SHARP_SYMBOL}m" },
        { Key.MinorG, $"Gm" },
        { Key.MinorGSharp, $"G{VocaloidConstants.SHARP_SYMBOL}m" },
        { Key.MinorAFlat, $"A{VocaloidConstants.FLAT_SYMBOL}m" },
        { Key.MinorA, $"Am" },
        { Key.MinorASharp, $"A{VocaloidConstants.SHARP_SYMBOL}m" },
        { Key.MinorBFlat, $"B{VocaloidConstants.FLAT_SYMBOL}m" },
        { Key.MinorB, $"Bm" }
    });

    /// <summary>
    /// Also rebuilt on every read. Each key is paired with an integer, and enharmonic spellings
    /// share a value, e.g. MajorGFlat and MajorFSharp both map to 8, and MinorAFlat and MinorGSharp
    /// both map to 1.
    /// </summary>
    public static ReadOnlyCollection<KeyValuePair<Key, int>> PopupParameterList => new List<KeyValuePair<Key, int>>
    {
        new KeyValuePair<Key, int>(Key.None, 0),
        new KeyValuePair<Key, int>(Key.MajorB, 1),
        new KeyValuePair<Key, int>(Key.MajorBFlat, 12),
        new KeyValuePair<Key, int>(Key.MajorA, 11),
        new KeyValuePair<Key, int>(Key.MajorAFlat, 10),
        new KeyValuePair<Key, int>(Key.MajorG, 9),
        new KeyValuePair<Key, int>(Key.MajorGFlat, 8),
        new KeyValuePair<Key, int>(Key.MajorFSharp, 8),
        new KeyValuePair<Key, int>(Key.MajorF, 7),
        new KeyValuePair<Key, int>(Key.MajorE, 6),
        new KeyValuePair<Key, int>(Key.MajorEFlat, 5),
        new KeyValuePair<Key, int>(Key.MajorD, 4),
        new KeyValuePair<Key, int>(Key.MajorDFlat, 3),
        new KeyValuePair<Key, int>(Key.MajorCSharp, 3),
        new KeyValuePair<Key, int>(Key.MajorC, 2),
        new KeyValuePair<Key, int>(Key.MajorCFlat, 1),
        new KeyValuePair<Key, int>(Key.MinorB, 4),
        new KeyValuePair<Key, int>(Key.MinorBFlat, 3),
        new KeyValuePair<Key, int>(Key.MinorASharp, 3),
        new KeyValuePair<Key, int>(Key.MinorA, 2),
        new KeyValuePair<Key, int>(Key.MinorAFlat, 1),
        new KeyValuePair<Key, int>(Key.MinorGSharp, 1),
        new KeyValuePair<Key, int>(Key.MinorG, 12),
        new KeyValuePair<Key, int>(Key.MinorFSharp, 11),
        new KeyValuePair<Key, int>(Key.MinorF, 10),
        new KeyValuePair<Key, int>(Key.MinorE, 9),
        new KeyValuePair<Key, int>(Key.MinorEFlat, 8),
        new KeyValuePair<Key, int>(Key.MinorDSharp, 8),
        new KeyValuePair<Key, int>(Key.MinorD, 7),
        new KeyValuePair<Key, int>(Key.MinorCSharp, 6),
        new KeyValuePair<Key, int>(Key.MinorC, 5)
    }.AsReadOnly();

    /// <summary>
    /// Toggle state for the language tag list's sort order: true means descending.
    /// ReloadMediaBrowser reads it so the chosen order survives each reload.
    /// </summary>
    private bool isCheckedLanguage;

    private bool isCheckedType;

    private bool isCheckedGenre;

    public MediaBrowser()
    {
        InitializeComponent();
        // Lets the control take keyboard focus when clicked (see OnMediaBrowserMouseDown).
        this.Focusable = true;
        this.MouseDown += OnMediaBrowserMouseDown;
        _vm.UpdateViewEvent += UpdateView;
        // The slider starts at the stored preview volume. The tooltip shows a tenth of the slider
        // value, e.g. 60 shows "6.0 dB".
        xMediaPreviewVolumeSlider.Value = UserSettings.Instance.MediaPreviewVolume;
        xMediaPreviewVolumeSlider.ToolTip = $"{xMediaPreviewVolumeSlider.Value / 10.0:0.0} dB";
        xVendorTagComboBox.SelectedIndex = MediaTagComboBoxDefaultIndex;
    }

    private void OnMediaBrowserMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The click is marked handled only when focus actually moved here, so a failed Focus lets
        // the event keep routing.
        if (this.Focus())
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// List-box tag types with their toggle checked sort descending. Every other type gives false
    /// and so sorts ascending.
    /// </summary>
    private bool TagTypeToIsChecked(TagType tagType) => tagType switch
    {
        TagType.kLanguage => isCheckedLanguage,
        TagType.kType => isCheckedType,
        TagType.kGenre => isCheckedGenre,
        _ => false,
    };

    /// <summary>
    /// Only the singer-group and vendor tags have combo boxes; the rest give null and callers skip
    /// them.
    /// </summary>
    private FlatComboBoxN TagTypeToComboBox(TagType tagType) => tagType switch
    {
        TagType.kSingerGroup => xSingerGroupsTagComboBox,
        TagType.kVendor => xVendorTagComboBox,
        _ => null,
    };

    private ListBoxN TagTypeToListBox(TagType tagType) => tagType switch
    {
        TagType.kLanguage => LanguageTagListBox,
        TagType.kType => TypeTagListBox,
        TagType.kGenre => GenreTagListBox,
        _ => null,
    };

    private void OnTextChangedSearchTextBox(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        ReloadMediaBrowser();
    }

    private void OnSelectionChangedTagListBox(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ReloadMediaBrowser();
    }

    private void OnSelectionChangedTagComboBox(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ReloadMediaBrowser();
    }

    /// <summary>
    /// Rebuilds the whole view from the current filters: it collects one tag set per tag type,
    /// searches, refills the tag lists and the media list, then reselects clip when one is given.
    /// </summary>
    private void ReloadMediaBrowser(UserClip clip = null)
    {
        List<MediaTagSet> req = new List<MediaTagSet>();
        foreach (TagType tagType in MediaTag.AllTagTypes)
        {
            // Combo-box tag types hold one value at most, while list-box types can contribute
            // several selected values.
            if(MediaTag.ComboBoxTagTypes.Contains(tagType))
            {
                FlatComboBoxN comboBox = TagTypeToComboBox(tagType);
                if (comboBox == null)
                {
                    continue;
                }
                // Default entry or no selection means no filter for this type, sent as an empty
                // set rather than left out.
                if (comboBox.SelectedIndex == MediaTagComboBoxDefaultIndex || comboBox.SelectedItem == null)
                {
                    req.Add(new MediaTagSet(tagType, new HashSet<string>()));
                }
                else if (tagType == TagType.kVendor && comboBox.SelectedIndex == MediaTagComboBoxUnsetIndex)
                {
                    List<string> selectedList = new List<string> { MediaTag.TAG_UNSET_STRING };
                    req.Add(new MediaTagSet(tagType, new HashSet<string>(selectedList)));
                }
                else
                {
                    List<string> selectedList = new List<string> { comboBox.SelectedItem.ToString() ?? string.Empty };
                    req.Add(new MediaTagSet(tagType, new HashSet<string>(selectedList)));
                }
            } else
            {
                ListBoxN listBox = TagTypeToListBox(tagType);
                if (listBox == null)
                {
                    continue;
                }
                // Empty strings are dropped so a blank list entry never becomes a filter value.
                var selectedItems = listBox.SelectedItems.Cast<string>().Where(x => !string.IsNullOrEmpty(x));
                req.Add(new MediaTagSet(tagType, new HashSet<string>(selectedItems)));
            }
        }
        // The search text may be null if the text box is not yet created; the null-conditional
        // passes null on.
        MediaViewModel.SearchResult res = MediaViewModel.SearchWithSelectedTags(req, this.SearchTextBox?.Text);
        // sort tag lists
        foreach (TagType tagType in MediaTag.AllTagTypes)
        {
            if (MediaTag.ListBoxTagTypes.Contains(tagType))
            {
                // VisibleTags is indexed by the enum's integer value, so its order must follow
                // TagType's numbering.
                List<string> resultList = new List<string>(res.VisibleTags[(int)tagType].Items);
                // The sort order follows the toggle flag, e.g. a checked genre toggle gives Desc
                // for kGenre.
                MediaViewModel.SortOrder sortOrder = (MediaViewModel.SortOrder)(TagTypeToIsChecked(tagType) ? MediaViewModel.SortOrder.Desc : MediaViewModel.SortOrder.Asc);
                List<string> tagList = _vm.TagTypeToTagList(tagType);
                // The view-model list is cleared and refilled in place rather than replaced, so
                // every holder of that list reference sees the new contents.
                tagList.Clear();
                tagList.AddRange(resultList);
                // Sorting through SortTagListByCheckedEvent also refreshes the list box, so it
                // shows the new items in order.
                this.SortTagListByCheckedEvent(tagType, sortOrder);
            } else
            {
                List<string> resultList = new List<string>(res.VisibleTags[(int)tagType].Items);
                // Combo-box tag types have no sort toggle and are always ordered
                // case-insensitively by ordinal comparison.
                resultList.Sort(StringComparer.OrdinalIgnoreCase);
                List<string> tagList = _vm.TagTypeToTagList(tagType);
                tagList.Clear();
                tagList.AddRange(resultList);
            }
        }
        // sort media list
        MediaViewModel.SortMediaListWithRule(res.VisibleMediaList, _vm.Rule);
        _vm.MediaList.Clear();
        _vm.MediaList.AddRange(res.VisibleMediaList);
        // The list view is refreshed before reselecting, so SelectMedia works on the new contents.
        this.MediaListControl.RefreshMediaListView();
        if(clip != null)
        {
            this.MediaListControl.SelectMedia(clip);
        }
    }

    /// <summary>
    /// Each checked/unchecked handler first stores the toggle state for later reloads, then
    /// re-sorts only that tag list without running a new search.
    /// </summary>
    private void OnCheckedLanguageTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedLanguage = true;
        SortTagListByCheckedEvent(TagType.kLanguage, MediaViewModel.SortOrder.Desc);
    }

    private void OnCheckedTypeTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedType = true;
        SortTagListByCheckedEvent(TagType.kType, MediaViewModel.SortOrder.Desc);
    }

    private void OnCheckedGenreTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedGenre = true;
        SortTagListByCheckedEvent(TagType.kGenre, MediaViewModel.SortOrder.Desc);
    }

    private void OnUnCheckedLanguageTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedLanguage = false;
        SortTagListByCheckedEvent(TagType.kLanguage, MediaViewModel.SortOrder.Asc);
    }

    private void OnUnCheckedTypeTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedType = false;
        SortTagListByCheckedEvent(TagType.kType, MediaViewModel.SortOrder.Asc);
    }

    private void OnUnCheckedGenreTagToggleButton(object sender, System.Windows.RoutedEventArgs e)
    {
        isCheckedGenre = false;
        SortTagListByCheckedEvent(TagType.kGenre, MediaViewModel.SortOrder.Asc);
    }

    private void OnMediaListDoubleClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // Any running guide-sound preview is stopped before the clip is pasted.
        AudioPlayer.StopGuideSound(128u);
        var selectedItem = (sender as MediaListControl)?.xMediaListView?.SelectedItem as MediaInfo;
        var clip = selectedItem?.Clip;
        if (clip == null)
        {
            return;
        }
        // clip is not loaded
        if (clip.MidiPart == null && clip.AudioPart == null)
        {
            clip.ReadPart();
        }
        MediaViewModel.PasteClipToTrack(clip);
    }

    private void OnMediaListSelect(object sender, System.Windows.RoutedEventArgs e)
    {
        Preview(sender);
    }

    /// <summary>
    /// Public entry point that previews whatever is currently selected in the media list control.
    /// </summary>
    public void SelectedClipPreview()
    {
        Preview(MediaListControl);
    }

    /// <summary>
    /// Plays a preview of the selected clip when the preview button is checked. An empty selection
    /// stops the guide sound even when the button is unchecked.
    /// </summary>
    private void Preview(object sender)
    {
        var selectedItem = (sender as MediaListControl)?.xMediaListView?.SelectedItem as MediaInfo;
        var clip = selectedItem?.Clip;
        if (clip == null)
        {
            AudioPlayer.StopGuideSound(128u);
            return;
        }
        if (_vm.IsCheckedPreviewButton)
        {
            string clipPath = clip.ClipPath;
            if (string.IsNullOrEmpty(clipPath))
            {
                return;
            }
            // The preview audio is looked for in an "audio" subfolder of the folder holding the
            // clip file, e.g. a clip at X/song.clip uses X/audio.
            string directoryName = System.IO.Path.GetDirectoryName(clipPath);
            if (directoryName == null)
            {
                return;
            }
            string audioFolderPath = System.IO.Path.Combine(directoryName, "audio");
            if (string.IsNullOrEmpty(audioFolderPath))
            {
                return;
            }
            if (System.IO.Directory.Exists(audioFolderPath))
            {
                // Reads a wave file, converts it to float stereo and hands it to the audio engine.
                // It runs on a worker task so file reading and conversion stay off the UI thread.
                Action<string> playback = delegate (string path)
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    // Read the audio data with WaveFile directly instead of AudioPlayer.PlayGuideSound.
                    var waveFile = new WaveFile();
                    int ret = (int)waveFile.ReadWave(path);
                    // A non-zero result from ReadWave means the read failed, and nothing is
                    // played.
                    if (ret != 0)
                    {
                        return;
                    }
                    long numSamples = waveFile.NumSamples;
                    if (numSamples <= 0)
                    {
                        return;
                    }
                    int channelCount = waveFile.ChannelCount;
                    float[] pLeft = new float[numSamples];
                    float[] pRight = new float[numSamples];
                    for (int i = 0; i < numSamples; i++)
                    {
                        pLeft[i] = AudioMath.ShortToFloat(waveFile.SampleAtIndex(i, 0));
                        // Channel 0 fills the left buffer; a mono file repeats its left samples on
                        // the right so both outputs carry sound.
                        pRight[i] = channelCount >= 2 ? AudioMath.ShortToFloat(waveFile.SampleAtIndex(i, 1)) : pLeft[i]; // copy L to R if the audio is mono
                    }
                    // Unmanaged buffers of numSamples floats each are allocated for the engine,
                    // e.g. 44100 samples take 176400 bytes per channel.
                    nint pLeftBuff = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * pLeft.Length);
                    Marshal.Copy(pLeft, 0, pLeftBuff, pLeft.Length);
                    nint pRightBuff = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * pRight.Length);
                    Marshal.Copy(pRight, 0, pRightBuff, pRight.Length);
                    // The previous guide sound is stopped right before the new one is set, so the
                    // two previews never overlap.
                    AudioPlayer.StopGuideSound(128u);
                    VEAudioEngine.SetGuideSound(128u, 0.001, (nuint)numSamples,
                        pLeftBuff, pRightBuff);
                    // The unmanaged buffers are freed right after SetGuideSound returns.
                    Marshal.FreeCoTaskMem(pLeftBuff);
                    Marshal.FreeCoTaskMem(pRightBuff);
                    return;
                };
                // A file named MediaViewModel.PreviewFileName is preferred; without it the first
                // .wav in the folder is used.
                string previewPath = System.IO.Path.Combine(audioFolderPath, MediaViewModel.PreviewFileName);
                if (System.IO.File.Exists(previewPath))
                {
                    Task.Factory.StartNew(delegate
                    {
                        playback(previewPath);
                    });
                }
                else
                {
                    // Directory.GetFiles does not promise any order, so which file counts as the
                    // first one depends on the file system.
                    string[] files = System.IO.Directory.GetFiles(audioFolderPath, "*.wav");
                    if (files != null && files.Length != 0)
                    {
                        string path = files[0];
                        if (string.IsNullOrEmpty(path))
                        {
                            return;
                        }
                        if (App.AudioPlayer == null)
                        {
                            return;
                        }
                        Task.Factory.StartNew(delegate
                        {
                            playback(path);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starting a drag stops any preview so it does not keep playing while the clip is dragged.
    /// </summary>
    private void OnMediaListDragWillBegin(object sender, System.Windows.RoutedEventArgs e)
    {
        AudioPlayer.StopGuideSound(128u);
    }

    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
    {
        // Null is a no-op flag and returns before the switch.
        if (typeFlags == UpdateViewTypeFlag.Null)
        {
            return;
        }
        switch(typeFlags)
        {
            // Setting the preview flag to false and then true makes it pass through a change even
            // when it was already true; the insert key selection and the name sort button are
            // reset too.
            case UpdateViewTypeFlag.SequenceChanged:
                _vm.IsCheckedPreviewButton = false;
                _vm.IsCheckedPreviewButton = true;
                _vm.MediaInsertKeySelectedIndex = 0;
                this.MediaListHeader.SetMediaSortButtonCheckedStatus(MediaListHeader.ButtonType.NAME, false);
                break;
            case UpdateViewTypeFlag.InitializeMediaView:
                // The addition argument, when it is a UserClip, is selected once the list is
                // rebuilt. The combo boxes are rebuilt after the reload has refreshed the tag
                // lists.
                ReloadMediaBrowser(addition as UserClip);
                UpdateSingerGroupsTagComboBox();
                UpdateVendorTagComboBox();
                break;
            case UpdateViewTypeFlag.MediaList:
                this.MediaListControl.RefreshMediaListView();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds the singer-group combo box with the default entry at index 0 followed by the view
    /// model's tags, and always resets it to the default entry.
    /// </summary>
    private void UpdateSingerGroupsTagComboBox()
    {
        xSingerGroupsTagComboBox.Items.Clear();
        xSingerGroupsTagComboBox.Items.Add(Properties.Resources.MediaTag_ComboBox_DefaultString);
        foreach (string tag in _vm.SingerGroupsTagList)
        {
            xSingerGroupsTagComboBox.Items.Add(tag);
        }
        xSingerGroupsTagComboBox.SelectedIndex = MediaTagComboBoxDefaultIndex;
    }

    /// <summary>
    /// Unlike the singer-group box, the vendor box keeps its selection across a rebuild when that
    /// value still exists.
    /// </summary>
    private void UpdateVendorTagComboBox()
    {
        // Keep Last Selected Item
        object lastSelectedItem = xVendorTagComboBox.SelectedItem;

        // re-build combobox item
        xVendorTagComboBox.Items.Clear();
        xVendorTagComboBox.Items.Add(Properties.Resources.MediaTag_ComboBox_DefaultString);
        xVendorTagComboBox.Items.Add(Properties.Resources.MediaTag_ComboBox_Unset);
        // Empty vendor tags are skipped because index 1 already stands for clips without a vendor.
        foreach (string tag in _vm.VendorTagList)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                xVendorTagComboBox.Items.Add(tag);
            }
        }

        // Restore Last Selected Item
        if (lastSelectedItem != null && xVendorTagComboBox.Items.Contains(lastSelectedItem))
        {
            xVendorTagComboBox.SelectedItem = lastSelectedItem;
        }
        else
        {
            xVendorTagComboBox.SelectedIndex = MediaTagComboBoxDefaultIndex;
        }
    }

    /// <summary>
    /// Sorts the view model's tag list, then refreshes the matching list box so it redraws in the
    /// new order. Combo-box types only get the sort.
    /// </summary>
    private void SortTagListByCheckedEvent(TagType tagType, MediaViewModel.SortOrder sortOrder)
    {
        _vm.SortTagList(tagType, sortOrder);
        if (MediaTag.ListBoxTagTypes.Contains(tagType))
        {
            var listBox = TagTypeToListBox(tagType);
            listBox?.Items.Refresh();
        }
    }

    /// <summary>
    /// Clears the search text and sets every combo box back to its default entry and every list box
    /// to no selection.
    /// </summary>
    private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        SearchTextBox.Text = string.Empty;
        foreach (TagType tagType in MediaTag.AllTagTypes)
        {
            if (MediaTag.ComboBoxTagTypes.Contains(tagType))
            {
                var comboBox = TagTypeToComboBox(tagType);
                if(comboBox != null)
                {
                    comboBox.SelectedIndex = MediaTagComboBoxDefaultIndex;
                }
            }
            else
            {
                var listBox = TagTypeToListBox(tagType);
                listBox?.UnselectAll();
            }
        }
    }

    private void OnMediaPreviewVolumeValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
        // Without an audio player the volume is not applied, and the tooltip keeps its old text.
        if (App.AudioPlayer == null)
        {
            return;
        }
        // The slider value is truncated to int, e.g. 57.8 becomes 57, while the tooltip shows "5.8
        // dB" from the untruncated value.
        AudioPlayer.MediaPreviewVolume = (int)e.NewValue;
        xMediaPreviewVolumeSlider.ToolTip = $"{e.NewValue / 10.0:0.0} dB";
    }

    /// <summary>
    /// Ctrl plus a left click on the volume slider sets it to 0. This runs in the tunnelling
    /// preview phase, so handling it here keeps the slider itself from acting on that click.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e == null)
        {
            return;
        }
        System.Windows.Point pt = e.GetPosition(this);
        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
        {
            // The slider's bounds are converted into this control's coordinates so they can be
            // tested against the click point from GetPosition(this).
            System.Windows.Rect areaRect = new System.Windows.Rect(xMediaPreviewVolumeSlider.TranslatePoint(new System.Windows.Point(0.0, 0.0), this), new System.Windows.Size(xMediaPreviewVolumeSlider.ActualWidth, xMediaPreviewVolumeSlider.ActualHeight));
            if (areaRect.Contains(pt))
            {
                e.Handled = true;
                // The value is set only when it is not already 0, so no needless change event is
                // raised.
                if (xMediaPreviewVolumeSlider.Value != 0.0)
                {
                    xMediaPreviewVolumeSlider.Value = 0.0;
                }
            }
        }
    }
}
