/*
 * Reads and writes a shortcut preset as JSON with Newtonsoft.Json: a version, preset ids and a
 * name, and a list of commands that each hold key entries. KeyData converts between ShortcutKey's
 * key names and the file's lower-first names, and between ModifierKeys and the file's "option",
 * "command" and "shift" words joined by '+'. Deserialize copies the fields of a freshly parsed
 * instance into this one, and Serialize writes indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ralleria.VOCALOID
{
	/// <summary>
	/// ショートカットキーのJSON文字列を解釈・生成する。
	/// </summary>
	public class ShortcutKeyJsonParser
	{
		/// <summary>
		/// Defaults to 1.0.0 from the static constants, and a parsed file without a version keeps
		/// that default.
		/// </summary>
		[JsonProperty("version")]
		public VersionData Version { get; set; } = new VersionData();

		public class VersionData
		{
			[JsonProperty("major")]
			public int Major { get; set; } = MajorVersion;

			[JsonProperty("minor")]
			public int Minor { get; set; } = MinorVersion;

			[JsonProperty("revision")]
			public int Revision { get; set; } = RevisionVersion;
		}

		[JsonProperty("presetId")]
		public string PresetID { get; set; } = string.Empty;

		[JsonProperty("presetName")]
		public string PresetName { get; set; } = string.Empty;

		[JsonProperty("basePresetId")]
		public string BasePresetID { get; set; } = string.Empty;

		[JsonProperty("shortcutKeys")]
		public List<ShortcutKeyData> ShortcutKeyList { get; private set; } = new List<ShortcutKeyData>();

		public class ShortcutKeyData
		{
			[JsonProperty("commandName")]
			public string CommandName { get; set; } = string.Empty;

			/// <summary>
			/// Has no JsonProperty attribute, so it appears in the JSON under its own name,
			/// KeyList.
			/// </summary>
			public List<KeyData> KeyList { get; private set; } = new List<KeyData>();

			public class KeyData
			{
				[JsonProperty("key")]
				public string Key { get; set; } = string.Empty;

				[JsonProperty("modifiers")]
				public string Modifiers { get; set; } = string.Empty;

				/// <summary>
				/// Built anew on each access; its enumeration order sets the output order in
				/// SerializeModifiers.
				/// </summary>
				private static Dictionary<ModifierKeys, string> modifierKeysDictionary =>
				new Dictionary<ModifierKeys, string>()
				{
					{ ModifierKeys.Alt, "option" },
					{ ModifierKeys.Control, "command" },
					{ ModifierKeys.Shift, "shift" }
				};

				/// <summary>
				/// Names longer than one character that start lowercase get a capital first letter,
				/// so "pageUp" becomes "PageUp" and "enter" becomes "Return". Single characters
				/// such as "a" are returned unchanged.
				/// </summary>
				public string DeserializeKey()
				{
					if (string.IsNullOrEmpty(Key))
					{
						return string.Empty;
					}
					string deserialized = Key;
					if (deserialized.Length > 1 && Regex.IsMatch(deserialized, "^[a-z]"))
					{
						if (deserialized == "enter")
						{
							deserialized = "return";
						}
						//大文字
						deserialized = deserialized.Substring(0, 1).ToUpperInvariant() + deserialized.Substring(1);
					}
					return deserialized;
				}

				/// <summary>
				/// The inverse of DeserializeKey: "PageUp" becomes "pageUp" and "Return" becomes
				/// "return", while "A" stays "A" because it has only one character.
				/// </summary>
				public void SerializeKey(string keyString)
				{
					if (string.IsNullOrEmpty(keyString))
					{
						Key = string.Empty;
						return;
					}
					if (keyString.Length > 1 && Regex.IsMatch(keyString, "^[A-Z]"))
					{
						//小文字
						keyString = keyString.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + keyString.Substring(1);
					}
					Key = keyString;
				}

				/// <summary>
				/// Unknown or differently cased parts are skipped rather than rejected, so
				/// "command+Meta+shift" gives Control|Shift.
				/// </summary>
				public ModifierKeys DeserializeModifiers()
				{
					ModifierKeys modifierKeys = ModifierKeys.None;
					if (!string.IsNullOrEmpty(Modifiers))
					{
						foreach (var modifierString in Modifiers.Split(ShortcutKey.Separator))
						{
							var trimed = modifierString.Trim();
							if (modifierKeysDictionary.ContainsValue(trimed))
							{
								// 修飾キーとして登録可能な文字列が見つかった
								foreach (var pair in modifierKeysDictionary)
								{
									if (trimed == pair.Value)
									{
										modifierKeys |= pair.Key;
										break;
									}
								}
							}
						}
					}
					return modifierKeys;
				}

				/// <summary>
				/// Flags are written in the order option, command, shift, so Control|Alt becomes
				/// "option+command".
				/// </summary>
				public void SerializeModifiers(ModifierKeys modifierKeys)
				{
					Modifiers = string.Empty;
					foreach (KeyValuePair<ModifierKeys, string> pair in modifierKeysDictionary)
					{
						if ((modifierKeys & pair.Key) != ModifierKeys.None)
						{
							if (Modifiers.Length > 0)
							{
								Modifiers += ShortcutKey.Separator;
							}
							this.Modifiers += pair.Value;
						}
					}
				}
			}
		}

		public static int MajorVersion => 1;

		public static int MinorVersion => 0;

		public static int RevisionVersion => 0;
		/// <summary>
		/// Returns false for an empty string, a parse exception or JSON that parses to null, and
		/// leaves this object unchanged in those cases.
		/// </summary>
		public bool Deserialize(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
			{
				return false;
			}
			ShortcutKeyJsonParser instance = null;
			try
			{
				instance = JsonConvert.DeserializeObject<ShortcutKeyJsonParser>(jsonString);
			}
			catch
			{
				return false;
			}

			if (instance == null)
			{
				return false;
			}
			Version = instance.Version;
			PresetID = instance.PresetID;
			PresetName = instance.PresetName;
			BasePresetID = instance.BasePresetID;
			ShortcutKeyList = instance.ShortcutKeyList;
			return true;
		}

		/// <summary>
		/// Writes every JsonProperty field, including the version, with indentation.
		/// </summary>
		public string Serialize()
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.Formatting = Formatting.Indented; // 改行・配置整形式で出力

			string strOutput = JsonConvert.SerializeObject(this, settings);
			return strOutput;
		}
	}
}
