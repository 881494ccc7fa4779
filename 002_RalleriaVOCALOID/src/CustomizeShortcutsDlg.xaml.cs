/*
 * Runs the shortcut customisation dialog. It edits a cloned copy of the application's current
 * shortcut set and shows every command listed in categoryDictionary, grouped by menu category in a
 * tree of data grids. The user can record key combinations and can switch, import, export, rename
 * and delete presets. Edits go to NomineeShortcutManager and are compared with
 * originalShortcutManager, a snapshot renewed on each successful save, to decide whether unsaved
 * changes exist. The first edit of a system preset copies it into a new user preset first. Every
 * prompt is wrapped in isShowingModalDialog, so the focus-loss close in OnDeactivated ignores the
 * dialog's own prompts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.Properties;
using FilePath = Ralleria.VOCALOID.PathResource.FilePath;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Interaction logic for CustomizeShortcutsDlg.xaml
    /// </summary>
    public partial class CustomizeShortcutsDlg : DialogBase
    {
        /// <summary>
        /// Set once closing starts; it stops OnDeactivated from calling Close again on a window
        /// that is already closing.
        /// </summary>
        bool isClosed;
        /// <summary>
        /// True while a message box, file dialog or child dialog opened from here is up. Focus
        /// moving to that window raises Deactivated, and without this flag the dialog would close
        /// itself under its own prompt.
        /// </summary>
        bool isShowingModalDialog;
        /// <summary>
        /// Placed between the texts of a command's keys in the one-line summary shown in the tree;
        /// two keys with texts A and B become "A | B".
        /// </summary>
        const string separator = " | ";
        /// <summary>
        /// Snapshot of the shortcut set as last loaded or saved. IsDirty compares the working copy
        /// with it, and RestoreNomineeShortcutManager copies it back. It is always replaced with a
        /// clone, so later edits to the working copy cannot reach it.
        /// </summary>
        private ShortcutManager? originalShortcutManager;
        /// <summary>
        /// Each category lists its commands in its own DataGrid. This remembers the grid that holds
        /// the current selection, so that selecting in another grid can clear the old one and only
        /// one command is selected at a time.
        /// </summary>
        private DataGrid? selectedDataGrid;
        /// <summary>
        /// Command row whose keys fill the key list; register, delete and reset act on this leaf.
        /// </summary>
        private ShortcutKeyTreeLeaf? selectedLeaf;
        /// <summary>
        /// Text of the key list item that was selected when the mouse went down.
        /// OnSelectionChangedKeyList uses it to turn a click on the already selected item into a
        /// deselection.
        /// </summary>
        string lastSelectedKeyListText = string.Empty;

        /// <summary>
        /// Heading of the key list, built as "category - command" from the selected leaf and
        /// cleared when the preset changes.
        /// </summary>
        public static readonly DependencyProperty KeyListTitleProperty = DependencyProperty.Register(nameof(KeyListTitle), typeof(string), typeof(CustomizeShortcutsDlg), new PropertyMetadata(string.Empty));
        public string? KeyListTitle { get => (string)GetValue(KeyListTitleProperty); private set => SetValue(KeyListTitleProperty, value); }

        /// <summary>
        /// Text of the command search box; SetTreeItemsVisibility treats the placeholder text
        /// itself as no filter.
        /// </summary>
        public static readonly DependencyProperty CommandsSearchTextProperty = DependencyProperty.Register(nameof(CommandsSearchText), typeof(string), typeof(CustomizeShortcutsDlg), new PropertyMetadata(string.Empty));
        public string CommandsSearchText { get => (string)GetValue(CommandsSearchTextProperty); private set => SetValue(CommandsSearchTextProperty, value); }

        /// <summary>
        /// "category - command" name of the command that already owns the key just pressed, shown
        /// together with xTextDuplicatedMessage.
        /// </summary>
        public static readonly DependencyProperty DuplicatedTextProperty = DependencyProperty.Register(nameof(DuplicatedText), typeof(string), typeof(CustomizeShortcutsDlg), new PropertyMetadata(string.Empty));
        public string DuplicatedText { get => (string)GetValue(DuplicatedTextProperty); private set => SetValue(DuplicatedTextProperty, value); }

        /// <summary>
        /// Display text of the captured key combination; register does nothing while it is empty.
        /// </summary>
        public static readonly DependencyProperty InputKeyTextProperty = DependencyProperty.Register(nameof(InputKeyText), typeof(string), typeof(CustomizeShortcutsDlg), new PropertyMetadata(string.Empty));
        public string InputKeyText { get => (string)GetValue(InputKeyTextProperty); private set => SetValue(InputKeyTextProperty, value); }

        /// <summary>
        /// The data source displayed in the TreeView. 
        /// </summary>
        public ObservableCollection<ShortcutKeyTreeBranch> ShortcutKeyTreeSource { get; private set; } =
            new ObservableCollection<ShortcutKeyTreeBranch>();

        /// <summary>
        /// The shortcut key string presented in the key list. 
        /// </summary>
        public ObservableCollection<string> KeyListDisplayShortcutKeys { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// The shortcut manager that is being edited.
        /// </summary>
        public ShortcutManager? NomineeShortcutManager { get; set; }

        /// <summary>
        /// The preset property which is sourced to each item of preset combo box.
        /// </summary>
        public ObservableCollection<PresetProperty> PresetProperties { get; private set; } = new ObservableCollection<PresetProperty>();

        /// <summary>
        /// The system preset properties 
        /// </summary>
        private List<PresetProperty> SystemPresetProperties { get; set; } = new List<PresetProperty>();

        /// <summary>
        /// The user preset properties 
        /// </summary>
        private List<PresetProperty> UserPresetProperties { get; set; } = new List<PresetProperty>();

        /// <summary>
        /// The both list of system preset and user preset, separator doesn't include.
        /// </summary>
        private IEnumerable<PresetProperty> PresetPropertiesWithoutSeparator => SystemPresetProperties.Union(UserPresetProperties);

        /// <summary>
        /// The shortcut key property which is being nominated
        /// </summary>
        ShortcutKey NominatedShortcutKey { get; set; }

        /// <summary>
        /// True only when a working copy exists and EqualData reports that it differs from the
        /// snapshot. With no working copy the dialog counts as clean, so nothing prompts to save.
        /// </summary>
        private bool IsDirty => !(NomineeShortcutManager?.EqualData(originalShortcutManager) ?? true);

        /// <summary>
        /// The category dictionary whose key is the name of category and value is the array of command is belonging to the own category.
        /// </summary>
        readonly Dictionary<string, List<RoutedUICommand>> categoryDictionary =
            new Dictionary<string, List<RoutedUICommand>>
            {
                {
                    Properties.Resources.MainMenu_File_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.FileNewCommand,
                        CommandLibrary.ImportVprCommand,
                        CommandLibrary.ImportVsqxCommand,
                        CommandLibrary.ImportPpsfCommand,
                        CommandLibrary.ImportMidiCommand,
                        CommandLibrary.ImportAudioCommand,
                        CommandLibrary.ImportTempoAndTimeSigCommand,
                        CommandLibrary.FileExportMidiCommand,
                        CommandLibrary.AudioMixdownCommand,
                    }
                },
                {
                    Properties.Resources.MainMenu_Edit_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.EditUndoCommand,
                        CommandLibrary.EditRedoCommand,
                        CommandLibrary.EditCutCommand,
                        CommandLibrary.EditCopyCommand,
                        CommandLibrary.EditPasteCommand,
                        CommandLibrary.EditRemoveCommand,
                        CommandLibrary.EditDuplicateCommand,
                        CommandLibrary.EditSelectAllCommand,
                        CommandLibrary.ShowAddTrackDialogCommand,
                        CommandLibrary.AddMidiAiTrackCommand,
                        CommandLibrary.AddMidiTrackCommand,
                        CommandLibrary.AddAudioTrackCommand,
                        CommandLibrary.DuplicateTrackCommand,
                        CommandLibrary.InsertSilenceCommand,
                        CommandLibrary.DeleteTimeCommand,
                        CommandLibrary.JoinEventsCommand,
                        CommandLibrary.SetArrowEditModeCommand,
                        CommandLibrary.SetPencilEditModeCommand,
                        CommandLibrary.SetLineEditModeCommand,
                        CommandLibrary.SetPaintToolGroupCommand,
                        CommandLibrary.SetScissorsEditModeCommand,
                        CommandLibrary.SetPitchModeCommand,
                        CommandLibrary.SetPitchPencilModeCommand,
                        CommandLibrary.SetPitchEraserModeCommand,
                        CommandLibrary.SetPitchToolGroupCommand,
                        CommandLibrary.SetVibratoModeCommand,
                        CommandLibrary.SetAmplitudeModeCommand,
                        CommandLibrary.SetPhonemeTimingModeCommand,
                        CommandLibrary.SetEmotionModeCommand,
                        CommandLibrary.ToggleBreathBypassCommand,
                        CommandLibrary.ToggleRobotVoiceBypassCommand,
                        CommandLibrary.PartHalfTempoCommand,
                        CommandLibrary.PartDoubleTempoCommand,
                        CommandLibrary.QuantizeNextCommand,
                        CommandLibrary.QuantizePreviousCommand,
                        CommandLibrary.Quantize1Command,
                        CommandLibrary.Quantize2Command,
                        CommandLibrary.Quantize4Command,
                        CommandLibrary.Quantize8Command,
                        CommandLibrary.Quantize16Command,
                        CommandLibrary.Quantize32Command,
                        CommandLibrary.Quantize64Command,
                        CommandLibrary.QuantizeTripletCommand,
                        CommandLibrary.QuantizeOffCommand,
                        CommandLibrary.FullQuantizeNotesCommand,
                        CommandLibrary.HalfQuantizeNotesCommand,
                        CommandLibrary.ResetControlParametersToDefaultCommand,
                        CommandLibrary.PastePartPropertyCommand,
                        CommandLibrary.PasteNotePropertyCommand,
                    }
                },
                {
                    Properties.Resources.MainMenu_Job_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.AddPartToMediaCommand,
                        CommandLibrary.PartAudioMixdownCommand,
                        CommandLibrary.NormalizeWaveCommand,
                        CommandLibrary.InsertLyricsCommand,
                        CommandLibrary.ShiftLyricsLeftCommand,
                        CommandLibrary.ShiftLyricsRightCommand,
                        CommandLibrary.ResetLyricsCommand,
                        CommandLibrary.InsertRestCommand,
                        CommandLibrary.TransposeNoteCommand,
                        CommandLibrary.StaccatoNoteCommand,
                        CommandLibrary.DivideNoteCommand,
                        CommandLibrary.ExtractLyricsCommand,
                        CommandLibrary.NormalizeNoteCommand,
                        CommandLibrary.SplitNoteCommand,
                        CommandLibrary.ConvertPhoneticSymbolsCommand,
                        CommandLibrary.ChangeInputtingModeCommand,
                        CommandLibrary.LyricInputModeLetterCommand,
                        CommandLibrary.LyricInputModePhoneticSymbolCommand,
                        CommandLibrary.TogglePhonemeLockCommand,
                        CommandLibrary.TogglePlaybackGuideSoundCommand
                    }
                },
                {
                    Properties.Resources.MainMenu_Transport_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.StartPlaybackCommand,
                        CommandLibrary.StopPlaybackCommand,
                        CommandLibrary.ToggleAudioPlayCommand,
                        CommandLibrary.RecordCommand,
                        CommandLibrary.ToggleRepeatPlaybackCommand,
                        CommandLibrary.SetMarkersToSelectedPartsCommand,
                        CommandLibrary.SetStartMarkerCommand,
                        CommandLibrary.SetEndMarkerCommand,
                        CommandLibrary.ToggleAutoScrollCommand,
                        CommandLibrary.BeginEditSongPositionCommand,
                        CommandLibrary.ToggleSoloCommand,
                        CommandLibrary.ToggleMuteCommand,
                        CommandLibrary.ToggleGlobalSoloCommand,
                        CommandLibrary.ToggleGlobalMuteCommand,
                        CommandLibrary.ForwardByGridCommand,
                        CommandLibrary.RewindByGridCommand,
                        CommandLibrary.ForwardByBarCommand,
                        CommandLibrary.RewindByBarCommand,
                        CommandLibrary.FastForwardByBarCommand,
                        CommandLibrary.FastRewindByBarCommand
                    }
                },
                {
                    Properties.Resources.MainMenu_View_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.ToggleTimeSigTrackCommand,
                        CommandLibrary.ToggleTempoTrackCommand,
                        CommandLibrary.ToggleMainTrackCommand,
                        CommandLibrary.ToggleEditorDivisionCommand,
                        CommandLibrary.ToggleMixerDivisionCommand,
                        CommandLibrary.ToggleMediaBrowserCommand,
                        CommandLibrary.ToggleInspectorCommand,
                        CommandLibrary.ToggleLowerZoneCommand,
                        CommandLibrary.ToggleControlParameterAreaCommand,
                        CommandLibrary.ZoomInHorizontallyCommand,
                        CommandLibrary.ZoomOutHorizontallyCommand,
                        CommandLibrary.ZoomInVerticallyCommand,
                        CommandLibrary.ZoomOutVerticallyCommand,
                        CommandLibrary.ZoomFullCommand,
                        CommandLibrary.ZoomToSelectedPartsCommand
                    }
                },
                {
                    Properties.Resources.MainMenu_Settings_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.PreferencesCommand,
                        CommandLibrary.CustomizeShortcutsCommand,
                    }
                },
                {
                    Properties.Resources.MainMenu_Help_Header,
                    new List<RoutedUICommand>
                    {
                        CommandLibrary.ShowAboutCommand,
                        CommandLibrary.OpenManualCommand,
                        CommandLibrary.OpenTutorialCommand,
                        CommandLibrary.CheckUpdateCommand,
                        CommandLibrary.DownloadContentsCommand,
                        CommandLibrary.OpenNewsCommand,
                        CommandLibrary.OpenOfficialSiteCommand,
                        CommandLibrary.ShowVoiceBanksVersionCommand
                    }
                },
            };

        /// <summary>
        /// The inner structure of preset properties
        /// </summary>
        public struct PresetProperty
        {
            /// <summary>
            /// Marker returned by lookups and parsing on failure. Callers test for it by comparing
            /// PresetID with None.PresetID.
            /// </summary>
            public static PresetProperty None => new PresetProperty(string.Empty, string.Empty, string.Empty, string.Empty);

            /// <summary>
            /// Identifies the preset; user presets get a fresh GUID, and their file is named after
            /// it.
            /// </summary>
            public string PresetID { get; set; }
            /// <summary>
            /// ID of the system preset a user preset was derived from; the reset button reads a
            /// command's default keys from that system preset.
            /// </summary>
            public string BasePresetID { get; set; }
            public string PresetName { get; set; }
            /// <summary>
            /// File the preset is read from and saved to; for user presets it lies in the user
            /// shortcut folder.
            /// </summary>
            public string PresetFilePath { get; set; }

            /// <summary>
            /// Being a struct, copies compare field by field in IndexOf, Remove and Union, so a
            /// copy whose name was changed no longer matches the stored entry until it is written
            /// back.
            /// </summary>
            public PresetProperty(string presetID, string basePresetID, string presetName, string presetFilePath)
            {
                PresetID = presetID;
                BasePresetID = basePresetID;
                PresetName = presetName;
                PresetFilePath = presetFilePath;
            }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public CustomizeShortcutsDlg()
        {
            this.InitializeComponent();

            // Without a current shortcut set the lists stay empty, and the search and deactivation
            // handlers below are never attached.
            if (App.CurrentShortcutManager == null) return;
            // Two independent clones: one to edit, and one kept unchanged as the reference for
            // IsDirty and discard.
            originalShortcutManager = App.CurrentShortcutManager.Clone();
            NomineeShortcutManager = App.CurrentShortcutManager.Clone();

            // Builds the command tree from the working copy, then reads the preset files and
            // selects the matching entry in the combo box.
            this.InitializeShortcutKeyData();
            this.InitializePresetProperties();

            Icon = Assets.Icon;

            // SetTreeItemsVisibility compares the search text against this same resource string
            // and treats it as no filter.
            TextBoxPlaceholder.SetPlaceholder(
                xCommandsSearchTextBox,
                Properties.Resources.CustomizeShortcutDlg_CommandsSearchTextBoxPlaceholder);

            // Both events rerun the filter; each run expands the whole tree and recomputes the
            // visibility of every item.
            xCommandsSearchTextBox.TextChanged += OnCommandsSearchTextChanged;
            xCommandsSearchTextBox.PreviewTextInput += OnCommandsSearchPreviewTextInput;
            // Closing when focus leaves makes the dialog behave like a popup; see
            // isShowingModalDialog.
            Deactivated += OnDeactivated;

            // With no presets at all, there's nothing to edit or choose: disable
            // the editing / preset controls (the lists will be empty anyway)
            if (SystemPresetProperties.Count == 0 && UserPresetProperties.Count == 0)
            {
                xConfirmationButton.IsEnabled = false;
                xInputKeyTextBox.IsEnabled = false;
                xKeyList.IsEnabled = false;
                xImportButton.IsEnabled = false;
                xInputKeyTextBox.IsEnabled = false;
                xPresetComboBox.IsEnabled = false;
                xExportButton.IsEnabled = false;
                xRenameButton.IsEnabled = false;
                xPresetDeleteButton.IsEnabled = false;
                xShortcutKeyDeleteButton.IsEnabled = false;
                xShortcutKeyRegisterButton.IsEnabled = false;
                xShortcutKeyResetButton.IsEnabled = false;
                xShortcutTreeView.IsEnabled = false;
            }
        }

        /// <summary>
        /// ShortcutKeyTreeSource is replaced as a whole in the constructor, and pointing the tree
        /// at it on load makes the tree use that finished collection.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            xShortcutTreeView.DataContext = ShortcutKeyTreeSource;
        }

        /// <summary>
        /// Closes the dialog when another window takes focus, unless closing has already begun or
        /// one of this dialog's own prompts took the focus.
        /// </summary>
        private void OnDeactivated(object? sender, EventArgs e)
        {
            if (isClosed)
            {
                return;
            }

            if (isShowingModalDialog == true)
            {
                return;
            }

            Close();
        }

        /// <summary>
        /// Runs for every close, including the one started by setting DialogResult and the one
        /// started by OnDeactivated's Close. isClosed is set first, so deactivation during the
        /// prompts below does not start a second close.
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs e)
        {
            isClosed = true;

            // With no presets at all, there is nothing to save.
            if (!PresetProperties.Any())
            {
                return;
            }

            // SelectedItem holds a boxed PresetProperty. Unboxing to the nullable type yields null
            // instead of throwing when nothing is selected.
            var presetProperty = (PresetProperty?)xPresetComboBox.SelectedItem;
            if (presetProperty == null)
            {
                // The close is not cancelled here, so the dialog still closes, without
                // DialogResult being set to true.
                MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageClosingError);
                return;
            }

            // Ask to save pending edits; when it is canceled, the dialog stays open.
            if (OverwriteShortcutManager((PresetProperty)presetProperty) == false)
            {
                e.Cancel = true;
                return;
            }

            // Reached when there were no pending edits, or when they were saved or discarded.
            DialogResult = true;
        }

        private void OnCommandsSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            this.SearchCommandsIncrementally();
        }

        private void OnCommandsSearchPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            this.SearchCommandsIncrementally();
        }

        /// <summary>
        /// A new selection in the tree drops any key combination captured for the previous command.
        /// </summary>
        private void OnSelectedItemChangedShortcutTreeView(
            object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            this.ClearNominatedData();
        }

        /// <summary>
        /// Marks the wheel event handled and raises a fresh MouseWheelEvent directly on the first
        /// ScrollViewer found inside the tree, so the tree's own scroll viewer receives the wheel
        /// rather than the element under the pointer.
        /// </summary>
        private void OnPreviewMouseWheelShortcutTreeView(object sender, MouseWheelEventArgs e)
        {
            var tree = sender as TreeView;
            var scrollViewer = tree?.FindChildren<ScrollViewer>(true).FirstOrDefault();
            if (scrollViewer == null)
                return;

            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = sender,
            };
            scrollViewer.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Shared by every category grid; sender is the grid whose selection changed.
        /// </summary>
        void OnSelectionChangedCommandKeyDataGrid(object sender, SelectionChangedEventArgs e)
        {
            if (NomineeShortcutManager == null)
                return;
            // Deselecting a row arrives here with no added items and is ignored. This includes the
            // clearing of the previously used grid below, so that clearing does not wipe the key
            // list.
            if (e.AddedItems.Count <= 0)
                return;
            if (sender is not DataGrid dataGrid)
                return;
            if (selectedDataGrid != dataGrid)
            {
                if (selectedDataGrid != null)
                    selectedDataGrid.SelectedItem = null;
                selectedDataGrid = dataGrid;
            }

            // Only ShortcutKeyTreeLeaf rows fill the key list; any other item leaves it as it was.
            selectedLeaf = selectedDataGrid.SelectedItem as ShortcutKeyTreeLeaf;
            if (selectedLeaf == null)
                return;

            ClearNominatedData();

            // Rebuilds the key list from the leaf's keys, one entry per key in the same order.
            // List indices therefore match selectedLeaf.ShortcutKeys, which register and delete
            // rely on.
            KeyListDisplayShortcutKeys.Clear();
            foreach (var shortcutKey in selectedLeaf.ShortcutKeys)
            {
                KeyListDisplayShortcutKeys.Add(shortcutKey.CreateShortcutKeyText());
            }

            KeyListTitle = CreateCommandFullName(selectedLeaf.CategoryName, selectedLeaf.DisplayCommandText);
            // Nothing in the key list starts selected, so a following register appends instead of
            // replacing.
            xKeyList.SelectedIndex = -1;
            UpdateShortcutKeyResetButtonEnabled(NomineeShortcutManager.PresetID);
            UpdateShortcutKeyRegisterButtonEnabled();
        }

        /// <summary>
        /// Marks the left-button event from a grid as handled so that it routes no further.
        /// </summary>
        void OnMouseLeftDownCommandKeyDataGrid(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Pending edits of the current preset are resolved first, because the import can end by
        /// switching presets.
        /// </summary>
        void OnClickImportButton(object sender, RoutedEventArgs e)
        {
            if (xPresetComboBox.SelectedItem == null)
                return;
            var presetProperty = (PresetProperty)xPresetComboBox.SelectedItem;

            if (OverwriteShortcutManager((PresetProperty)presetProperty) == false)
                return;

            // Open archived shortcut key preset file
            var lastUsedFilePath = App.Shared?.Document?.LastDirectoryUri?.LocalPath;
            // Starts in the folder the document used last if it still exists, otherwise in the
            // user's Documents folder.
            var initDir = Directory.Exists(lastUsedFilePath) ?
                lastUsedFilePath : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var openFileDialog = new OpenFileDialog
            {
                Filter = Properties.Resources.FileDlg_ShortcutKey_Filter,
                FilterIndex = 0,
                InitialDirectory = initDir,
            };

            // Show open file dialog box
            isShowingModalDialog = true;
            // ShowDialog returns a nullable bool; only an explicit false counts as cancel below.
            var result = openFileDialog.ShowDialog(Application.Current?.MainWindow);
            isShowingModalDialog = false;
            if (result != false)
            {
                // Archived preset manager
                var presetManager = new ShortcutManager();
                // The file is loaded into a fresh manager, so a file that fails to parse leaves
                // the working copy untouched.
                if (presetManager.DeserializePresetFile(openFileDialog.FileName) == false)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(
                        this,
                        Properties.Resources.CustomizeShortcutDlg_MessageOpenShortcutKeyPresetFileError);
                    isShowingModalDialog = false;
                    return;
                }

                // The imported preset keeps its base preset but gets a new GUID, so importing the
                // same file twice yields two separate presets. Its name is made unique against
                // both system and user presets.
                presetManager.PresetID = GeneratePresetID();
                presetManager.PresetName = GenerateUniquePresetName(
                    presetManager.PresetName,
                    PresetPropertiesWithoutSeparator.Select(x => x.PresetName).ToList());
                // The copy is written into the user folder as "<ID>.vkeys", where the user preset
                // scan finds it on the next start.
                var presetFilePath = CreateUserPresetFilePath(presetManager.PresetID);
                var importedPresetProperty = new PresetProperty(
                    presetManager.PresetID,
                    presetManager.BasePresetID,
                    presetManager.PresetName,
                    presetFilePath);

                // On a failed write the preset lists stay unchanged and the selection is not
                // touched.
                if (presetManager.SerializePresetFile(presetFilePath) == false)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(
                        this,
                        Properties.Resources.CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError);
                    isShowingModalDialog = false;
                    return;
                }

                // The entry is added only after the copy is on disk; LoadPresetProperties then
                // rebuilds and sorts the combo box list.
                UserPresetProperties.Add(importedPresetProperty);
                LoadPresetProperties();
                isShowingModalDialog = true;
                var importResult = MessageBoxDeliverer.GeneralOKQuestion(this, Properties.Resources.CustomizeShortcutDlg_ChageedImportPresetFile);
                isShowingModalDialog = false;
                // OK selects the new preset, which runs OnSelectionChangedPresetComboBox and loads
                // it from the copied file. Otherwise the previous entry is selected again, and
                // that handler returns at once because its ID matches the working copy.
                xPresetComboBox.SelectedItem = importResult == MessageBoxResult.OK ? importedPresetProperty : presetProperty;

                App.Shared?.Document?.AssignLastDirectoryPath(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Writes the working copy, after OverwriteShortcutManager has resolved pending edits, to a
        /// file the user picks. UpdatePresetButtonEnabled enables this button only for user
        /// presets.
        /// </summary>
        void OnClickExportButton(object sender, RoutedEventArgs e)
        {
            if (NomineeShortcutManager == null || App.Shared?.Document == null)
                return;

            if (xPresetComboBox.SelectedItem == null)
                return;
            var presetProperty = (PresetProperty)xPresetComboBox.SelectedItem;

            if (OverwriteShortcutManager((PresetProperty)presetProperty) == false)
                return;

            var lastUsedFilePath = App.Shared?.Document?.LastDirectoryUri?.LocalPath;
            var initDir = Directory.Exists(lastUsedFilePath) ?
                lastUsedFilePath : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            isShowingModalDialog = true;
            var dlg = new SaveFileDialog
            {
                Filter = Properties.Resources.FileDlg_ShortcutKey_Filter,
                FileName = presetProperty.PresetName,
                ValidateNames = false,
                InitialDirectory = initDir,
            };
            dlg.InitialDirectory = Directory.Exists(lastUsedFilePath) ?
                lastUsedFilePath : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            isShowingModalDialog = true;
            var result = dlg.ShowDialog();
            isShowingModalDialog = false;

            if (result == false)
                return;

            // Check validity of export path name
            PathError pathError = MainViewModel.CheckFullPath(dlg.FileName);
            // A path error whose message is null is not reported, and the export goes on.
            if (pathError != PathError.Valid)
            {
                string? errmsg = MainViewModel.CheckFullPathErrorMessage(pathError);
                if (errmsg != null)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(this, errmsg);
                    isShowingModalDialog = false;
                    return;
                }
            }

            // Confirm overwrite the preset file.
            if (File.Exists(dlg.FileName))
            {
                isShowingModalDialog = true;
                var confirm = MessageBoxDeliverer.GeneralOKQuestion(
                    this, Properties.Resources.CustomizeShortcutDlg_PresetFileOverWrite);
                isShowingModalDialog = false;
                if (confirm != MessageBoxResult.OK)
                    return;
            }

            // Overwrite the preset file
            var directory = Document.GetDirectoryName(dlg.FileName);
            var fileName = Document.GetFileNameWithoutExtension(dlg.FileName);
            // The directory and the base name are passed separately, so the extension typed in the
            // dialog is not handed to SerializePresetFile.
            if (NomineeShortcutManager.SerializePresetFile(directory, fileName) == false)
            {
                isShowingModalDialog = true;
                MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError);
                isShowingModalDialog = false;
                return;
            }

            // Remembered so that import and export next start in this folder.
            App.Shared?.Document?.AssignLastDirectoryPath(dlg.FileName);
        }

        /// <summary>
        /// Saves pending edits to the selected preset's file; if that fails, the edits are dropped
        /// by restoring the snapshot. Setting DialogResult closes the dialog through OnClosing,
        /// which prompts again only if the working copy still differs from the snapshot.
        /// </summary>
        void OnClickConfirmationButton(object sender, RoutedEventArgs e)
        {
            if ((xPresetComboBox.SelectedItem != null) && IsDirty)
            {
                var presetProperty = (PresetProperty)xPresetComboBox.SelectedItem;
                if (SaveNomineeShortcutManager(presetProperty) == false)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageConfirmationButtonError);
                    isShowingModalDialog = false;
                    RestoreNomineeShortcutManager();
                }
            }

            DialogResult = true;
        }

        /// <summary>
        /// Restores the working copy to the last load or save and refreshes every tree row. A
        /// system preset that was already turned into a user preset stays one, because
        /// TurnIntoUserPreset saved that copy.
        /// </summary>
        void OnClickDiscardButton(object sender, RoutedEventArgs e)
        {
            isShowingModalDialog = true;
            var confirm = MessageBoxDeliverer.GeneralOKQuestion(this, Properties.Resources.CustomizeShortcutDlg_MessageDiscardPreset);
            isShowingModalDialog = false;
            if (confirm == MessageBoxResult.OK)
            {
                RestoreNomineeShortcutManager();
                UpdateShortcutKeyData();
                xDiscardButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Removes the key selected in the key list from the selected command.
        /// </summary>
        void OnClickShortcutKeyDeleteButton(object sender, RoutedEventArgs e)
        {
            if (NomineeShortcutManager == null || selectedLeaf == null)
                return;

            var index = xKeyList.SelectedIndex;

            // With nothing selected in the key list there is no key to remove.
            if (index < 0)
                return;

            isShowingModalDialog = true;
            var confirm = MessageBoxDeliverer.GeneralOKQuestion(this, Properties.Resources.CustomizeShortcutDlg_MessageShortcutKeyDelete);
            isShowingModalDialog = false;
            // Any answer other than None or Cancel goes on to delete.
            switch (confirm)
            {
                case MessageBoxResult.None:
                case MessageBoxResult.Cancel:
                    return;
            }

            var item = selectedLeaf.ShortcutKeys[index];
            if (selectedLeaf.ShortcutKeys.Contains(item) == false)
            {
                return;
            }

            // Text of the removed key, compared below with the captured input so that a capture
            // showing the key just deleted is cleared.
            var deletedText = xKeyList.SelectedValue as string;

            // Editing a system preset first copies it into a user preset, so the change lands in
            // the user copy.
            TurnIntoUserPreset();
            if (selectedLeaf.Command == null)
            {
                return;
            }
            if (NomineeShortcutManager.Clear(selectedLeaf.Command, item) == false)
            {
                return;
            }

            selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(selectedLeaf.ShortcutKeys);

            // Same index as in ShortcutKeys, since the key list was built from that list in order.
            KeyListDisplayShortcutKeys.RemoveAt(index);
            xKeyList.SelectedItem = null;
            UpdateShortcutKeyResetButtonEnabled(NomineeShortcutManager.PresetID);
            UpdateDiscardButtonEnabled();
            if (xInputKeyTextBox.Text == deletedText)
            {
                this.ClearNominatedData();
            }
        }

        /// <summary>
        /// Puts the selected command's keys back to those of the base system preset. The button is
        /// enabled only for user presets, so no TurnIntoUserPreset call is needed here.
        /// </summary>
        void OnClickShortcutKeyResetButton(object sender, RoutedEventArgs e)
        {
            if (NomineeShortcutManager == null || selectedLeaf == null || selectedLeaf.Command == null)
                return;

            isShowingModalDialog = true;
            var result = MessageBoxDeliverer.GeneralOKQuestion(this,
                Properties.Resources.CustomizeShortcutDlg_MessageResetShortcutKey);
            isShowingModalDialog = false;
            if (result != MessageBoxResult.OK)
                return;

            try
            {
                PresetProperty selectedItem = (PresetProperty)xPresetComboBox.SelectedItem;
                // The base preset's manager is cloned, so the reads below never touch the
                // application's system managers.
                var systemManager = CreateSystemShortcutManager(selectedItem.BasePresetID);
                var shortcuts = systemManager.GetShortcutKeys(selectedLeaf.Command);
                // The base preset gives this command no keys, so all of its keys are removed.
                if (shortcuts.Count == 0)
                {
                    ClearSelectedLeafShortcutKeys();
                    return;
                }

                // A key can belong to only one command. Each default key now held by some other
                // command is collected and taken from that command first. If the base gives Ctrl+S
                // to this command but the user moved Ctrl+S to another command, that command loses
                // Ctrl+S before this one gets it back.
                var duplicatedCommandToKeyPairs = new List<KeyValuePair<RoutedUICommand, ShortcutKey>>();
                for (var i = 0; i < shortcuts.Count; i++)
                {
                    // Command(key) gives the command currently holding that key in the working
                    // copy, or null.
                    var value = NomineeShortcutManager.Command(shortcuts[i]);
                    if ((value != null) && (value != selectedLeaf.Command))
                    {
                        duplicatedCommandToKeyPairs.Add(new KeyValuePair<RoutedUICommand, ShortcutKey>(value, shortcuts[i]));
                    }
                }

                if (duplicatedCommandToKeyPairs.Count > 0)
                {
                    foreach (var pair in duplicatedCommandToKeyPairs)
                    {
                        NomineeShortcutManager.Clear(pair.Key, pair.Value);
                    }

                    // Other commands lost keys, so all rows are refreshed.
                    UpdateShortcutKeyData();
                }

                // Clears the command's current keys and appends the defaults in base order, giving
                // exactly the base set.
                NomineeShortcutManager.Clear(selectedLeaf.Command);
                foreach (var shortcutKey in shortcuts)
                {
                    NomineeShortcutManager.AppendShortcutKey(selectedLeaf.Command, shortcutKey);
                }

                ClearNominatedData();
                UpdateSelectedLeafKeyList(NomineeShortcutManager.GetShortcutKeys(selectedLeaf.Command));
                UpdateShortcutKeyResetButtonEnabled(NomineeShortcutManager.PresetID);
                UpdateShortcutKeyRegisterButtonEnabled();
            }
            finally
            {
                // Runs on every path, including the early return when the base has no keys.
                UpdateDiscardButtonEnabled();
            }
        }

        /// <summary>
        /// Captures a key combination instead of typing text. Handled is set in finally, so the box
        /// never receives the keystroke as input.
        /// </summary>
        void OnPreviewKeyDownInputKeyText(object sender, KeyEventArgs e)
        {
            if (NomineeShortcutManager == null)
                return;

            try
            {
                // If it can not handle the key event, send it to the KeyDown event of this element instance
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                // Obtain the state of modifier key just whether key pressed or released
                var mod = Keyboard.Modifiers;

                // Adjust of the state of modifier key when it is only the modifier key which is pressed.
                if ((key == 0) && (mod != ModifierKeys.None))
                    mod = ModifierKeys.None;

                var shortcutKey = new ShortcutKey(key, mod);
                // An empty combination keeps any earlier capture; only when nothing was captured
                // before is the register button turned off.
                if (shortcutKey == ShortcutKey.None)
                {
                    if (string.IsNullOrEmpty(InputKeyText))
                        xShortcutKeyRegisterButton.IsEnabled = false;
                    return;
                }
                // A new real combination replaces the previous capture and hides any old duplicate
                // notice.
                this.ClearNominatedData();

                // The owner may be the selected command itself; the notice names whichever command
                // currently has the key.
                var command = NomineeShortcutManager.Command(shortcutKey);
                if (command != null)
                {
                    var categoryName = String.Empty;
                    // The category is the first one in categoryDictionary that lists the command.
                    // A command in no category leaves it empty, and CreateCommandFullName then
                    // returns an empty string.
                    foreach (var item in categoryDictionary)
                    {
                        if (item.Value.Contains(command))
                        {
                            categoryName = item.Key;
                            break;
                        }
                    }
                    xTextDuplicatedMessage.Visibility = Visibility.Visible;
                    var commandName = CommandLibrary.GetDescriptionText(command);
                    DuplicatedText = CreateCommandFullName(categoryName, commandName);
                }

                InputKeyText = shortcutKey.CreateShortcutKeyText();
                // Kept as the key object that register uses; InputKeyText is only its display
                // text.
                NominatedShortcutKey = shortcutKey;
                UpdateShortcutKeyRegisterButtonEnabled();
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works with OnPreviewMouseDownKeyList so that a click on the selected item deselects it.
        /// Mouse down stores the selected text and clears the selection, which arrives here as
        /// null. The click then selects the item again: with "A" selected, clicking "A" matches the
        /// stored text and clears the selection, while clicking "B" enables delete.
        /// </summary>
        void OnSelectionChangedKeyList(object sender, SelectionChangedEventArgs e)
        {
            if (xKeyList.SelectedItem == null)
            {
                if (xShortcutKeyDeleteButton.IsEnabled)
                    xShortcutKeyDeleteButton.IsEnabled = false;
                return;
            }

            if (xKeyList.SelectedItem.ToString() == lastSelectedKeyListText)
            {
                if (xShortcutKeyDeleteButton.IsEnabled)
                    xShortcutKeyDeleteButton.IsEnabled = false;
                // Re-enters this handler with no item, which returns through the first branch.
                xKeyList.SelectedItem = null;
            }
            else if (!xShortcutKeyDeleteButton.IsEnabled)
            {
                xShortcutKeyDeleteButton.IsEnabled = true;
            }

            // Emptied so that a selection made later by code, such as in ResetNominatedData, is
            // not taken for a repeated click.
            lastSelectedKeyListText = string.Empty;
        }

        /// <summary>
        /// The middle button leaves the selection alone, and only events raised by the key list
        /// itself are counted.
        /// </summary>
        void OnPreviewMouseDownKeyList(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
                return;
            if (!xKeyList.Equals(sender))
                return;

            lastSelectedKeyListText = xKeyList.SelectedItem as string ?? string.Empty;
            xKeyList.SelectedItem = null;
        }

        /// <summary>
        /// Registers the captured key for the selected command. A new key with no list item
        /// selected is appended, and a selected list item is replaced in place. A key owned by
        /// another command is taken from it, and a key already on this command is moved rather than
        /// doubled. Overwrites and duplicates ask for confirmation first.
        /// </summary>
        void OnClickShortcutKeyRegisterButton(object sender, RoutedEventArgs e)
        {
            if (NomineeShortcutManager == null)
                return;

            if (string.IsNullOrEmpty(InputKeyText))
                return;

            // Index of the key list item being replaced, or -1 when the key is to be appended.
            var originalSelectedIndex = xKeyList.SelectedIndex;
            // Owner of the captured key before anything changes; it may be the selected command
            // itself.
            var duplicatedCommand = NomineeShortcutManager.Command(NominatedShortcutKey);
            var isDuplicated = duplicatedCommand != null;
            var isSelected = xKeyList.SelectedItem != null;

            var displayKeyText = InputKeyText;

            if (isDuplicated || isSelected)
            {
                isShowingModalDialog = true;
                var confirm = MessageBoxDeliverer.GeneralOKQuestion(this, Properties.Resources.CustomizeShortcutDlg_MessageOverWrite);
                isShowingModalDialog = false;
                switch (confirm)
                {
                    case MessageBoxResult.None:
                    case MessageBoxResult.Cancel:
                        return;
                }
            }

            try
            {
                // Converting before editing makes the edits below land in a user preset.
                this.TurnIntoUserPreset();

                // Plain append: no owner and no list item to replace.
                if (isDuplicated == false &&
                    isSelected == false &&
                    selectedLeaf != null &&
                    selectedLeaf.Command != null)
                {
                    NomineeShortcutManager.AppendShortcutKey(selectedLeaf.Command, NominatedShortcutKey);
                    selectedLeaf.ShortcutKeys = NomineeShortcutManager.GetShortcutKeys(selectedLeaf.Command);
                    KeyListDisplayShortcutKeys.Add(displayKeyText);
                    selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(selectedLeaf.ShortcutKeys);
                    return;
                }

                // Replacing the selected item changes the leaf's keys and the display list at the
                // same index; with no duplicate there is nothing else to fix.
                if (isSelected && (selectedLeaf != null))
                {
                    selectedLeaf.ShortcutKeys[originalSelectedIndex] = NominatedShortcutKey;
                    KeyListDisplayShortcutKeys[originalSelectedIndex] = displayKeyText;
                    selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(selectedLeaf.ShortcutKeys);
                    if (isDuplicated == false)
                    {
                        return;
                    }
                }

                // Same-command example: with keys [Ctrl+A, Ctrl+B, F5], F5 selected and Ctrl+A
                // captured, the step above gives [Ctrl+A, Ctrl+B, Ctrl+A]. This call then removes
                // the earlier Ctrl+A at index 0, leaving [Ctrl+B, Ctrl+A].
                if (duplicatedCommand != null)
                {
                    this.DeleteDuplicatedShortcutKeys(duplicatedCommand, originalSelectedIndex);
                }

                // Appends after the duplicate was removed. When the owner was this command and
                // nothing was selected, the key was removed from the list first, so it moves to
                // the last position.
                if ((isSelected == false) && (selectedLeaf != null) && (selectedLeaf.Command != null))
                {
                    NomineeShortcutManager.AppendShortcutKey(selectedLeaf.Command, NominatedShortcutKey);
                    selectedLeaf.ShortcutKeys = NomineeShortcutManager.GetShortcutKeys(selectedLeaf.Command);
                    selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(selectedLeaf.ShortcutKeys);
                    KeyListDisplayShortcutKeys.Add(displayKeyText);
                }
            }
            finally
            {
                // Clears the capture and selects the registered key's item in the list, so a
                // second register would ask to overwrite it.
                ResetNominatedData(displayKeyText);
                UpdateShortcutKeyResetButtonEnabled(NomineeShortcutManager.PresetID);
                UpdateDiscardButtonEnabled();
            }
        }

        /// <summary>
        /// Selecting the entry of the preset already in the working copy does nothing, which also
        /// makes the code's own reassignments of SelectedItem harmless.
        /// </summary>
        void OnSelectionChangedPresetComboBox(object sender, SelectionChangedEventArgs e)
        {
            if (NomineeShortcutManager == null)
                return;

            if (xPresetComboBox.SelectedItem == null)
                return;

            PresetProperty selectedItem = (PresetProperty)xPresetComboBox.SelectedItem;
            if (selectedItem.PresetID == NomineeShortcutManager.PresetID)
                return;

            // Confirm overwrite of original preset file
            PresetProperty beforeSelectedItem = GetPresetProperty(NomineeShortcutManager.PresetID);
            // Pending edits belong to the preset shown before. Cancelling reselects it, which
            // re-enters this handler and returns at the ID check.
            if (OverwriteShortcutManager((PresetProperty)beforeSelectedItem) == false)
            {
                xPresetComboBox.SelectedItem = beforeSelectedItem;
                return;
            }

            // Create edit shortcut manager
            if (IsSystemPreset(selectedItem.PresetID))
            {
                // System presets are cloned from the application's managers; user presets are read
                // from their file into the working copy.
                NomineeShortcutManager = CreateSystemShortcutManager(selectedItem.PresetID);
            }
            else
            {
                if (NomineeShortcutManager.DeserializePresetFile(selectedItem.PresetFilePath) == false)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(
                        this,
                        Properties.Resources.CustomizeShortcutDlg_MessageOpenShortcutKeyPresetFileError);
                    isShowingModalDialog = false;
                    xPresetComboBox.SelectedItem = beforeSelectedItem;
                    return;
                }
            }
            // A new snapshot, so the freshly loaded preset starts clean.
            originalShortcutManager = NomineeShortcutManager.Clone();

            UpdatePresetButtonEnabled(selectedItem.PresetID);
            UpdateDiscardButtonEnabled();

            UpdateShortcutKeyData();

            // The old selection and key list referred to the other preset's data, so they are
            // cleared.
            this.selectedLeaf = null;
            if (this.selectedDataGrid != null)
            {
                this.selectedDataGrid.SelectedItem = null;
            }
            ClearNominatedData();
            KeyListTitle = string.Empty;
            KeyListDisplayShortcutKeys.Clear();
            UpdateShortcutKeyResetButtonEnabled(selectedItem.PresetID);
        }

        /// <summary>
        /// Renaming saves the file, so pending edits are resolved first.
        /// </summary>
        void OnClickRenameButton(object sender, RoutedEventArgs e)
        {
            if (NomineeShortcutManager == null)
                return;

            if (xPresetComboBox.SelectedItem == null)
                return;
            var presetProperty = (PresetProperty)xPresetComboBox.SelectedItem;

            if (OverwriteShortcutManager((PresetProperty)presetProperty) == false)
                return;

            var dlg = new RenameShortcutKeyPresetFileDlg(presetProperty.PresetName) { Owner = this };

            isShowingModalDialog = true;
            var result = dlg.ShowDialog();
            isShowingModalDialog = false;
            if (result == true)
            {
                var newPresetName = dlg.xRenameTextBox.Text;
                if (string.IsNullOrEmpty(newPresetName))
                {
                    return;
                }

                var beforePresetName = NomineeShortcutManager.PresetName;
                // Other preset names exclude the current one. Keeping the same name leaves it
                // unchanged, while a name used by another preset gets a number or suffix.
                var otherPresetNames =
                    PresetPropertiesWithoutSeparator.Select(x => x.PresetName).Where(x => x != beforePresetName)
                    .ToList();
                newPresetName = GenerateUniquePresetName(newPresetName, otherPresetNames);

                // PresetProperty compares by field values, so both lookups find the entry equal to
                // the selected one. A preset missing from the user list is not renamed.
                var presetPropertyOfPresetPropertiesIndex = PresetProperties.IndexOf(presetProperty);
                var presetPropertyOfUserPresetPropertiesIndex = UserPresetProperties.IndexOf(presetProperty);
                if ((presetPropertyOfPresetPropertiesIndex == -1) || (presetPropertyOfUserPresetPropertiesIndex == -1))
                {
                    return;
                }

                NomineeShortcutManager.PresetName = newPresetName;
                // The new name is written to the same file; if that fails, the old name is put
                // back into the working copy.
                if (SaveNomineeShortcutManager(presetProperty) == false)
                {
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(
                        this,
                        Properties.Resources.CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError);
                    isShowingModalDialog = false;
                    NomineeShortcutManager.PresetName = beforePresetName;
                    return;
                }

                // presetProperty is a local struct copy, so the new name must be written back into
                // both lists. Replacing the combo box item can drop its selection, so it is set
                // again, and the handler returns early because the ID is unchanged.
                presetProperty.PresetName = newPresetName;
                PresetProperties[presetPropertyOfPresetPropertiesIndex] = presetProperty;
                UserPresetProperties[presetPropertyOfUserPresetPropertiesIndex] = presetProperty;
                xPresetComboBox.SelectedItem = presetProperty;
            }
        }

        /// <summary>
        /// Deletes the selected user preset's file and entry, then falls back to the system preset
        /// whose ID equals FilePath.DefaultShortcutKeysPresetName.
        /// </summary>
        void OnClickPresetDeleteButton(object sender, RoutedEventArgs e)
        {
            if (xPresetComboBox.SelectedItem == null)
                return;

            isShowingModalDialog = true;
            var confirm =
                MessageBoxDeliverer.GeneralOKQuestion(
                    this,
                    Properties.Resources.CustomizeShortcutDlg_MessageDeletePresetFile);
            isShowingModalDialog = false;
            if (confirm != MessageBoxResult.OK)
                return;

            // Looked up before anything changes; it is None if no system preset has that ID.
            PresetProperty systemPresetProperty = GetSystemPresetProperty(PathResource.FilePath.DefaultShortcutKeysPresetName);
            PresetProperty currentPresetProperty = (PresetProperty)xPresetComboBox.SelectedItem;
            // The None marker has nothing to delete.
            if (currentPresetProperty.PresetID == PresetProperty.None.PresetID)
                return;

            var path = currentPresetProperty.PresetFilePath;

            if (string.IsNullOrEmpty(path) == false &&
                 File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    // A file that cannot be deleted leaves the entry in the list; a missing file
                    // does not stop the entry from being removed.
                    isShowingModalDialog = true;
                    MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageDeletePresetFileError);
                    isShowingModalDialog = false;
                    return;
                }
            }

            // Removal matches by field values.
            UserPresetProperties.Remove(currentPresetProperty);

            this.LoadPresetProperties();
            // Selecting the fallback runs OnSelectionChangedPresetComboBox, which loads it into
            // the working copy.
            xPresetComboBox.SelectedItem = systemPresetProperty;
        }

        /// <summary>
        /// Initialize the data on the shortcut key manager
        /// </summary>
        void InitializeShortcutKeyData()
        {
            // Builds one top-level branch per category, named after it, holding a single unnamed
            // inner branch. That inner branch's leaves are the category's commands in list order,
            // each with its keys and joined key text from the working copy. Commands not listed in
            // categoryDictionary never appear.
            if (NomineeShortcutManager == null)
                return;

            var tree = new ObservableCollection<ShortcutKeyTreeBranch>();

            foreach (var categoryItem in categoryDictionary)
            {
                if (categoryItem.Value != null)
                {
                    var branch = new ObservableCollection<ShortcutKeyTreeLeaf>();
                    foreach (var command in categoryItem.Value)
                    {
                        var keys = NomineeShortcutManager.GetShortcutKeys(command);
                        var keyText = CreateDisplayShortcutKeyText(keys);
                        var leaf = new ShortcutKeyTreeLeaf
                        {
                            CategoryName = categoryItem.Key,
                            Command = command,
                            ShortcutKeys = keys,
                            DisplayShortcutKeyText = keyText,
                        };
                        branch.Add(leaf);
                    }

                    var item = new ShortcutKeyTreeBranch
                    {
                        CategoryName = categoryItem.Key,
                        Branches = new ObservableCollection<ShortcutKeyTreeBranch>
                        {
                            new ShortcutKeyTreeBranch {Leaves = branch},
                        },
                    };
                    tree.Add(item);
                }
            }

            // Replaces the whole collection; OnLoaded points the tree at it.
            this.ShortcutKeyTreeSource = tree;
        }

        /// <summary>
        /// Update the shortcut key data which is bound to the TreeView or Key List.
        /// </summary>
        void UpdateShortcutKeyData()
        {
            // Refreshes the existing leaves in place rather than rebuilding the tree, so each leaf
            // object and its IsVisible state are kept. Commands absent from the working copy's
            // CommandDictionary have their key data cleared.
            if (NomineeShortcutManager == null)
                return;

            foreach (var category in ShortcutKeyTreeSource)
            {
                // Ignore display name of category

                foreach (var branch in category.Branches)
                {
                    foreach (var leave in branch.Leaves)
                    {
                        if (leave.Command != null)
                        {
                            if (NomineeShortcutManager.CommandDictionary.ContainsKey(leave.Command))
                            {
                                leave.ShortcutKeys = NomineeShortcutManager.GetShortcutKeys(leave.Command);
                                leave.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(leave.ShortcutKeys);
                            }
                            else
                            {
                                leave.ClearShortcutKeyData();
                            }
                        }
                    }
                }
            }

            // With no selected command the key list is emptied; otherwise it is rebuilt from the
            // working copy.
            if (selectedLeaf?.Command == null)
            {
                KeyListTitle = string.Empty;
                KeyListDisplayShortcutKeys.Clear();
            }
            else
            {
                var editShortcutKeys = NomineeShortcutManager.GetShortcutKeys(selectedLeaf.Command);
                this.UpdateSelectedLeafKeyList(editShortcutKeys);
            }

            ClearNominatedData();
        }

        /// <summary>
        /// Presetの情報をロード
        /// </summary>
        void InitializePresetProperties()
        {
            // Reads preset headers from the system folder and then the user folder, fills the
            // combo box and selects the entry for the working copy's preset ID. A missing or
            // unreadable system folder returns early with both lists empty, which makes the
            // constructor disable the editing controls. An unreadable user folder only leaves the
            // user list empty.
            if (NomineeShortcutManager == null)
                return;

            // Wildcard search pattern for Directory.GetFiles, not a regular expression.
            var extensionRegex = "*.vkeys";

            var systemDir = PathResource.ResourceTypeExtension.SystemPrimaryPath(
                ResourceType.ShortcutKeys);
            if (Directory.Exists(systemDir) == false)
                return;

            try
            {
                var files = Directory.GetFiles(
                    systemDir,
                    extensionRegex);
                SystemPresetProperties = CreatePresetProperties(files);
            }
            catch
            {
                return;
            }

            try
            {
                var files = Directory.GetFiles(
                    PathResource.ResourceTypeExtension.UserPrimaryPath(
                        ResourceType.ShortcutKeys),
                        extensionRegex);
                UserPresetProperties = CreatePresetProperties(files);
            }
            catch
            {
            }

            LoadPresetProperties();

            var selectedItem = GetPresetProperty(NomineeShortcutManager.PresetID);
            // With no match nothing is selected. UpdatePresetButtonEnabled then receives None's
            // ID, which CreatePresetProperties keeps out of both lists, so export, rename and
            // delete stay disabled.
            if (NomineeShortcutManager.PresetID != PresetProperty.None.PresetID)
                xPresetComboBox.SelectedItem = selectedItem;
            UpdatePresetButtonEnabled(selectedItem.PresetID);
            UpdateShortcutKeyResetButtonEnabled(selectedItem.PresetID);
            // Nothing has been edited yet.
            xDiscardButton.IsEnabled = false;
        }

        /// <summary>
        /// Presetの描画情報を更新
        /// </summary>
        void LoadPresetProperties()
        {
            // Rebuilds the combo box source: system presets, then a separator entry, then user
            // presets. Each group is sorted with ordinal comparison, so upper case sorts before
            // lower case and "Zeta" comes before "alpha". Sorting reorders the backing lists
            // themselves.
            this.PresetProperties.Clear();

            if (SystemPresetProperties.Count != 0)
            {
                SystemPresetProperties.Sort(
                    (l, r) => string.Compare(l.PresetName, r.PresetName, StringComparison.Ordinal));

                foreach (var item in SystemPresetProperties)
                {
                    PresetProperties.Add(item);
                }
            }

            if (this.UserPresetProperties.Count != 0)
            {
                // The separator entry is added only when user presets exist. Its ID is
                // "Separator", which is in neither backing list, so IsSystemPreset and
                // IsUserPreset are false for it.
                PresetProperties.Add(
                    new PresetProperty("Separator", string.Empty, string.Empty, string.Empty));

                UserPresetProperties.Sort(
                    (l, r) => string.Compare(l.PresetName, r.PresetName, StringComparison.Ordinal));

                foreach (var item in UserPresetProperties)
                {
                    PresetProperties.Add(item);
                }
            }
        }

        /// <summary>
        /// Create the preset property array from the file path array.
        /// </summary>
        static List<PresetProperty> CreatePresetProperties(string[] paths)
        {
            // Files that fail to parse, or that give the None ID, are skipped.
            var list = new List<PresetProperty>();
            if (paths == null)
                return list;

            foreach (var path in paths)
            {
                var property = CreatePresetProperty(path);
                if (property.PresetID != PresetProperty.None.PresetID)
                {
                    list.Add(property);
                }
            }

            return list;
        }

        /// <summary>
        /// Create the preset property from the preset file path.
        /// </summary>
        static PresetProperty CreatePresetProperty(string filePath)
        {
            // The returned entry keeps only the parsed ID, base ID and name plus the path. Any
            // read or parse failure, including an exception, gives None.
            try
            {
                var parser = new ShortcutKeyJsonParser();
                using var stream = new StreamReader(filePath, Encoding.UTF8);
                var str = stream.ReadToEnd();
                if (parser.Deserialize(str) == false)
                    return PresetProperty.None;

                return new PresetProperty(parser.PresetID, parser.BasePresetID, parser.PresetName, filePath);
            }
            catch
            {
                return PresetProperty.None;
            }
        }

        /// <summary>
        /// Clear the data of selected leaf
        /// </summary>
        void ClearSelectedLeafShortcutKeys()
        {
            // Removes every key of the selected command from the working copy and empties its
            // summary and the key list.
            if (NomineeShortcutManager == null || selectedLeaf == null)
                return;

            if (selectedLeaf.Command != null)
            {
                NomineeShortcutManager.Clear(selectedLeaf.Command);
            }
            selectedLeaf.DisplayShortcutKeyText = string.Empty;
            KeyListDisplayShortcutKeys.Clear();
        }

        /// <summary>
        /// Delete duplicated shortcut key item from the data, if it has been set to another command.
        /// </summary>
        void DeleteDuplicatedShortcutKeys(RoutedUICommand command, int selectedIndex)
        {
            // Called during register after the captured key was found on a command. If another
            // command owns it, the key is removed from the first leaf found for that command. If
            // the selected command owns it, the extra copy is removed from this command's lists.
            if (selectedLeaf == null)
                return;

            if ((selectedLeaf.Command == null) ||
                selectedLeaf.Command.Equals(command) == false)
            {
                // Search the duplicated command from the all of categories except the own category.
                foreach (var treeItem in ShortcutKeyTreeSource)
                {
                    // FindLeaf searches one category branch; the first category holding a leaf for
                    // the command wins.
                    var leaf = treeItem?.FindLeaf(command);
                    if (leaf != null && leaf.Command != null && leaf != selectedLeaf)
                    {
                        leaf.ShortcutKeys.Remove(NominatedShortcutKey);
                        // The summary is recomputed from the working copy's keys for that command.
                        leaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(leaf.Command);
                        break;
                    }
                }

                return;
            }

            var registerKeyText = NominatedShortcutKey.CreateShortcutKeyText();
            if (string.IsNullOrEmpty(registerKeyText))
                return;

            // 新規キー追加の場合、キーリストの全アイテムと比較し、一致した場合キーリストと選択中のコマンドのショートカットキーデータを削除する.
            if (selectedIndex == -1)
            {
                // The existing copy is removed here, so the append that follows leaves a single
                // copy at the end of the list.
                selectedLeaf.ShortcutKeys.Remove(NominatedShortcutKey);
                KeyListDisplayShortcutKeys.Remove(registerKeyText);
                return;
            }

            // 既存キー変更の場合、選択中のアイテム以外から重複キーを探す.
            if (selectedIndex > -1)
            {
                // The item at selectedIndex already holds the new key, so only another item with
                // the same text is removed. Matching is done on display text and relies on equal
                // keys producing equal text.
                for (var i = 0; i < KeyListDisplayShortcutKeys.Count; i++)
                {
                    if (selectedIndex == i)
                        continue;
                    if (registerKeyText == KeyListDisplayShortcutKeys[i])
                    {
                        selectedLeaf.ShortcutKeys.RemoveAt(i);
                        KeyListDisplayShortcutKeys.RemoveAt(i);
                        break;
                    }
                }

                selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(selectedLeaf.Command);
            }
        }

        /// <summary>
        /// Previous nominated data and select the registered item in the key list.
        /// </summary>
        /// <param name="registerText">The text of the shortcut key which is registered</param>
        void ResetNominatedData(string registerText)
        {
            // IndexOf selects the first item with that text.
            ClearNominatedData();
            if (string.IsNullOrEmpty(registerText))
                return;

            // Search the item for the display shortcut key text in the list.
            var index = KeyListDisplayShortcutKeys.IndexOf(registerText);
            if (index >= 0)
            {
                xKeyList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Drops the captured key text and the duplicate notice. NominatedShortcutKey keeps its
        /// value, but register is refused once InputKeyText is empty.
        /// </summary>
        void ClearNominatedData()
        {
            InputKeyText = string.Empty;
            xTextDuplicatedMessage.Visibility = Visibility.Hidden;
            DuplicatedText = string.Empty;
        }

        /// <summary>
        /// Create the full name of the command. Returned name will include its category name.
        /// </summary>
        static string CreateCommandFullName(string categoryName, string commanName)
        {
            // "Edit" and "Undo" give "Edit - Undo"; if either part is missing, the result is an
            // empty string rather than a lone half.
            if (string.IsNullOrEmpty(categoryName) == false && string.IsNullOrEmpty(commanName) == false)
            {
                return categoryName + " - " + commanName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Create the display text for the command.
        /// </summary>
        public string CreateDisplayShortcutKeyText(RoutedUICommand command)
        {
            // Built from the working copy's current keys for the command, not from any leaf's
            // list.
            if (NomineeShortcutManager == null || command == null)
                return string.Empty;

            return CreateDisplayShortcutKeyText(NomineeShortcutManager.GetShortcutKeys(command));
        }

        /// <summary>
        /// Create the display text which is the combined shortcut key list by the separator.
        /// </summary>
        public static string CreateDisplayShortcutKeyText(List<ShortcutKey> shortcutKeys)
        {
            if (shortcutKeys == null)
                return string.Empty;

            // The separator goes before a key only when the text so far is non-empty, so leading
            // empty key texts add nothing; texts A, B and C give "A | B | C".
            var text = string.Empty;
            foreach (var shortcutKey in shortcutKeys)
            {
                if (string.IsNullOrEmpty(text) == false)
                {
                    text += separator;
                }

                text += shortcutKey.CreateShortcutKeyText();
            }

            return text;
        }

        /// <summary>
        /// Update the detailed key list with the shortcut key list.
        /// </summary>
        void UpdateSelectedLeafKeyList(List<ShortcutKey> shortcutKeys)
        {
            // The leaf takes the given list object, and the key list is rebuilt from it in order.
            if (shortcutKeys == null || this.selectedLeaf == null)
                return;

            this.selectedLeaf.ShortcutKeys = shortcutKeys;
            this.selectedLeaf.DisplayShortcutKeyText = CreateDisplayShortcutKeyText(shortcutKeys);

            KeyListDisplayShortcutKeys.Clear();
            foreach (var item in this.selectedLeaf.ShortcutKeys)
            {
                KeyListDisplayShortcutKeys.Add(item.CreateShortcutKeyText());
            }
        }

        /// <summary>
        /// Discard is offered only while the working copy differs from the snapshot.
        /// </summary>
        void UpdateDiscardButtonEnabled()
        {
            xDiscardButton.IsEnabled = IsDirty;
        }

        /// <summary>
        /// Export, rename and delete are for user presets only; system presets, the separator and
        /// unknown IDs disable them.
        /// </summary>
        void UpdatePresetButtonEnabled(string presetID)
        {
            var isUserPreset = IsUserPreset(presetID);
            xExportButton.IsEnabled = isUserPreset;
            xRenameButton.IsEnabled = isUserPreset;
            xPresetDeleteButton.IsEnabled = isUserPreset;
        }

        /// <summary>
        /// Enabled only for a user preset with a selected command whose keys differ from the base
        /// system preset's keys as sets, since Except ignores order and repeats. Edited [F2]
        /// against base [Ctrl+S] enables it; [Ctrl+S] against [Ctrl+S] does not. If either side has
        /// no keys, it stays disabled.
        /// </summary>
        void UpdateShortcutKeyResetButtonEnabled(string presetID)
        {
            if (NomineeShortcutManager == null)
                return;

            var isEnable = false;
            if (IsUserPreset(presetID))
            {
                var command = selectedLeaf?.Command;
                if (command != null)
                {
                    var editShortcuts = NomineeShortcutManager.GetShortcutKeys(command);
                    // A fresh clone of the base manager is made on each call.
                    var defaultShortcuts = CreateSystemShortcutManager(NomineeShortcutManager.BasePresetID).GetShortcutKeys(command);
                    if (editShortcuts.Count != 0 && defaultShortcuts.Count != 0)
                    {
                        isEnable = editShortcuts.Except(defaultShortcuts).Any() || defaultShortcuts.Except(editShortcuts).Any();
                    }
                }
            }

            xShortcutKeyResetButton.IsEnabled = isEnable;
        }

        /// <summary>
        /// Needs a selected command and non-blank text in the input box.
        /// </summary>
        void UpdateShortcutKeyRegisterButtonEnabled()
        {
            xShortcutKeyRegisterButton.IsEnabled = (selectedLeaf?.Command != null) && !String.IsNullOrWhiteSpace(xInputKeyTextBox.Text);
        }

        /// <summary>
        /// Membership is decided by ID only.
        /// </summary>
        bool IsSystemPreset(string presetID)
        {
            var result = FindPresetProperty(presetID, SystemPresetProperties);
            return result.PresetID != PresetProperty.None.PresetID;
        }

        bool IsUserPreset(string presetID)
        {
            var result = FindPresetProperty(presetID, UserPresetProperties);
            return result.PresetID != PresetProperty.None.PresetID;
        }

        /// <summary>
        /// System presets are searched before user presets; the result is None when neither has the
        /// ID.
        /// </summary>
        PresetProperty GetPresetProperty(string presetID)
        {
            var result = GetSystemPresetProperty(presetID);
            if (result.PresetID != PresetProperty.None.PresetID)
                return result;

            result = GetUserPresetProperty(presetID);
            if (result.PresetID != PresetProperty.None.PresetID)
                return result;

            return PresetProperty.None;
        }

        PresetProperty GetSystemPresetProperty(string presetID)
        {
            return FindPresetProperty(presetID, SystemPresetProperties);
        }

        PresetProperty GetUserPresetProperty(string presetID)
        {
            return FindPresetProperty(presetID, UserPresetProperties);
        }

        /// <summary>
        /// Find the preset property with the preset ID
        /// </summary>
        /// <param name="presetID">The preset ID to find</param>
        static PresetProperty FindPresetProperty(
            string presetID,
            List<PresetProperty> presetProperties)
        {
            // Linear search that returns the first entry with the ID.
            if (presetProperties == null)
                return PresetProperty.None;

            foreach (var property in presetProperties)
            {
                if (presetID == property.PresetID)
                    return property;
            }

            return PresetProperty.None;
        }

        /// <summary>
        /// Create the user shortcut key preset file path from the preset ID.
        /// </summary>
        static string CreateUserPresetFilePath(string presetID)
        {
            // Combines the user shortcut folder with "<presetID>.vkeys"; any exception gives an
            // empty path.
            try
            {
                return Path.Combine(
                    PathResource.ResourceTypeExtension.UserPrimaryPath(
                        ResourceType.ShortcutKeys),
                    presetID + ".vkeys");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Create the system shortcut manager with the preset ID.
        /// </summary>
        /// <param name="presetID">The preset ID.</param>
        /// <returns>Returned shortcut manager. When the system shortcut manager was not found, return the empty manager.</returns>
        private ShortcutManager CreateSystemShortcutManager(string presetID)
        {
            // The ID must be both a system preset read from disk and one of
            // App.SystemShortcutManagers. The match is cloned, so the application's managers are
            // not changed through it; otherwise a new empty ShortcutManager is returned.
            if (IsSystemPreset(presetID))
            {
                foreach (var item in App.SystemShortcutManagers)
                {
                    if (presetID == item.PresetID)
                        return item.Clone();
                }
            }

            return new ShortcutManager();
        }

        /// <summary>
        /// Confirm overwrite of preset file when dialog is closed or preset name has been changed.
        /// </summary>
        /// <param name="presetProperty">The preset property for confirm</param>
        /// <returns>
        /// If the overwrite or discard of the preset file is done, return true <br/>
        /// If the current behavior was canceled, return false.
        /// </returns>
        bool OverwriteShortcutManager(PresetProperty presetProperty)
        {
            // Acts only with pending edits. For a system preset it returns false without
            // prompting. Yes saves to the preset's file, and a failed save is reported but still
            // counts as done. No restores the snapshot, Cancel returns false, and any other answer
            // counts as done. The tree is then refreshed from the working copy.
            if (IsDirty)
            {
                if (IsSystemPreset(presetProperty.PresetID))
                {
                    return false;
                }

                isShowingModalDialog = true;
                var confirm = MessageBoxDeliverer.GeneralYesNoCancelQuestion(this, Properties.Resources.CustomizeShortcutDlg_SaveEditPresetFile);
                isShowingModalDialog = false;
                switch (confirm)
                {
                    case MessageBoxResult.Yes:
                        if (this.SaveNomineeShortcutManager(presetProperty) == false)
                        {
                            isShowingModalDialog = true;
                            MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError);
                            isShowingModalDialog = false;
                        }
                        break;

                    case MessageBoxResult.No:
                        RestoreNomineeShortcutManager();
                        break;

                    case MessageBoxResult.Cancel:
                        return false;
                }

                UpdateShortcutKeyData();
            }

            // Also runs without pending edits, so the discard button matches IsDirty whenever this
            // returns true.
            UpdateDiscardButtonEnabled();

            return true;
        }

        /// <summary>
        /// Replaces the working copy with a new clone and leaves the snapshot untouched, so it can
        /// be restored again. Callers refresh the tree themselves.
        /// </summary>
        void RestoreNomineeShortcutManager()
        {
            if (originalShortcutManager == null)
                return;

            NomineeShortcutManager = originalShortcutManager.Clone();
        }

        /// <summary>
        /// Save the edit shortcut manager to the file of the preset.
        /// </summary>
        /// <param name="presetProperty">The preset property</param>
        bool SaveNomineeShortcutManager(PresetProperty presetProperty)
        {
            // The snapshot is updated only after a successful write, so a failed save leaves the
            // dialog dirty.
            if (NomineeShortcutManager == null)
                return false;

            if (NomineeShortcutManager.SerializePresetFile(presetProperty.PresetFilePath) == false)
                return false;

            originalShortcutManager = NomineeShortcutManager.Clone();
            return true;
        }

        /// <summary>
        /// Before the first change, a system preset becomes a new user preset with a GUID, the old
        /// ID as its base and a unique name, and it is saved to its own file at once. The immediate
        /// save moves the snapshot, so a later Discard returns to this copy, not to the system
        /// preset. A preset already in the user list is left alone.
        /// </summary>
        void TurnIntoUserPreset()
        {
            if (NomineeShortcutManager == null)
                return;

            if (IsUserPreset(NomineeShortcutManager.PresetID))
                return;

            // The current ID becomes the base, so reset later reads its defaults from this preset.
            var basePresetID = NomineeShortcutManager.PresetID;
            var presetID = GeneratePresetID();
            if (string.IsNullOrEmpty(presetID))
                return;

            var property = new PresetProperty
            {
                BasePresetID = basePresetID,
                PresetID = presetID,
                PresetName = GenerateUniquePresetName(
                    NomineeShortcutManager.PresetName,
                    PresetPropertiesWithoutSeparator.Select(x => x.PresetName).ToList()),
                PresetFilePath = CreateUserPresetFilePath(presetID),
            };

            // Added before saving, so the entry stays in the list even when the write fails and
            // the error is shown.
            UserPresetProperties.Add(property);

            // The working copy takes the new identity before saving, so the written file carries
            // the user preset's ID, base and name.
            NomineeShortcutManager.BasePresetID = property.BasePresetID;
            NomineeShortcutManager.PresetID = property.PresetID;
            NomineeShortcutManager.PresetName = property.PresetName;
            if (SaveNomineeShortcutManager(property) == false)
            {
                isShowingModalDialog = true;
                MessageBoxDeliverer.GeneralError(this, Properties.Resources.CustomizeShortcutDlg_MessageWriteShortcutKeyPresetFileError);
                isShowingModalDialog = false;
            }

            this.LoadPresetProperties();
            // Selecting the new entry runs OnSelectionChangedPresetComboBox, which returns at once
            // because its ID equals the working copy's.
            xPresetComboBox.SelectedItem = property;
            UpdatePresetButtonEnabled(property.PresetID);
        }

        /// <summary>
        /// Upper-case GUID in hyphenated form: 32 hex digits in groups of 8-4-4-4-12.
        /// </summary>
        static string GeneratePresetID()
        {
            return Guid.NewGuid().ToString("D").ToUpperInvariant();
        }

        /// <summary>
        /// Repeats until the candidate is unused. A name matching Shortcut.PresetNameRegexPattern
        /// whose number is below Shortcut.MaxSequentialNumber gets that number plus one, so base B
        /// with number 2 gives "B(3)". Any other name gets Shortcut.DuplicatedPresetNameSuffix
        /// appended. An unused name is returned as given.
        /// </summary>
        static string GenerateUniquePresetName(string originalName, List<string> usedNames)
        {
            var presetName = originalName;

            var regex = new Regex(Shortcut.PresetNameRegexPattern);
            while (usedNames.Contains(presetName))
            {
                var match = regex.Match(presetName);
                if (match.Success &&
                    int.TryParse(match.Groups[Shortcut.PresetNameRegexNumberGroupName].Value, out int prevNumber) &&
                    prevNumber < Shortcut.MaxSequentialNumber)
                {
                    var baseName = match.Groups[Shortcut.PresetNameRegexBaseNameGroupName].Value;
                    presetName = $"{baseName}({prevNumber + 1})";
                }
                else
                {
                    presetName += Shortcut.DuplicatedPresetNameSuffix;
                }
            }

            return presetName;
        }

        /// <summary>
        /// Search the command incrementally from the command search text box.
        /// </summary>
        public void SearchCommandsIncrementally()
        {
            // Expands every item first so that containers exist for all rows, then sets visibility
            // on the data items, starting from each category.
            ExpandAll(xShortcutTreeView);
            foreach (var branch in ShortcutKeyTreeSource)
            {
                SetTreeItemsVisibility(branch);
            }
        }

        /// <summary>
        /// Set the visibility of the branch of the tree with incremental search.
        /// </summary>
        bool SetTreeItemsVisibility(ShortcutKeyTreeBranch branch)
        {
            // The placeholder text, or null, means no filter, so every item is shown.
            var isDisplayAllElement = CommandsSearchText == Properties.Resources.CustomizeShortcutDlg_CommandsSearchTextBoxPlaceholder;
            var isEmptyText = ((CommandsSearchText is null) || isDisplayAllElement);
            var isChildFound = false;

            foreach (var leaf in branch.Leaves)
            {
                if (isEmptyText)
                {
                    leaf.IsVisible = true;
                    isChildFound = true;
                }
                else
                {
                    // Case-insensitive substring match on the command's display text. A leaf with
                    // null text counts as not found, because a lifted comparison with null is
                    // false.
                    var isFound = leaf.DisplayCommandText?.IndexOf(CommandsSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
                    leaf.IsVisible = isFound;
                    isChildFound |= isFound;
                }
            }

            var isBranchFound = false;
            foreach (var child in branch.Branches)
            {
                var isFound = SetTreeItemsVisibility(child);
                isBranchFound |= isFound;
            }
            // A branch stays visible if any of its leaves or child branches matched. Searching
            // "undo" keeps each category holding a command whose text contains it, along with its
            // inner branch, and hides the rest.
            branch.IsVisible = isChildFound || isBranchFound;

            return branch.IsVisible;
        }

        /// <summary>
        /// Recursively expand the overall structure of the tree.
        /// </summary>
        void ExpandAll(TreeView treeView)
        {
            // ContainerFromItem returns null for items whose container has not been generated yet;
            // those items are skipped.
            foreach (var item in treeView.Items)
            {
                if (treeView.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
                {
                    ExpandAll(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Expand all the item in the tree under the root item.
        /// </summary>
        void ExpandAll(TreeViewItem item)
        {
            // UpdateLayout right after expanding generates the child containers, so the
            // ContainerFromItem calls below can find them and the recursion reaches deeper levels.
            item.IsExpanded = true;
            item.UpdateLayout();

            foreach (var childItem in item.Items)
            {
                if (item.ItemContainerGenerator.ContainerFromItem(childItem) is TreeViewItem treeViewItem)
                {
                    ExpandAll(treeViewItem);
                }
            }
        }
    }
}
