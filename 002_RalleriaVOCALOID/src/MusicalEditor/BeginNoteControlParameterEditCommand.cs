/*
 * Command that, when executed, asks the musical editor view to start editing the currently
 * selected MIDI event; its parameter is ignored.
 */
using static Ralleria.VOCALOID.MusicalEditor.BeginNoteControlParameterEditCommand;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// NoteControlParameter ビューのコマンド編集を始めたことを通知するコマンドを実装したクラス
    /// </summary>
    public class BeginNoteControlParameterEditCommand: DelegateCommand
    {
        /// <summary>
        /// BeginNoteControlParameterEditCommandを初期化します
        /// </summary>
        public BeginNoteControlParameterEditCommand() : base()
        {
            // Registers ExecuteBody as the delegate the base command runs on execution.
            Set(ExecuteBody);
        }

        #region Overrided Functions
        /// <summary>
        /// DelegateCommand::CommandDelegateに送信されるデリゲートとメソッドの本体
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteBody(object parameter)
        {
            // The null-conditional call makes execution a silent no-op while no editor view is
            // available.
            MusicalEditorDiv?.BeginEditingSelectedMidiEvent();
        }
        #endregion Overrided Functions
    }
}
