using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// AUDIOエフェクト画面の基底クラス。
    /// VSMのAUDIOエフェクト(保存値)とVEMのエフェクトブロック(発音エンジン)の間で、パラメーターの
    /// 読み書き、文字列変換、バイパス/折り畳み、プリセット選択を受け持つ。
    /// </summary>
    public abstract class EffectBase : UserControl
    {
        /// <summary>
        /// パラメーターIndex → VEMパラメーター名
        /// </summary>
        private readonly Dictionary<int, string> parameterDictionary = new Dictionary<int, string>();

        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public abstract WEffectController.Type EffectType { get; }

        /// <summary>
        /// エフェクトのGUID
        /// </summary>
        public abstract string EffectGuid { get; }

        /// <summary>
        /// 表示対象のVSM AUDIOエフェクト
        /// </summary>
        protected WIVSMAudioEffect? AudioEffect { get; set; }

        /// <summary>
        /// バイパス/折り畳みを受け持つエキスパンダ
        /// </summary>
        protected EffectExpander? Expander { get; set; }

        /// <summary>
        /// プリセット選択コンボボックス(プリセットを持たないエフェクトはnull)
        /// </summary>
        protected FlatComboBox? PresetComboBox { get; set; }

        /// <summary>
        /// 表示対象エフェクトを持つVEMエフェクトブロック
        /// </summary>
        protected WEffectBlock? EffectBlock { get; private set; }

        /// <summary>
        /// 表示対象エフェクトのVEMエフェクトコントローラー
        /// </summary>
        protected WEffectController? EffectController { get; private set; }

        /// <summary>
        /// VSMの更新オブザーバー
        /// </summary>
        protected WIVSMUpdateObserver? UpdateObserver { get; private set; }

        private AudioEffectViewModel? ViewModel => DataContext as AudioEffectViewModel;

        /// <summary>
        /// VSMエフェクトを設定して画面を初期化する。派生クラスは AudioEffect, Expander, PresetComboBox を
        /// 設定してから <see cref="Initialize()"/> を呼ぶ。
        /// </summary>
        public abstract void Initialize(WIVSMAudioEffect vsmEffect);

        /// <summary>
        /// 派生クラスの後始末(オブザーバーのDetach、ディクショナリのクリア)
        /// </summary>
        protected abstract void Terminate();

        /// <summary>
        /// VSMの値(正規化値)が変わったときに画面へ反映する
        /// </summary>
        protected abstract void OnUpdateAudioEffectValue(int index, float valueNormalized);

        /// <summary>
        /// エフェクトブロック、コントローラー、オブザーバーを取得し、バイパス/折り畳み/プリセットを画面に反映する
        /// </summary>
        protected void Initialize()
        {
            // The block must be read first, because the controller is looked up inside it by this
            // effect's GUID. The preset list below reads from that controller.
            EffectBlock = ViewModel?.UITargetEffectBlock;
            EffectController = EffectBlock?.EffectController(EffectGuid);
            UpdateObserver = App.Shared?.Document?.Sequence?.UpdateObserver;

            // The initial bypass and fold state comes from VSM before any handler is attached, so
            // setting these properties cannot write back into VSM.
            if (Expander != null && AudioEffect != null)
            {
                Expander.IsBypass = AudioEffect.IsBypassed;
                Expander.IsExpanded = !AudioEffect.IsFolded;
                // BypassChanged is assigned, so a second Initialize replaces it. Expanded and
                // Collapsed use +=, so they must be undone by Remove before Initialize runs again,
                // or the handler runs twice.
                Expander.BypassChanged = OnExpanderBypassChanged;
                Expander.Expanded += OnExpanderExpandedChanged;
                Expander.Collapsed += OnExpanderExpandedChanged;
            }

            if (PresetComboBox != null)
            {
                // Clearing first keeps a repeated Initialize from duplicating entries. With no
                // controller the count is 0 and the list stays empty.
                PresetComboBox.Items.Clear();
                int numPreset = EffectController?.NumPresets ?? 0;
                for (int i = 0; i < numPreset; i++)
                {
                    PresetComboBox.Items.Add(EffectController.PresetName(i));
                }
                // No preset is shown as selected. PresetSelectedIndexDidChange ignores the
                // resulting -1.
                PresetComboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// 画面からエフェクトを外す
        /// </summary>
        public void Remove()
        {
            // Terminate runs while AudioEffect and UpdateObserver are still set, so the derived
            // class can still detach from them.
            Terminate();

            if (Expander != null)
            {
                Expander.BypassChanged = null;
                Expander.Expanded -= OnExpanderExpandedChanged;
                Expander.Collapsed -= OnExpanderExpandedChanged;
            }
            AudioEffect = null;
            EffectController = null;
            EffectBlock = null;
            UpdateObserver = null;
        }

        /// <summary>
        /// シーケンスが替わったとき、表示中のエフェクトを新しいシーケンスのオブザーバーにつなぎ直す
        /// </summary>
        public void EffectUpdateSequence()
        {
            if (AudioEffect == null)
            {
                return;
            }
            WIVSMUpdateObserver? observer = App.Shared?.Document?.Sequence?.UpdateObserver;
            // With the same observer there is nothing to rewire. A null observer is allowed: the
            // old one is detached and none is attached.
            if (observer == UpdateObserver)
            {
                return;
            }
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }
            UpdateObserver = observer;
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified += OnUpdateObserverNotified;
            }
        }

        #region パラメーター

        /// <summary>
        /// パラメーターIndexをディクショナリに登録する(名前はVEMから取得)
        /// </summary>
        protected void AddParameterDictionary(int index)
        {
            // Only indices with a non-empty name are registered. For an unregistered index, reads
            // return 0 and commits do nothing.
            string? name = EffectController?.ParameterName((ulong)index);
            if (!string.IsNullOrEmpty(name))
            {
                parameterDictionary[index] = name;
            }
        }

        protected void ClearParameterDictionary()
        {
            parameterDictionary.Clear();
        }

        /// <summary>
        /// パラメーターIndexに対応するVEMパラメーター名。未登録ならnull
        /// </summary>
        public string? GetParameterName(int index)
        {
            return parameterDictionary.TryGetValue(index, out var name) ? name : null;
        }

        /// <summary>
        /// VSMに保存されている正規化値。値が無いときはVEMのデフォルト値
        /// </summary>
        protected float GetVsmNormalizedValue(int index)
        {
            string? name = GetParameterName(index);
            if (name == null)
            {
                // An unregistered index gives 0, not the engine default.
                return 0.0f;
            }
            WIVSMEffectValue? value = AudioEffect?.GetValueByName(name);
            if (value == null)
            {
                // A parameter never stored in VSM reads as the engine's default.
                return EffectController?.DefaultParamNormalized((ulong)index) ?? 0.0f;
            }
            // 整数で保存された値はプレーン値
            if (value.Type == VSMEffectValueType.Int)
            {
                return EffectController?.PlainParamToNormalized((ulong)index, value.RawInt) ?? 0.0f;
            }
            return value.RawFloat;
        }

        /// <summary>
        /// VSMに保存されている値のプレーン値
        /// </summary>
        protected int GetVsmPlainValue(int index)
        {
            if (EffectController == null)
            {
                // int.MinValue marks "no controller" and is not a real plain value.
                return int.MinValue;
            }
            return EffectController.NormalizedParamToPlain((ulong)index, GetVsmNormalizedValue(index));
        }

        /// <summary>
        /// 正規化値をVSMに確定する。VSMの更新通知でエフェクトブロックに反映される
        /// </summary>
        protected void CommitVsmValue(int index, float valueNormalized)
        {
            string? name = GetParameterName(index);
            WIVSMAudioEffect? audioEffect = AudioEffect;
            if (name == null || audioEffect == null)
            {
                return;
            }
            // Out-of-range input is clamped. For example, 1.3 is stored as 1.0 and -0.2 as 0.0.
            valueNormalized = Math.Clamp(valueNormalized, 0.0f, 1.0f);
            // The write happens inside a transaction on the view model's sequence. Its Result
            // records whether the add or replace succeeded.
            using var trans = new Transaction(ViewModel?.VSMSequence);
            // The value is always written as a float, even when it was stored as an int before.
            if (audioEffect.GetValueByName(name) == null)
            {
                trans.Result = audioEffect.AddValueFloat(name, valueNormalized) != null;
            }
            else
            {
                trans.Result = audioEffect.ReplaceValueFloat(name, valueNormalized);
            }
        }

        /// <summary>
        /// プレーン値を正規化してVSMに確定する
        /// </summary>
        protected void CommitVsmValue(int index, int valuePlain)
        {
            if (EffectController == null)
            {
                return;
            }
            // The plain value is converted first. The float overload then clamps it to 0..1.
            CommitVsmValue(index, EffectController.PlainParamToNormalized((ulong)index, valuePlain));
        }

        /// <summary>
        /// VSMの更新通知: 表示中エフェクトの値とバイパス/折り畳みの変化を画面へ反映する
        /// </summary>
        protected void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            WIVSMAudioEffect? audioEffect = AudioEffect;
            if (e == null || audioEffect == null)
            {
                return;
            }
            if (e.ObjectsType == typeof(WIVSMEffectValue) && e.NotifyType == VSMNotifyType.DidUpdateValue)
            {
                foreach (var value in e.Objects.OfType<WIVSMEffectValue>())
                {
                    if (!audioEffect.Equals(value.Parent))
                    {
                        continue;
                    }
                    // The matches are copied to a list, so the derived handler may change
                    // registrations without breaking the enumeration. Several indices that share
                    // one name are all refreshed.
                    foreach (var pair in parameterDictionary.Where(p => p.Value == value.Name).ToList())
                    {
                        OnUpdateAudioEffectValue(pair.Key, GetVsmNormalizedValue(pair.Key));
                    }
                }
            }
            else if (e.ObjectsType == typeof(WIVSMAudioEffect) && Expander != null)
            {
                if (e.Objects.OfType<WIVSMAudioEffect>().Any(o => audioEffect.Equals(o)))
                {
                    // Each property is assigned only when it differs. IsExpanded equal to IsFolded
                    // means the two disagree.
                    if (Expander.IsBypass != audioEffect.IsBypassed)
                    {
                        Expander.IsBypass = audioEffect.IsBypassed;
                    }
                    if (Expander.IsExpanded == audioEffect.IsFolded)
                    {
                        Expander.IsExpanded = !audioEffect.IsFolded;
                    }
                }
            }
        }

        #endregion

        #region 文字列変換

        /// <summary>
        /// 入力文字列を正規化値に変換する。変換できたらtrue
        /// </summary>
        protected bool LostFocusTextBox(int index, string text, out float valueNormalized)
        {
            // The out value must be set even when conversion fails.
            valueNormalized = 0.0f;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            float? value = FloatValueFrom(text, index);
            if (!value.HasValue)
            {
                return false;
            }
            valueNormalized = Math.Clamp(value.Value, 0.0f, 1.0f);
            return true;
        }

        /// <summary>
        /// 現在のVSM値の表示文字列(単位付き)
        /// </summary>
        public string GetParameterString(int index)
        {
            return StringValueFrom(GetVsmNormalizedValue(index), index) + GetParameterLabel(index);
        }

        /// <summary>
        /// 正規化値の表示文字列(単位なし)
        /// </summary>
        public virtual string StringValueFrom(float floatValue, int index)
        {
            if (EffectController == null)
            {
                return string.Empty;
            }
            if (!EffectController.ParamNormalizedToString((ulong)index, floatValue, out string text))
            {
                // When the engine cannot format the value, the bare number is shown in invariant
                // culture, e.g. 0.5 becomes "0.5".
                return floatValue.ToString(CultureInfo.InvariantCulture);
            }
            return text;
        }

        /// <summary>
        /// 表示文字列(単位付きでも可)から正規化値へ。変換できなければnull
        /// </summary>
        public virtual float? FloatValueFrom(string text, int index)
        {
            if (EffectController == null || text == null)
            {
                return null;
            }
            // The input is trimmed and its unit label removed before parsing, so text shown by
            // GetParameterString can be typed back in.
            text = EffectController.RemoveLabelString((ulong)index, text.Trim());
            if (!EffectController.StringToParamNormalized((ulong)index, text, out float value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// パラメーターの単位
        /// </summary>
        public string GetParameterLabel(int index)
        {
            return EffectController?.ParameterLabel(index) ?? string.Empty;
        }

        /// <summary>
        /// 正規化値を表示単位の実数に変換する(グラフ用)。表示文字列が数値でなければプレーン値
        /// </summary>
        protected float ParamNormalizedToRealValue(int index, float value)
        {
            if (EffectController == null)
            {
                return 0.0f;
            }
            // When the engine's text parses as a number (e.g. "-6.0" gives -6.0), that number is
            // used. Otherwise the plain integer is used.
            if (EffectController.ParamNormalizedToString((ulong)index, value, out string text) &&
                float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float real))
            {
                return real;
            }
            return EffectController.NormalizedParamToPlain((ulong)index, value);
        }

        /// <summary>
        /// テンポ同期の音価パラメーター(VSM保存値)をTick長にする
        /// </summary>
        protected double GetTickValue(int index)
        {
            return GetTickValue(index, GetVsmNormalizedValue(index));
        }

        /// <summary>
        /// テンポ同期の音価パラメーター(正規化値)をTick長にする
        /// </summary>
        protected double GetTickValue(int index, float valueNormalized)
        {
            if (EffectController == null ||
                !EffectController.ParamNormalizedToString((ulong)index, valueNormalized, out string text))
            {
                return 0.0;
            }
            // 音価表記("1/4", "1/8D", "1/16T", "2/1" など)。D は付点(1.5倍)、T は3連(2/3倍)。読めなければ0
            string s = text.Trim().ToUpperInvariant();
            double factor = 1.0;
            if (s.EndsWith("D", StringComparison.Ordinal) || s.EndsWith(".", StringComparison.Ordinal))
            {
                factor = 1.5;
                s = s.Substring(0, s.Length - 1).TrimEnd();
            }
            else if (s.EndsWith("T", StringComparison.Ordinal))
            {
                factor = 2.0 / 3.0;
                s = s.Substring(0, s.Length - 1).TrimEnd();
            }
            // A value with no slash uses denominator 1. With resolution R, "2" gives 8R, "1/8D"
            // gives 4R/8*1.5 = 0.75R, and "1/16T" gives 4R/16*2/3 = R/6. More than one slash, an
            // unparsable part or a zero denominator gives 0.
            string[] fraction = s.Split('/');
            double denom = 1.0;
            if (fraction.Length > 2 ||
                !double.TryParse(fraction[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double numer) ||
                (fraction.Length == 2 &&
                 (!double.TryParse(fraction[1], NumberStyles.Float, CultureInfo.InvariantCulture, out denom) || denom == 0.0)))
            {
                return 0.0;
            }
            // 全音符 = 4 * resolution
            return 4.0 * Design.Sequence.resolution * numer / denom * factor;
        }

        /// <summary>
        /// ゲインリダクションメーター値(1.0でリダクションなし)
        /// </summary>
        protected float GetGainReductionValue(ulong channel)
        {
            // With no block the result is 1.0, which the meter shows as no reduction.
            return EffectBlock?.GetGainReduction(EffectGuid, (int)channel) ?? 1.0f;
        }

        #endregion

        #region バイパス/折り畳み/プリセット

        private void OnExpanderBypassChanged(bool isBypass)
        {
            WIVSMAudioEffect? audioEffect = AudioEffect;
            // When the state already matches, no transaction is opened.
            if (audioEffect == null || audioEffect.IsBypassed == isBypass)
            {
                return;
            }
            using var trans = new Transaction(ViewModel?.VSMSequence);
            trans.Result = audioEffect.SetBypass(isBypass);
        }

        private void OnExpanderExpandedChanged(object sender, RoutedEventArgs e)
        {
            WIVSMAudioEffect? audioEffect = AudioEffect;
            // Expanded and Collapsed are routed events and can bubble up from nested elements.
            // Only events raised by this Expander itself are handled.
            if (audioEffect == null || Expander == null || !ReferenceEquals(e.OriginalSource, Expander))
            {
                return;
            }
            bool folded = !Expander.IsExpanded;
            if (audioEffect.IsFolded != folded)
            {
                audioEffect.IsFolded = folded;
            }
        }

        /// <summary>
        /// プリセットが選ばれたとき、そのプリセットの値をすべてVSMに確定する
        /// </summary>
        protected void PresetSelectedIndexDidChange(int index)
        {
            // A negative index comes from a cleared selection and is ignored.
            if (index < 0 || EffectController == null || AudioEffect == null)
            {
                return;
            }
            if (!EffectController.PresetValues(index, out float[] values))
            {
                return;
            }
            using var trans = new Transaction(ViewModel?.VSMSequence);
            // Only registered parameters are written, and indices outside the preset's array are
            // skipped. Any failed add or replace leaves Result false.
            foreach (var pair in parameterDictionary.ToList())
            {
                if (pair.Key < 0 || values.Length <= pair.Key)
                {
                    continue;
                }
                if (AudioEffect.GetValueByName(pair.Value) == null)
                {
                    trans.Result &= AudioEffect.AddValueFloat(pair.Value, values[pair.Key]) != null;
                }
                else
                {
                    trans.Result &= AudioEffect.ReplaceValueFloat(pair.Value, values[pair.Key]);
                }
            }
        }

        #endregion
    }
}
