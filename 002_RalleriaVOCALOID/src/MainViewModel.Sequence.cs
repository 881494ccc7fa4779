using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウのビューモデルのうち、シーケンスと再生、ドキュメントに関わるもの。
    /// </summary>
    public partial class MainViewModel
    {

        #region 依存関係プロパティ

        /// <summary>
        /// Every change of SongPosition, from the player, an editor binding or code, refreshes
        /// BeatTime, Tempo and TimeSig. WPF calls back only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            DependencyProperty.Register(nameof(SongPosition), typeof(VSMAbsTick), typeof(MainViewModel),
                new PropertyMetadata(VSMAbsTick.Zero, (d, e) => (d as MainViewModel)?.OnSongPositionChanged((VSMAbsTick)e.NewValue)));

        public static readonly DependencyProperty IsRepeatPlaybackProperty =
            DependencyProperty.Register(nameof(IsRepeatPlayback), typeof(bool), typeof(MainViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty IsRepeatEnabledProperty =
            DependencyProperty.Register(nameof(IsRepeatEnabled), typeof(bool), typeof(MainViewModel), new PropertyMetadata(true));

        public static readonly DependencyProperty AutoScrollModeProperty =
            DependencyProperty.Register(nameof(AutoScrollMode), typeof(AutoScrollMode), typeof(MainViewModel), new PropertyMetadata(AutoScrollMode.On));

        /// <summary>
        /// The default is read from UserSettings once, at type initialization; later changes are
        /// written back through the callback.
        /// </summary>
        public static readonly DependencyProperty StartModeProperty =
            DependencyProperty.Register(nameof(StartMode), typeof(StartModeEnum), typeof(MainViewModel),
                new PropertyMetadata((StartModeEnum)UserSettings.Instance.StartMode, (d, e) => UserSettings.Instance.RegisterStartMode((int)e.NewValue)));

        public static readonly DependencyProperty EditorModeProperty =
            DependencyProperty.Register(nameof(EditorMode), typeof(EditorMode), typeof(MainViewModel));

        public static readonly DependencyProperty SequenceNameProperty =
            DependencyProperty.Register(nameof(SequenceName), typeof(string), typeof(MainViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Default read from UserSettings at type initialization; RegisterViewSettings registers
        /// the current value.
        /// </summary>
        public static readonly DependencyProperty QuantizeProperty =
            DependencyProperty.Register(nameof(Quantize), typeof(QuantizeTypeEnum), typeof(MainViewModel), new PropertyMetadata((QuantizeTypeEnum)UserSettings.Instance.TrackQuantize));

        public static readonly DependencyProperty BeatTimeProperty =
            DependencyProperty.Register(nameof(BeatTime), typeof(VSMBeatTime), typeof(MainViewModel));

        public static readonly DependencyProperty TempoProperty =
            DependencyProperty.Register(nameof(Tempo), typeof(int), typeof(MainViewModel), new PropertyMetadata(0));

        public static readonly DependencyProperty TimeSigProperty =
            DependencyProperty.Register(nameof(TimeSig), typeof(VSMTimeSigEvent), typeof(MainViewModel));

        #endregion

        public MainViewModel()
        {
            EditorMode = new EditorMode();
            EditorMode.RestorePaintToolGroupMode(UserSettings.Instance.TrackPaintToolGroupForeground);
            // Wraps the event so callers keep one delegate while subscribers come and go; with no
            // subscriber it does nothing.
            UpdateViewModel = (kind, addition) => UpdateViewModelEvent?.Invoke(kind, addition);
            // Stored order is kept, so the most recent stays first.
            foreach (var path in UserSettings.Instance.RecentDocuments)
            {
                RecentDocuments.Add(path);
            }
            if (App.AudioPlayer is { } audioPlayer)
            {
                IsRepeatEnabled = audioPlayer.CanEditLoop;
                // The player moves SongPosition while it plays, which refreshes the toolbar
                // readouts.
                audioPlayer.SongPositionProceed += tick => SongPosition = tick;
                audioPlayer.PlaybackStatusChanged += OnPlaybackStatusChanged;
                // 使っていたオーディオデバイスが外れたら知らせる
                audioPlayer.AudioDeviceChanged += () => MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_AudioDevice_DeviceChanged);
                // Changes from the player are applied as Local so they are not sent back to the
                // host. The range is set before the on state.
                audioPlayer.LoopDidChange += (enabled, range) =>
                {
                    SetLoopRange(range, LoopUpdateTypeEnum.Local);
                    SetLoopOn(enabled, LoopUpdateTypeEnum.Local);
                };
                audioPlayer.ARAConnectionDidChange += isConnected => UpdateViewModel(UpdateViewModelKind.ARAConnectionChanged, isConnected);
            }
        }

        /// <summary>
        /// ビューの更新通知 (編集モードの変更など)
        /// </summary>
        public delegate void UpdateViewEventHandler(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);

        public event UpdateViewEventHandler UpdateViewEvent;

        /// <summary>
        /// 各エディタのビューモデルが受け取る変更通知
        /// </summary>
        public event UpdateViewModelCallback UpdateViewModelEvent;

        /// <summary>
        /// 変更通知を各エディタのビューモデルへ送ります。
        /// </summary>
        public UpdateViewModelCallback UpdateViewModel { get; }

        #region プロパティ

        /// <summary>
        /// VST with ARA で動いているか
        /// </summary>
        public static bool IsVSTWithARA => App.AudioPlayer?.ConnectMode == VEConnectMode.VSTWithARA;


        public Document Document => App.Shared?.Document;

        public Sequence Sequence => Document?.Sequence;

        public WIVSMSequence VSMSequence => Sequence?.VSMSequence;

        public WIVSMTrack ActiveTrack => Sequence?.ActiveTrack;

        public WIVSMPart ActivePart => Sequence?.ActivePart;

        public MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        /// <summary>
        /// 最近使ったプロジェクト (新しい順)
        /// </summary>
        public ObservableCollection<string> RecentDocuments { get; } = new ObservableCollection<string>();

        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }

        /// <summary>
        /// 再生位置の小節・拍・クロック
        /// </summary>
        public VSMBeatTime BeatTime
        {
            get => (VSMBeatTime)GetValue(BeatTimeProperty);
            private set => SetValue(BeatTimeProperty, value);
        }

        /// <summary>
        /// 再生位置のテンポ (ツールバーの表示)
        /// </summary>
        public int Tempo
        {
            get => (int)GetValue(TempoProperty);
            private set => SetValue(TempoProperty, value);
        }

        /// <summary>
        /// 再生位置の拍子 (ツールバーの表示)
        /// </summary>
        public VSMTimeSigEvent TimeSig
        {
            get => (VSMTimeSigEvent)GetValue(TimeSigProperty);
            private set => SetValue(TimeSigProperty, value);
        }

        public bool IsRepeatPlayback
        {
            get => (bool)GetValue(IsRepeatPlaybackProperty);
            set => SetValue(IsRepeatPlaybackProperty, value);
        }

        public bool IsRepeatEnabled
        {
            get => (bool)GetValue(IsRepeatEnabledProperty);
            set => SetValue(IsRepeatEnabledProperty, value);
        }

        public AutoScrollMode AutoScrollMode
        {
            get => (AutoScrollMode)GetValue(AutoScrollModeProperty);
            set => SetValue(AutoScrollModeProperty, value);
        }

        public StartModeEnum StartMode
        {
            get => (StartModeEnum)GetValue(StartModeProperty);
            set => SetValue(StartModeProperty, value);
        }

        public EditorMode EditorMode
        {
            get => (EditorMode)GetValue(EditorModeProperty);
            set => SetValue(EditorModeProperty, value);
        }

        /// <summary>
        /// タイトルバーに出すプロジェクト名
        /// </summary>
        public string SequenceName
        {
            get => (string)GetValue(SequenceNameProperty);
            set => SetValue(SequenceNameProperty, value);
        }

        /// <summary>
        /// トラックエディタのクオンタイズ
        /// </summary>
        public QuantizeTypeEnum Quantize
        {
            get => (QuantizeTypeEnum)GetValue(QuantizeProperty);
            set => SetValue(QuantizeProperty, value);
        }

        /// <summary>
        /// 一時的にクオンタイズを外している間、元のクオンタイズ
        /// </summary>
        public QuantizeTypeEnum PrevQuantizeType { get; set; } = QuantizeTypeEnum.Quarter;

        /// <summary>
        /// 一時的にクオンタイズを外しているか
        /// </summary>
        public bool IsTemporaryQuantizeOff { get; set; }

        /// <summary>
        /// 再生中か
        /// </summary>
        public bool IsPlaying => App.AudioPlayer?.IsPlaying ?? false;

        /// <summary>
        /// 録音中か
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// 再生を始めた位置 (停止時にここへ戻す)
        /// </summary>
        public VSMAbsTick PlayStartedPosition { get; set; }

        #endregion

        #region 再生位置・再生

        private void OnSongPositionChanged(VSMAbsTick tick)
        {
            if (VSMSequence is { } vsmSequence)
            {
                BeatTime = vsmSequence.GetBeatTimeFromTick(tick);
                // 0 and the default time signature are shown when nothing lies at or before the
                // position.
                Tempo = GetTempoBeforeEqualPosition(tick)?.Value ?? 0;
                TimeSig = GetTimeSigBeforePosBar(BeatTime.Bar)?.Value ?? default;
            }
        }

        /// <summary>
        /// 再生位置を移動します。停止中はエンジンの位置も合わせます。
        /// </summary>
        public void SetCurrentPosition(VSMAbsTick tick)
        {
            // Negative ticks are clamped; preroll near the start produces them.
            if (tick < VSMAbsTick.Zero)
            {
                tick = VSMAbsTick.Zero;
            }
            SongPosition = tick;
            if (VSMSequence is { } vsmSequence && App.AudioPlayer is { } audioPlayer)
            {
                audioPlayer.SetCurrentPosition(vsmSequence, tick);
                // In plugin mode the host keeps its own transport, so it gets the same position as
                // time.
                if (App.PluginController is { } plugin && audioPlayer.ConnectMode != VEConnectMode.StandAlone)
                {
                    plugin.RequestSetPlaybackPosition(vsmSequence.GetTimeFromTick(tick));
                }
            }
        }

        /// <summary>
        /// 再生を始めます。開始位置はループ先頭か再生位置 (StartMode) です。
        /// </summary>
        public void StartPlay(object parameter)
        {
            if (!(App.AudioPlayer is { } audioPlayer && VSMSequence is { } vsmSequence) || audioPlayer.IsPlaying)
            {
                return;
            }
            ClearTemporarySettings();
            // With BeginLoop and loop on, playback starts at the loop start instead of the current
            // position.
            if (StartMode == StartModeEnum.BeginLoop && vsmSequence.IsLoopOn)
            {
                SetCurrentPosition(new VSMAbsTick(vsmSequence.LoopRange.Begin));
            }
            // Taken before preroll moves the position, so stopping with returnToStart comes back
            // to the intended start, not the preroll point.
            PlayStartedPosition = SongPosition;
            if (audioPlayer.ConnectMode == VEConnectMode.StandAlone)
            {
                // プリロール: 開始位置を含む小節の長さだけ前から再生する (先頭より前には戻らない)
                if (UserSettings.Instance.PrerollPlayEnabled)
                {
                    // Preroll is the length of the bar holding the start. Example with a 1920-tick
                    // bar: start 2400 plays from 480; start 480 in the first bar gives -1440,
                    // clamped to 0.
                    var bar = vsmSequence.GetBeatTimeFromTick(SongPosition).Bar;
                    SetCurrentPosition(SongPosition - (vsmSequence.GetTickFromBar(bar + 1) - vsmSequence.GetTickFromBar(bar)));
                }
                audioPlayer.Play();
            }
            else
            {
                // In plugin mode the host starts playback and no preroll applies.
                App.PluginController?.RequestStartPlayback();
            }
            ResetAutoScrollMode();
        }

        /// <summary>
        /// 再生を止めます。returnToStart が真なら再生を始めた位置に戻します。
        /// </summary>
        public void StopPlay(object parameter, bool returnToStart = false)
        {
            if (App.AudioPlayer is not { } audioPlayer)
            {
                return;
            }
            // 録音中の停止は録音を終える (テイクをパートにしてから止める)
            if (IsRecording)
            {
                // While recording, stop ends the take instead; the player is not stopped here and
                // returnToStart is ignored.
                PostprocessingRealtimeRecording();
                return;
            }
            if (audioPlayer.ConnectMode == VEConnectMode.StandAlone)
            {
                audioPlayer.Stop();
            }
            else
            {
                App.PluginController?.RequestStopPlayback();
            }
            if (returnToStart)
            {
                SetCurrentPosition(PlayStartedPosition);
            }
            ResetAutoScrollMode();
        }

        private void OnPlaybackStatusChanged()
        {
            if (!IsPlaying)
            {
                ResetAutoScrollMode();
            }
            // Makes WPF requery CanExecute so play and stop commands reflect the new state.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// 一時的に止めていた自動スクロールを元に戻します。
        /// </summary>
        public void ResetAutoScrollMode()
        {
            if (AutoScrollMode == AutoScrollMode.TemporaryOff)
            {
                // Only TemporaryOff is reset; any other mode stays as chosen.
                AutoScrollMode = AutoScrollMode.On;
            }
        }

        #endregion

        #region ループ

        /// <summary>
        /// ループ範囲を設定します。SendToHost ならプラグインのホストにも知らせます。
        /// </summary>
        public void SetLoopRange(VSMTickRange range, LoopUpdateTypeEnum updateType = LoopUpdateTypeEnum.SendToHost)
        {
            if (VSMSequence is not { } vsmSequence)
            {
                return;
            }
            // Normalized before it is stored, synced to the player and sent to the host, so all
            // three see the same range.
            range.Normalize();
            vsmSequence.SetLoopRange(range);
            App.AudioPlayer?.SynchronizeLoopStatus();
            // Local updates skip the host, so a change that came from the player is not echoed
            // back.
            if (updateType == LoopUpdateTypeEnum.SendToHost && App.PluginController is { } plugin)
            {
                plugin.RequestSetLoopRange(
                    vsmSequence.GetTimeFromTick(new VSMAbsTick(range.Begin)),
                    vsmSequence.GetTimeFromTick(new VSMAbsTick(range.End)));
            }
            UpdateViewModel(UpdateViewModelKind.RepeatMarkerChanged, null);
        }

        /// <summary>
        /// ループの有無を設定します。
        /// </summary>
        public void SetLoopOn(bool isLoopOn, LoopUpdateTypeEnum updateType = LoopUpdateTypeEnum.SendToHost)
        {
            if (VSMSequence is not { } vsmSequence)
            {
                return;
            }
            vsmSequence.IsLoopOn = isLoopOn;
            // Keeps the bound repeat control in step with the sequence.
            IsRepeatPlayback = isLoopOn;
            App.AudioPlayer?.SynchronizeLoopStatus();
            if (updateType == LoopUpdateTypeEnum.SendToHost)
            {
                App.PluginController?.RequestEnableLoop(isLoopOn);
            }
            UpdateViewModel(UpdateViewModelKind.RepeatMarkerChanged, null);
        }

        #endregion

        #region 編集モード・クオンタイズ

        public void SetArrowMode() => EditorMode.ChangeMode(EditMode.Arrow);

        public void SetPencilMode() => EditorMode.ChangeMode(EditMode.Pencil);

        public void SetLineMode() => EditorMode.ChangeMode(EditMode.Line);

        /// <summary>
        /// 修飾キーで一時的に変えた設定 (鉛筆ツール、クオンタイズ解除) を戻します。
        /// </summary>
        public void ClearTemporarySettings()
        {
            EditorMode?.ClearTemporarySettings();
            ClearTemporaryQuantizeSettings();
        }

        /// <summary>
        /// 一時的に外していたクオンタイズを戻します。
        /// </summary>
        public void ClearTemporaryQuantizeSettings()
        {
            // Restores only while the flag is set, so a quantize the user picked is not
            // overwritten by PrevQuantizeType.
            if (IsTemporaryQuantizeOff)
            {
                Quantize = PrevQuantizeType;
                IsTemporaryQuantizeOff = false;
            }
        }


        /// <summary>
        /// ビューを更新させます (UpdateViewEvent を受けるビューへ)。
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
            => UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);

        #endregion

        #region シーケンスの問い合わせ

        /// <summary>
        /// 指定小節の位置で有効な拍子 (その小節かそれより前の拍子)
        /// </summary>
        public WIVSMTimeSig GetTimeSigBeforePosBar(int bar)
            => VSMSequence?.GetTimeSig(VSMSequence.GetTickFromBar(bar), true, false);

        /// <summary>
        /// 指定位置で有効なテンポ (その位置かそれより前のテンポ)
        /// </summary>
        public WIVSMTempo GetTempoBeforeEqualPosition(VSMAbsTick tick)
            => VSMSequence?.GetTempo(tick, true, false);

        /// <summary>
        /// 範囲 [begin, end) の複製を置くずらし量。範囲の終わりを含む小節の次の小節頭から始まる位置に、
        /// 範囲の先頭の小節内の位置を保って置きます。
        /// </summary>
        public VSMRelTick CalcDuplicateOffset(VSMAbsTick begin, VSMAbsTick end)
        {
            // No sequence, or an empty or reversed range, gives a zero offset.
            if (VSMSequence is not { } vsmSequence || end <= begin)
            {
                return VSMRelTick.Zero;
            }
            var beginBar = vsmSequence.GetBeatTimeFromTick(begin).Bar;
            // end is exclusive, so end - 1 keeps a range that stops on a bar line inside its last
            // bar. Example with 1920-tick bars: [2000, 3840) gives 3840 - 1920 = 1920, so the copy
            // starts at 3920.
            var endBar = vsmSequence.GetBeatTimeFromTick(end - 1).Bar;
            return vsmSequence.GetTickFromBar(endBar + 1) - vsmSequence.GetTickFromBar(beginBar);
        }

        public bool ChangeActivePartAndTrack()
        {
            if (Sequence is not { } sequence || VSMSequence is not { } vsmSequence)
            {
                return false;
            }
            return sequence.ChangeActivePartAndTrack(vsmSequence.SelectedParts);
        }

        public bool ChangeActivePartAndTrack(WIVSMPart part)
            => Sequence?.SetActivePartAndTrack(part) ?? false;

        public void ClearActivePartAndTrack() => Sequence?.ClearActivePartAndTrack();

        /// <summary>
        /// SMF のテンポと拍子で、このシーケンスのテンポと拍子を置き換えます。
        /// </summary>
        public void ImportTempoAndTimeSig(string path)
        {
            if (Sequence is not { } sequence || VSMSequence is not { } vsmSequence)
            {
                return;
            }
            // On a load failure the current sequence is left untouched.
            var (loaded, _) = sequence.LoadMidiFile(path, out var smfSequence, UserSettings.Instance.EncodingOfSmfImport, false);
            if (!loaded || smfSequence == null)
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Open_Sequence_Error);
                return;
            }
            try
            {
                // All removals and inserts happen inside one Transaction; the imported sequence is
                // closed even if replacing throws.
                using (new Transaction(vsmSequence))
                {
                    ReplaceTempoAndTimeSig(vsmSequence, smfSequence);
                }
            }
            finally
            {
                smfSequence.Close();
            }
            // The effect engine's tempo data is rebuilt after the transaction has closed.
            App.EffectEngine?.RecreateTempoInfo(sequence);
            UpdateViewModel(UpdateViewModelKind.ImportedTempoTimeSig, null);
        }

        /// <summary>
        /// source のテンポと拍子で vsmSequence のテンポと拍子を置き換えます (トランザクションの中で呼びます)。
        /// </summary>
        private static void ReplaceTempoAndTimeSig(WIVSMSequence vsmSequence, WIVSMSequence source)
        {
            var importedTempos = source.Tempos;
            // ToList takes the tempos to remove before any is removed, so removal does not alter
            // the sequence being enumerated.
            foreach (var tempo in vsmSequence.Tempos.Where(t => !importedTempos.Any(i => i.RelPosTick == t.RelPosTick)).ToList())
            {
                vsmSequence.RemoveTempo(tempo);
            }
            // Tempos are matched by RelPosTick: a match is updated in place, otherwise one is
            // inserted. Afterwards there is a tempo at each imported position and none elsewhere.
            foreach (var imported in importedTempos)
            {
                if (vsmSequence.Tempos.FirstOrDefault(t => t.RelPosTick == imported.RelPosTick) is { } tempo)
                {
                    tempo.Value = imported.Value;
                }
                else
                {
                    vsmSequence.InsertTempo(imported.RelPosTick, imported.Value);
                }
            }

            var importedTimeSigs = source.TimeSigs;
            // Time signatures follow the same rule, keyed by PosBar.
            foreach (var timeSig in vsmSequence.TimeSigs.Where(t => !importedTimeSigs.Any(i => i.PosBar == t.PosBar)).ToList())
            {
                vsmSequence.RemoveTimeSig(timeSig);
            }
            foreach (var imported in importedTimeSigs)
            {
                if (vsmSequence.TimeSigs.FirstOrDefault(t => t.PosBar == imported.PosBar) is { } timeSig)
                {
                    timeSig.SetTimeSig(imported.Numer, imported.Denom);
                }
                else
                {
                    vsmSequence.InsertTimeSig(imported.PosBar, imported.Value);
                }
            }
        }

        /// <summary>
        /// 新しい VOCALOID パートに使う歌声ライブラリ
        /// </summary>
        public VoiceBank GetDefaultVoiceBank()
            => App.DatabaseManager?.GetVoiceBankByCompID(UserSettings.Instance.DefaultVoiceCompID) ?? App.DatabaseManager?.DefaultVoiceBank;

        /// <summary>
        /// 新しい VOCALOID AI パートに使う歌声ライブラリ
        /// </summary>
        public VoiceBank GetDefaultAiVoiceBank()
            => App.DatabaseManager?.GetVoiceBankByCompID(UserSettings.Instance.DefaultAiVoiceCompID, VDMVoiceBankType.Dnn) ?? App.DatabaseManager?.DefaultAiVoiceBank;

        #endregion

        #region ドキュメント

        /// <summary>
        /// ドキュメントのシーケンスを表示に結び付けます (開いた直後、開き直した後)。
        /// シーケンスが未だ無ければ、指定された場所を開くか白紙で作ります。
        /// </summary>
        public void Refresh()
        {
            if (Document is not { } document)
            {
                return;
            }
            document.Open();
            if (Sequence is not { } sequence)
            {
                return;
            }
            // Handlers are assigned, not added, so a later Refresh replaces them.
            sequence.ActiveTrackDidChangeHandler = (seq, track, oldTrack) => UpdateViewModel(UpdateViewModelKind.ActiveTrackChanged, track);
            sequence.ActivePartDidChangeHandler = (seq, part, oldPart) => UpdateViewModel(UpdateViewModelKind.ActivePartChanged, part);
            sequence.SelectionStateDidChangeHandler = seq =>
            {
                UpdateViewModel(UpdateViewModelKind.SelectionStateChanged, null);
                // 部品の選択が変わったときは、部品の選択の変化としても知らせる
                if (seq.SelectionState?.HasPart == true)
                {
                    UpdateViewModel(UpdateViewModelKind.PartSelectionChanged, null);
                }
            };

            EditorMode.Initialize();
            IsTemporaryQuantizeOff = false;
            IsRepeatPlayback = VSMSequence?.IsLoopOn ?? false;
            // 再生位置は先頭から。プラグインではホストの再生位置は動かさない (ホストからの通知で追従する)
            SongPosition = VSMAbsTick.Zero;
            // Only a standalone player is moved; the host's position is left alone.
            if (App.AudioPlayer is { ConnectMode: VEConnectMode.StandAlone } audioPlayer && VSMSequence is { } vsmSequence)
            {
                audioPlayer.SetCurrentPosition(vsmSequence, VSMAbsTick.Zero);
            }
            // The explicit OnSongPositionChanged call below is needed because assigning Zero when
            // SongPosition is already Zero raises no change callback.
            PlayStartedPosition = VSMAbsTick.Zero;
            // ツールバーの位置・テンポ・拍子の表示を、このシーケンスとその編集に合わせる
            OnSongPositionChanged(SongPosition);
            if (sequence.UpdateObserver is { } observer)
            {
                // Any notified edit refreshes the toolbar readouts at the current position.
                observer.Notified += e => OnSongPositionChanged(SongPosition);
            }

            UpdateViewModel(UpdateViewModelKind.UpdateObserverChanged, null);
            UpdateViewModel(UpdateViewModelKind.RendererObserverChanged, null);
            UpdateViewModel(UpdateViewModelKind.SequenceChanged, null);
            UpdateViewModel(UpdateViewModelKind.SetupAfterSequenceChange, null);

            // プラグインのドキュメントは一時的なバックアップなので、最近使ったプロジェクトに加えない
            if (document.DocumentUri is { } uri && App.PluginController == null)
            {
                AddRecentDocument(uri.LocalPath);
            }
            UpdateSequenceName();
        }

        /// <summary>
        /// 開いているシーケンスを閉じます。
        /// </summary>
        public void Close()
        {
            // Playback stops before editors hear that the sequence is closing.
            if (App.AudioPlayer is { IsPlaying: true })
            {
                StopPlay(null);
            }
            UpdateViewModel(UpdateViewModelKind.ClosingSequence, null);
            Document?.CloseSequence();
        }

        /// <summary>
        /// 変更のあるシーケンスを閉じる前に保存するか尋ねます。続けてよければ true です
        /// (保存しない、保存できた)。取り消し、保存の失敗では false です。
        /// </summary>
        public bool ConfirmSaveBeforeClose()
        {
            // A clean sequence, or no document, closes without asking.
            if (VSMSequence is not { IsDirty: true } || Document is not { } document)
            {
                return true;
            }
            switch (MessageBoxDeliverer.GeneralYesNoCancelQuestion(document.SaveConfirmationMessage))
            {
                case MessageBoxResult.No:
                    return true;
                case MessageBoxResult.Cancel:
                // Closing the question box without a choice counts as cancel.
                case MessageBoxResult.None:
                    return false;
                default:
                    // Yes continues only if the save succeeds.
                    return Save();
            }
        }

        /// <summary>
        /// 上書き保存します。保存先が無いとき (新規、移行元から開いたもの) は名前を付けて保存します。
        /// </summary>
        public bool Save()
        {
            if (Document is not { } document || Sequence is not { } sequence)
            {
                return false;
            }
            // With no saved location, or when the sequence demands confirmation, saving goes
            // through the dialog.
            if (document.DocumentUri is not { } uri || sequence.ForcedOverwriteConfirmationWhenSaving)
            {
                return SaveAs();
            }
            return SaveTo(uri.LocalPath);
        }

        /// <summary>
        /// 保存先を尋ねて保存します。取り消されたら false です。
        /// </summary>
        public bool SaveAs()
        {
            if (Document is not { } document || Sequence is null)
            {
                return false;
            }
            var initialDirectory = document.LastDirectoryUri?.LocalPath;
            var dialog = new SaveFileDialog
            {
                Filter = Resources.FileDlg_VPR_Filter,
                FileName = document.Name,
                InitialDirectory = Directory.Exists(initialDirectory) ? initialDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            if (dialog.ShowDialog(MainWindow) != true)
            {
                return false;
            }
            // Checked before anything is written; an invalid path is reported and nothing is
            // saved.
            var pathError = CheckFullPath(dialog.FileName);
            if (pathError != PathError.Valid)
            {
                MessageBoxDeliverer.GeneralError(CheckFullPathErrorMessage(pathError));
                return false;
            }
            // The chosen folder is remembered before saving, so it sticks even if the save fails.
            document.AssignLastDirectoryPath(dialog.FileName);
            return SaveTo(dialog.FileName);
        }

        private bool SaveTo(string path)
        {
            var document = Document;
            if (!document.Save(Document.GetDirectoryName(path), Document.GetFileNameWithoutExtension(path)))
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Save_Sequence_Error);
                return false;
            }
            // Autosave and the recent list change only after a successful save.
            Sequence?.RestartAutoSave();
            AddRecentDocument(path);
            return true;
        }

        /// <summary>
        /// タイトルバーのプロジェクト名を今のドキュメントに合わせます。
        /// </summary>
        public void UpdateSequenceName()
        {
            SequenceName = Document?.Name ?? string.Empty;
        }

        /// <summary>
        /// 最近使ったプロジェクトの先頭に加え、設定に保存します。
        /// </summary>
        public void AddRecentDocument(string path)
        {
            // Removing first keeps each path once. Example: with a maximum of 10 and the path at
            // index 5, it moves to 0 and the count stays 10.
            RecentDocuments.Remove(path);
            RecentDocuments.Insert(0, path);
            // Trims the oldest entries from the end.
            while (RecentDocuments.Count > Design.Sequence.maxRecentFiles)
            {
                RecentDocuments.RemoveAt(RecentDocuments.Count - 1);
            }
            UserSettings.Instance.RegisterRecentDocuments(RecentDocuments);
        }


        #endregion

        /// <summary>
        /// エディタのビューモデルが共有の依存関係プロパティ (AddOwner したもの) を持つとき、
        /// その値をこのビューモデルの値に結び付けます。
        /// </summary>
        public void BindSharedProperties(DependencyObject editorViewModel)
        {
            // The two-way properties flow both ways; IsRepeatEnabled and EditorMode flow only to
            // the editor.
            foreach (var (property, path, mode) in new (DependencyProperty, string, BindingMode)[]
            {
                (SongPositionProperty, nameof(SongPosition), BindingMode.TwoWay),
                (IsRepeatPlaybackProperty, nameof(IsRepeatPlayback), BindingMode.TwoWay),
                (IsRepeatEnabledProperty, nameof(IsRepeatEnabled), BindingMode.OneWay),
                (AutoScrollModeProperty, nameof(AutoScrollMode), BindingMode.TwoWay),
                (StartModeProperty, nameof(StartMode), BindingMode.TwoWay),
                (EditorModeProperty, nameof(EditorMode), BindingMode.OneWay),
            })
            {
                // FromProperty is null when the editor type does not carry this property, so only
                // properties it added as owner are bound.
                if (DependencyPropertyDescriptor.FromProperty(property, editorViewModel.GetType()) is null)
                {
                    continue;
                }
                BindingOperations.SetBinding(editorViewModel, property, new Binding(path) { Source = this, Mode = mode });
            }
        }
    }
}
