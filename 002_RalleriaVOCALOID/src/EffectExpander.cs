/*
 * An expander whose header, the template part named PART_ExpandHeader, toggles expansion on a
 * double click, and which carries a bypass flag that reports changes through the BypassChanged
 * delegate. The dependency property stores the opposite of IsBypass: the wrapper negates on get
 * and on set, and the change callback negates the stored value again. As a result, BypassChanged
 * receives the new IsBypass value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// パラメータフィールドの表示/非表示用エキスパンダ
    /// </summary>
    [TemplatePart(Name = nameExpandHeader, Type = typeof(StackPanel))]
    public class EffectExpander : Expander {
        private const string nameExpandHeader = "PART_ExpandHeader";
        private StackPanel expandHeader;

        public static readonly DependencyProperty IsBypassProperty = DependencyProperty.Register(
            "IsBypass",
            typeof(bool),
            typeof(EffectExpander),
            new PropertyMetadata(false,
            (d, e) => {
                if (d is EffectExpander control) {
                    control.BypassChanged?.Invoke(!(bool)(e.NewValue));
                }
            }));

        /// <summary>
        /// バイパスゲッタ、セッタ。
        /// </summary>
        public bool IsBypass {
            get {
                // The stored default is false, so IsBypass reads true until it is set.
                return !(bool)GetValue(IsBypassProperty);
            }
            set {
                SetValue(IsBypassProperty, !value);
            }
        }
        
        public BypassChangedEventHandler BypassChanged {
            get;
            set;
        }

        static EffectExpander() {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EffectExpander),
                new FrameworkPropertyMetadata(typeof(EffectExpander))
            );
        }

        /// <summary>
        /// アプリケーションがコードから呼び出せるメソッド。テンプレートをオブジェクトインスタンスに適用する。
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // Is applied
            if (this.expandHeader != null) {
                // Detaching from the old header first means a reapplied template leaves one
                // handler attached rather than two.
                this.expandHeader.MouseLeftButtonDown -= this.OnHeaderMouseLeftButtonDown;
            }
            this.expandHeader = this.GetTemplateChild(nameExpandHeader) as StackPanel;
            if (expandHeader != null) {
                this.expandHeader.MouseLeftButtonDown += this.OnHeaderMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// ヘッダでマウス左ボタンが押されたときの処理を行う。
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">マウスイベントのパラメータ</param>
        private void OnHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A single click falls through to the expander unchanged; a second or later rapid
            // click flips IsExpanded and is marked handled.
            if (2 <= e.ClickCount) {
                // ダブルクリックされた場合は、展開状態を切り替える。
                this.IsExpanded = !IsExpanded;
                e.Handled = true;
            }
        }
    }
}
