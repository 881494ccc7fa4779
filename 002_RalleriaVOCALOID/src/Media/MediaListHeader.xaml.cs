using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.Media
{
    // \~english
    // \brief Implements a custom control as the header of the list pane in the media window.
    public class MediaListHeader : Control
    {
        // \~english
        // \brief Defines internal states of the control.
        public enum ButtonType
        {
            /// <summary>
            /// INVALID is a sentinel for "no matching button" and maps to no sort type. The other
            /// values double as indexes for the four buttons.
            /// </summary>
            INVALID = -1,
            NAME = 0,
            KEY = 1,
            TEMPO = 2,
            TYPE = 3,
        };

        public static readonly DependencyProperty NameSortOrdinalIconProperty;
        public static readonly DependencyProperty NameSortReverseIconProperty;
        public static readonly DependencyProperty NameUnselectedIconProperty;
        public static readonly DependencyProperty KeySortOrdinalIconProperty;
        public static readonly DependencyProperty KeySortReverseIconProperty;
        public static readonly DependencyProperty KeyUnselectedIconProperty;
        public static readonly DependencyProperty TempoSortOrdinalIconProperty;
        public static readonly DependencyProperty TempoSortReverseIconProperty;
        public static readonly DependencyProperty TempoUnselectedIconProperty;
        public static readonly DependencyProperty TypeSortOrdinalIconProperty;
        public static readonly DependencyProperty TypeSortReverseIconProperty;
        public static readonly DependencyProperty TypeUnselectedIconProperty;
        private MediaSortButton nameButton;
        private MediaSortButton keyButton;
        private MediaSortButton tempoButton;
        private MediaSortButton typeButton;

        // \~english
        // \brief Gets or sets the icon of the "Name" toggle-button when sorted in the ordinal order.
        // \return The icon.
        public Object NameSortOrdinalIcon
        {
            get { return GetValue(NameSortOrdinalIconProperty); }
            set { SetValue(NameSortOrdinalIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Name" toggle-button when sorted in the reverse order.
        // \return The icon.
        public Object NameSortReverseIcon
        {
            get { return GetValue(NameSortReverseIconProperty); }
            set { SetValue(NameSortReverseIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Name" toggle-button when it is not selected.
        // \return The icon.
        public Object NameUnselectedIcon
        {
            get { return GetValue(NameUnselectedIconProperty); }
            set { SetValue(NameUnselectedIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Key" toggle-button when sorted in the ordinal order.
        // \return The icon.
        public Object KeySortOrdinalIcon
        {
            get { return GetValue(KeySortOrdinalIconProperty); }
            set { SetValue(KeySortOrdinalIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Key" toggle-button when sorted in the reverse order.
        // \return The icon.
        public Object KeySortReverseIcon
        {
            get { return GetValue(KeySortReverseIconProperty); }
            set { SetValue(KeySortReverseIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Key" toggle-button when it is not selected.
        // \return The icon.
        public Object KeyUnselectedIcon
        {
            get { return GetValue(KeyUnselectedIconProperty); }
            set { SetValue(KeyUnselectedIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Tempo" toggle-button when sorted in the ordinal order.
        // \return The icon.
        public Object TempoSortOrdinalIcon
        {
            get { return GetValue(TempoSortOrdinalIconProperty); }
            set { SetValue(TempoSortOrdinalIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Tempo" toggle-button when sorted in the reverse order.
        // \return The icon.
        public Object TempoSortReverseIcon
        {
            get { return GetValue(TempoSortReverseIconProperty); }
            set { SetValue(TempoSortReverseIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Tempo" toggle-button when it is not selected.
        // \return The icon.
        public Object TempoUnselectedIcon
        {
            get { return GetValue(TempoUnselectedIconProperty); }
            set { SetValue(TempoUnselectedIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Type" toggle-button when sorted in the ordinal order.
        // \return The icon.
        public Object TypeSortOrdinalIcon
        {
            get { return GetValue(TypeSortOrdinalIconProperty); }
            set { SetValue(TypeSortOrdinalIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Type" toggle-button when sorted in the reverse order.
        // \return The icon.
        public Object TypeSortReverseIcon
        {
            get { return GetValue(TypeSortReverseIconProperty); }
            set { SetValue(TypeSortReverseIconProperty, value); }
        }

        // \~english
        // \brief Gets or sets the icon of the "Type" toggle-button when it is not selected.
        // \return The icon.
        public Object TypeUnselectedIcon
        {
            get { return GetValue(TypeUnselectedIconProperty); }
            set { SetValue(TypeUnselectedIconProperty, value); }
        }

        // \~english
        // \brief Initializes a new instance of this control.
        static MediaListHeader()
        {
            // Registers properties.
            NameSortOrdinalIconProperty = DependencyProperty.Register("NameSortOrdinalIcon", typeof(Object), typeof(MediaListHeader));
            NameSortReverseIconProperty = DependencyProperty.Register("NameSortReverseIcon", typeof(Object), typeof(MediaListHeader));
            NameUnselectedIconProperty = DependencyProperty.Register("NameUnselectedIcon", typeof(Object), typeof(MediaListHeader));
            KeySortOrdinalIconProperty = DependencyProperty.Register("KeySortOrdinalIcon", typeof(Object), typeof(MediaListHeader));
            KeySortReverseIconProperty = DependencyProperty.Register("KeySortReverseIcon", typeof(Object), typeof(MediaListHeader));
            KeyUnselectedIconProperty = DependencyProperty.Register("KeyUnselectedIcon", typeof(Object), typeof(MediaListHeader));
            TempoSortOrdinalIconProperty = DependencyProperty.Register("TempoSortOrdinalIcon", typeof(Object), typeof(MediaListHeader));
            TempoSortReverseIconProperty = DependencyProperty.Register("TempoSortReverseIcon", typeof(Object), typeof(MediaListHeader));
            TempoUnselectedIconProperty = DependencyProperty.Register("TempoUnselectedIcon", typeof(Object), typeof(MediaListHeader));
            TypeSortOrdinalIconProperty = DependencyProperty.Register("TypeSortOrdinalIcon", typeof(Object), typeof(MediaListHeader));
            TypeSortReverseIconProperty = DependencyProperty.Register("TypeSortReverseIcon", typeof(Object), typeof(MediaListHeader));
            TypeUnselectedIconProperty = DependencyProperty.Register("TypeUnselectedIcon", typeof(Object), typeof(MediaListHeader));

            // Link this control to the style of MediaListHeader-type controls defined in the XAML file.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaListHeader), new FrameworkPropertyMetadata(typeof(MediaListHeader)));
        }

        // \~english
        // \brief Is called when apply the style to this control.
        // \details This function gets child controls specified in the XAML file.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Remove handlers from the old toggle-buttons.
            // It seems not necessarily required because derived controls are invalidated when the template is changed. 
            // We need them anyway in case the template is writtin by designers including the case that some are removed.
            if (nameButton != null) {
                // Handlers are removed before the fields are reassigned. This way, if the new
                // template returns the same button instance, it is not subscribed twice and one
                // click does not sort twice. A new delegate with the same target and method
                // removes the earlier one.
                nameButton.Click -= new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (keyButton != null) {
                keyButton.Click -= new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (tempoButton != null) {
                tempoButton.Click -= new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (typeButton != null) {
                typeButton.Click -= new RoutedEventHandler(OnClickSortButton_Click);
            }

            // `as` yields null when a part is missing or is not a MediaSortButton. Every later use
            // of these fields checks for null, so a template may omit any button.
            nameButton = this.GetTemplateChild("PART_NameButton") as MediaSortButton;
            keyButton = this.GetTemplateChild("PART_KeyButton") as MediaSortButton;
            tempoButton = this.GetTemplateChild("PART_TempoButton") as MediaSortButton;
            typeButton = this.GetTemplateChild("PART_TypeButton") as MediaSortButton;

            // Add handlers.
            if (nameButton != null) {
                nameButton.Click += new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (keyButton != null) {
                keyButton.Click += new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (tempoButton != null) {
                tempoButton.Click += new RoutedEventHandler(OnClickSortButton_Click);
            }
            if (typeButton != null) {
                typeButton.Click += new RoutedEventHandler(OnClickSortButton_Click);
            }
        }

        // \~english
        // \brief Is called when the toggle-button is clicked.
        // \details This function sorts the media list and updates UIs with the following rules.
        //  - When the "Name" toggle-button is clicked, set "Key," "Tempo," and "Type" toggle-buttons unchecked.
        //  - When the "Key" toggle-button is clicked, set "Name," "Tempo," and "Type" toggle-buttons unchecked.
        //  - When the "Tempo" toggle-button is clicked, set "Name," "Key," and "Type" toggle-buttons unchecked.
        //  - When the "Type" toggle-button is clicked, set "Name," "Key," and "Tempo" toggle-buttons unchecked.
        private void OnClickSortButton_Click(object sender, RoutedEventArgs e)
        {
            // All four buttons share this handler; the sender decides which sort applies.
            SortMediaList(sender);
        }

        // \~english
        // \brief Sets the checked status of the media sort button of the specified type.
        public bool SetMediaSortButtonCheckedStatus(ButtonType buttonType, bool status)
        {
            switch (buttonType)
            {
                case ButtonType.NAME:
                    if (nameButton != null) {
                        // This writes IsChecked directly and does not sort or clear the other
                        // buttons. Callers that need the list to match must sort it themselves.
                        nameButton.IsChecked = status;
                    }
                    break;
                case ButtonType.KEY:
                    if (keyButton != null) {
                        keyButton.IsChecked = status;
                    }
                    break;
                case ButtonType.TEMPO:
                    if (tempoButton != null) {
                        tempoButton.IsChecked = status;
                    }
                    break;
                case ButtonType.TYPE:
                    if (typeButton != null) {
                        typeButton.IsChecked = status;
                    }
                    break;
                // The method returns false only for INVALID or unknown values. For a valid type it
                // returns true even when that button is absent from the template and nothing was
                // set.
                case ButtonType.INVALID:
                default:
                    return false;
            }

            return true;
        }

        // \~english
        // \brief Converts the button type to sort type.
        private MediaViewModel.SortType ButtonTypeToSortType(ButtonType buttonType)
        {
            switch (buttonType) {
                case ButtonType.NAME:
                    return MediaViewModel.SortType.Name;
                case ButtonType.KEY:
                    return MediaViewModel.SortType.Key;
                case ButtonType.TEMPO:
                    return MediaViewModel.SortType.Tempo;
                case ButtonType.TYPE:
                    return MediaViewModel.SortType.Type;
                default:
                    break;
            }
            // Any type without a mapping, including INVALID, falls back to sorting by name.
            return MediaViewModel.SortType.Name;
        }

        // \~english
        // \brief Sorts the media list with the selected sort rule.
        private void SortMediaList(Object sender)
        {
            // DataContext is read on each click, so a replaced view model takes effect without
            // re-subscribing.
            var vm = DataContext as MediaViewModel;
            ToggleButton selectedButton;

            // Without a MediaViewModel as DataContext, or when the sender is not a ToggleButton, a
            // click changes nothing beyond the button's own toggle.
            if ((vm == null) || ((selectedButton = sender as ToggleButton) == null)) {
                return;
            }

            ButtonType buttonType = GetMediaSortButtonType(selectedButton);
            // A click from a button that no field matches leaves the sort rule and the other
            // buttons untouched.
            if (buttonType == ButtonType.INVALID) {
                return;
            }

            // Click is raised after the toggle, so IsChecked already holds the new state here. A
            // button that was cleared to null or was unchecked becomes true and sorts in ordinal
            // order. A checked button becomes false and sorts in reverse. Repeated clicks on one
            // button therefore alternate between ordinal and reverse. Only false maps to Reverse,
            // so a null state also gives Ordinal.
            MediaViewModel.SortOrder order = selectedButton.IsChecked == false ?
                MediaViewModel.SortOrder.Desc : MediaViewModel.SortOrder.Asc;

            // Instead of changing the value of "Rule.Type," we'll replace the rule structure in its entirety.
            // Therefore, Rule should be created for the new one.
            var rule = new MediaViewModel.SortRule
            {
                Type = ButtonTypeToSortType(buttonType),
                Order = order
            };

            vm.Rule = rule;
            // This reads the rule back through vm.Rule rather than using the local, so the sort
            // follows whatever the property holds after assignment.
            MediaViewModel.SortMediaListWithRule(vm.MediaList, vm.Rule);

            // Only INVALID makes this return false, and INVALID has already returned above, so the
            // refresh below runs after every valid click. The other buttons are cleared before the
            // view refresh, so a button clicked earlier can never stay checked next to the new
            // one.
            if (!SetMediaSortButtonIsCheckedNull(buttonType)) {
                return;
            }

            // This is the last step, so the list refresh sees the new rule and the already sorted
            // list.
            vm.DoUpdateView(this, UpdateViewTypeFlag.MediaList);
        }

        // \~english
        // \brief Gets button type from sender of the click event.
        private ButtonType GetMediaSortButtonType(ToggleButton button)
        {
            // An unnamed button cannot be told apart from the others, so it is treated as not a
            // sort button.
            if (button == null || String.IsNullOrEmpty(button.Name)) {
                return ButtonType.INVALID;
            }

            // Buttons are matched by Name, not by reference. A sender whose Name is empty is
            // INVALID even if it is one of these fields. Two parts sharing a Name resolve to the
            // first match in the order Name, Key, Tempo, Type.
            if ((nameButton != null) && (button.Name == nameButton.Name)) {
                return ButtonType.NAME;
            }

            if ((keyButton != null) && (button.Name == keyButton.Name)) {
                return ButtonType.KEY;
            }

            if ((tempoButton != null) && (button.Name == tempoButton.Name)) {
                return ButtonType.TEMPO;
            }

            if ((typeButton != null) && (button.Name == typeButton.Name)) {
                return ButtonType.TYPE;
            }

            return ButtonType.INVALID;
        }

        // \~english
        // \brief Sets the checked status of the other media sort buttonToggleButton to null except the button passed in the parameter.
        private bool SetMediaSortButtonIsCheckedNull(ButtonType buttonType)
        {
            switch (buttonType) {
                case ButtonType.NAME:
                    if (keyButton != null) {
                        // Null is used rather than false because false is read as reverse order
                        // when a button is clicked. After being cleared, the next click on one of
                        // these buttons toggles it to true and starts in ordinal order.
                        keyButton.IsChecked = null;
                    }
                    if (tempoButton != null) {
                        tempoButton.IsChecked = null;
                    }
                    if (typeButton != null) {
                        typeButton.IsChecked = null;
                    }
                    break;
                case ButtonType.KEY:
                    if (nameButton != null) {
                        nameButton.IsChecked = null;
                    }
                    if (tempoButton != null) {
                        tempoButton.IsChecked = null;
                    }
                    if (typeButton != null) {
                        typeButton.IsChecked = null;
                    }
                    break;
                case ButtonType.TEMPO:
                    if (nameButton != null) {
                        nameButton.IsChecked = null;
                    }
                    if (keyButton != null) {
                        keyButton.IsChecked = null;
                    }
                    if (typeButton != null) {
                        typeButton.IsChecked = null;
                    }
                    break;
                case ButtonType.TYPE:
                    if (nameButton != null) {
                        nameButton.IsChecked = null;
                    }
                    if (keyButton != null) {
                        keyButton.IsChecked = null;
                    }
                    if (tempoButton != null) {
                        tempoButton.IsChecked = null;
                    }
                    break;
                case ButtonType.INVALID:
                default:
                    return false;
            }

            return true;
        }
    }
}
