using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 変換済み波形構造体
    /// </summary>
    public struct ConvertedWave : IEquatable<ConvertedWave> {
        /// <summary>
        /// ズームインデックスゲッタ
        /// </summary>
        public double ZoomIndex { get; private set; }

        /// <summary>
        /// パート幅ゲッタ
        /// </summary>
        public double PartWidth { get; private set; }

        /// <summary>
        /// ポイントバッファゲッタ
        /// </summary>
        public List<List<Tuple<Point, Point>>> PointBuffer { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConvertedWave(double zoomIndex, double partWidth) {
            // The cached wave is tied to the zoom level and part width it was built for.
            this.ZoomIndex = zoomIndex;
            this.PartWidth = partWidth;
            // Each instance starts with a new, empty buffer, so copies of this struct share one
            // list.
            this.PointBuffer = new List<List<Tuple<Point, Point>>>();
        }
        
        /// <summary>
        /// Equalsメソッドオーバーライド
        /// </summary>
        /// <param name="obj">object型</param>
        /// <returns>bool型</returns>
        public override bool Equals(object obj) {
            // A boxed value of another type fails the cast and is caught below, so it compares
            // unequal instead of throwing.
            try {
                if (obj == null) {
                    return false;
                }
                return Equals((ConvertedWave)obj);
            }
            catch (InvalidCastException) {
                return false;
            }//end try
        }

        /// <summary>
        /// ConvertedWaveが等しいか判定する
        /// </summary>
        /// <param name="other">ConvertedWave型</param>
        /// <returns>bool型</returns>
        public bool Equals(ConvertedWave other) {
            // The buffer is compared by reference, so two waves holding equal but separate point
            // lists are not equal.
            return this.ZoomIndex.Equals(other.ZoomIndex)
                && this.PartWidth.Equals(other.PartWidth)
                && ReferenceEquals(this.PointBuffer, other.PointBuffer);
        }

        /// <summary>
        /// オブジェクトのハッシュ値を返す
        /// </summary>
        public override int GetHashCode() {
            // This hashes the buffer by its reference, which matches the reference comparison in
            // Equals.
            return HashCode.Combine(this.ZoomIndex, this.PartWidth, this.PointBuffer);
        }

        /// <summary>
        /// == オーバーロード
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>true..同じ / false..異なる</returns>
        public static bool operator ==(ConvertedWave left, ConvertedWave right) {
            return left.Equals(right);
        }

        /// <summary>
        /// != オーバーロード
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>true..異なる / false..同じ</returns>
        public static bool operator !=(ConvertedWave left, ConvertedWave right) {
            return !(left == right);
        }
    }
}
