/*
 * Defines three commands built on DelegateCommand; each passes its can-execute and execute bodies
 * to Set in its constructor. AddPartToMediaCommand opens MediaEditDlg for the single selected
 * sequence part. It is enabled only when exactly one part is selected and that part's wave file
 * exists on disk. DeleteClipCommand and EditClipCommand act on the static
 * MediaViewModel.SelectedUserClip. Delete asks for confirmation, then removes the clip's folder
 * and its entry. Edit opens the dialog filled from the clip and writes the changes back through a
 * property editor. After a successful delete or save, both refresh the media view with
 * InitializeMediaView.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;

using WinMessageBox = System.Windows.MessageBox;
using WinMessageBoxResult = System.Windows.MessageBoxResult;

namespace Ralleria.VOCALOID.Media
{
    public class AddPartToMediaCommand : DelegateCommand
    {
        public AddPartToMediaCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        bool CanExecuteBody(object parameter)
        {
            // Assigned inside the condition; because of short-circuit evaluation, the assignment
            // only happens once exactly one part is selected.
            WIVSMPart vsmPart;
            var vsmSequence = VSMSequence;

            if (vsmSequence == null ||
                vsmSequence.SelectedParts == null || vsmSequence.SelectedParts.Count != 1 ||
                (vsmPart = vsmSequence.SelectedParts[0]) == null)
            {
                return false;
            }

            string waveFilePath = string.Empty;
            // A MIDI part needs at least one note and a finished render of the sequence, and its
            // path comes from WaveFilePath. An audio part takes its path from GetWaveFilePath. Any
            // other part type keeps the empty path and is rejected.
            if (vsmPart is WIVSMMidiPart vsmMidiPart)
            {
                if (vsmMidiPart.NumNotes == 0) return false;
                if (!vsmSequence.IsFinishedRendering) return false;
                waveFilePath = vsmMidiPart.WaveFilePath;
            }
            else if (vsmPart is WIVSMAudioPart vsmAudioPart)
            {
                waveFilePath = vsmAudioPart.GetWaveFilePath();
            }

            if (string.IsNullOrEmpty(waveFilePath)) return false;

            // The file is checked on disk each time CanExecute is evaluated, so deleting the wave
            // file disables the command.
            return File.Exists(waveFilePath);
        }

        void ExecuteBody(object parameter)
        {
            if (App.MediaManager == null) return;

            MainWindow mw;
            if ((mw = this.MainWindow) == null)
            {
                return;
            }

            WIVSMSequence vsmSequence;
            if ((vsmSequence = VSMSequence) == null)
            {
                return;
            }

            MediaViewModel mediaView;
            if ((mediaView = this.MediaVM) == null)
            {
                return;
            }

            List<WIVSMPart> selectedParts;
            // The selection checks from CanExecute are repeated here, so Execute does nothing if
            // the selection changed in the meantime.
            if (vsmSequence.SelectedParts == null || vsmSequence.SelectedParts.Count != 1 ||
                (selectedParts = vsmSequence.SelectedParts) == null || selectedParts.Count != 1 ||
                selectedParts[0] == null)
            {
                return;
            }

            var vsmPart = selectedParts[0];

            var title = string.Empty;
            var partTypeMedia = VMMPartType.Unknown;
            // Holds the part object itself, not a type value. The dialog receives it as the source
            // part.
            var partType = vsmPart;

            if (vsmPart is WIVSMMidiPart)
            {
                // The render state is checked again, since a MIDI part must not be added before
                // rendering has finished.
                if (!vsmSequence.IsFinishedRendering)
                {
                    return;
                }

                title = Properties.Resources.AddVocaloidPartToMediaDlg_Title;
                partTypeMedia = VMMPartType.Midi;
            }
            else if (vsmPart is WIVSMAudioPart)
            {
                title = Properties.Resources.AddAudioPartToMediaDlg_Title;
                partTypeMedia = VMMPartType.Audio;
            }

            // Parts of any other type would keep an empty title and Unknown type, but CanExecute
            // rejects them earlier.
            MediaEditDlg dlg = new MediaEditDlg(mediaView, mw, title, partType, partTypeMedia, vsmPart.Name, MediaEditDlg.DialogType.AddFromPart);

            // The dialog result is not used in this method.
            dlg.ShowDialog();
        }
    }

    public class DeleteClipCommand : DelegateCommand
    {
        public DeleteClipCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
            
        }
        bool CanExecuteBody(object parameter)
        {
            if (MediaViewModel.SelectedUserClip == null)
            {
                return false;
            }
            return true;
        }

        void ExecuteBody(object parameter)
        {
            MediaViewModel mediaView;
            UserClip item;
            string clipName;
            if ((mediaView = MediaVM) == null || (item = MediaViewModel.SelectedUserClip) == null || (clipName = item.Name) == null)
            {
                return;
            }
            // The clip name is formatted into the localized message with the invariant culture.
            string message = string.Format(CultureInfo.InvariantCulture, Properties.Resources.MsgBox_Media_DeleteInfo, clipName);
            if (MessageBoxDeliverer.GeneralOKQuestion(message) == WinMessageBoxResult.OK)
            {
                // GetDirectoryName returns null for a root path, and then no folder is deleted.
                // The folder is deleted before Remove runs, so it is already gone if Remove then
                // returns false.
                string dirPath = Path.GetDirectoryName(item.ClipPath);
                if (dirPath != null)
                {
                    Common.DeleteDirectory(dirPath);
                }

                if (item.Remove())
                {
                    // The null arguments mean no sender-specific data and no target item for this
                    // refresh.
                    mediaView.DoUpdateView(this, UpdateViewTypeFlag.InitializeMediaView, null, null);
                }
                else
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Media_FailedToDeleteMedia);
                }
            }
        }
    }
    public class EditClipCommand : DelegateCommand
    {
        public EditClipCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        bool CanExecuteBody(object parameter)
        {
            if (MediaViewModel.SelectedUserClip == null)
            {
                return false;
            }
            return true;

        }

        void ExecuteBody(object parameter)
        {
            MainWindow mw;
            MediaViewModel mediaView;
            UserClip item;

            if ((mw = this.MainWindow) == null || (mediaView = this.MediaVM) == null || (item = MediaViewModel.SelectedUserClip) == null)
            {
                return;
            }

            // Unlike the add command, this passes the command itself as the first argument and no
            // source part, with the dialog type set to EditClip.
            MediaEditDlg dlg = new MediaEditDlg(this, mw, Properties.Resources.MediaEditDlg_Header, null, item.PartType, item.Name, MediaEditDlg.DialogType.EditClip);

            // Shows the error with the dialog as its owner. Every failed step below reuses it.
            Action error = () => { MessageBoxDeliverer.GeneralError(dlg, Properties.Resources.MsgBox_Save_Media_Error); };

            // Null when the clip has no filter; the dialog then gets a null list.
            List<string> selectedTypes = item.Filter?.TypeEnumerator()?.ToList();
            dlg.SelectTypes(selectedTypes);

            List<string> selectedGenres = item.Filter?.GenreEnumerator()?.ToList();
            dlg.SelectGenres(selectedGenres);

            var partType = item.PartType;
            // Only MIDI and AI clips load their stored tempo and key into the dialog; other
            // kinds keep the dialog defaults.
            if (partType == VMMPartType.Midi || partType == VMMPartType.MidiAi)
            {
                dlg.Tempo = item.PartTempo;
                dlg.InitKey = item.PartKey;
            }
            if (dlg.ShowDialog() == true)
            {
                var editor = item.CreatePropertyEditor();
                if (editor == null)
                {
                    error();
                }
                else
                {
                    try
                    {
                        // The setters run in a fixed order: name, key, tempo, types, then genres.
                        // The first one that fails shows the error and returns, so Save is never
                        // reached.
                        if (!editor.SetClipName(dlg.ClipName))
                        {
                            error();
                            return;
                        }
                        if (!editor.SetPartKey(dlg.Key))
                        {
                            error();
                            return;
                        }
                        if (!editor.SetPartTempo(dlg.Tempo))
                        {
                            error();
                            return;
                        }
                        // Each type tag selected in the dialog is added through the editor, and
                        // any single failure stops the whole edit.
                        foreach (string type in dlg.GetSelectedTypeTags())
                        {
                            if (!editor.AddFilterType(type))
                            {
                                error();
                                return;
                            }
                        }
                        foreach (string genre in dlg.GetSelectedGenreTags())
                        {
                            if (!editor.AddFilterGenre(genre))
                            {
                                error();
                                return;
                            }
                        }
                        if (!editor.Save(true))
                        {
                            error();
                        }
                        else
                        {
                            // Passes the edited item, unlike the delete refresh, which passes
                            // null.
                            mediaView.DoUpdateView(this, UpdateViewTypeFlag.InitializeMediaView, null, item);
                        }
                    }
                    finally
                    {
                        // The editor made by CreatePropertyEditor is destroyed on every path,
                        // including the early returns and any exception.
                        item.DestroyPropertyEditor();
                    }
                }
            }
        }
    }

}
