namespace Ralleria.VOCALOID.Design.UI {
    /// <summary>
    /// songPositionUpdateInterval uses 60.0 so the division is floating point: 1 / 60 in integers
    /// would be 0, while this gives about 0.0167 s. BeatBaseWidth = 130 / 4 = 32.5. MeasureCount
    /// 999 is a separate value from Design.Sequence.MaxBarCount, so changing one does not change
    /// the other. LiteSuffix carries its leading space. levelMeterFrameRate 30 is about 33 ms per
    /// frame. performanceUpdateInterval 0.2 s is five updates per second.
    /// </summary>
    public static class General {
        /// <summary>
        /// 下段エリアの高さがこの高さ未満だったら、非表示になる
        /// </summary>
        public static readonly double hideLowerZoneHeight = 0;

        /// <summary>
        /// レベルメーターの描画に用いるフレームレート
        /// </summary>
        public static readonly double levelMeterFrameRate = 30;

        /// <summary>
        /// 下段の編集エリアが表示されているときの下段エリアの最低保証の高さ
        /// </summary>
        public static readonly double minLowerZoneHeight = 331.5;

        /// <summary>
        /// 右端ゾーンの最小幅
        /// </summary>
        public static readonly double rightZoneMinWidth = 0;

        /// <summary>
        /// 右端ゾーンの最大幅
        /// </summary>
        public static readonly double rightZoneMaxWidth = 341;

        /// <summary>
        /// ペンシルツールを長押しでその他の編集アイコンを表示させるまでの時間（秒）
        /// </summary>
        public static readonly int pencilToolGroupLongPressTime = 1;

        /// <summary>
        /// 演奏の UI の更新間隔 (秒)
        /// </summary>
        public static readonly double performanceUpdateInterval = 0.2;

        /// <summary>
        /// 縦横それぞれのスクロール停止判定時間とポジション変更の通知間隔を兼ねる.
        /// </summary>
        public static readonly double songPositionUpdateInterval = 1 / 60.0;

        /// <summary>
        /// コンテキストメニュー文字サイズ
        /// </summary>
        public static readonly double ContextMenuFontSize = 12;

        /// <summary>
        /// ベースの全音符の長さ (高さと幅)
        /// </summary>
        public static readonly double WholeNoteBaseWidth = 130;

        /// <summary>
        /// 鍵盤の高さ
        /// </summary>
        public static readonly double KeyBaseHeight = 6;

        /// <summary>
        /// 小節数
        /// </summary>
        public static readonly int MeasureCount = 999; // 999 小節分の表示

        /// <summary>
        /// これが実際のベースの拍の長さ
        /// </summary>
        public static readonly double BeatBaseWidth = WholeNoteBaseWidth / 4; // WholeNote を４等分した長さ

        /// <summary>
        /// ひとつの小節の拍数
        /// </summary>
        public static readonly int BeatCount = 4;

        /// <summary>
        /// 左メインウィンドウ開いた時の左マージン
        /// </summary>
        public static readonly double WindowPositionMarginLeft = 130;

        /// <summary>
        /// 左メインウィンドウ開いた時の上マージン
        /// </summary>
        public static readonly double WindowPositionMarginTop = 100;

        /// <summary>
        /// ライト版が抽出する文字列
        /// </summary>
        public static readonly string LiteSuffix = " Lite";

    }

    /// <summary>
    /// TotalWidthMarginForOptimizingHorizontalZoom reads Part.frameOuterMargin. Part is a separate
    /// class, initialized on first access, so declaration order between the two classes does not
    /// matter: 1 × 2 = 2. Within this class, MinWidthToDisplayBeatLine must stay below
    /// MinWidthToDisplayMeasureLine (50 / 2 = 25). Horizontal zoom runs 1 to 12 and vertical zoom
    /// 0.4 to 4, both in 0.1 steps. These differ from the ranges in Musical and Wave.
    /// </summary>
    public static class Track {
        /// <summary>
        /// MIDI トラックの初期色
        /// </summary>
        public static readonly int defaultMidiTrackColor = 0;

        /// <summary>
        /// ズームの横方向最大引き値
        /// </summary>
        public static readonly double minHorizontalZoomRange = 1;

        /// <summary>
        /// ズームの横方向最大拡大値
        /// </summary>
        public static readonly double maxHorizontalZoomRange = 12;

        /// <summary>
        /// ズームの縦方向最小引き値
        /// </summary>
        public static readonly double minVerticalZoomRange = 0.4;

        /// <summary>
        /// ズームの縦方向最大拡大値
        /// </summary>
        public static readonly double maxVerticalZoomRange = 4;

        /// <summary>
        /// 横方向ズームのステップ刻み値
        /// </summary>
        public static readonly double horizontalZoomStep = 0.1;

        /// <summary>
        /// 縦方向ズームのステップ刻み値
        /// </summary>
        public static readonly double verticalZoomStep = 0.1;

        /// <summary>
        /// 横方向ズームの横幅補正値
        /// </summary>
        public static readonly double horizontalZoomRate = 1.05;

        /// <summary>
        /// 横方向ズーム時の小節数の最小値制限をフリーにする
        /// </summary>
        public static readonly double MinAllowableHorizontalZoomMinimum = -100;

        /// <summary>
        /// 横方向ズームで常に左右に表示させるオフセットの印
        /// </summary>
        public static readonly double offsetHorizontalZoom = 2;

        /// <summary>
        /// MIDI AI トラックの初期色
        /// </summary>
        public static readonly int defaultMidiAiTrackColor = 3;

        /// <summary>
        /// オーディオトラックの初期色
        /// </summary>
        public static readonly int defaultAudioTrackColor = 1;

        /// <summary>
        /// MIDI AI トラックの初期名
        /// </summary>
        public static readonly string defaultMidiAiTrackName = "VOCALOID:AI";

        /// <summary>
        /// MIDI トラックの初期名
        /// </summary>
        public static readonly string defaultMidiTrackName = "VOCALOID";

        /// <summary>
        /// Audio トラックの初期名
        /// </summary>
        public static readonly string defaultAudioTrackName = "Audio";

        /// <summary>
        /// 小節を縦罫線を表示させる最小幅（m）
        /// </summary>
        public static readonly double MinWidthToDisplayMeasureLine = 50;

        /// <summary>
        /// 拍を表示させる最小幅（b）
        /// </summary>
        public static readonly double MinWidthToDisplayBeatLine = MinWidthToDisplayMeasureLine / 2;

        /// <summary>波形解析の解像度</summary>
        public static readonly int WavePixelResolution = 2;

        /// <summary>Songposition に対する Scrollpart の S 側オフセット</summary>
        public static readonly double ScrollPartLeftMargin = 20;

        /// <summary>プロジェクトのトラック領域全体の横幅（最大ズーム状態 Scroll 部分）を表示枠の大きさ * 2 だけ短くする</summary>
        public static readonly double TotalWidthMarginForOptimizingHorizontalZoom = Part.frameOuterMargin * 2;

    }

    /// <summary>
    /// frameOuterMargin also feeds Track.TotalWidthMarginForOptimizingHorizontalZoom, which is
    /// twice this value.
    /// </summary>
    public static class Part {
        /// <summary>
        /// パート複製を実施するために必要なパートの横幅
        /// </summary>
        public static readonly double minDisplayWidthForDuplicatePart = 240; // パート表示幅がこれ以下のときにパート複製ボタンを表示しない
        /// <summary>
        /// 低段での表示における、パート名のフォントサイズ
        /// </summary>
        public static readonly double partNameFontSizeInLowerZone = 12;
        /// <summary>
        /// ガイドラインの太さ
        /// </summary>
        public static readonly double guideLineWidth = 1;
        /// <summary>
        /// 表示枠の大きさ
        /// </summary>
        public static readonly double frameOuterMargin = 1;
    }

    /// <summary>
    /// Line thresholds halve in a chain: measure 50, beat 25, quantize 12.5. Each derived field
    /// reads the one above it, so the order must stay. Horizontal zoom runs 1 to 7 and vertical
    /// zoom 1 to 6, in 0.1 steps.
    /// </summary>
    public static class Musical {
        /// <summary>
        /// ズームの横方向最大引き値
        /// </summary>
        public static readonly double minHorizontalZoomRange = 1;

        /// <summary>
        /// ズームの横方向最大拡大値
        /// </summary>
        public static readonly double MaxHorizontalZoomRange = 7;

        /// <summary>
        /// ズームの縦方向最小引き値
        /// </summary>
        public static readonly double minVerticalZoomRange = 1;

        /// <summary>
        /// ズームの縦方向最大拡大値
        /// </summary>
        public static readonly double maxVerticalZoomRange = 6;

        /// <summary>
        /// 横方向ズームのステップ刻み値
        /// </summary>
        public static readonly double horizontalZoomStep = 0.1;

        /// <summary>
        /// 縦方向ズームのステップ刻み値
        /// </summary>
        public static readonly double verticalZoomStep = 0.1;

        /// <summary>
        /// 横方向ズームの横幅補正値
        /// </summary>
        public static readonly double horizontalZoomRate = 1.05;

        /// <summary>
        /// 縦方向ズームの横幅補正値
        /// </summary>
        public static readonly double verticalZoomRate = 1.05;

        /// <summary>
        /// ズーム時の小節数の最小値制限をフリーにする
        /// </summary>
        public static readonly double minAllowableHorizontalZoomMinimum = -100;

        /// <summary>
        /// 横方向ズーム時の小節数の最小値制限をフリーにする
        /// </summary>
        public static readonly int MinBarCountInMinHorizontalZoom = 10;

        /// <summary>
        /// ペンシルツールを長押しでその他の編集アイコンを表示させるまでの時間（秒）
        /// </summary>
        public static readonly int pencilToolGroupLongPressTime = 1;


        /// <summary>
        /// 小節を縦罫線を表示させる最小幅（m）
        /// </summary>
        public static readonly double MinWidthToDisplayMeasureLine = 50;

        /// <summary>
        /// 拍を表示させる最小幅（b）
        /// </summary>
        public static readonly double MinWidthToDisplayBeatLine = MinWidthToDisplayMeasureLine / 2;

        /// <summary>
        /// 目盛を表示させる最小幅（q）
        /// </summary>
        public static readonly double MinWidthToDisplayQuantizeLine = MinWidthToDisplayBeatLine / 2;

        public static readonly double RenderedWaveHeight = 400;

        public static readonly double ScrollPartLeftMargin = 30;
    }

    /// <summary>
    /// Horizontal zoom matches Musical: 1 to 7 in 0.1 steps. WavePixelResolution is 1 here but 2 in
    /// Track. The halving chain 50, 25, 12.5 also applies here and depends on declaration order.
    /// </summary>
    public static class Wave {
        /// <summary>
        /// ズームの横方向最大引き値
        /// </summary>
        public static readonly double minHorizontalZoomRange = 1;

        /// <summary>
        /// ズームの横方向最大拡大値
        /// </summary>
        public static readonly double MaxHorizontalZoomRange = 7;

        /// <summary>
        /// 横方向ズームのステップ刻み値
        /// </summary>
        public static readonly double horizontalZoomStep = 0.1;

        /// <summary>
        /// 横方向ズームの横幅補正値
        /// </summary>
        public static readonly double horizontalZoomRate = 1.05;

        /// <summary>
        /// 横方向ズーム時の小節数の最小値制限をフリーにする
        /// </summary>
        public static readonly double minAllowableHorizontalZoomMinimum = -100;

        /// <summary>
        /// ズームの縦方向最小引き値
        /// </summary>
        public static readonly double minVerticalZoomRange = 1;

        /// <summary>
        /// ズームの縦方向最大拡大値
        /// </summary>
        public static readonly double maxVerticalZoomRange = 6;

        /// <summary>
        /// 縦方向ズームのステップ刻み値
        /// </summary>
        public static readonly double verticalZoomStep = 0.1;

        /// <summary>
        /// 縦方向ズームの幅補正値
        /// </summary>
        public static readonly double verticalZoomRate = 1.05;

        /// <summary>
        /// 横方向ズーム時の小節数の最小値制限をフリーにする
        /// </summary>
        public static readonly int MinBarCountInMinHorizontalZoom = 10;

        /// <summary>
        /// 小節を縦罫線を表示させる最小幅（m）
        /// </summary>
        public static readonly double MinWidthToDisplayMeasureLine = 50;

        /// <summary>
        /// 拍を表示させる最小幅（b）
        /// </summary>
        public static readonly double MinWidthToDisplayBeatLine = MinWidthToDisplayMeasureLine / 2;

        /// <summary>
        /// 目盛を表示させる最小幅（q）
        /// </summary>
        public static readonly double MinWidthToDisplayQuantizeLine = MinWidthToDisplayBeatLine / 2;

        /// <summary>波形解析の解像度</summary>
        public static readonly int WavePixelResolution = 1;

        /// <summary>
        /// Zero, while Track uses 20 and Musical uses 30. Each view keeps its own value under the
        /// same name.
        /// </summary>
        public static readonly double ScrollPartLeftMargin = 0;
    }

    /// <summary>
    /// Derived sizes follow textual order: editHandleRadius = 14 / 2 = 7, and amplitudeHeight = 4 +
    /// 7 + 6 = 17. The drawn radius 5 is smaller than editHandleRadius 7. The fine-adjustment ratio
    /// 0.05 is 1/32 of the normal 1.6.
    /// </summary>
    public static class Note {
        /// <summary>
        /// 歌詞表示文字サイズ
        /// </summary>
        public static readonly double lyricFontSize = 12;

        /// <summary>
        /// ツールチップ矩形左上角のポインタ要点からの x 座標のオフセット
        /// </summary>
        public static readonly double toolTipHorizontalOffset = 14;

        /// <summary>
        /// ツールチップ矩形左上角のポインタ要点からの y 座標のオフセット
        /// </summary>
        public static readonly double toolTipVerticalOffset = 14;

        /// <summary>
        /// ツールチップの左マージン
        /// </summary>
        public static readonly double toolTipHorizontalMargin = 12;

        /// <summary>
        /// 調整ハンドルの直径
        /// </summary>
        public static readonly double editHandleDiameter = 14;

        /// <summary>
        /// 調整ハンドルの半径
        /// </summary>
        public static readonly double editHandleRadius = editHandleDiameter / 2;

        /// <summary>
        /// 調整ハンドルの描画上の半径
        /// </summary>
        public static readonly double editHandleDrawRadius = 5;

        /// <summary>
        /// 描画上の調整ハンドルからの左右マージン
        /// </summary>
        public static readonly double editHandleHorizontalMargin = 4;

        /// <summary>
        /// 編集中の突起付き調整ハンドルの当たり判定マージン
        /// </summary>
        public static readonly double editingHandleHitMargin = 50;

        /// <summary>
        /// 低い方の調整ハンドルからのオフセット
        /// </summary>
        public static readonly double editHandleSecondLowVerticalOffset = 20;

        /// <summary>
        /// 音量の取りうる高さ
        /// </summary>
        public static readonly double amplitudeHeight = editHandleHorizontalMargin + editHandleRadius + 6;

        /// <summary>
        /// 候補のピッチ・ピッチモジュレーションとハンドル移動距離の比
        /// </summary>
        public static readonly double nomineeEditHandlePixelPerValue = 1.6;

        /// <summary>
        /// 候補のピッチ・ピッチモジュレーションの微調整スケール時のとハンドル移動距離の比
        /// </summary>
        public static readonly double nomineeEditHandlePixelPerValueForMinorAdjustment = 0.05;

        /// <summary>
        /// 候補のピッチ・ピッチモジュレーションの表示値の係数
        /// </summary>
        public static readonly double nomineeEditHandleDisplayValueCoef = 100;

        /// <summary>
        /// ピッチの最大値
        /// </summary>
        public static readonly double maxPitchHandleValue = 1.0;

        /// <summary>
        /// ビブラートレート最大値
        /// </summary>
        public static readonly double maxVibratoRateHandleValue = 127.0;

        /// <summary>
        /// ビブラートデプス最大値
        /// </summary>
        public static readonly double maxVibratoDepthHandleValue = 127.0;

        /// <summary>
        /// AIビブラートデプス最小値
        /// </summary>
        public static readonly int minAiVibratoDepthHandleValue = 0;

        /// <summary>
        /// AIビブラートデプス最大値
        /// </summary>
        public static readonly int maxAiVibratoDepthHandleValue = 127;

        /// <summary>
        /// Must stay within minAiVibratoDepthHandleValue 0 and maxAiVibratoDepthHandleValue 127. 64
        /// is close to the middle.
        /// </summary>
        public static readonly int defaultAiVibratoDepthHandleValue = 64;

        /// <summary>
        /// AIビブラートのデフォルト値
        /// </summary>
        public static readonly bool defaultAiVibratoEnabled = true;

        /// <summary>
        /// 音量の最大値
        /// </summary>
        public static readonly double maxAmplitudeHandleValue = 1.0;

        /// <summary>
        /// 音素タイミングハンドル行の高さ
        /// </summary>
        public static readonly double phonemeTimingHeight = 20;

        /// <summary>
        /// 音素の間隔
        /// </summary>
        public static readonly int phonemeInterval = 5;

        /// <summary>
        /// 最短の吹き出し長さ
        /// </summary>
        public static readonly double speechBubbleFrameWidthShort = 80.0;

        /// <summary>
        /// 吹き出し長さ：中
        /// </summary>
        public static readonly double speechBubbleFrameWidthMid = 140.0;

        /// <summary>
        /// 吹き出し長さ：長
        /// </summary>
        public static readonly double speechBubbleFrameWidthLong = 160.0;

        /// <summary>
        /// 吹き出し長さ：最長
        /// </summary>
        public static readonly double speechBubbleFrameWidthVeryLong = 180.0;

        ///<summary>
        /// ノート複製を実施するために必要なノートの横幅
        /// </summary>
        public static readonly double minDisplayWidthForDuplicateNote = 240; // ノート表示幅がこれ以下のときにノート複製ボタンを表示しない

        /// <summary>
        /// アタック・リリースエフェクトスライダーのデフォルト値
        /// </summary>
        public static readonly double attackReleaseEffectSliderDefaultValue = 1;

        /// <summary>
        /// アタック・リリースエフェクトスライダーの最小値
        /// </summary>
        public static readonly double attackReleaseEffectSliderMinValue = 0;

        /// <summary>
        /// アタック・リリースエフェクトスライダーの最大値
        /// </summary>
        public static readonly double attackReleaseEffectSliderMaxValue = 2;
    }

    /// <summary>
    /// Distinct from Design.Style; the same simple name in another namespace.
    /// </summary>
    public static class Style {
        /// <summary>
        /// 未保存スタイル名に付加される接尾辞
        /// </summary>
        public static readonly string dirtyStyleNameSuffix = "*";
    }

    public static class ParameterTextBox {
        /// <summary>
        /// エディットボックスの文字サイズ
        /// </summary>
        public static readonly double fontSize = 12;
        /// <summary>
        /// エディットボックスの幅
        /// </summary>
        public static readonly double width = 57;
        /// <summary>
        /// エディットボックスの高さ
        /// </summary>
        public static readonly double height = 17;

        /// <summary>
        /// エディットボックス左辺の、値に対する x オフセット
        /// </summary>
        public static readonly double horizontalOffset = 14;
        /// <summary>
        /// エディットボックス下辺の、値に対する y オフセット
        /// </summary>
        public static readonly double verticalOffset = 7;
    }

    /// <summary>
    /// height copies width (5.0), and centerVerticalOffset copies height (5.0). Both read fields
    /// above them, so reordering would give 0. ControlParamter.breakPointCenterVerticalOffset also
    /// reads height.
    /// </summary>
    public static class BreakPoint {
        /// <summary>
        /// 幅
        /// </summary>
        public static readonly double width = 5.0;
        /// <summary>
        /// 高さ
        /// </summary>
        public static readonly double height = width;

        /// <summary>
        /// ブレークポイント左辺の、値に対する x オフセット
        /// </summary>
        public static readonly double centerHorizontalOffset = 0.5;
        /// <summary>
        /// ブレークポイント下辺の、値に対する y オフセット
        /// </summary>
        public static readonly double centerVerticalOffset = height;

        /// <summary>
        /// 選択状態表現の半径の増加分
        /// </summary>
        public static readonly double selectedAddRadius = 2.0;
    }

    public static class Bar {
        /// <summary>
        /// 幅
        /// </summary>
        public static readonly double width = 10.0;

        /// <summary>
        /// 選択状態表現の長辺と短辺の増加分
        /// </summary>
        public static readonly double selectedAddWidth = 2.0;
    }

    /// <summary>
    /// Class name used as it stands; references must spell it this way.
    /// </summary>
    public static class ControlParamter {
        /// <summary>
        /// Reads BreakPoint.height from another class, so it does not depend on order here: 5.0 /
        /// 4.0 = 1.25.
        /// </summary>
        public static readonly double breakPointCenterVerticalOffset = BreakPoint.height / 4.0;

        /// <summary>最大値を描画する際の値に対する y オフセット</summary>
        public static readonly int maxLineTopOffset = 7;

        /// <summary>最小値を描画する際の値に対する y オフセット</summary>
        public static readonly int minLineBottomOffset = 9;

        /// <summary>
        /// ヘッダ部分の最大・最小値表現の横線の横幅
        /// </summary>
        public static readonly int headerMinMaxLineWidth = 5;

        /// <summary>
        /// ヘッダ部分の最大・最小値表現の横線の高さ
        /// </summary>
        public static readonly int headerMinMaxLineHeight = 1;

        /// <summary>
        /// X-Synthボイスの名前の横オフセット
        /// </summary>
        public static readonly double xSynthVoiceNameMarginX = 2.0;
        /// <summary>
        /// X-Synthボイスの名前の縦オフセット
        /// </summary>
        public static readonly double xSynthVoiceNameMarginY = 2.5;
    }
}
