/*
 * Keeps a map from routed commands to ordered lists of shortcut keys, together with a preset
 * identity (base preset ID, preset ID, name), and moves it to and from ".vkeys" JSON files. Load
 * first looks for a matching system preset in App.SystemShortcutManagers and otherwise scans the
 * user shortcut folder, deserializing each file until one carries the requested ID.
 * DeserializePresetFile rebuilds the map from the file and then calls ComplementShortcuts, which
 * registers every bound command that is still missing and copies its keys from the base system
 * preset when that preset exists and the keys are free here. Lookup from a key to a command is a
 * linear scan over the map. A small extension at the end maps each system preset value to its
 * fixed ID string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Ralleria.VOCALOID.PathResource;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コマンドクラス
    /// </summary>
    public sealed class ShortcutManager
    {
        /// <summary>
        /// コマンドクラスに登録されていないコマンドをリストで取得する
        /// </summary>
        private List<RoutedUICommand> UnregisteredCommandList => CommandLibrary.Instance.BoundCommandList
                .Where(x => !CommandDictionary.ContainsKey(x))
                .ToList();

        /// <summary>
        /// 初期化。すべてのショートカット情報をクリアして、すべてのコマンドをショートカットキーなしで登録する。
        /// </summary>
        public void Initialize()
        {
            // Clearing first also empties BasePresetID, so ComplementShortcuts takes its no-base
            // branch and every bound command ends up registered with an empty key list.
            ClearShortcutManager();
            ComplementShortcuts();
        }

        /// <summary>
        /// Returns null for a null or empty ID, when the user folder cannot be listed, or when no
        /// file matches; a system preset wins over a user file with the same ID.
        /// </summary>
        public static ShortcutManager? Load(string presetID)
        {
            if (string.IsNullOrEmpty(presetID))
            {
                return null;
            }

            // システムのショートカットであるかどうかを先に調べる
            var systemShortcutManager = App.SystemShortcutManagers?.FirstOrDefault(m => m.PresetID == presetID)?.Clone();
            // The system preset is handed out as a clone, so edits by the caller leave the shared
            // instance in App.SystemShortcutManagers unchanged; if that list is null the lookup
            // yields null and the user files are searched instead.
            if (systemShortcutManager != null)
            {
                return systemShortcutManager;
            }

            var vkeysFiles = Array.Empty<string>();

            try
            {
                // Only files directly in the folder with the .vkeys extension are listed; any
                // exception here, such as a missing folder, ends the search with null.
                vkeysFiles = Directory.GetFiles(ResourceType.ShortcutKeys.UserPrimaryPath(), "*.vkeys");
            }
            catch
            {
                return null;
            }

            // Files are tried in the order GetFiles returns them and the first one whose PresetID
            // matches wins; each candidate is fully deserialized, including the complement step,
            // before its ID is compared, and files that fail to parse are skipped.
            foreach (string file in vkeysFiles)
            {
                ShortcutManager manager = new ShortcutManager();

                if (manager.DeserializePresetFile(file))
                {
                    if (manager.PresetID == presetID)
                    {
                        return manager;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// このインスタンスのクローンを生成する
        /// </summary>
        /// <returns>クローンインスタンス</returns>
        public ShortcutManager Clone()
        {
            // Keys are re-added through AppendShortcutKey, which skips ShortcutKey.None and keys
            // already in the list; commands with no keys go through AppendCommand so they stay
            // registered in the copy.
            ShortcutManager clone = new ShortcutManager();

            if (this.CommandDictionary != null)
            {
                foreach (var pair in this.CommandDictionary)
                {
                    if (pair.Value.Any())
                    {
                        foreach (var shortcutKey in pair.Value)
                        {
                            clone.AppendShortcutKey(pair.Key, shortcutKey.Clone());
                        }
                    }
                    else
                    {
                        clone.AppendCommand(pair.Key);
                    }
                }
            }

            clone.BasePresetID = this.BasePresetID;
            clone.PresetID = this.PresetID;
            clone.PresetName = this.PresetName;

            return clone;
        }

        /// <summary>
        /// 同一データ判定を行います。
        /// </summary>
        /// <remarks>
        /// 等価演算子のオーバーロードを行うと判定式のコードが非常に冗長になるため
        /// あえて等価演算子のオーバーロードを行わず、メソッドで対応しています。
        /// </remarks>
        public bool EqualData(ShortcutManager? manager)
        {
            if (manager == null)
            {
                return false;
            }

            // Identity fields are compared first, so two presets with identical bindings but
            // different names or IDs are not equal.
            bool isBasePresetIDMatch = this.BasePresetID == manager.BasePresetID;
            bool isPresetIDMatch = this.PresetID == manager.PresetID;
            bool isPresetNameMatch = this.PresetName == manager.PresetName;

            if (!isBasePresetIDMatch || !isPresetIDMatch || !isPresetNameMatch)
            {
                return false;
            }

            // 保持しているディクショナリの件数が等しくない場合、異なると判定する
            if (this.CommandDictionary.Count != manager.CommandDictionary.Count)
            {
                return false;
            }

            // すべてのキーとValueを参照してすべてのデータが等しいかを判定する
            foreach (var pair in this.CommandDictionary)
            {
                if (!manager.CommandDictionary.ContainsKey(pair.Key))
                {
                    return false;
                }

                // The lists are compared index by index with Equals, so the same keys in a
                // different order count as different data; the order of entries in the
                // dictionaries themselves does not matter.
                var comparisonDestination = manager.CommandDictionary[pair.Key];
                if (comparisonDestination.Count != pair.Value.Count)
                {
                    return false;
                }
                else if (comparisonDestination.Count != 0)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        if (!comparisonDestination[i].Equals(pair.Value[i]))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// コマンドを追加する
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <returns>追加できた場合にtrueが返る。</returns>
        /// <remarks>コマンドが重複している場合は後から追加したキーは
        /// 無視されfalseが返ってくる。</remarks>
        public bool AppendCommand(RoutedUICommand command)
        {
            // An existing entry is left untouched, so calling this on a command that already has
            // keys never clears them.
            if (command == null)
            {
                return false;
            }

            if (!CommandDictionary.ContainsKey(command))
            {
                CommandDictionary[command] = new List<ShortcutKey>();
                return true;
            }
            return false;
        }

        /// <summary>
        /// コマンドにショートカットキーを追加する
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="shortcutKey">ショートカットキー</param>
        /// <returns>追加できた場合にtrueが返る。</returns>
        /// <remarks>コマンドが重複している場合は後から追加したキーは
        /// 無視されfalseが返ってくる。</remarks>
        public bool AppendShortcutKey(
            RoutedUICommand command,
            ShortcutKey shortcutKey)
        {
            // Only the command's own list is checked for duplicates; the same key may be bound to
            // several commands, and Command(ShortcutKey) then returns whichever comes first in
            // dictionary enumeration.
            if (command == null || shortcutKey == ShortcutKey.None)
            {
                return false;
            }

            if (!CommandDictionary.TryGetValue(command, out var r))
            {
                List<ShortcutKey> ss = new List<ShortcutKey>{shortcutKey};
                // Any exception from Add is turned into a false result instead of propagating.
                try
                {
                    CommandDictionary.Add(command, ss);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                // Duplicates are detected with List.Contains, i.e. by ShortcutKey equality, so a
                // second Ctrl+S for the same command is rejected.
                if (!r.Contains(shortcutKey))
                {
                    CommandDictionary[command].Add(shortcutKey);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// <see cref="UnregisteredCommandList"/>の内容のコマンドをプリセットに追加する。
        /// </summary>
        private void ComplementCommands()
        {
            // UnregisteredCommandList builds a new list when the loop starts, so adding commands
            // inside the loop does not disturb the enumeration.
            foreach (var c in UnregisteredCommandList)
            {
                this.AppendCommand(c);
            }
        }

        /// <summary>
        /// <see cref="UnregisteredCommandList"/>の内容のコマンドを<see cref="App.SystemShortcutManagers"/>内の
        /// <see cref="ShortcutManager"/>から引っ張る。
        /// </summary>
        private void ComplementShortcuts()
        {
            // 基準プリセットが設定されていないときは、コマンドのみを登録する。
            if (string.IsNullOrWhiteSpace(this.BasePresetID))
            {
                ComplementCommands();
                return;
            }

            // 基準となるシステムプリセットが見つからないときは、コマンドのみを登録する。
            var baseManager = App.SystemShortcutManagers?.Find(x => x.PresetID == this.BasePresetID);
            if (baseManager == null)
            {
                ComplementCommands();
                return;
            }

            // 基準プリセットからコマンドと、ショートカットキーを追加する。
            foreach (var c in UnregisteredCommandList)
            {
                // For each command missing here, the base preset's keys for that command are the
                // candidates; GetShortcutKeys returns an empty list when the base preset lacks the
                // command.
                var keys = baseManager.GetShortcutKeys(c);
                if (keys.Count != 0)
                {
                    // ただし、このプリセットで既に使われているショートカットキーは除く
                    foreach (var key in keys.Where(shortcutKey =>
                    {
                        // The check runs against this preset's current state, including keys added
                        // earlier in this same loop. Example: the base binds Ctrl+S to A, while
                        // this preset already binds Ctrl+S to B; A gets no Ctrl+S and is
                        // registered with whatever keys remain.
                        return Command(shortcutKey) == null;
                    }))
                    {
                        AppendShortcutKey(c, key);
                    }
                }

                // When every candidate key was filtered out or the base had none, the command is
                // still registered with an empty list, so afterwards every bound command has an
                // entry.
                if (!CommandDictionary.ContainsKey(c))
                {
                    AppendCommand(c);
                }
            }
        }

        /// <summary>
        /// ショートカットキーをクリアする
        /// </summary>
        /// <param name="command">ショートカットを削除するコマンド</param>
        /// <param name="shortcutKey">削除するショートカットキー</param>
        /// <returns>削除できた時にtrueが返る</returns>
        public bool Clear(RoutedUICommand command, ShortcutKey shortcutKey)
        {
            // Removes one key from the command; if that empties the list, Clear(command) is
            // called, which leaves the command registered with an empty list and returns true.
            if (command == null || shortcutKey == ShortcutKey.None)
            {
                return false;
            }

            if (!CommandDictionary.ContainsKey(command))
            {
                return false;
            }
            if (!CommandDictionary[command].Remove(shortcutKey))
            {
                return false;
            }
            if (CommandDictionary[command].Count == 0)
            {
                return Clear(command);
            }
            return true;
        }

        /// <summary>
        /// ショートカットキーをクリアする
        /// </summary>
        /// <param name="command">ショートカットを削除するコマンド</param>
        /// <returns>削除できた時にtrueが返る</returns>
        public bool Clear(RoutedUICommand command)
        {
            if (command == null)
            {
                return false;
            }

            if (CommandDictionary.ContainsKey(command))
            {
                // The entry is emptied rather than removed, so the command stays registered: it is
                // still written by SerializePresetFile when serializable, and ComplementShortcuts
                // does not refill it from the base preset.
                CommandDictionary[command].Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// すべてのショートカット情報をクリアする
        /// </summary>
        public void ClearShortcutManager()
        {
            // Resetting the identity to empty strings means a later ComplementShortcuts sees no
            // base preset.
            CommandDictionary.Clear();

            BasePresetID = string.Empty;
            PresetID = string.Empty;
            PresetName = string.Empty;
        }

        /// <summary>
        /// キー入力に対応するコマンドを取得する
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="modifierKeys">キー入力の状態</param>
        /// <returns>キー入力の状態に対応するコマンド、
        /// または見つからない場合はnull</returns>
        public RoutedUICommand? Command(
            System.Windows.Input.Key key,
            ModifierKeys modifierKeys)
        {
            // Builds a ShortcutKey from the raw key and modifier state and delegates to the
            // ShortcutKey overload.
            ShortcutKey shortcutKey = new ShortcutKey(key, modifierKeys);
            return Command(shortcutKey);
        }

        /// <summary>
        /// キー入力に対応するコマンドを取得する
        /// </summary>
        /// <param name="shortcutKey">キー入力</param>
        /// <returns>キー入力に対応するコマンド、または見つからない場合はnull</returns>
        public RoutedUICommand? Command(ShortcutKey shortcutKey)
        {
            // ShortcutKey.None never matches a command; otherwise every command's list is scanned,
            // so the cost grows with the total number of bindings.
            if (shortcutKey != ShortcutKey.None)
            {
                foreach (KeyValuePair<RoutedUICommand, List<ShortcutKey>> pair in
                    CommandDictionary)
                {
                    if (pair.Value.Contains(shortcutKey))
                    {
                        return pair.Key;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 指定したコマンドクラスの先頭にあるショートカットを取得します
        /// </summary>
        /// <param name="command">先頭のショートカットを取得したいコマンドクラス</param>
        public ShortcutKey GetFirstShortcutKey(RoutedUICommand command)
        {
            // The first element is the key appended earliest for this command.
            List<ShortcutKey> shortcutKeys = GetShortcutKeys(command);
            if (shortcutKeys.Count == 0)
            {
                return ShortcutKey.None;
            }
            if (!shortcutKeys.Any())
            {
                return ShortcutKey.None;
            }
            return shortcutKeys.First();
        }

        /// <summary>
        /// コマンドに対応するショートカットキーを取得する
        /// </summary>
        public List<ShortcutKey> GetShortcutKeys(RoutedUICommand command)
        {
            // A missing command gets a new, detached empty list; a present one returns the stored
            // list itself, so changes made by the caller alter this preset directly.
            if (!CommandDictionary.ContainsKey(command))
            {
                return new List<ShortcutKey>();
            }
            return CommandDictionary[command];
        }

        // コマンドディクショナリ
        public Dictionary<RoutedUICommand, List<ShortcutKey>> CommandDictionary {
            get;
            private set;
        } = new Dictionary<RoutedUICommand, List<ShortcutKey>>();

        /// <summary>
        /// デシリアライズの後に補完を行うベースとなるショートカットキープリセットのID
        /// </summary>
        public string BasePresetID { get; set; } = string.Empty;

        /// <summary>
        /// プリセットID
        /// </summary>
        public string PresetID { get; set; } = string.Empty;

        /// <summary>
        /// プリセット名
        /// </summary>
        public string PresetName { get; set; } = string.Empty;

        /// <summary>
        /// ショートカットキープリセットファイルをデシリアライズする
        /// </summary>
        /// <param name="fullPath">ファイルのフルパス</param>
        /// <returns>取り込みに成功した場合にtrueを返す</returns>
        public bool DeserializePresetFile(string fullPath)
        {
            // Returns false for an empty path, a parse failure or any exception while reading or
            // applying the file.
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            try
            {
                ShortcutKeyJsonParser parser = new ShortcutKeyJsonParser();
                using (StreamReader sr = new StreamReader(fullPath, Encoding.UTF8))
                {
                    var json = sr.ReadToEnd();
                    // The current state is cleared only after the JSON has parsed, so a malformed
                    // file leaves the existing bindings in place.
                    if (!parser.Deserialize(json))
                    {
                        return false;
                    }
                    ClearShortcutManager();
                    BasePresetID = parser.BasePresetID;
                    PresetID = parser.PresetID;
                    PresetName = parser.PresetName;

                    CommandLibrary library = CommandLibrary.Instance;
                    foreach (ShortcutKeyJsonParser.ShortcutKeyData data in parser.ShortcutKeyList)
                    {
                        string commandName = data.CommandName;
                        // Command names that CommandLibrary does not resolve are skipped, along
                        // with their keys.
                        var command = library.GetCommand(commandName);
                        if (command != null)
                        {
                            foreach (var keyData in data.KeyList)
                            {
                                // Key and modifiers are turned back into strings and the
                                // ShortcutKey is built from those strings; AppendShortcutKey then
                                // drops None and duplicate keys.
                                string ks = keyData.DeserializeKey();
                                string ms = ShortcutKey.GetModifierKeysString(keyData.DeserializeModifiers());
                                this.AppendShortcutKey(command, new ShortcutKey(ks, ms));
                            }

                            // A command listed in the file with no usable keys is still
                            // registered, which keeps a deliberately unbound command from being
                            // refilled by ComplementShortcuts.
                            if (!CommandDictionary.ContainsKey(command))
                            {
                                AppendCommand(command);
                            }
                        }
                    }
                }

                // Completion uses the BasePresetID just read from the file, filling in only
                // commands the file did not mention.
                ComplementShortcuts();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ショートカットキープリセットファイルをシリアライズする
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>保存に成功した場合にtrueを返す</returns>
        public bool SerializePresetFile(string path, string fileName)
        {
            // The ".vkeys" extension is appended to fileName before combining it with path, so
            // fileName is expected without an extension.
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            try
            {
                //拡張子を付与する
                string fullPath = Path.Combine(path, fileName + ".vkeys");
                return SerializePresetFile(fullPath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ショートカットキープリセットファイルをシリアライズする
        /// </summary>
        /// <param name="fullPath">アウトプットするjsonファイルのフルパス</param>
        /// <returns>保存に成功した場合にtrueを返す</returns>
        public bool SerializePresetFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            try
            {
                // A missing target folder is created first; a failure while checking or creating
                // it returns false.
                string? directory = Path.GetDirectoryName(fullPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }
            } catch {
                return false;
            }

            // Both the preset ID and the name are required, since Load and the preset list
            // identify files by them.
            if (string.IsNullOrEmpty(this.PresetID) || string.IsNullOrEmpty(this.PresetName))
            {
                return false;
            }

            ShortcutKeyJsonParser parser = new ShortcutKeyJsonParser()
            {
                PresetID = this.PresetID,
                PresetName = this.PresetName,
                BasePresetID = this.BasePresetID
            };

            // Only commands in SerializableCommandList are written; other entries remain in memory
            // but are not saved.
            var validators = CommandDictionary.Where(x =>
            {
                return CommandLibrary.Instance.SerializableCommandList.Contains(x.Key);
            });

            foreach (var pair in validators)
            {
                ShortcutKeyJsonParser.ShortcutKeyData data = new ShortcutKeyJsonParser.ShortcutKeyData()
                {
                    CommandName = pair.Key.Name
                };

                // A command with an empty key list is still written with an empty KeyList, so
                // reloading keeps it registered without keys.
                if (pair.Value != null)
                {
                    foreach (ShortcutKey vk in pair.Value)
                    {
                        ShortcutKeyJsonParser.ShortcutKeyData.KeyData kd =
                            new ShortcutKeyJsonParser.ShortcutKeyData.KeyData();

                        kd.SerializeKey(vk.KeyString);
                        kd.SerializeModifiers(vk.ModifierKeys);

                        data.KeyList.Add(kd);
                    }
                }
                parser.ShortcutKeyList.Add(data);
            }

            try
            {
                // append: false replaces any existing file at that path with the new JSON.
                using (StreamWriter sw = new StreamWriter(fullPath, append: false))
                {
                    sw.Write(parser.Serialize());
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Maps each system preset value to its fixed ID string; any unlisted value yields an empty
    /// string, which Load treats as no match and answers with null.
    /// </summary>
    public static class SystemShortcutKeysPresetExtension
    {
        public static string Id(this SystemShortcutKeysPreset preset)
        {
            return preset switch
            {
                SystemShortcutKeysPreset.V6 => "24CAD9AD-1728-4DDF-9037-75BE2F136F93",
                SystemShortcutKeysPreset.Cubase => "C84FFFDF-128D-43E4-A93E-76EF3AB9E790",
                SystemShortcutKeysPreset.StudioOne => "A238BDD2-CA00-4D17-B1A0-0A293E155595",
                SystemShortcutKeysPreset.Live => "B141D373-9FBD-410E-A841-9C66959C14CD",
                SystemShortcutKeysPreset.FlStudio => "5ECF14A8-F546-4ADC-B459-64395813DF4D",
                SystemShortcutKeysPreset.Ability => "D0CBCEB8-86FB-4C11-A578-434A367279ED",
                _ => string.Empty
            };
        }
    }
}
