/*
 * Shows a grid of colour swatches. Each swatch is a Border whose DataContext holds an integer
 * colour index. The constructor paints each swatch from TrackColorTable and hooks a click handler
 * to it. Opening the popup outlines the swatch that matches Track.Color. A click reaches through
 * the main window to the track editor's sequence, assigns the colour to all selected tracks in one
 * Transaction, closes the popup and returns focus to the track view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// 音符トラックカラー選択ポップアップ
    /// </summary>
    public partial class TrackColorSelectPopup : Popup
    {
        /// <summary>
        /// Used for the highlight on opening and as a required precondition for a click; the chosen
        /// colour is written to the sequence's selected tracks, not to this track directly.
        /// </summary>
        public WIVSMTrack? Track {  get; set; }

        public TrackColorSelectPopup()
        {
            InitializeComponent();

            // Children that are not Borders, or that have a null DataContext, are skipped. A
            // non-null DataContext is unboxed to int, so it must hold an int.
            foreach (var child in xColorsGrid.Children)
            {
                if (child is not Border border)
                {
                    continue;
                }
                if (border.DataContext is null)
                {
                    continue;
                }
                // 見た目のケバケバしさを解消するため、少し暗めの色を使用する。
                var brush = new SolidColorBrush( TrackColorTable.GetTrackColor((int)border.DataContext));
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }
                border.Background = brush;

                // 通常は Border 要素をクリックしてもポップアップが閉じないように細工してるので
                // Border にクリックされたイベントを検知するのに独自にマウスボタンのイベントを拾う必要がある
                border.MouseLeftButtonDown += OnTrackColorBorderMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// ポップアップが開かれた時
        /// </summary>
        private void OnPopupOpened(object sender, EventArgs e)
        {
            Brush unselectedBorderBrush = (FindResource("BrushFF1A1A1A") as Brush)!;
            Brush selectedBorderBrush = (FindResource("BrushFFFFFFFF") as Brush)!;
            int trackInstanceId = Track?.Color ?? -1;
            foreach (var o in xColorsGrid.Children)
            {
                // 現在トラックカラーリストに設定されている値と同じ色のボーダーであれば色を変える。
                // ものによっては白系の色もあるので、白色枠は目立たなくなってしまう。
                if (o is Border border)
                {
                    // A white outline marks the current colour and a dark outline marks all
                    // others. With no Track the id is -1, so no swatch is outlined unless one
                    // carries -1.
                    border.BorderBrush = (int)border.DataContext == trackInstanceId ? selectedBorderBrush : unselectedBorderBrush;
                }
            }
        }

        // ポップアップのベースになっているボーダーにマウスのクリックイベントがあたったらここで受け止める。
        // z-index で「背面」にあるメインのウィンドウ側に反映させないようにイベントをキャンセルする。
        private void OnBaseBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling past the popup to the main window
            // behind it.
            e.Handled = true;
        }
        private void OnBaseBorderMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// カラーを指定したボーダーが左クリックされた時
        /// </summary>
        private void OnTrackColorBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ポップアップ外の TrackEditor とか見る必要があるのでがんばって探す
            if (Track is null)
            {
                return;
            }
            // Any missing link in this chain returns silently and leaves the popup open.
            if (Application.Current?.MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            if (mainWindow.xTrackEditorDiv?.DataContext is not TrackEditorViewModel trackEditor)
            {
                return;
            }
            if (trackEditor.VSMSequence is not WIVSMSequence sequence)
            {
                return;
            }
            if (sequence.SelectedTracks is not List<WIVSMTrack> selectedTracks)
            {
                return;
            }
            if (sender is not Border border || border.DataContext is not int instanceId)
            {
                return;
            }

            // All colour changes share one Transaction. Tracks that already have the chosen colour
            // are skipped, so only real changes are written.
            using (new Transaction(sequence))
            {
                foreach (var selectedTrack in selectedTracks)
                {
                    int instanceId2 = selectedTrack.Color;
                    if (instanceId2 == instanceId)
                    {
                        continue;
                    }
                    selectedTrack.Color = instanceId;
                }
            }
            // Marking the click handled keeps the swatch's click from bubbling on to the popup's
            // base border and beyond.
            IsOpen = false;
            trackEditor.TrackView?.Focus();
            e.Handled = true;
        }
    }
}
