/*
 * Shows the active audio track in the wave editor header: the background uses the track's selected
 * stroke brush and TrackNumber holds its 1-based position in the sequence. It subscribes to the
 * view model's UpdateViewEvent once, on the first Loaded, and redraws when the active track or
 * part changes, the wave editor is shown, the track color or position changes, or a part of the
 * active track is inserted, moved or resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.WaveEditor;

/// <summary>
/// WaveRulerHeaderView.xaml の相互作用ロジック
/// </summary>
public partial class WaveRulerHeaderView : UserControl
{
    public static readonly DependencyProperty TrackNumberProperty =
        DependencyProperty.Register("TrackNumber", typeof(UInt64), typeof(WaveRulerHeaderView));

    public UInt64 TrackNumber
    {
        get { return (UInt64)GetValue(TrackNumberProperty); }
        set { SetValue(TrackNumberProperty, value); }
    }

    public WaveRulerHeaderView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    /// <summary>
    /// Unhooking Loaded keeps a reload from subscribing a second time; the DataContext seen at the
    /// first load is the one subscribed to.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is WaveEditorViewModel vm)
        {
            vm.UpdateViewEvent += UpdateView;
        }

        // ビュー更新イベント登録後はロードイベントを削除する
        Loaded -= OnLoaded;
    }


    #region VSMの更新通知を受けて画面を更新する
    /// <summary>
    /// The switch compares the whole flag value, so only exact single flags redraw and a combined
    /// value falls to default.
    /// </summary>
    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs? observer = null, object? addition = null) //このクラスがsenderとは限らない。
    {
        if (typeFlags == UpdateViewTypeFlag.Null)
        {
            return;
        }
        if (this.DataContext is not WaveEditorViewModel vm)
        {
            return;
        }

        switch (typeFlags)
        {
            case UpdateViewTypeFlag.ActiveTrackChanged:
                DrawTrackCanvas(vm);
                return;
            case UpdateViewTypeFlag.ActivePartChanged:
                DrawTrackCanvas(vm);
                return;
            case UpdateViewTypeFlag.ShowWaveEditor:
                DrawTrackCanvas(vm);
                return;
            case UpdateViewTypeFlag.TrackColorChanged:
                RedrawTrackCanvas();
                return;
            case UpdateViewTypeFlag.TrackPosChanged:
                RedrawTrackCanvas();
                return;
            case UpdateViewTypeFlag.ModelChanged:
                {
                    //1トラックしか使ってないので、対象のトラックがアクティブであるか直ぐに判断できる
                    var activeTrack = WaveEditorViewModel.ActiveTrack as VSM.WIVSMAudioTrack;
                    if (activeTrack is null)
                    {
                        return;
                    }
                    // Objects that aren't audio parts are skipped by the cast below, and parts
                    // whose parent isn't the active track are ignored.
                    if (observer?.ObjectsType == typeof(VSM.WIVSMMidiPart))
                    {
                        foreach (object obj in observer.Objects)
                        {
                            VSM.WIVSMAudioPart? vsmPart = obj as VSM.WIVSMAudioPart;
                            if (vsmPart != null)
                            {
                                //基本、前を見て、まだアクティブになっていないのに、通知される場合は、アクティブ化前の参照なのでスルー
                                if (!activeTrack.Equals(vsmPart.Parent))
                                {
                                    continue;
                                }

                                // The header is redrawn once for each matching part; other notify
                                // types change nothing.
                                switch (observer.NotifyType)
                                {
                                    case VSM.VSMNotifyType.DidInsert: //トラックにインサートされたら描画する
                                        DrawTrackCanvas(vm);
                                        break;
                                    case VSM.VSMNotifyType.DidUpdatePos: //トラック位置を変更したら念の為、描画する
                                    case VSM.VSMNotifyType.DidUpdateDuration:  //トラック長を変更したら念の為、描画する
                                        DrawTrackCanvas(vm);
                                        break;
                                }
                            }
                        }
                    }

                    return;
                }
            default:
                return;
        }
    }

    private void DrawTrackCanvas(WaveEditorViewModel vm)
    {
        VSM.WIVSMAudioTrack? aTrack = WaveEditorViewModel.ActiveTrack as VSM.WIVSMAudioTrack;
        if (aTrack is null)
        {
            return;
        }

        xWaveRulerHeaderView.Background = aTrack.GetSelectedStrokeBrush();

        //コレクションから何面目か検索して、番号を振る
        VSM.WIVSMSequence? seq = WaveEditorViewModel.VSMSequence;
        // Null from the null-conditional when there is no sequence, and then TrackNumber keeps its
        // old value.
        ulong? trackNum = seq?.IndexOf(aTrack);
        if (trackNum is null)
        {
            return;
        }
        // Turns the zero-based index into the shown number: index 0 is shown as 1.
        TrackNumber = (trackNum.Value + 1);
    }


    /// <summary>
    /// Runs the same steps as DrawTrackCanvas without a view model argument and is used for color
    /// and position changes.
    /// </summary>
    private void RedrawTrackCanvas()
    {

        VSM.WIVSMAudioTrack? aTrack = WaveEditorViewModel.ActiveTrack as VSM.WIVSMAudioTrack;
        if (aTrack is null)
        {
            return;
        }

        xWaveRulerHeaderView.Background = aTrack.GetSelectedStrokeBrush();

        //コレクションから何面目か検索して、番号を振る
        VSM.WIVSMSequence? seq = WaveEditorViewModel.VSMSequence;
        ulong? trackNum = seq?.IndexOf(aTrack);
        if (trackNum is null)
        {
            return;
        }
        TrackNumber = (trackNum.Value + 1);
    }
    #endregion
}
