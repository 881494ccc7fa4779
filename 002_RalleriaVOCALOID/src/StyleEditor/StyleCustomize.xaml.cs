/*
 * Keeps a style panel's name text and its expression sub-view in step with the first selected MIDI
 * part. On its first Loaded event the control subscribes to the update-view event of the
 * StyleViewModel in its DataContext, then removes its Loaded handler so that subscription is made
 * once. Selection, current-tick, inspector-refresh and style changes always repaint. Model changes
 * repaint only when the notification concerns that part, one of its effect values, or the bypass
 * state of one of its MIDI effects. The selected part is read from a static member of
 * StyleViewModel, while the subscription goes through the DataContext instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class StyleCustomize : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read from DataContext on every access, so it is null until a StyleViewModel has been set
        /// as the data context.
        /// </summary>
        private StyleViewModel StyleVM
        {
            get { return DataContext as StyleViewModel; }
        }

        public StyleCustomize()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = StyleVM;
            // If the DataContext is not a StyleViewModel at Loaded time, no handler is attached;
            // since the Loaded handler then removes itself, the view will not follow later
            // updates.
            if (vm != null)
            {
                vm.UpdateViewEvent += UpdateView;
            }
            // Unhooking keeps a reload of the control from subscribing UpdateView a second time,
            // which would repaint twice per event.
            Loaded -= OnLoaded;
        }
        void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // None carries no change, so nothing is redrawn.
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }

            // Only the values listed below act; every other value falls to the default branch and
            // is ignored.
            switch(typeFlags)
            {
                case UpdateViewTypeFlag.SelectionChanged:
                case UpdateViewTypeFlag.CurrentTickChanged:
                case UpdateViewTypeFlag.RefreshMidiPartInspector:
                case UpdateViewTypeFlag.StyleAndSingingSkillChanged:
                    {
                        UpdateViews();
                    } break;

                case UpdateViewTypeFlag.ModelChanged:
                    {
                        // A model change without observer details cannot be matched to the
                        // selected part, so it is ignored.
                        if (observer == null)
                        {
                            return;
                        }
                        // Dispatches on the type of the changed objects: MIDI parts, effect
                        // values, or MIDI effects.
                        if (observer.ObjectsType == typeof(WIVSMMidiPart))
                        {
                            switch(observer.NotifyType)
                            {
                                case VSMNotifyType.DidUpdateStylePresetID:
                                case VSMNotifyType.DidUpdateStyleName:
                                    {
                                        // Only the first selected part is shown, so a preset or
                                        // name change on any other part is ignored, as is a change
                                        // made while nothing is selected.
                                        var firstMidiPart = StyleViewModel.FirstSelectedMidiPart;
                                        if (firstMidiPart == null)
                                        {
                                            return;
                                        }
                                        // Repaints only if at least one changed object equals that
                                        // part; objects that are not MIDI parts are skipped by the
                                        // null check.
                                        if (!observer.Objects.Any(obj =>
                                        {
                                            var midiPart = obj as WIVSMMidiPart;
                                            if (midiPart == null)
                                            {
                                                return false;
                                            }
                                            return midiPart.Equals(firstMidiPart);
                                        }))
                                        {
                                            return;
                                        }
                                        UpdateViews();
                                    } break;

                                default:
                                    break;
                            }
                        }
                        else if (observer.ObjectsType == typeof(WIVSMEffectValue))
                        {
                            // Effect values matter only once their value has been updated; other
                            // notifications on them are ignored.
                            if (observer.NotifyType != VSMNotifyType.DidUpdateValue)
                            {
                                return;
                            }
                            var firstMidiPart = StyleViewModel.FirstSelectedMidiPart;
                            if (firstMidiPart == null)
                            {
                                return;
                            }
                            // A value counts only when its parent is a MIDI effect belonging to
                            // the first selected part; a value whose parent is not a
                            // WIVSMMidiEffect never triggers a repaint.
                            if (!observer.Objects.Any(obj =>
                            {
                                var effectValue = obj as WIVSMEffectValue;
                                if (effectValue != null)
                                {
                                    if (effectValue.Parent is WIVSMMidiEffect midiEffect)
                                    {
                                        return midiEffect.IsChildOfMidiPart(firstMidiPart);
                                    }
                                }
                                return false;
                            }))
                            {
                                return;
                            }
                            UpdateViews();
                        }
                        else if (observer.IsMidiEffectType)
                        {
                            // For MIDI effects only a bypass toggle changes what this panel shows.
                            switch(observer.NotifyType)
                            {
                                case VSMNotifyType.DidUpdateEffectBypass:
                                    {
                                        var firstMidiPart = StyleViewModel.FirstSelectedMidiPart;
                                        if (firstMidiPart == null)
                                        {
                                            return;
                                        }
                                        if (!observer.Objects.Any(obj =>
                                        {
                                            var midiEffect = obj as WIVSMMidiEffect;
                                            return midiEffect != null && midiEffect.IsChildOfMidiPart(firstMidiPart);
                                        }))
                                        {
                                            return;
                                        }
                                        UpdateViews();
                                    } break;

                                default:
                                    break;
                            }
                        }
                    } break;

                default:
                    break;
            }
        }
        
        /// <summary>
        /// Clears the name when no part is selected, and still forwards to the expression sub-view
        /// in both cases so it can refresh too.
        /// </summary>
        public void UpdateViews()
        {
            var firstMidiPart = StyleViewModel.FirstSelectedMidiPart;
            if (firstMidiPart != null)
            {
                this.xStyleNameTextBlock.Text = firstMidiPart.DisplayStyleName();
            }
            else
            {
                this.xStyleNameTextBlock.Text = string.Empty;
            }

            this.xExpression.UpdateViews();
        }
    }
}
