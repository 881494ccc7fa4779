/*
 * Holds a keyboard shortcut as a key-name string plus WPF ModifierKeys. It is built either from a
 * key name and a "+"-separated modifier string, or from a WPF Key and the modifiers held down. The
 * string constructor accepts only a single printable ASCII character or a name from
 * KeysDictionary. The Key constructor looks the key up in KeysDictionary first; otherwise it asks
 * Win32 MapVirtualKey and ToUnicode which character the key types, and drops Shift for symbol
 * characters. Equality and hashing ignore the case of the key name, and CreateShortcutKeyText
 * builds display text such as "Ctrl+Shift+A".
 */
using System.Runtime.InteropServices;
using System.Text;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Ralleria.VOCALOID
{
	public struct ShortcutKey
	{
		#region Win32 API
		/// <summary>
		/// Translation modes for MapVirtualKey; only MAPVK_VK_TO_VSC is passed in this struct.
		/// </summary>
		private enum MapType : uint
		{
			MAPVK_VK_TO_VSC = 0x00,
			MAPVK_VSC_TO_VK = 0x01,
			MAPVK_VK_TO_CHAR = 0x02,
			MAPVK_VSC_TO_VK_EX = 0x03,
		}

		/// <summary>
		/// Byte values written into the 256-entry keyboard state array given to ToUnicode; the high
		/// bit 0x80 marks a key as held down.
		/// </summary>
		private enum Win32KeyboardState : byte
		{
			None = 0x00,
			KeyDown = 0x80,
			Toggle = 0x01,
		}

		/// <summary>
		/// Virtual-key codes of Shift, Control and Alt, used as indexes into the keyboard state
		/// array; only the Shift entry is ever set.
		/// </summary>
		private enum Win32ModifierKeys
		{
			Shift = 0x10,
			Control = 0x11,
			Alt = 0x12,
		}

		[DllImport("user32.dll")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		private static extern uint MapVirtualKey(uint uCode, MapType uMapType);

		/// <summary>
		/// Translates a virtual key, scan code and keyboard state into the text it would type; a
		/// return value of 1 means exactly one character was written.
		/// </summary>
		[DllImport("user32.dll")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
		private static extern int ToUnicode(uint wVirtKey,
                                           uint wScanCode,
                                           byte[] lpKeyState,
                                           [Out, MarshalAs(UnmanagedType.LPWStr)]
                  StringBuilder pwszBuff,
                                           int cchBuff,
                                           uint wFlags);
		#endregion

		#region 定数

		private static char AsciiSpace => ' ';

		private static char AsciiTilde => '~';

		/// <summary>ShortcutKey書式文字列及びModifierKeys書式文字列の区切り文字</summary>
		public static char Separator => '+';

		/// <summary>
		/// 先頭及び末尾を除いた区切り文字列を表す正規表現
		/// </summary>
		private static string SeparatorPattern => @"(?!^\+|\+$)[\+]";

		/// <summary>
		/// Shift修飾を外して扱う記号キーを表す正規表現
		/// </summary>
		private static string InvalidShiftFlaggedKeyPattern => @"^[!""#$%&'()=~|`\[{+*}<>?_\]^@:.,-;/\\]$";

		/// <summary>Win32キーボードステートを表す配列のサイズ</summary>
		private static int Win32KeyboardStateSize => 256;

		/// <summary>
		/// Built anew on each access; the keys are the names used in modifier strings, and their
		/// enumeration order sets the output order of GetModifierKeysString.
		/// </summary>
		private static Dictionary<string, ModifierKeys> ModifierKeysDictionary =>
			new Dictionary<string, ModifierKeys>()
			{
				{ "Alt", ModifierKeys.Alt },
				{ "Ctrl", ModifierKeys.Control },
				{ "Shift", ModifierKeys.Shift },
			};

		/// <summary>
		/// キー名から表示文字列とキーを引くテーブル
		/// </summary>
		private static ReadOnlyDictionary<string, KeysDictionaryItem> KeysDictionary =>
			new ReadOnlyDictionary<string, KeysDictionaryItem>(
				new Dictionary<string, KeysDictionaryItem>()
				{
					{ "Backspace", new KeysDictionaryItem("Backspace", Key.Back) },
					{ "Tab", new KeysDictionaryItem("Tab", Key.Tab) },
					{ "Return", new KeysDictionaryItem("Return", Key.Enter) },
					{ "Space", new KeysDictionaryItem("Space", Key.Space) },
					{ "PageUp", new KeysDictionaryItem("PageUp", Key.PageUp) },
					{ "PageDown", new KeysDictionaryItem("PageDown", Key.PageDown) },
					{ "End", new KeysDictionaryItem("End",Key.End) },
					{ "Home", new KeysDictionaryItem("Home", Key.Home) },
					{ "Left", new KeysDictionaryItem("Left Arrow", Key.Left) },
					{ "Up", new KeysDictionaryItem("Up Arrow", Key.Up) },
					{ "Right", new KeysDictionaryItem("Right Arrow", Key.Right) },
					{ "Down", new KeysDictionaryItem("Down Arrow", Key.Down) },
					{ "Insert", new KeysDictionaryItem("Insert", Key.Insert) },
					{ "Delete", new KeysDictionaryItem("Delete", Key.Delete) },
					{ "NumPad0", new KeysDictionaryItem("Num0", Key.NumPad0) },
					{ "NumPad1", new KeysDictionaryItem("Num1", Key.NumPad1) },
					{ "NumPad2", new KeysDictionaryItem("Num2", Key.NumPad2) },
					{ "NumPad3", new KeysDictionaryItem("Num3", Key.NumPad3) },
					{ "NumPad4", new KeysDictionaryItem("Num4", Key.NumPad4) },
					{ "NumPad5", new KeysDictionaryItem("Num5", Key.NumPad5) },
					{ "NumPad6", new KeysDictionaryItem("Num6", Key.NumPad6) },
					{ "NumPad7", new KeysDictionaryItem("Num7", Key.NumPad7) },
					{ "NumPad8", new KeysDictionaryItem("Num8", Key.NumPad8) },
					{ "NumPad9", new KeysDictionaryItem("Num9", Key.NumPad9) },
					{ "NumPad*", new KeysDictionaryItem("Num*", Key.Multiply) },
					{ "NumPad+", new KeysDictionaryItem("Num+", Key.Add) },
					{ "NumPad-", new KeysDictionaryItem("Num-", Key.Subtract) },
					{ "NumPad.", new KeysDictionaryItem("Num.", Key.Decimal) },
					{ "NumPad/", new KeysDictionaryItem("Num/", Key.Divide) },
					{ "F1", new KeysDictionaryItem("F1", Key.F1) },
					{ "F2", new KeysDictionaryItem("F2", Key.F2) },
					{ "F3", new KeysDictionaryItem("F3", Key.F3) },
					{ "F4", new KeysDictionaryItem("F4", Key.F4) },
					{ "F5", new KeysDictionaryItem("F5", Key.F5) },
					{ "F6", new KeysDictionaryItem("F6", Key.F6) },
					{ "F7", new KeysDictionaryItem("F7", Key.F7) },
					{ "F8", new KeysDictionaryItem("F8", Key.F8) },
					{ "F9", new KeysDictionaryItem("F9", Key.F9) },
					{ "F10", new KeysDictionaryItem("F10", Key.F10) },
					{ "F11", new KeysDictionaryItem("F11", Key.F11) },
					{ "F12", new KeysDictionaryItem("F12", Key.F12) },
					{ "BackTab", new KeysDictionaryItem("BackTab", Key.OemBackTab) },
				});
		#endregion

		/// <summary>
		/// キー名を表す文字列
		/// </summary>
		public string KeyString { get; private set; }

		/// <summary>
		/// 修飾キー
		/// </summary>
		public ModifierKeys ModifierKeys { get; private set; }

		/// <summary>
		/// Pairs the display text shown by CreateShortcutKeyText with the WPF Key that the Key
		/// constructor matches against.
		/// </summary>
		private struct KeysDictionaryItem
		{
			public string DisplayKeyString { get; }
			public Key KeyCode { get; }
			public KeysDictionaryItem(string keyString, Key keyCode)
			{
				DisplayKeyString = keyString;
				KeyCode = keyCode;
			}
		}

		/// <summary>
		/// 無効なショートカットキーを生成する。
		/// </summary>
		public static ShortcutKey None => new ShortcutKey(string.Empty, null);

		/// <summary>
		/// キー文字列とModifierKeys書式文字列を検証し、ShortcutKeyを生成する。
		/// </summary>
		/// <param name="keyboardString">キー文字列</param>
		/// <param name="modifierKeysString">ModifierKeys書式文字列</param>
		public ShortcutKey(string keyboardString, string modifierKeysString = null)
		{
			// Both results start empty, so a null or empty keyboardString yields the same value as
			// None.
			var validatedKeyboardString = string.Empty;
			var validatedModifierKeys = ModifierKeys.None;
			if (!string.IsNullOrEmpty(keyboardString))
			{
				// modifierKeysStringをModifierKeysに逆変換する
				if (!string.IsNullOrEmpty(modifierKeysString))
				{
					// Each part is trimmed and must be exactly "Alt", "Ctrl" or "Shift"; a
					// repeated name only ORs the same flag again. For example, "Ctrl+Win" with key
					// "A" clears the key, and the result equals None.
					foreach (var modifierString in modifierKeysString.Split(ShortcutKey.Separator))
					{
						var trimed = modifierString.Trim();
						if (ModifierKeysDictionary.ContainsKey(trimed))
						{
							validatedModifierKeys |= ModifierKeysDictionary[trimed];
						}
						else
						{
							// 修飾キーで無効な文字列が引数等で指定された -> 登録しない
							keyboardString = string.Empty;
							break;
						}
					}
				}
				if (!string.IsNullOrEmpty(keyboardString))
				{
					var trimedKey = keyboardString.Trim();
					// Because the key is trimmed first, a lone space becomes empty and is
					// rejected; Space must be given by name. A single character must lie between
					// 0x20 and 0x7E, so "a" is kept as lowercase "a" and "é" is rejected.
					if (trimedKey.Length == 1)
					{
						// AsciiTable 範囲内、
						// 制御コードより後、DELの手前から
						var ch = trimedKey[0];
						if (ch >= ShortcutKey.AsciiSpace && ch <= ShortcutKey.AsciiTilde)
						{
							validatedKeyboardString = trimedKey;
						}
					}
					else if (KeysDictionary.ContainsKey(trimedKey))
					{
						// DictionaryTable
						validatedKeyboardString = trimedKey;
					}
				}

				// 妥当でない修飾キー一覧は空に上書きしてしまう
				if (string.IsNullOrEmpty(validatedKeyboardString))
				{
					validatedModifierKeys = ModifierKeys.None;
				}
			}
			KeyString = validatedKeyboardString;
			ModifierKeys = validatedModifierKeys;
		}

		/// <summary>
		/// キーイベントから直接インスタンスを生成する処理
		/// </summary>
		/// <param name="key">押下されたキー</param>
		/// <param name="modifierKeys">押下されている修飾キー</param>
		public ShortcutKey(Key key, ModifierKeys modifierKeys = ModifierKeys.None)
		{
			string keyString;
			// Key.None, Key.System and any combination that includes the Windows key all produce
			// an empty shortcut without modifiers.
			if (key == Key.None || key == Key.System || (modifierKeys & ModifierKeys.Windows) == ModifierKeys.Windows)
			{
				keyString = string.Empty;
				modifierKeys = ModifierKeys.None;
			}
			else
			{
				// KeysDictionaryの中の意図した値のエントリに基づいた値をマッピングする
				keyString = string.Empty;
				// Stores the table's name rather than the enum's name, e.g. Key.Left gives "Left"
				// and Key.Enter gives "Return"; the given modifiers are kept unchanged.
				foreach (var kd in KeysDictionary)
				{
					if (kd.Value.KeyCode == key)
					{
						keyString = kd.Key;
					}
				}
				if (string.IsNullOrEmpty(keyString))
				{
					// Keys outside the table are turned into their typed character, and the
					// returned modifiers may have Shift removed. An empty result leaves KeyString
					// empty.
					var temp = GetStringKeyWithModifierKeys(key, modifierKeys);
					if (string.IsNullOrEmpty(temp.Key))
					{
						// 無効なキーイベント
						modifierKeys = ModifierKeys.None;
					}
					else
					{
						keyString = temp.Key;
						modifierKeys = temp.Value;
					}
				}
			}
			// Shift+Tab is stored as "BackTab" without modifiers, the same form that
			// Key.OemBackTab gets from the table, so the two compare equal.
			if (keyString == "Tab" && modifierKeys == ModifierKeys.Shift)
			{
				KeyString = "BackTab";
				ModifierKeys = ModifierKeys.None;
			}
			else
			{
				KeyString = keyString;
				ModifierKeys = modifierKeys;
			}
		}

		/// <summary>
		/// このインスタンスのコピーを作成する
		/// </summary>
		/// <returns>作成されたインスタンス</returns>
		public ShortcutKey Clone()
		{
			// Both fields are an immutable string and an enum, so the copy shares nothing that can
			// change.
			return (ShortcutKey)MemberwiseClone();
		}

		public static bool operator ==(ShortcutKey left, ShortcutKey right)
		{
			// Key names are lowercased with the invariant culture and null counts as empty, so
			// default(ShortcutKey) equals None and "a"+Ctrl equals "A"+Ctrl; modifiers must match
			// exactly.
			var leftKey = left.KeyString == null ? string.Empty : left.KeyString.ToLower(CultureInfo.InvariantCulture);
			var rightKey = right.KeyString == null ? string.Empty : right.KeyString.ToLower(CultureInfo.InvariantCulture);
			return leftKey == rightKey && left.ModifierKeys == right.ModifierKeys;
		}

		public static bool operator !=(ShortcutKey left, ShortcutKey right)
		{
			return !(left == right);
		}

		public bool Equals(ShortcutKey shortcutKey)
		{
			return this == shortcutKey;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj is ShortcutKey)
			{
				var shortcutKey = (ShortcutKey)obj;
				return Equals(shortcutKey);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Uses the same lowercased key as ==, so values that compare equal hash equally.
			var keyString = KeyString == null ? string.Empty : KeyString.ToLower(CultureInfo.InvariantCulture);
			return Tuple.Create(keyString, ModifierKeys).GetHashCode();
		}

		/// <summary>
		/// 仮想キーをToUnicodeで文字列に変換し、必要に応じてShift修飾を外した修飾キーと共に返す。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="modifierKeys"></param>
		/// <returns></returns>
		private static KeyValuePair<string, ModifierKeys> GetStringKeyWithModifierKeys(Key key, ModifierKeys modifierKeys)
		{
			var validatedKey = string.Empty;
			var vkCode = KeyInterop.VirtualKeyFromKey(key);
			// Scan code for the virtual key, passed to ToUnicode together with the virtual-key
			// code.
			var lParam = MapVirtualKey((uint)vkCode, MapType.MAPVK_VK_TO_VSC);
			// All keys in the state array are up except Shift when it is held, so Ctrl, Alt and
			// Caps Lock do not affect the translated character.
			var state = new byte[Win32KeyboardStateSize];
			var validatedModifierKeys = modifierKeys;
			byte isDown = (modifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift ? (byte)Win32KeyboardState.KeyDown : (byte)Win32KeyboardState.None;
			state[(int)Win32ModifierKeys.Shift] = isDown;
			// Capacity 2 is passed as the buffer length. Any return value other than 1 (dead key,
			// no character, two characters) leaves the key empty.
			var sb = new StringBuilder(2);
			var bRet = ToUnicode((uint)vkCode, lParam, state, sb, sb.Capacity, 0);
			if (bRet == 1)
			{
				validatedKey = sb.ToString();
				// A symbol already reflects Shift, so Shift+1 on a US layout gives "!" without
				// Shift. A letter keeps the flag, so Shift+A gives "A" with Shift.
				if (Regex.IsMatch(validatedKey, InvalidShiftFlaggedKeyPattern) &&
				modifierKeys.HasFlag(ModifierKeys.Shift))
				{
					// 記号キーではShiftフラグを外す
					validatedModifierKeys &= ~ModifierKeys.Shift;
				}
			}
			return new KeyValuePair<string, ModifierKeys>(validatedKey, validatedModifierKeys);
		}

		/// <summary>
		/// ModifierKeys -> 文字列化したModifierKeys表記を得る
		/// </summary>
		/// <param name="modifierKeys"></param>
		/// <returns></returns>
		public static string GetModifierKeysString(ModifierKeys modifierKeys)
		{
			// Joins the names of the set flags with '+', e.g. Alt|Control gives "Alt+Ctrl". None
			// gives an empty string, and the Windows flag has no entry, so it is left out.
			string modifierKeysString = string.Empty;
			foreach (var pair in ModifierKeysDictionary)
			{
				if ((modifierKeys & pair.Value) != ModifierKeys.None)
				{
					modifierKeysString +=
						(string.IsNullOrEmpty(modifierKeysString) ? string.Empty : ShortcutKey.Separator.ToString()) +
						pair.Key;
				}
			}
			return modifierKeysString;
		}

		/// <summary>
		/// 表示用のショートカットキー文字列を生成する
		/// </summary>
		/// <returns></returns>
		public string CreateShortcutKeyText()
		{
			// The table's display text is used where one exists, e.g. "Left" with Ctrl gives
			// "Ctrl+Left Arrow".
			if (string.IsNullOrEmpty(KeyString))
			{
				return string.Empty;
			}
			string strKey;
			if (KeysDictionary.ContainsKey(KeyString))
			{
				strKey = KeysDictionary[KeyString].DisplayKeyString;
			}
			else if (KeyString.Length == 1)
			{
				strKey = KeyString;
				// char.IsUpper is false for lowercase letters and symbols; ToUpperInvariant
				// changes only the letters, so "a" with Shift shows as "Shift+A".
				if (!char.IsUpper(KeyString[0]))
				{
					//大文字
					strKey = KeyString.ToUpperInvariant();
				}
			}
			else
			{
				strKey = string.Empty;
			}

			string strModifierKeys = GetModifierKeysString(ModifierKeys);

			string validatedString = (string.IsNullOrEmpty(strModifierKeys) ? string.Empty : strModifierKeys + ShortcutKey.Separator) + strKey;
			return validatedString;
		}
	}
}
