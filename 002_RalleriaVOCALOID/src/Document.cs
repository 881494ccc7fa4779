using System;
using System.Globalization;
using System.IO;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 編集中のプロジェクト (シーケンスとそのファイルの場所) です。
    /// App.Shared.Document が開いている 1 つを指し、開き直すときは新しいインスタンスに置き換えます。
    /// </summary>
    public sealed class Document
    {
        /// <summary>
        /// バックアップファイルの拡張子 (Sequence.BackupFilePath が付けるもの)
        /// </summary>
        private const string BackupExtension = ".vpr.bak";

        /// <summary>
        /// 保存するプロジェクトファイルの拡張子
        /// </summary>
        private const string ProjectExtension = ".vpr";

        public Document()
        {
            // ファイルダイアログの初期フォルダは前回アクセスしたフォルダ
            var lastAccessDir = UserSettings.Instance.LastAccessDir;
            if (!string.IsNullOrEmpty(lastAccessDir) && Path.IsPathRooted(lastAccessDir))
            {
                LastDirectoryUri = new Uri(lastAccessDir);
            }
        }

        /// <summary>
        /// 開いているシーケンス。読み込み前は null です。
        /// </summary>
        public Sequence Sequence { get; private set; }

        /// <summary>
        /// プロジェクトファイルの場所。保存されたことのないプロジェクトでは null です。
        /// </summary>
        public Uri DocumentUri { get; private set; }

        /// <summary>
        /// ファイルダイアログで最後に使ったフォルダ
        /// </summary>
        public Uri LastDirectoryUri { get; private set; }

        /// <summary>
        /// シーケンスがあれば保存できます。
        /// </summary>
        public bool CanSave => Sequence?.VSMSequence != null;

        /// <summary>
        /// 閉じる前に保存するかを尋ねる文
        /// </summary>
        public string SaveConfirmationMessage => Resources.MsgBox_Save_Confirmation;

        /// <summary>
        /// プロジェクト名 (拡張子なしのファイル名)。保存されていないときは移行元の名前か既定の名前です。
        /// </summary>
        public string Name
        {
            get
            {
                if (DocumentUri != null)
                {
                    return GetFileNameWithoutExtension(DocumentUri.LocalPath);
                }
                if (!string.IsNullOrEmpty(Sequence?.DraftName))
                {
                    return Sequence.DraftName;
                }
                return Resources.File_DefaultName;
            }
        }

        /// <summary>
        /// 白紙のシーケンスを作ります。
        /// </summary>
        public bool New()
        {
            CloseSequence();
            DocumentUri = null;
            // 作成中も App.Shared.Document.Sequence から見えるようにする (エンジンのループ同期などが参照する)
            Sequence = new Sequence();
            if (!Sequence.New())
            {
                CloseSequence();
                return false;
            }
            return true;
        }

        /// <summary>
        /// ファイルを読み込みます。vpr はそのファイルがプロジェクトの場所になり、
        /// vsqx / ppsf は移行元として読み込んで保存先の無いプロジェクトになります。
        /// 読めなかったときはエラーを表示し、白紙のシーケンスにします。
        /// </summary>
        public Sequence.LoadResult Load(string path)
        {
            CloseSequence();
            DocumentUri = null;
            // 読み込み中も App.Shared.Document.Sequence から見えるようにする (エンジンのループ同期などが参照する)
            Sequence = new Sequence();
            var result = Sequence.Load(path);
            if (result != Sequence.LoadResult.Success)
            {
                CloseSequence();
                MessageBoxDeliverer.GeneralError(result == Sequence.LoadResult.UnsupportedVersion
                    ? Resources.MsgBox_Open_Sequence_UnsupportedVersion
                    : Resources.MsgBox_Open_Sequence_Error);
                New();
                return result;
            }
            if (Sequence.HasV5Extension(path))
            {
                DocumentUri = new Uri(Path.GetFullPath(path));
            }
            AssignLastDirectoryPath(path);
            // 読み込みで置き換えた歌声があれば、その一覧を知らせる
            Sequence.ReplaceVoiceHelper.ShowReplaceVoices(System.Windows.Application.Current?.MainWindow, System.Windows.Application.Current?.MainWindow?.DataContext);
            // 見つからないオーディオファイルがあれば、その一覧を知らせる
            var audioPartHelper = new AudioPartHelper();
            audioPartHelper.Check(Sequence.VSMSequence);
            audioPartHelper.ShowMessage(System.Windows.Application.Current?.MainWindow, System.Windows.Application.Current?.MainWindow?.DataContext);
            return result;
        }

        /// <summary>
        /// プロジェクトの場所を指定します。空のパスは保存先の無い新規プロジェクトを表します。
        /// シーケンスが未だ無ければ、ウィンドウの表示後に Open でこの場所が開かれます。
        /// </summary>
        public void AssignPath(string path)
        {
            DocumentUri = string.IsNullOrEmpty(path) ? null : new Uri(Path.GetFullPath(path));
        }

        /// <summary>
        /// シーケンスが未だ無ければ、指定された場所を読み込むか、場所が無ければ白紙で作ります。
        /// </summary>
        public void Open()
        {
            if (Sequence != null)
            {
                return;
            }
            if (DocumentUri != null)
            {
                Load(DocumentUri.LocalPath);
            }
            else
            {
                New();
            }
        }

        /// <summary>
        /// シーケンスを directoryPath に projectName.vpr として保存し、そこをプロジェクトの場所にします。
        /// </summary>
        public bool Save(string directoryPath, string projectName)
        {
            if (Sequence == null || !Sequence.Save(directoryPath, projectName))
            {
                return false;
            }
            DocumentUri = new Uri(Path.GetFullPath(Path.Combine(directoryPath, projectName + ProjectExtension)));
            Sequence.ForcedOverwriteConfirmationWhenSaving = false;
            return true;
        }

        /// <summary>
        /// ファイルダイアログで選ばれたファイルのフォルダを、次のダイアログの初期フォルダとして覚えます。
        /// </summary>
        public void AssignLastDirectoryPath(string filePath)
        {
            var directory = GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(directory) || !Path.IsPathRooted(directory))
            {
                return;
            }
            LastDirectoryUri = new Uri(directory);
            UserSettings.Instance.RegisterLastAccessDir(directory);
        }

        /// <summary>
        /// シーケンスを閉じます。
        /// </summary>
        public void CloseSequence()
        {
            Sequence?.Dispose();
            Sequence = null;
        }

        /// <summary>
        /// このプログラムが区別する拡張子を返します。バックアップファイルは ".vpr.bak" を 1 つの拡張子とし、
        /// それ以外は最後の "." 以降です。
        /// </summary>
        public static string GetSpecificExtension(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            var fileName = Path.GetFileName(path);
            if (fileName.Length > BackupExtension.Length && fileName.EndsWith(BackupExtension, true, CultureInfo.InvariantCulture))
            {
                return fileName.Substring(fileName.Length - BackupExtension.Length);
            }
            return Path.GetExtension(path);
        }

        /// <summary>
        /// パスのフォルダ部分を返します。フォルダの無いパスでは空文字列です。
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return Path.GetDirectoryName(path) ?? string.Empty;
        }

        /// <summary>
        /// GetSpecificExtension の拡張子を除いたファイル名を返します。
        /// </summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            var fileName = Path.GetFileName(path ?? string.Empty);
            var extension = GetSpecificExtension(fileName);
            return fileName.Substring(0, fileName.Length - extension.Length);
        }
    }
}
