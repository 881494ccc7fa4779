using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// <see cref="AudioEffectWindow"/>のViewModel。
    /// 表示対象(マスター=WIVSMSequence、トラック=WIVSMTrack、パート=WIVSMPart)を持ち、
    /// そのエフェクトマネージャーを UpdateAudioEffect でエフェクト画面へ渡す。
    /// </summary>
    public class AudioEffectWindowViewModel : DependencyObject
    {
        /// <summary>
        /// The static callback only forwards to the instance, so the handler runs for every change,
        /// including a change to null.
        /// </summary>
        public static readonly DependencyProperty AudioEffectSelectorProperty = DependencyProperty.Register(
            "AudioEffectSelector", typeof(object), typeof(AudioEffectWindowViewModel), new PropertyMetadata(null,
                static (d, e) => (d as AudioEffectWindowViewModel)?.OnAudioEffectSelectorPropertyChanged(e)));

        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(
            "WindowTitle", typeof(string), typeof(AudioEffectWindowViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// エフェクト画面への更新通知
        /// </summary>
        public UpdateAudioEffectCallback? UpdateAudioEffect { get; set; }

        /// <summary>
        /// 表示対象。nullで表示対象なし
        /// </summary>
        public object? AudioEffectSelector
        {
            get => GetValue(AudioEffectSelectorProperty);
            set => SetValue(AudioEffectSelectorProperty, value);
        }

        public string WindowTitle
        {
            get => (string)GetValue(WindowTitleProperty);
            set => SetValue(WindowTitleProperty, value);
        }

        /// <summary>
        /// 指定オブジェクトが現在の表示対象かどうか
        /// </summary>
        public bool EqualsCurrentSelector(object? selector)
        {
            // A null selector never counts as current, even while nothing is shown.
            return selector != null && selector.Equals(AudioEffectSelector);
        }

        private void OnAudioEffectSelectorPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Stays null for any other value, so the effect screen is sent null and shows no
            // target.
            WIVSMEffectManager? effectManager = null;
            switch (e.NewValue)
            {
                case WIVSMSequence vsmSequence:
                    effectManager = vsmSequence.EffectManager;
                    WindowTitle = Properties.Resources.AudioEffectWindow_MasterTitle;
                    break;
                case WIVSMTrack vsmTrack:
                    effectManager = vsmTrack.EffectManager;
                    WindowTitle = Properties.Resources.AudioEffectWindow_TrackTitlePrefix + vsmTrack.Name;
                    break;
                case WIVSMPart vsmPart:
                    effectManager = vsmPart.EffectManager;
                    // Parts use the track title prefix too.
                    WindowTitle = Properties.Resources.AudioEffectWindow_TrackTitlePrefix + vsmPart.Name;
                    break;
                default:
                    WindowTitle = string.Empty;
                    break;
            }
            // The effect screen is updated before the main view model hears of the change; each
            // step is skipped when its receiver is missing.
            UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, effectManager);
            ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.AudioEffectSelectorDidChange(e.NewValue);
        }
    }
}
