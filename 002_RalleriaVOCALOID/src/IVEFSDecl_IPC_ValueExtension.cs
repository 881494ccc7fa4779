/*
 * Static extension helpers for the VOCALOID layer: WPF color, brush and time formatting, binary
 * searches over sorted lists, and tick conversion between a 480-tick and a 15360-tick resolution.
 * They also compare style parameters and audio placements with sequence objects. Each tick class
 * works out the same ratio of 32 from both resolution properties. The style checks rely on
 * WEffectControllerExtension: IsEqualParameterValue calls PrepareForUse before converting a float
 * effect value, and IsEditableParameter reads the static table of editable indexes, which is built
 * once per effect guid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace Ralleria.VOCALOID {
    #region Global 
    public static class ColorExtension {
        /// <summary>
        /// Lightens R, G and B by the same fraction of full scale and keeps A. addValue is added on
        /// a 0–1 scale, clamped to 0–1, scaled back and truncated. R = 100 with addValue 0.5 gives
        /// 100/255 + 0.5 ≈ 0.892, times 255 = 227.5, stored as 227. A negative addValue darkens,
        /// stopping at 0.
        /// </summary>
        public static Color GetBrightening(this Color color, float addValue) {
            // alpha takes R, red takes G, green takes B and blue takes A, so FromArgb(blue, alpha,
            // red, green) receives A, R, G, B and each channel returns to its own slot.
            byte alpha = color.R;
            byte red = color.G;
            byte green = color.B;
            byte blue = color.A;

            alpha = (byte)(Math.Clamp((alpha / 255.0f) + addValue, 0.0f, 1.0f) * 255.0f);
            red = (byte)(Math.Clamp((red / 255.0f) + addValue, 0.0f, 1.0f) * 255.0f);
            green = (byte)(Math.Clamp((green / 255.0f) + addValue, 0.0f, 1.0f) * 255.0f);

            return Color.FromArgb(blue, alpha, red, green);
        }
    }

    public static class DateTimeExtension {
        /// <summary>
        /// Formats as 24-hour time with milliseconds and no date, e.g. 13:05:09.042. The invariant
        /// culture keeps the separators fixed whatever the user's locale.
        /// </summary>
        public static string ToPreciseTimeString(this DateTime datetime) {
            return datetime.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class FrameworkElementExtension {
        /// <summary>
        /// Returns null for a null element or for a resource that exists but is not a Brush.
        /// FindResource itself throws when the key is not found. The returned brush is frozen in
        /// place when it can be.
        /// </summary>
        public static Brush GetFreezedBrush(this FrameworkElement frameworkElement, string name) {
            if (frameworkElement == null) {
                return null;
            }
            var brush = frameworkElement.FindResource(name) as Brush;
            if (brush == null) {
                return null;
            }
            return brush.SafeFreeze();
        }
    }

    public static class FreezableExtension {
        /// <summary>
        /// Freezes only when CanFreeze is true and returns the same instance either way, so the
        /// result may still be unfrozen and callers must not assume it is read-only.
        /// </summary>
        public static T SafeFreeze<T>(this T obj)  
            where T : Freezable {
            if (obj == null) {
                return null;
            }
            if (obj.CanFreeze) {
                obj.Freeze();
            }

            return obj;
        }
    }

    public static class ListExtension {
        /// <summary>
        /// valueと同じ値を持つもののうち、指定したリストの中でvalueを挿入でき、順序立っており、
        /// かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、50を探すとインデクス1の値を返す。
        /// </summary>
        public static int LowerBound<T>(
            this List<T> list, T value) {

            return LowerBound(list, value, System.Collections.Generic.Comparer<T>.Default);
        }

        /// <summary>
        /// valueと同じ値を持つもののうち、指定したリストの中でvalueを挿入でき、順序立っており、
        /// かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、50を探すとインデクス1の値を返す。
        /// </summary>
        public static int LowerBound<T>(
            this List<T> list, T value, System.Collections.Generic.IComparer<T> comparer) {

            // Expects the list sorted ascending under comparer. Returns the first index whose
            // element is not less than value, or -1 when the list is null or empty or every
            // element is smaller; it never returns list.Count. A null comparer falls back to the
            // default one.
            if (null == list || 1 > list.Count) {
                return -1;
            }
            if (null == comparer) {
                comparer = System.Collections.Generic.Comparer<T>.Default;
            }

            int first = 0;
            int last = list.Count - 1;
            while (first < last) {
                // Adding half the gap to first keeps the midpoint from overflowing int as (first +
                // last) / 2 could. It rounds down, so last = mid always shrinks the range.
                int mid = first + (last - first) / 2;
                // Trace for {30,50,70} and 50: mid 1, 50 is not greater than 50, so last = 1; mid
                // 0, 50 > 30, so first = 1; the loop stops at index 1.
                if (0 < comparer.Compare(value, list[mid])) {
                    first = mid + 1;
                } else {
                    last = mid;
                }
            }
            // The loop only narrows the range and never tests the remaining slot. This check
            // separates a hit from a value past the end: 80 in {30,50,70} ends at index 2 and
            // yields -1.
            if (0 >= comparer.Compare(value, list[first])) {
                return first;
            } else {
                return -1;
            }
        }

        /// <summary>
        /// 指定したリストの中でvalueを挿入でき、順序立っており、かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、51を探すとインデクス2の値を返す。
        /// </summary>
        public static int UpperBound<T>(
            this List<T> list, T value) {

            return UpperBound(list, value, System.Collections.Generic.Comparer<T>.Default);
        }

        /// <summary>
        /// 指定したリストの中でvalueを挿入でき、順序立っており、かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、51を探すとインデクス2の値を返す。
        /// </summary>
        public static int UpperBound<T>(
            this List<T> list, T value, System.Collections.Generic.IComparer<T> comparer) {

            // Strict form of LowerBound: returns the first index whose element is greater than
            // value. It returns -1 when the list is null or empty or when value is at or above the
            // last element.
            if (null == list || 1 > list.Count) {
                return -1;
            }
            if (null == comparer) {
                comparer = System.Collections.Generic.Comparer<T>.Default;
            }

            int first = 0;
            int last = list.Count - 1;
            while (first < last) {
                int mid = first + (last - first) / 2;
                // Trace for {30,50,70} and 51: mid 1, 51 is not below 50, so first = 2; the loop
                // ends and 70 > 51 gives index 2. For 50 the same path also reaches 2, skipping
                // the equal element.
                if (comparer.Compare(value, list[mid]) < 0) {
                    last = mid;
                } else {
                    first = mid + 1;
                }
            }
            if (comparer.Compare(value, list[first]) >= 0) {
                return -1;
            } else {
                return first;
            }
        }

        /// <summary>
        /// valueと同じ値を持つもののうち、指定したリストの中でvalueを挿入でき、逆順に順序立っており、
        /// かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、50を探すとインデクス1の値を返す。
        /// </summary>
        public static int ReversedLowerBound<T>(
            this List<T> list, T value) {

            return ReversedLowerBound(list, value, System.Collections.Generic.Comparer<T>.Default);
        }

        /// <summary>
        /// valueと同じ値を持つもののうち、指定したリストの中でvalueを挿入でき、逆順に順序立っており、
        /// かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、50を探すとインデクス1の値を返す。
        /// </summary>
        public static int ReversedLowerBound<T>(
            this List<T> list, T value, System.Collections.Generic.IComparer<T> comparer) {

            // Searches from the back of an ascending list. Returns the last index whose element is
            // not greater than value, or -1 when the list is null or empty or every element is
            // larger.
            if (null == list || 1 > list.Count) {
                return -1;
            }
            if (null == comparer) {
                comparer = System.Collections.Generic.Comparer<T>.Default;
            }

            int first = 0;
            int last = list.Count - 1;
            while (first < last) {
                // The midpoint rounds up because this loop moves with first = mid. A rounded-down
                // midpoint would leave first unchanged when last = first + 1, and the loop would
                // never end.
                int mid = last - (last - first) / 2;
                // Trace for {30,50,70} and 50: mid 1, 50 is not above 50, so first = 1; mid 2, 70
                // > 50, so last = 1; index 1 is returned. For 20 the range collapses to 0 and the
                // check below gives -1.
                if (0 < comparer.Compare(list[mid], value)) {
                    last = mid - 1;
                } else {
                    first = mid;
                }
            }
            if (0 >= comparer.Compare(list[last], value)) {
                return last;
            } else {
                return -1;
            }
        }

        /// <summary>
        /// 指定したリストの中でvalueを挿入でき、逆順に順序立っており、かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、51を探すとインデクス1の値を返す。
        /// </summary>
        public static int ReversedUpperBound<T>(
            this List<T> list, T value) {

            return ReversedUpperBound(list, value, System.Collections.Generic.Comparer<T>.Default);
        }

        /// <summary>
        /// 指定したリストの中でvalueを挿入でき、逆順に順序立っており、かつ最もインデクスが小さいもののインデクスを返す。
        /// intリストの例で言うと{30,50,70}の場合で、51を探すとインデクス1の値を返す。
        /// </summary>
        public static int ReversedUpperBound<T>(
            this List<T> list, T value, System.Collections.Generic.IComparer<T> comparer) {

            // Strict counterpart: returns the last index whose element is less than value, or -1
            // when the list is null or empty or no element is smaller.
            if (null == list || 1 > list.Count) {
                return -1;
            }
            if (null == comparer) {
                comparer = System.Collections.Generic.Comparer<T>.Default;
            }

            int first = 0;
            int last = list.Count - 1;
            while (first < last) {
                int mid = last - (last - first) / 2;
                // Trace for {30,50,70} and 51: mid 1, 50 < 51, so first = 1; mid 2, 70 is not
                // below 51, so last = 1; index 1. For 50 the equal element is skipped and index 0
                // is returned.
                if (comparer.Compare(list[mid], value) < 0) {
                    first = mid;
                } else {
                    last = mid - 1;
                }
            }
            if (comparer.Compare(list[last], value) >= 0) {
                return -1;
            } else {
                return last;
            }
        }
    }

    public static class MathExtension {
        /// <summary>
        /// Tests min before max and does not check that min &lt;= max. With min above max, every
        /// value comes back as either min or max. Works for any IComparable&lt;T&gt;.
        /// </summary>
        public static T SafeClamp<T>(this T value, T min, T max)
            where T : IComparable<T> {
            if (value.CompareTo(min) < 0) {
                return min;
            }
            if (value.CompareTo(max) > 0) {
                return max;
            }
            return value;
        }
    }

    #endregion

    #region Effect

    #endregion

    #region Event 
    #endregion

    #region Parameter 
    public static class ParameterExtension {
        /// <summary>
        /// WParameterとWIVSMEffectの値が同じかどうか調べる
        /// </summary>
        public static bool IsEqualParameterValue(this Ralleria.VOCALOID.VSStyle.Parameter parameter, Ralleria.VOCALOID.VSM.WIVSMEffect vsmEffect, VEM.WEffectBlock effectBlock, VEM.WEffectController controller) {
            // Returns true unless a mismatch is found. A name the effect has no value for counts
            // as equal, and so does a parameter type other than Int, Float or String. Null inputs,
            // a parameter without a parent effect, or an empty name return false.
            if (parameter == null || vsmEffect == null) {
                return false;
            }
            VSStyle.Effect effect = parameter.Parent;
            string name = parameter.Name;
            if (effect == null || string.IsNullOrEmpty(name)) {
                return false;
            }


            // The bypass parameter is compared with the effect's bypass flag, not a stored value.
            // ValueInt 1 means bypassed; any other number means not bypassed.
            if (name == VEM.WEffectBypass.Name) {
                bool paramBypass = parameter.ValueInt == 1;
                bool effectBypass = vsmEffect.IsBypassed;
                if (paramBypass != effectBypass) {
                    return false;
                }
            } else if (parameter.Type == Ralleria.VOCALOID.VSStyle.VSStyleEffectParameterType.Int) {
                int paramValue = parameter.ValueInt;
                VSM.WIVSMEffectValue effectValue = vsmEffect.GetValueByName(name);
                if (effectValue != null) {
                    // ほんとはこの手の処理はWEffectController内でやりたかったんだがパラメータの値のタイプごとの対応をやらされてしまうのがね。
                    if (effect.Type == VSStyle.VSStyleEffectType.Audio && effectBlock != null && controller != null) {
                        if (effectValue.Type == VSM.VSMEffectValueType.Float) {
                            // PrepareForUse runs before the conversion. If it returns false, the
                            // comparison is skipped and this parameter counts as equal.
                            if (controller.PrepareForUse(effect)) {
                                int effectPlainValue = effectBlock.ToPlain(vsmEffect.Id, effectValue.Name, effectValue.RawFloat);
                                if (paramValue != effectPlainValue) {
                                    return false;
                                }
                            }
                        } else {
                            if (paramValue != effectValue.RawInt) {
                                return false;
                            }
                        }
                    } else {
                        if (paramValue != effectValue.RawInt) {
                            return false;
                        }
                    }
                }
            } else if (parameter.Type == Ralleria.VOCALOID.VSStyle.VSStyleEffectParameterType.Float) {
                float paramValue = parameter.ValueFloat;
                VSM.WIVSMEffectValue effectValue = vsmEffect.GetValueByName(name);
                if (effectValue != null) {
                    // Exact float equality, so values that differ only by rounding are reported as
                    // different.
                    if (paramValue != effectValue.RawFloat) {
                        return false;
                    }
                }
            } else if (parameter.Type == Ralleria.VOCALOID.VSStyle.VSStyleEffectParameterType.String) {
                string paramValue = parameter.ValueString;
                VSM.WIVSMEffectValue effectValue = vsmEffect.GetValueByName(name);
                if (effectValue != null) {
                    // String != compares contents ordinally, and a null parameter string matches
                    // only a null raw string.
                    if (paramValue != effectValue.RawString) {
                        return false;
                    }
                }
            }

            return true;
        }

    }
    #endregion

    #region Part
    public static class VEAudioPlacementExtension {
        /// <summary>
        /// WIVSMPartを表しているかどうか調べる。
        /// </summary>
        public static bool EqualsTo(this VAE.VEAudioPlacement placement, VSM.WIVSMPart part) {
            // A placement matches a part when its UserKey holds the part's IntPtr value. A zero
            // key never matches.
            if (part == null || placement == null || placement.UserKey == IntPtr.Zero) {
                return false;
            }
            return (IntPtr)part == placement.UserKey;
        }

        /// <summary>
        /// 時間範囲が等しいかどうかを返す
        /// </summary>
        public static bool EqualsTimeRange(this VAE.VEAudioPlacement placement, VSM.WIVSMPart part) {
            if (placement == null || part == null) {
                return false;
            }
            // A part whose track or sequence is missing yields VETimeRange.Zero, so it matches any
            // placement whose TimeRange equals Zero.
            return placement.TimeRange.Equals(GetPartTimeRange(part));
        }

        /// <summary>
        /// partの時間範囲を取得する
        /// </summary>
        public static VAE.VETimeRange GetPartTimeRange(VSM.WIVSMPart part) {
            if (part == null) {
                return VAE.VETimeRange.Zero;
            }
            // Ticks become times through the owning sequence, so both a track and a sequence are
            // needed. The begin and end ticks are converted separately.
            VSM.WIVSMTrack track = part.Parent;
            VSM.WIVSMSequence seq = track?.Parent;
            if (seq == null) {
                return VAE.VETimeRange.Zero;
            }
            VAE.VETimeRange timeRange = new VAE.VETimeRange(
                seq.GetTimeFromTick(part.AbsBeginTick),
                seq.GetTimeFromTick(part.AbsEndTick));
            return timeRange;
        }
    }
    #endregion

    #region Sequence 
    public static class VETickRangeExtension {
        public static int PPQ15360Resolution {
            get {
                return 15360;
            }
        }
        public static int ToVSMTick(int ppq15360tick) {
            // Both resolutions are fixed, so ratio is 15360 / 480 = 32. Math.Round sends halves to
            // the even neighbour: 48 → 1.5 → 2, 80 → 2.5 → 2, and 1000 → 31.25 → 31.
            int ratio = PPQ15360Resolution / VSMTickRangeExtension.Resolution;
            int ppq480tick = (int)Math.Round(ppq15360tick / (double)ratio);
            return ppq480tick;
        }
        /// <summary>
        /// Begin and end are converted independently, so a short range can collapse: 0 to 16
        /// becomes 0 to 0.
        /// </summary>
        public static VSM.VSMTickRange ToVSMLoopRange(this VAE.VEPPQTickRange tickRange) {
            VSM.VSMTickRange ret = new VSM.VSMTickRange(
                ToVSMTick(tickRange.Begin), ToVSMTick(tickRange.End));
            return ret;
        }
    }
    public static class VSMAbsTickExtension {
        /// <summary>
        /// Clamps rate to 0–1, then blends from absTick1 at rate 0 to absTick2 at rate 1 and rounds
        /// halves to even. 100 and 200 at 0.25 give 125; 100 and 103 at 0.5 give 101.5 → 102. Ticks
        /// at most 1 apart jump straight to absTick2 for any positive rate, while rate 0 still
        /// yields absTick1's value.
        /// </summary>
        public static VSM.VSMAbsTick InterpolateLinear(this VSM.VSMAbsTick absTick1, VSM.VSMAbsTick absTick2, float rate) {
            float tmp = Math.Clamp(rate, 0.0f, 1.0f);
            if (Math.Abs(absTick1.Value - absTick2.Value) <= 1 && tmp > 0.0f) {
                // いやわからんと思うんだけど、丸めてるから差が1以内になることがあるんだわ
                return absTick2;
            }
            double value1 = absTick1.Value;
            double value2 = absTick2.Value;
            int ret = (int)Math.Round(value1 * (1.0f - tmp) + value2 * tmp);
            return new VSM.VSMAbsTick(ret);
        }
    }
    public static class VSMAudioThumbExtension {
        /// <summary>
        /// 合成する
        /// </summary>
        public static void Join(this ref VSM.VSMAudioThumb self, VSM.VSMAudioThumb other) {
            self.Min = (short)Math.Min(self.Min, other.Min);
            self.Max = (short)Math.Max(self.Max, other.Max);
        }

        /// <summary>
        /// 合成する
        /// </summary>
        public static void Join(this ref VSM.VSMAudioThumb self, short min, short max) {
            self.Min = (short)Math.Min(self.Min, min);
            self.Max = (short)Math.Max(self.Max, max);
        }
    }
    public static class VSMTickRangeExtension {
        public static int Resolution {
            get {
                return 480;
            }
        }
        /// <summary>
        /// Multiplies by 15360 / 480 = 32, so 480 becomes 15360. Going here and back through
        /// ToVSMTick returns the same tick, while the other direction rounds away anything finer
        /// than 32.
        /// </summary>
        public static int ToVEPPQTick(int tick) {
            int ratio = VETickRangeExtension.PPQ15360Resolution / Resolution;
            return tick * ratio;
        }
        public static VAE.VEPPQTickRange ToVEPPQTickRange(this VSM.VSMTickRange vsmTickRange) {
            VAE.VEPPQTickRange ret = new VAE.VEPPQTickRange(
                ToVEPPQTick(vsmTickRange.Begin), ToVEPPQTick(vsmTickRange.End));
            return ret;
        }
    }


    #endregion

    #region Singer 
    #endregion

    #region Style 
    public static class WEffectControllerExtension {
        /// <summary>
        /// 指定したguidのVEFXが持つパラメータIndexリストを取得する
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<int> GetEditableParameterIndexs(string guid) {
            // An empty guid gets the shared empty collection. Any other guid must be a key of the
            // table below, since the dictionary indexer throws KeyNotFoundException for unknown
            // keys. The array is wrapped, not copied, and cannot be changed through the wrapper.
            if (string.IsNullOrEmpty(guid)) {
                return emptyIndexes;
            }
            return Array.AsReadOnly(editableParameterDictionary[guid]);
        }

        /// <summary>
        /// 指定したguidのVEFXの有効なパラメータの個数を取得する
        /// </summary>
        public static int NumEditableParameter(string guid) {
            // Follows the same rules as GetEditableParameterIndexs, including the exception for an
            // unknown non-empty guid.
            return GetEditableParameterIndexs(guid).Count;
        }

        /// <summary>
        /// 指定したguidのVEFXが持つ指定した名前のパラメータが有効なパラメータかどうか調べる
        /// </summary>
        public static bool IsEditableParameter(this VEM.WEffectController effectController, string name) {
            // Returns false for a null controller, an empty name, or a controller whose EffectGUID
            // has no editable indexes. Otherwise the controller turns the name into an index,
            // which is looked up in that set.
            if (effectController == null || string.IsNullOrEmpty(name)) {
                return false;
            }
            var indexes = GetEditableParameterIndexs(effectController.EffectGUID);
            if (indexes.Count == 0) {
                return false;
            }

            int index = effectController.ToParameterIndex(name);
            return indexes.Contains(index);
        }

        /// <summary>
        /// Native
        /// 特定のVEFXならば、内部状態の初期化とか、大事っぽい修正処理を行う
        /// </summary>
        public static bool PrepareForUse(this VEM.WEffectController effectController, VSStyle.Effect effect) {
            // Only chorus, phaser and reverb are adjusted: one Int parameter of the style effect
            // is normalized and written into the controller. Any other effect, or a chorus or
            // phaser without a PanDepth index, returns true with nothing changed. false means bad
            // input or a failed step.
            if (effectController == null || effect == null) {
                return false;
            }
            string guid = effect.Id;
            if (string.IsNullOrEmpty(guid)) {
                return false;
            }
            ulong numParam = effect.NumParameter;
            
            // int.MinValue marks that there is no parameter to adjust; any real index found below
            // replaces it.
            int changeParameterIndex = int.MinValue;

            // The pan depth of chorus and phaser is not on their views, so its index is asked of the
            // effect by name; an effect without it needs no adjustment.
            if (guid == VEM.WEffectController.GetGuid(VEM.WEffectController.Type.CHORUS)
                || guid == VEM.WEffectController.GetGuid(VEM.WEffectController.Type.PHASER)) {
                int panDepthIndex = effectController.ToParameterIndex("PanDepth");
                changeParameterIndex = panDepthIndex >= 0 ? panDepthIndex : int.MinValue;
            }
            else if(guid == VEM.WEffectController.GetGuid(VEM.WEffectController.Type.REVERB)) {
                changeParameterIndex = (int)AudioEffect.Reverb.ParamIndex.INITIALDELAY;
            }

            if (changeParameterIndex != int.MinValue) {
                // The style effect's parameters are matched against the controller's name for this
                // index.
                string name = effectController.ParameterName((ulong)changeParameterIndex);
                if (string.IsNullOrEmpty(name)) {
                    return false;
                }
                // Parameters are scanned in order up to the match. A null or non-Int parameter at
                // or before the match aborts with false. A name that never matches leaves the
                // controller untouched and returns true.
                for (ulong i = 0; i < numParam; i++) {
                    var param = effect.Parameter(i);
                    if (param == null) {
                        return false;
                    }
                    if (param.Type != Ralleria.VOCALOID.VSStyle.VSStyleEffectParameterType.Int) {
                        return false;
                    }
                    if (param.Name == name) {
                        // The controller normalizes the stored plain integer for this index and
                        // the result is pushed back; a failed set is reported as false.
                        float normalizedValue = effectController.PlainParamToNormalized((ulong)changeParameterIndex, param.ValueInt);
                        if (!effectController.SetParamNormalized((ulong)changeParameterIndex, normalizedValue)) {
                            return false;
                        }
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps each supported effect's guid to every value of its ParamIndex enum, so a parameter
        /// is editable exactly when its index belongs to that enum. The table is built once during
        /// type initialization; two Types sharing a guid would make the initializer's Add throw
        /// there.
        /// </summary>
        private static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int[]> editableParameterDictionary = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int[]>(new System.Collections.Generic.Dictionary<string, int[]>(){
            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.GAIN], (int[])Enum.GetValues(typeof(AudioEffect.Gain.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.DEESSER], (int[])Enum.GetValues(typeof(AudioEffect.DeEsser.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.COMPRESSOR], (int[])Enum.GetValues(typeof(AudioEffect.Compressor.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.EQUALIZER], (int[])Enum.GetValues(typeof(AudioEffect.Equalizer.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.DISTORTION], (int[])Enum.GetValues(typeof(AudioEffect.Distortion.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.CHORUS], (int[])Enum.GetValues(typeof(AudioEffect.Chorus.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.PHASER], (int[])Enum.GetValues(typeof(AudioEffect.Phaser.ParamIndex))},


            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.TREMOLO], (int[])Enum.GetValues(typeof(AudioEffect.Tremolo.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.AUTOPAN], (int[])Enum.GetValues(typeof(Ralleria.SYVENIX.AudioEffect.AutoPan.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.DELAY], (int[])Enum.GetValues(typeof(AudioEffect.Delay.ParamIndex))},

            {VEM.WEffectController.guidList[(int)VEM.WEffectController.Type.REVERB], (int[])Enum.GetValues(typeof(AudioEffect.Reverb.ParamIndex))},
        });

        /// <summary>
        /// Shared empty result returned for an empty guid, so no collection is allocated per call.
        /// </summary>
        private static readonly System.Collections.ObjectModel.ReadOnlyCollection<int> emptyIndexes = new System.Collections.Generic.List<int>().AsReadOnly();
    }


    #endregion

    #region UnitID 
    #endregion
}
