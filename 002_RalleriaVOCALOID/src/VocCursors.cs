using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 編集ツールのマウスカーソルです。専用のカーソル画像は無いため、形の近い標準カーソルを使います。
    /// </summary>
    public static class VocCursors
    {
        /// <summary>鉛筆ツール（ノート・パラメータの書き込み）</summary>
        public static Cursor Pencil => Cursors.Pen;

        /// <summary>直線ツール</summary>
        public static Cursor LinePencil => Cursors.Pen;

        /// <summary>フリーハンドの直線ツール</summary>
        public static Cursor FreeLinePencil => Cursors.Pen;

        /// <summary>消しゴムツール</summary>
        public static Cursor Eraser => Cursors.Cross;

        /// <summary>はさみツール（分割）</summary>
        public static Cursor Scissors => Cursors.IBeam;

        /// <summary>Alt を押しながらのドラッグ（複製）</summary>
        public static Cursor Duplicate => Cursors.UpArrow;

        /// <summary>タイムストレッチ（伸縮）</summary>
        public static Cursor TimeStretch => Cursors.SizeWE;
    }
}
