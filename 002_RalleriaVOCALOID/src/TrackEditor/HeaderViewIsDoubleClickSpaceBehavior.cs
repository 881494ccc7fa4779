/*
 * Appends a MIDI track when the user double-clicks empty space in the track header view, and hands
 * a single click over to drag-wait. Only left-button-down is hooked, and it acts only while
 * _s_Mode is IsDoubleClickSpace. A single click switches the mode to SpaceDragWait, the mode that
 * HeaderViewSpaceDragWaitBehavior's handlers check for. A double-click adds the track inside a
 * SelectionNotifier and a Transaction on the VSM sequence, selects it, reports the selection
 * change, releases capture and returns to Idle.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// ヘッダービューでのダブルクリックで MIDIトラックを追加 するクラス
    /// </summary>
    public class HeaderViewIsDoubleClickSpaceBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewIsDoubleClickSpaceBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// HeaderViewIsDoubleClickSpaceBehaviorのOnDetactingイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        /// <summary>
        /// 左クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.IsDoubleClickSpace)
            {
                return;
            }

            Sequence? sequence = _vm?.Sequence;
            WIVSMSequence? vsmSequence = _vm?.VSMSequence;
            // Both the view model's Sequence and its VSMSequence are needed; if either is missing,
            // the click is dropped and the mode is unchanged.
            if (sequence == null || vsmSequence == null)
            {
                return;
            }

            if (e.ClickCount == 1)
            {
                _s_Mode = BehaviorMode.SpaceDragWait;
            }
            else if (e.ClickCount == 2)
            {
                using (new SelectionNotifier(sequence))
                {
                    using (Transaction transac = new Transaction(vsmSequence))
                    {
                        // MIDIトラックを既存トラックに合わせて追加する
                        VSMTrackType type = VSMTrackType.MidiAi;
                        // The new track copies the type of the last MIDI track. If there is none,
                        // it is MidiAi when at least one AI voice bank is reported and plain Midi
                        // otherwise, which includes a null DatabaseManager because its count is
                        // then taken as 0.
                        if(vsmSequence.LastMidiTrack is WIVSMMidiTrack midiTrack)
                        {
                            type = midiTrack.Type;
                        }
                        else
                        {
                            type = (App.DatabaseManager?.NumAiVoiceBanks ?? 0) > 0 ? VSMTrackType.MidiAi : VSMTrackType.Midi;
                        }

                        (WIVSMTrack? newTrack, AddTrackResult t) = _vm.AddTrack(type, isAddLast: true);
                        // Success is judged by getting a MIDI track back, and the outcome is
                        // recorded in the transaction's Result before the transaction is disposed;
                        // the AddTrackResult is only consulted on failure.
                        if (newTrack is WIVSMMidiTrack newMidiTrack)
                        {
                            transac.Result = true;
                            sequence.SelectTrack(newMidiTrack, true);
                            // 追加したトラックのMIDIレコーディングを無効にする
                            newMidiTrack.IsEnabledMidiRecording = false;
                            // LastSelectedTrackIndex is updated only when IndexOf yields a ulong
                            // for the new track.
                            if (_vm.VSMSequence?.IndexOf(newMidiTrack) is ulong index)
                            {
                                _vm.LastSelectedTrackIndex = index;
                            }
                        }
                        else
                        {
                            transac.Result = false;
                            // Reaching a track limit (a LiteLimit result, or MaxNumTrack as the
                            // sequence's last error) gives a warning; any other failure gives an
                            // error message.
                            if (t != AddTrackResult.LiteLimit && vsmSequence.LastError != VSMResult.MaxNumTrack)
                            {
                                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_MidiTrack_Error);
                            }
                            else
                            {
                                MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                            }
                        }
                    }
                    // This runs after the transaction is disposed but still inside the
                    // SelectionNotifier, on success and failure alike, and is skipped only when
                    // VSMSequence is null.
                    if(_vm.VSMSequence != null)
                    {
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                    }
                    base.AssociatedObject.ReleaseMouseCapture();
                    _s_Mode = BehaviorMode.Idle;
                }
            }
        }
    }
}
