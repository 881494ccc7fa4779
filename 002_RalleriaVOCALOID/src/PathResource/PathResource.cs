/*
 * Resolves the folders, files and registry keys where resources live by joining per-kind folder
 * names onto system-wide and per-user root folders, for both the v6 layout and the older v5
 * layout. ResourceTypeExtension turns a ResourceType into a relative folder name and then into a
 * layout-specific absolute path. Each layout method returns string.Empty when a kind has no place
 * in that layout or when Path.Combine throws. DirectoryPath holds the root folders, resolved once,
 * plus properties that call the extension methods on each read. SystemExtraPaths and
 * UserExtraPaths return ordered candidate lists, v6 first, and RegistryPath and ApplicationPath
 * only build names as strings without opening anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Ralleria.VOCALOID.PathResource {
    /// <summary>
    /// Extension methods that place a resource kind in one of four roots: v6 system, v6 user, v5
    /// system or v5 user. Each layout method accepts only the kinds listed in its switch and yields
    /// string.Empty for the rest, so an empty result means "not in this layout".
    /// </summary>
    public static class ResourceTypeExtension {
        /// <summary>
        /// Editor 製品に含まれるリソースのサブパス
        /// </summary>
        private const string EditorInstallationSubpath = "Editor";
        /// <summary>
        /// Extra 製品に含まれるリソースのサブパス
        /// </summary>
        private const string ExtraInstallationSubpath = "Extra";

        /// <summary>
        /// ローカル環境に保存した拡張リソースのサブパス
        /// </summary>
        private const string LocalSubpath = "Local";

        /// <summary>
        /// アップデートにより導入された拡張リソースのサブパス
        /// </summary>
        private const string DownloadSubpath = "Download";

        /// <summary>
        /// MIDI エフェクトのルートディレクトリ
        /// </summary>
        private const string MidiEffectSubpath = "MIDIEffect";

        /// <summary>
        /// 種類に対応する拡張リソースまたは外部リソースを含むディレクトリのサブパス
        /// </summary>
        public static string Subpath(this ResourceType resource) {
            // Some names hold forward-slash segments such as "Resource/Voice", while the layout
            // methods join with backslashes, so one path can mix both separators; Windows path
            // APIs accept either.
            switch(resource) {
                case ResourceType.Media:
                    return "Media";
                case ResourceType.StylePreset:
                    return "StylePreset";
                case ResourceType.SingingSkill:
                    return "SingingSkill";
                case ResourceType.RobotVoice:
                    return "RobotVoice";
                case ResourceType.ShortcutKeys:
                    return "ShortcutKeys";
                case ResourceType.ExpressionLibrary:
                    return "Explib";
                case ResourceType.DefaultVoicebankImage:
                    return "Resource/Voice";
                case ResourceType.AttackReleaseIcon:
                    return "Resource/AttackRelease/Icon";
                case ResourceType.ContentsList:
                    return "Contents";
                case ResourceType.VSTBackup:
                    return "VSTBackup";
                case ResourceType.VSTWrite:
                    return "VSTWrite";
                case ResourceType.UserSettings:
                    return "Settings";
                // Unlisted kinds yield string.Empty rather than null.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 製品に含まれる拡張リソースを含む、システムルートディレクトリの絶対パス
        /// </summary>
        public static string SystemPrimaryPath(this ResourceType resource) {
            string subpath;
            // Editor-installed kinds are split two ways. Media, StylePreset and ShortcutKeys put
            // the product folder after the kind, so Media becomes Media\Editor. SingingSkill and
            // RobotVoice sit under the shared MIDI effect root with the product folder before the
            // kind, so SingingSkill becomes MIDIEffect\Editor\SingingSkill.
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                case ResourceType.ShortcutKeys:
                    subpath = $"{resource.Subpath()}\\{EditorInstallationSubpath}";
                    break;
                case ResourceType.SingingSkill:
                case ResourceType.RobotVoice:
                    subpath = $"{MidiEffectSubpath}\\{EditorInstallationSubpath}\\{resource.Subpath()}";
                    break;
                case ResourceType.ExpressionLibrary:
                case ResourceType.DefaultVoicebankImage:
                case ResourceType.AttackReleaseIcon:
                    // These shared kinds sit directly under the system root with no product
                    // folder, e.g. DefaultVoicebankImage -> <SystemPrimaryData>\Resource/Voice.
                    subpath = resource.Subpath();
                    break;
                default:
                    return string.Empty;
            }
            // When Path.Combine rejects its arguments it throws ArgumentException, or
            // ArgumentNullException, which derives from it. The message goes to debug output and
            // the result is string.Empty, the same value as an unsupported kind.
            try {
                return Path.Combine(DirectoryPath.SystemPrimaryData, subpath);
            } catch(ArgumentException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// ユーザが自由に追加、削除可能な拡張リソースを含む、ユーザルートディレクトリの絶対パス
        /// </summary>
        public static string UserPrimaryPath(this ResourceType resource) {
            string subpath;
            // Mirrors SystemPrimaryPath under the per-user root, with Local in place of Editor,
            // e.g. StylePreset -> <UserPrimaryData>\StylePreset\Local.
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                case ResourceType.ShortcutKeys:
                    subpath = $"{resource.Subpath()}\\{LocalSubpath}";
                    break;
                case ResourceType.SingingSkill:
                case ResourceType.RobotVoice:
                    subpath = $"{MidiEffectSubpath}\\{LocalSubpath}\\{resource.Subpath()}";
                    break;
                // Kinds that exist only per user use their bare folder name, e.g. UserSettings ->
                // <UserPrimaryData>\Settings and VSTBackup -> <UserPrimaryData>\VSTBackup.
                case ResourceType.ContentsList:
                case ResourceType.VSTBackup:
                case ResourceType.VSTWrite:
                case ResourceType.UserSettings:
                    subpath = resource.Subpath();
                    break;
                default:
                    return string.Empty;
            }
            try {
                return Path.Combine(DirectoryPath.UserPrimaryData, subpath);
            } catch(ArgumentException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 旧製品および新製品のインストーラに含まれる、システム側の追加リソースのパス (v6 追加リソース -> v5 リソース)
        /// </summary>
        public static string[] SystemExtraPaths(this ResourceType resource) {
            // Array order is the priority order callers receive: the v6 Extra folder comes before
            // the v5 system folder.
            var candidatePaths = new string[] {
                SystemV6ExtraPath(resource),
                SystemV5Path(resource)
            };
            try {
                return candidatePaths.Where((path) => path != null).ToArray();
            } catch(ArgumentNullException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// 旧製品および新製品のアップデートで導入された拡張リソースの優先順位付きパス (v6 ダウンロードパス -> v5 ユーザパス)
        /// </summary>
        public static string[] UserExtraPaths(this ResourceType resource) {
            // Same priority rule on the user side: the v6 Download folder first, then the v5 user
            // folder.
            var candidatePaths = new string[] {
                resource.DownloadPath(),
                resource.UserV5Path()
            };
            try {
                return candidatePaths.Where((path) => path != null).ToArray();
            } catch(ArgumentNullException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Editor 製品と Extra 製品に個別に含まれる対象の拡張リソースを含む、システムルートディレクトリの絶対パス
        /// </summary>
        public static string SystemV6ExtraPath(this ResourceType resource) {
            // Same shape as SystemPrimaryPath but with the Extra product folder and only four
            // kinds, e.g. RobotVoice -> <SystemPrimaryData>\MIDIEffect\Extra\RobotVoice.
            // ShortcutKeys and the shared kinds have no Extra copy and yield string.Empty.
            string subpath;
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                    subpath = $"{resource.Subpath()}\\{ExtraInstallationSubpath}";
                    break;
                case ResourceType.SingingSkill:
                case ResourceType.RobotVoice:
                    subpath = $"{MidiEffectSubpath}\\{ExtraInstallationSubpath}\\{resource.Subpath()}";
                    break;
                default:
                    return string.Empty;
            }
            try {
                return Path.Combine(DirectoryPath.SystemPrimaryData, subpath);
            } catch(ArgumentException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Editor 5 から配布された対象の拡張リソースを含む、システムバージョンディレクトリの絶対パス
        /// </summary>
        public static string SystemV5Path(this ResourceType resource) {
            // The v5 system layout has no product or MIDI effect folder; the kind's folder sits
            // straight under SystemV5Data, e.g. AttackReleaseIcon ->
            // <SystemV5Data>\Resource/AttackRelease/Icon. The try is inside the case, so on
            // failure the empty fallback is stored in path and returned after the switch.
            string path;
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                case ResourceType.AttackReleaseIcon:
                    try {
                        path = Path.Combine(DirectoryPath.SystemV5Data, resource.Subpath());
                    } catch(ArgumentException e) {
                        System.Diagnostics.Debug.WriteLine(e.Message);
                        path = string.Empty;
                    }
                    break;
                default:
                    return string.Empty;
            }
            return path;
        }

        /// <summary>
        /// 新製品で導入されたアップデートに含まれる対象の拡張リソースを含む、ユーザルートディレクトリの絶対パス
        /// </summary>
        public static string DownloadPath(this ResourceType resource) {
            // Download folders live under the v6 user root, e.g. Media ->
            // <UserPrimaryData>\Media\Download and SingingSkill ->
            // <UserPrimaryData>\MIDIEffect\Download\SingingSkill.
            // DirectoryPath.DownloadPathDictionary is filled from this method.
            string subpath;
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                    subpath = $"{resource.Subpath()}\\{DownloadSubpath}";
                    break;
                case ResourceType.SingingSkill:
                case ResourceType.RobotVoice:
                    subpath = $"{MidiEffectSubpath}\\{DownloadSubpath}\\{resource.Subpath()}";
                    break;
                default:
                    return string.Empty;
            }
            try {
                return Path.Combine(DirectoryPath.UserPrimaryData, subpath);
            } catch(ArgumentException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 旧製品のユーザファイルを含む、ユーザルートディレクトリの絶対パス
        /// </summary>
        public static string UserV5Path(this ResourceType resource) {
            // The v5 user layout puts the bare folder name under UserV5Data, and only for Media,
            // StylePreset and ContentsList; every other kind yields string.Empty.
            string subpath;
            switch(resource) {
                case ResourceType.Media:
                case ResourceType.StylePreset:
                case ResourceType.ContentsList:
                    subpath = resource.Subpath();
                    break;
                default:
                    return string.Empty;
            }
            try {
                return Path.Combine(DirectoryPath.UserV5Data, subpath);
            } catch(ArgumentException e) {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return string.Empty;
            }
        }
    }


    /// <summary>
    /// Root folders are resolved once, on first use of the class, from Environment special folders:
    /// common program files for system data, and roaming or local application data for user data.
    /// Static initializers run in textual order, so DownloadPathDictionary must stay below
    /// UserPrimaryData. It calls DownloadPath, which reads UserPrimaryData; placed above it, that
    /// field would still be null, Path.Combine would throw, and every entry would become
    /// string.Empty. Its keys are folder names such as "Media", not enum values. The
    /// expression-bodied properties recompute their paths on every read.
    /// </summary>
    public static class DirectoryPath {
        /// <summary>
        /// VOCALOID 6 直下のディレクトリのサブパス
        /// </summary>
        private const string V6Subpath = "VOCALOID6";
        /// <summary>
        /// VOCALOID 5 直下のディレクトリのサブパス
        /// </summary>
        private const string V5Subpath = "VOCALOID5";

        /// <summary>
        /// VOCALOID 6 のシステム環境を含む、アプリケーションルートディレクトリの絶対パス
        /// </summary>
        public static readonly string SystemPrimaryData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "VOCALOID6");

        /// <summary>
        /// VOCALOID 6 のユーザ環境を含む、アプリケーションルートディレクトリの絶対パス
        /// </summary>
        public static readonly string UserPrimaryData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VOCALOID6");

        /// <summary>
        /// VOCALOID 6 のキャッシュファイルを含む、ローカルディレクトリの絶対パス
        /// </summary>
        public static readonly string UserLocalData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VOCALOID6");

        /// <summary>
        /// VOCALOID 5 のシステム環境を含むディレクトリの絶対パス
        /// </summary>
        public static readonly string SystemV5Data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "VOCALOID5");

        /// <summary>
        /// VOCALOID 5 のユーザ環境を含むディレクトリの絶対パス
        /// </summary>
        public static readonly string UserV5Data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VOCALOID5");

        /// <summary>
        /// 種類から拡張リソースを含むディレクトリ（v6 ダウンロードパス）の絶対パスへ変換する辞書（未定義のキーを参照しない）
        /// </summary>
        public static readonly Dictionary<string, string> DownloadPathDictionary = new Dictionary<string, string>() {
            { ResourceType.Media.Subpath(), ResourceType.Media.DownloadPath() },
            { ResourceType.StylePreset.Subpath(), ResourceType.StylePreset.DownloadPath() },
            { ResourceType.SingingSkill.Subpath(), ResourceType.SingingSkill.DownloadPath() },
            { ResourceType.RobotVoice.Subpath(), ResourceType.RobotVoice.DownloadPath() },
        };

        /// <summary>
        /// 複数の製品で参照される拡張リソースの表情ライブラリのディレクトリのパス
        /// </summary>
        public static string ExpressionLibrary => ResourceType.ExpressionLibrary.SystemPrimaryPath();

        /// <summary>
        /// 複数の製品で参照される拡張リソースのデフォルト画像のディレクトリのパス
        /// </summary>
        public static string DefaultVoicebankImage => ResourceType.DefaultVoicebankImage.SystemPrimaryPath();

        /// <summary>
        /// 複数の製品で参照される拡張リソースのアタック・リリースエフェクトアイコンのディレクトリのパス
        /// </summary>
        public static string AttackReleaseIcon => ResourceType.AttackReleaseIcon.SystemPrimaryPath();

        /// <summary>
        /// 複数の製品で参照されるユーザファイルのコンテンツリストのディレクトリのパス (v6 ユーザパス)
        /// </summary>
        public static string ContentsList => ResourceType.ContentsList.UserPrimaryPath();

        /// <summary>
        /// 複数の製品で参照されるユーザファイルのコンテンツリストのディレクトリのパス (v5 ユーザパス)
        /// </summary>
        public static string ContentsListV5 => ResourceType.ContentsList.UserV5Path();

        /// <summary>
        /// 複数の製品で参照されるユーザファイルの製品設定のディレクトリのパス
        /// </summary>
        public static string UserSettings => ResourceType.UserSettings.UserPrimaryPath();

        /// <summary>
        /// 複数の製品で参照されるユーザファイルのVSTバックアップのディレクトリのパス
        /// </summary>
        public static string VSTBackup => ResourceType.VSTBackup.UserPrimaryPath();

        /// <summary>
        /// 複数の製品で参照されるユーザファイルのバンク原本のディレクトリのパス
        /// </summary>
        public static string VSTWrite => ResourceType.VSTWrite.UserPrimaryPath();
    }


    /// <summary>
    /// Fixed file names, meant to be joined with folders from DirectoryPath. The default shortcut
    /// preset name is read from SystemShortcutKeysPreset.V6.Id() on each access.
    /// </summary>
    public static class FilePath {
        /// <summary>
        /// ボイスバンクのデフォルト画像のファイル名
        /// </summary>
        public const string VoicebankImageName = "setup.bmp";
        
        /// <summary>
        /// コンテンツリストのファイル名
        /// </summary>
        public const string ContentsListFileName = "contents_list.json";

        /// <summary>
        /// 初期のキーボードショートカットプリセットのファイル名
        /// </summary>
        public static string DefaultShortcutKeysPresetName => SystemShortcutKeysPreset.V6.Id();
    }

    
    /// <summary>
    /// Builds full registry key names as plain strings. Registry.LocalMachine.Name and
    /// Registry.CurrentUser.Name give the HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER hive names, so
    /// ApplicationV6Fullpath reads HKEY_LOCAL_MACHINE\ + SystemV6Subpath + \Application\Components.
    /// The properties can use fields declared below them because they run only at access time,
    /// after type initialization. AllUserAuthorizationSubpaths is a field initializer, so it must
    /// stay below the two subpaths it copies, or it would hold nulls.
    /// </summary>
    public static class RegistryPath {
        /// <summary>
        /// VOCALOID 5 の認証状況を記録したレジストリ
        /// </summary>
        public static string ApplicationV5Fullpath => Registry.LocalMachine.Name + $"\\{SystemV5Subpath}\\Application\\Components";

        /// <summary>
        /// VOCALOID 6 の認証状況を記録したレジストリ
        /// </summary>
        public static string ApplicationV6Fullpath => Registry.LocalMachine.Name + $"\\{SystemV6Subpath}\\Application\\Components";

        /// <summary>
        /// VOCALOID 5 が参照する認証ファイルを記録したレジストリ
        /// </summary>
        public static string AuthorizationV5Fullpath => Registry.CurrentUser.Name + $"\\{AuthorizationV5Subpath}";

        /// <summary>
        /// VOCALOID 6 が参照する認証ファイルを記録したレジストリ
        /// </summary>
        public static string AuthorizationV6Fullpath => Registry.CurrentUser.Name + $"\\{AuthorizationV6Subpath}";

        /// <summary>
        /// VOCALOID 5 の認証状況を記録したレジストリのサブパス
        /// </summary>
        public static readonly string SystemV5Subpath = @"SOFTWARE\VOCALOID5";

        /// <summary>
        /// VOCALOID 6 の認証状況を記録したレジストリのサブパス
        /// </summary>
        public static readonly string SystemV6Subpath = @"SOFTWARE\VOCALOID6";

        /// <summary>
        /// VOCALOID 5 が参照する認証ファイルを記録したレジストリのサブパス
        /// </summary>
        public static readonly string AuthorizationV5Subpath = @"SOFTWARE\VOCALOID5\Components";

        /// <summary>
        /// VOCALOID 6 が参照する認証ファイルを記録したレジストリのサブパス
        /// </summary>
        public static readonly string AuthorizationV6Subpath = @"SOFTWARE\VOCALOID6\Components";

        /// <summary>
        /// 認証関連のレジストリのサブパス一覧
        /// </summary>
        public static readonly string[] AllUserAuthorizationSubpaths = new string[] { AuthorizationV5Subpath, AuthorizationV6Subpath };
    }


    /// <summary>
    /// Appends a fixed relative path to the Program Files folder by plain concatenation, with no
    /// existence check. In a 32-bit process on 64-bit Windows, SpecialFolder.ProgramFiles resolves
    /// to the x86 folder, which changes the resulting path.
    /// </summary>
    public static class ApplicationPath {
        /// <summary>
        /// VOCALOID Authorizer のアプリケーションファイルの絶対パス
        /// </summary>
        public static string Authorizer => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\VOCALOID6\\Authorizer\\VOCALOID Authorizer.exe";

    }
}
