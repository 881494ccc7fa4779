/*
 * Keeps the singer editor's lists of languages and voice banks, filtered and sorted, in step with
 * the first selected MIDI part. Track and sequence context comes through static accessors that
 * walk from the application's main window to its MainViewModel, and any missing link yields null.
 * ReloadLanguageAndVoiceBank fills the full voice bank lists from App.DatabaseManager, and
 * ReloadVoiceBankListWithFilter then narrows the list that matches the selected track's type into
 * VoiceBankList. Changes reported by MainViewModel and by the sequence's update observer are
 * passed on through UpdateViewEvent, for the view to refresh itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Media.Media3D;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.SingerEditor;

public class SingerViewModel : DependencyObject
{
    public event UpdateViewCallback? UpdateViewEvent;

    /// <summary>
    /// Null when there is no running application or the main window is not a MainWindow, so every
    /// accessor below can return null.
    /// </summary>
    private static MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;

    private static MainViewModel? MainVM => MainWindow?.DataContext as MainViewModel;

    public static Sequence? Sequence => MainVM?.Sequence;

    public static WIVSMSequence? VSMSequence => MainVM?.VSMSequence;

    public static WIVSMMidiPart? FirstSelectedMidiPart => VSMSequence?.FirstSelectedMidiPart;

    public static WIVSMMidiTrack? MidiTrackOfFirstSelectedPart => FirstSelectedMidiPart?.Parent;

    /// <summary>
    /// 言語候補(VDMに登録されている全ての言語情報)のリスト。
    /// </summary>
    public List<string> LanguageTagList
    {
        get { return (List<string>)GetValue(LanguageTagListProperty); }
        private set { SetValue(LanguageTagListProperty, value); }
    }

    /// <summary>
    /// The default list in the metadata is the value the property returns until it is first set.
    /// </summary>
    public static readonly DependencyProperty LanguageTagListProperty = DependencyProperty.Register(
        "LanguageTagList", typeof(List<string>), typeof(SingerViewModel),
        new PropertyMetadata(new List<string>()));

    /// <summary>
    /// Shared by SortVoiceListReverse and ReloadVoiceBankListWithFilter, so a direction flipped
    /// once also orders every later filtered list. Its Direction starts as Asc, the enum's default
    /// value.
    /// </summary>
    private readonly VoiceBankNameSorter voiceBankSorter = new VoiceBankNameSorter();

    /// <summary>
    /// AI歌唱ボイスのリスト。
    /// </summary>
    private readonly List<VoiceBank> AllAiVoiceBanks = new List<VoiceBank>();

    /// <summary>
    /// 歌唱ボイスのリスト。
    /// </summary>
    private readonly List<VoiceBank> AllVoiceBanks = new List<VoiceBank>();

    /// <summary>
    /// 絞り込み済みのボイスバンクのリスト。
    /// </summary>
    public List<VoiceBank> VoiceBankList { get; private set; } = new List<VoiceBank>();

    public SingerViewModel()
	{

    }

    /// <summary>
    /// Only after this call do selection, sequence and observer changes from MainViewModel reach
    /// UpdateViewModelChanged. A null argument is ignored.
    /// </summary>
    public void ConnectUpdateViewModel(MainViewModel mainvm)
    {
        // nullチェック
        if (mainvm == null) return;

        // 受け取ったのち 受け取った先でイベントを発火
        mainvm.UpdateViewModelEvent += UpdateViewModelChanged;
    }

    /// <summary>
    /// ボイスバンク一覧をVoiceBank.Nameでソート、逆順にする。
    /// </summary>
    public void SortVoiceListReverse()
	{
        // Flips the stored direction, so calling this twice restores ascending order.
        this.voiceBankSorter.Direction = voiceBankSorter.Direction == VoiceBankNameSorter.SortDirection.Asc ? VoiceBankNameSorter.SortDirection.Desc : VoiceBankNameSorter.SortDirection.Asc;

        // The full lists are re-sorted too. A later reload refills them in ascending order
        // whatever the direction.
        this.AllAiVoiceBanks.Sort(voiceBankSorter);
        this.AllVoiceBanks.Sort(voiceBankSorter);
        this.VoiceBankList.Sort(voiceBankSorter);
    }

    /// <summary>
    /// Hands back copies, so callers can filter or sort them without touching the cached lists.
    /// Track types other than Midi and MidiAi get an empty list.
    /// </summary>
    public List<VoiceBank> GetActiveVoiceBanks(VSMTrackType trackType)
    {
        if (trackType == VSMTrackType.Midi)
        {
            return new List<VoiceBank>(this.AllVoiceBanks);
        }
        else if (trackType == VSMTrackType.MidiAi)
        {
            return new List<VoiceBank>(this.AllAiVoiceBanks);
        }
        return new List<VoiceBank>();
    }

    /// <summary>
    /// MainViewModelにてUpdateModelVewModelを発火したときの処理。
    /// </summary>
    private void UpdateViewModelChanged(UpdateViewModelKind kind, object? addition = null)
    {
        switch (kind) {
            case UpdateViewModelKind.UpdateObserverChanged:
                // Subscribes to the observer of the sequence that is current at this moment, so
                // model changes are forwarded as ModelChanged.
                var updateObserver = App.Shared?.Document?.Sequence?.UpdateObserver;
                if (updateObserver == null) break;
                updateObserver.Notified += OnUpdateObserverNotified;
                break;

            case UpdateViewModelKind.SequenceChanged:
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged, null, null);
                break;

            case UpdateViewModelKind.SelectionStateChanged:
                // The singer list follows the first selected part.
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SelectionSetClearPerDivision, null, null);
                break;
        }
        return;
    }
    /// <summary>
    /// VSM側からオブジェクトが更新されたときに呼ばれる処理。
    /// </summary>
    private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
    {
        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, args, null);
        return;
    }

    public void ReloadLanguageAndVoiceBank()
    {
        // Empties the current list in place. When no part is selected, the property keeps this
        // empty list instead of receiving a new one.
        this.LanguageTagList.Clear();

        var track = MidiTrackOfFirstSelectedPart;
        if (track != null)
        {
            this.LanguageTagList = GetLanguageTagList(track);
        }

        // Both voice bank lists are reloaded whether or not a track is selected.
        this.AllAiVoiceBanks.Clear();
        this.AllAiVoiceBanks.AddRange(GetAllVoiceBanks(VDMVoiceBankType.Dnn));

        this.AllVoiceBanks.Clear();
        this.AllVoiceBanks.AddRange(GetAllVoiceBanks(VDMVoiceBankType.Dse));
    }

    /// <summary>
    /// Lets other code raise UpdateViewEvent with its own sender and flags.
    /// </summary>
    public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
    {
        UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
    }

    /// <summary>
    /// 言語一覧を作成する
    /// </summary>
    private static List<string> GetLanguageTagList(WIVSMMidiTrack track)
    {
        var languageTagList = new List<string>();
        // A missing database gives an empty list, which leaves the language choices empty.
        if (App.DatabaseManager == null || track == null)
        {
            return languageTagList;
        }

        switch (track.Type)
        {
            case VSMTrackType.Midi:
                // Normal MIDI tracks list the languages of the Dse banks, counted by
                // NumVoiceBanks.
                for (var index = 0ul; index < App.DatabaseManager.NumVoiceBanks; index++)
                {
                    var voiceBank =
                        App.DatabaseManager.GetVoiceBankByIndex(index, VDMVoiceBankType.Dse);
                    if (voiceBank == null)
                    {
                        continue;
                    }
                    var language = voiceBank.NativeLangID;
                    // Skips a language already present, so each language appears once however many
                    // banks share it.
                    if (LanguageManager.Contains(languageTagList, language))
                    {
                        continue;
                    }
                    var language2 = LanguageManager.GetLanguageString(language);
                    // Languages with no display string are left out of the list.
                    if (!string.IsNullOrEmpty(language2))
                    {
                        languageTagList.Add(language2);
                    }
                }
                break;
            case VSMTrackType.MidiAi:
                // データベースから使用可能なボイスバンクを対象とする
                for (var index = 0ul; index < App.DatabaseManager.NumAiVoiceBanks; index++)
                {
                    var voiceBank =
                        App.DatabaseManager.GetVoiceBankByIndex(index, VDMVoiceBankType.Dnn);
                    if (voiceBank == null)
                    {
                        continue;
                    }
                    // AI tracks leave out banks that cannot be used in a sequence, so those banks
                    // add no languages.
                    if (voiceBank.IsAvailableInSequence == false)
                    {
                        continue;
                    }
                    var language = voiceBank.NativeLangID;
                    if (LanguageManager.Contains(languageTagList, language))
                    {
                        continue;
                    }
                    var language2 = LanguageManager.GetLanguageString(language);
                    if (!string.IsNullOrEmpty(language2))
                    {
                        languageTagList.Add(language2);
                    }
                }
                break;
        }

        // An ordinal, case-insensitive sort gives a stable order whatever the current culture.
        languageTagList.Sort(StringComparer.OrdinalIgnoreCase);
        return languageTagList;
    }

    private static List<VoiceBank> GetAllVoiceBanks(VDMVoiceBankType type)
    {
        var databaseManager = App.DatabaseManager;
        if (databaseManager == null)
        {
            return new List<VoiceBank>();
        }

        var voiceBankList = new List<VoiceBank>();
        switch (type)
        {
            case VDMVoiceBankType.Dse:
                // The bank count differs by type: NumVoiceBanks for Dse and NumAiVoiceBanks for
                // Dnn.
                for (var index = 0ul; index < databaseManager.NumVoiceBanks; index++)
                {
                    var voiceBank = databaseManager.GetVoiceBankByIndex(index, type);
                    if (voiceBank == null)
                    {
                        // Unlike the language scan, a missing bank at any index drops the whole
                        // result and returns an empty list.
                        return new List<VoiceBank>();
                    }
                    voiceBankList.Add(voiceBank);
                }
                break;
            case VDMVoiceBankType.Dnn:
                for (var index = 0ul; index < databaseManager.NumAiVoiceBanks; index++)
                {
                    var voiceBank = databaseManager.GetVoiceBankByIndex(index, type);
                    if (voiceBank == null)
                    {
                        return new List<VoiceBank>();
                    }
                    // シーケンスで使用できるボイスバンクのみ対象とする
                    if (voiceBank.IsAvailableInSequence == false)
                    {
                        continue;
                    }
                    voiceBankList.Add(voiceBank);
                }
                break;
        }
        // Always ascending by name here. The sorter's direction is applied only by
        // SortVoiceListReverse and the filtered reload.
        voiceBankList.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        return voiceBankList;
    }

    public void ReloadVoiceBankListWithFilter(string searchWord, List<string>? languages)
    {
        var currentTrack = MidiTrackOfFirstSelectedPart;
        // With no selected part there is nothing to filter against, so the visible list is
        // emptied.
        if (currentTrack == null)
        {
            this.VoiceBankList.Clear();
            return;
        }

        // 検索欄のキーワードをスペースで分割
        string[]? keyWords = null;
        if (!string.IsNullOrEmpty(searchWord))
        {
            // Lowercases with the invariant culture and turns the full-width space into an
            // ordinary one, so both kinds of space separate keywords. Example: "Alto  v2" becomes
            // ["alto", "", "v2"]. The empty entry matches every name, because Contains("") is
            // true.
            keyWords = searchWord
                .ToLower(System.Globalization.CultureInfo.InvariantCulture)
                .Replace("　", " ", StringComparison.InvariantCulture)
                .Trim()
                .Split(' ');
        }

        var filteredVoiceBankList = new List<VoiceBank>();
        var activeVoiceBankList = GetActiveVoiceBanks(currentTrack.Type);
        if (activeVoiceBankList != null)
        {
            foreach (var voiceBank in activeVoiceBankList)
            {
                var isMatched = true;

                // Whitespace-only input trims to "" and splits to [""], so the keyword test is
                // skipped. A bank with an empty name also skips it and stays in the list.
                if(isMatched && keyWords != null && !string.IsNullOrEmpty(voiceBank.Name) && keyWords.Length >= 1 && !string.IsNullOrEmpty(keyWords[0]))
                {
                    foreach (var keyWord in keyWords)
                    {
                        // Every keyword has to occur in the lowercased name. This is an AND match,
                        // and the first miss rejects the bank.
                        if (string.IsNullOrEmpty(voiceBank.Name) ||
                            !voiceBank.Name
                                .ToLower(System.Globalization.CultureInfo.InvariantCulture)
                                .Contains(keyWord, StringComparison.InvariantCulture))
                        {
                            isMatched = false;
                            break;
                        }
                    }
                }

                // A null or empty language list applies no language filter. Otherwise the bank's
                // native language has to match at least one entry.
                if (isMatched && languages != null && languages.Count > 0)
                {
                    isMatched = false;
                    foreach (var language in languages)
                    {
                        if (LanguageManager.Compare(language, voiceBank.NativeLangID))
                        {
                            isMatched = true;
                            break;
                        }
                    }
                }

                if (isMatched)
                {
                    filteredVoiceBankList.Add(voiceBank);
                }
            }
            
        }
        // Uses the shared sorter, so the filtered list follows the direction last chosen by
        // SortVoiceListReverse.
        filteredVoiceBankList.Sort(voiceBankSorter);

        // Replaces the list instead of changing it, so a reference held elsewhere still points to
        // the old contents.
        this.VoiceBankList = filteredVoiceBankList;
    }

    class VoiceBankNameSorter : IComparer<VoiceBank>
    {
        public enum SortDirection { Asc, Desc }

        public SortDirection Direction { get; set; }

        /// <summary>
        /// A null x ranks first even when y is also null. Desc negates every result, for example
        /// Asc puts "alto" before "Bass" (negative), while Desc gives a positive result and
        /// reverses them.
        /// </summary>
        public int Compare(VoiceBank? x, VoiceBank? y)
        {
            var result = (x, y) switch
            {
                (null, _) => -1,
                (_, null) => 1,
                _ => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase)
            };
            return Direction == SortDirection.Asc ? result : result * -1;
        }
    }
}
