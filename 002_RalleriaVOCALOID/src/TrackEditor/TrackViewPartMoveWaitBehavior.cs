/*
 * Turns a left press on a part in the track view into a resize, a move or a plain click, depending
 * on where the mouse goes next. All three handlers act only while Mode is PartMoveWait, so after
 * they switch Mode they ignore later events. A move that leaves RectAsobiTrackView over a MIDI or
 * audio lane does one of two things: at a part edge it adds a UINomineePart for every selected
 * part and enters a resize mode; elsewhere it calls BeginMove and enters PartMove. A release
 * before that updates selection and the active part. Losing capture clears nominees and returns to
 * Idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TrackViewPartMoveWaitBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // OnDetaching removes these same three handlers; a fresh delegate for the same
            // instance method compares equal, so the removal matches.
            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // 待機中
            if (Mode != BehaviorMode.PartMoveWait)
            {
                return;
            }

            if (VM?.VSMSequence is not VSM.WIVSMSequence vsmSeq)
            {
                return;
            }

            // If nothing is selected any more there is nothing to drag, so the press is dropped:
            // back to Idle and capture released.
            if (!vsmSeq.HasSelectedPart)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // 離脱がないように
            Rect rect = RectAsobiTrackView;
            // While the pointer stays inside RectAsobiTrackView nothing changes, so a release is
            // still handled as a click.
            if (rect.Contains(args.GetPosition(AssociatedObject)))
            {
                return;
            }

            TrackControlLaneControlBase? targetTrackControl = TargetTrackControl;
            // Both branches need a MIDI or audio lane under the press. Over any other lane type
            // the mode stays PartMoveWait.
            if ((IsEdgeLeft || IsEdgeRight) &&
                (targetTrackControl is MidiTrackControl || targetTrackControl is AudioTrackControl))
            {
                // height is the top of the current track's block: its lane plus the volume and
                // panpot lanes when unfolded and found. For example, lane 60, volume 40 and panpot
                // folded puts the next track's nominees at Y = 100.
                double height = 0;
                foreach (VSM.WIVSMTrack? track in VM.VSMSequence.Tracks)
                {
                    // Draw partNominee
                    SolidColorBrush brush = new(TrackColorTable.GetTrackOverlayColor(track.Color));
                    // Frozen, the brush is read-only and shared by every nominee of this track.
                    if (brush.CanFreeze)
                    {
                        brush.Freeze();
                    }

                    TrackControlBase lane = AssociatedObject.FindTrackControl(track);
                    VolumeLaneControl volumeLane = AssociatedObject.FindVolumeLaneControl(track);
                    PanpotLaneControl panpotLane = AssociatedObject.FindPanpotLaneControl(track);
                    foreach (VSM.WIVSMPart? part in track.Parts)
                    {
                        if (!part.IsSelected)
                        {
                            continue;
                        }
                        ulong dstTrackIndex;
                        // The nominee's track index is the track's position in vsmSeq. A track
                        // that IndexOf cannot place adds no nominees.
                        ulong? maybeTrackIndex = vsmSeq.IndexOf(track);
                        if (!maybeTrackIndex.HasValue)
                        {
                            continue;
                        }

                        dstTrackIndex = maybeTrackIndex.GetValueOrDefault();
                        // Without a track lane there is no nominee height, so the part gets no
                        // nominee; such a track also adds no lane height below.
                        if (lane == null)
                        {
                            continue;
                        }

                        // The live and Original fields start from the same values taken from the
                        // part, so both record its span and track as they were when the drag
                        // began.
                        UINomineePart nominee = new()
                        {
                            Part = part,
                            AbsPosTick = part.AbsBeginTick,
                            OriginalAbsPosTick = part.AbsBeginTick,
                            Y = height,
                            DurationTick = part.DurationTick,
                            OriginalDurationTick = part.DurationTick,
                            TrackIndex = (int)dstTrackIndex,
                            OriginalTrackIndex = (int)dstTrackIndex,
                            NomineeHeight = lane.ActualHeight,
                            Background = brush,
                            WidthPerTick = VM.WidthPerTick
                        };
                        _ = AssociatedObject.xPartNomineeCanvas.Children.Add(nominee);
                    }

                    if (lane != null)
                    {
                        height += lane.ActualHeight;
                    }

                    if (!track.IsFoldedVolumeLane && volumeLane != null)
                    {
                        height += volumeLane.ActualHeight;
                    }

                    if (!track.IsFoldedPanpotLane && panpotLane != null)
                    {
                        height += panpotLane.ActualHeight;
                    }
                }

                AssociatedObject.Cursor = Cursors.SizeWE;
                // Right is tested first, so when both edge flags are set the resize is from the
                // right.
                if (IsEdgeRight)
                {
                    Mode = BehaviorMode.PartResizeRight;
                }
                else if (IsEdgeLeft)
                {
                    Mode = BehaviorMode.PartResizeLeft;
                }
            }
            else if (targetTrackControl is MidiTrackControl || targetTrackControl is AudioTrackControl)
            {
                // パートを移動
                AssociatedObject.BeginMove();
                AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;
                // From here on every handler in this class returns at once until Mode comes back
                // to PartMoveWait.
                Mode = BehaviorMode.PartMove;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // 待機中
            if (Mode != BehaviorMode.PartMoveWait)
            {
                return;
            }

            // A click is only handled when both sequence objects exist and a part was under the
            // press.
            if (VM?.Sequence is not Sequence sequence ||
                sequence.VSMSequence is not VSM.WIVSMSequence vsmSeq ||
                TargetUIPart?.Part == null)
            {
                return;
            }

            using SelectionNotifier notifier = new(sequence);

            // A plain click on an already selected part collapses the selection to that part. It
            // makes that part preferable and active and scrolls the musical editor to its head if
            // it is a MIDI part. A plain click on an unselected part changes nothing here.
            if (!IsPressedCtrlKey)
            {
                if (TargetUIPart.IsSelected)
                {
                    sequence.SelectAllTrackEditorEvents(false);
                    sequence.SetPreferablePart(TargetUIPart.Part);
                    sequence.SelectPart(TargetUIPart.Part, true);
                    VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    sequence.SetActivePartAndTrack(TargetUIPart.Part);

                    if (TargetUIPart.Part is VSM.WIVSMMidiPart activePart)
                    {
                        MusicalEditorViewModel? meVM = MusicalEditorVM;
                        meVM?.ScrollToPart(activePart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                    }
                }
            }
            else if (IsPressedCtrlKey && OrgIsSelected)
            {
                // A Ctrl-click on a part that was selected when pressed (OrgIsSelected) deselects
                // it.
                sequence.SelectPart(TargetUIPart.Part, false);
                VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                // If that left the active part unselected, it is cleared. The foremost part still
                // selected, if any, then becomes active and is scrolled to when it is MIDI.
                WIVSMPart? activePart = sequence.ActivePart;
                if (activePart != null && !activePart.IsSelected)
                {
                    sequence.ActivePart = null;
                }

                if (!sequence.HasActivePart)
                {
                    WIVSMPart? part = vsmSeq.ForemostSelectedPart;
                    if (part != null)
                    {
                        sequence.SetActivePartAndTrack(part);

                        if (part is VSM.WIVSMMidiPart midiPart)
                        {
                            MusicalEditorViewModel? meVM = MusicalEditorVM;
                            meVM?.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
                        }
                    }
                }
            }

            // Both click paths end by giving up capture and going Idle.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // 待機中
            if (Mode != BehaviorMode.PartMoveWait)
            {
                return;
            }

            // Capture lost while waiting leaves the selection as it was; only nominees and the
            // mode are reset.
            AssociatedObject.ClearNominees();
            Mode = BehaviorMode.Idle;
        }
    }
}
