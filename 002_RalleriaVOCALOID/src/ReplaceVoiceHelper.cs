/*
 * Finds a substitute voice bank for a MIDI part whose configured voice bank cannot be used, and
 * records each replacement so it can be reported to the user. CheckVoice chooses the substitute
 * according to the track type and caches each original-to-substitute ID pair, so later parts with
 * the same ID skip the lookup. ReplaceVoice writes that substitute into the part, then re-checks
 * the part's other voice bank against the languages of the one just set. ShowReplaceVoices splits
 * the recorded replacements between two modal dialogs. ReplaceVoiceInfo compares entries by their
 * before and after IDs only, which keeps repeated replacements out of the list.
 */
using System.Windows;

using System.Linq;

using System.Collections.Generic;

using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID {
	/// <summary>
	/// 設定されている歌声が存在しない場合に代用歌声と置き換えるヘルパークラス
	/// </summary>
	public class ReplaceVoiceHelper {
		/// <summary>
		/// 歌声を置き換えたリスト
		/// </summary>
		private readonly List<ReplaceVoiceInfo> replaceVoices = new List<ReplaceVoiceInfo>();

		/// <summary>
		/// チェックした歌声の置き換えパターンを格納した辞書
		/// 置き換えのチェックが行われるたびに、歌声が増えて、遅くならないように
		/// チェックした歌声は、辞書に格納し、次回からチェックしなくて違う歌声に変更できるように
		/// </summary>
		private readonly Dictionary<string, string> replaceDic = new Dictionary<string, string>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ReplaceVoiceHelper() {
		}

		/// <summary>
		/// ステータスをクリアする
		/// </summary>
		public void Clear() {
			// The list and the cache must be cleared together: a cache hit returns early without
			// adding to the list, so a cache left filled would hide those replacements from the
			// next dialog.
			this.replaceVoices.Clear();
			this.replaceDic.Clear();
		}

		/// <summary>
		/// 設定されている歌声が存在しない場合に代用歌声に置き換える
		/// </summary>
		/// <param name="midiPart">MidiPart</param>
		/// <returns>代用歌声</returns>
		public VoiceBank? CheckVoice(WIVSMMidiPart midiPart) {
			// A null part, or a part with no parent track, gets no substitute.
			var track = midiPart?.Parent;
			if (track == null) {
				return null;
			}
			VoiceBank? replaceVoiceBank;

			switch (track.Type) {
				case VSMTrackType.Midi: {
						// A missing ID becomes an empty string, which skips the cache check, so
						// parts with no ID are looked up every time.
						var voiceBankID = midiPart.VoiceBankID ?? string.Empty;
						// On a cache hit the stored substitute is fetched again, and no new list
						// entry is made.
						if (!string.IsNullOrEmpty(voiceBankID) && this.replaceDic.TryGetValue(voiceBankID, out var replaceID)) {
							return App.DatabaseManager?.GetVoiceBankByCompID(replaceID, VDMVoiceBankType.Dse);
						}
						replaceVoiceBank = AvailableVoiceBank(voiceBankID, midiPart.LangID, midiPart.AiLangIDs);
						// A replacement is recorded only when the returned bank's CompID differs
						// from the current one; if the lookup returns the same bank, that bank is
						// still returned but nothing is logged or cached.
						if (replaceVoiceBank != null && voiceBankID != replaceVoiceBank.CompID) {
							// With no DSE ID set, the AI voice name labels the entry; if the
							// chosen name is empty, the uninstalled-voice resource text is shown
							// instead.
							var name = string.IsNullOrEmpty(voiceBankID) ? midiPart.AiVoiceName : midiPart.VoiceName;
							if (string.IsNullOrEmpty(name)) {
								name = Ralleria.VOCALOID.Properties.Resources.VoiceChangedDlg_UninstalledVoice;
							}
							var rv = new ReplaceVoiceInfo(voiceBankID, name, false, replaceVoiceBank.CompID, replaceVoiceBank.Name);
							if (!this.replaceVoices.Contains(rv)) {
								this.replaceVoices.Add(rv);
							}
							// The cache is keyed by the original ID, so a repeated check returns
							// the same substitute.
							this.replaceDic[voiceBankID] = replaceVoiceBank.CompID;
						}
					}
					break;
				case VSMTrackType.MidiAi: {
						var aiVoiceBankID = midiPart.AiVoiceBankID ?? string.Empty;
						// On a cache hit only the substitute ID is passed to the database, without
						// the language lists.
						if (!string.IsNullOrEmpty(aiVoiceBankID) && this.replaceDic.TryGetValue(aiVoiceBankID, out var replaceID)) {
							return App.DatabaseManager?.GetAvailableInSequenceAiVoiceBank(replaceID);
						}
						replaceVoiceBank = AvailableInSequenceAiVoiceBank(aiVoiceBankID, midiPart.AiLangIDs, midiPart.LangID);
						if (replaceVoiceBank != null && aiVoiceBankID != replaceVoiceBank.CompID) {
							// The flag is true when the original AI bank is found but not
							// available in sequence, or is not found at all; with an empty ID it
							// stays false.
							var unavailable = false;
							if (!string.IsNullOrEmpty(aiVoiceBankID)) {
								var vb = App.DatabaseManager?.GetVoiceBankByCompID(aiVoiceBankID, VDMVoiceBankType.Dnn);
								if (vb != null) {
									unavailable = !vb.IsAvailableInSequence;
								}
								else {
									unavailable = true;
								}
							}
							// This test is the reverse of the DSE branch: an AI ID that is set
							// supplies the AI name, otherwise the DSE name is used.
							var name = !string.IsNullOrEmpty(aiVoiceBankID) ? midiPart.AiVoiceName : midiPart.VoiceName;
							if (string.IsNullOrEmpty(name)) {
								name = Ralleria.VOCALOID.Properties.Resources.VoiceChangedDlg_UninstalledVoice;
							}
							var rv = new ReplaceVoiceInfo(aiVoiceBankID, name, unavailable, replaceVoiceBank.CompID, replaceVoiceBank.Name);
							if (!this.replaceVoices.Contains(rv)) {
								this.replaceVoices.Add(rv);
							}
							this.replaceDic[aiVoiceBankID] = replaceVoiceBank.CompID;
						}
					}
					break;
				// Track types other than Midi and MidiAi get no substitute.
				default:
					return null;
			}
			return replaceVoiceBank;
		}

		/// <summary>
		/// 使用できる歌声を取得する
		/// </summary>
		/// <param name="voiceBankID">Dse歌声のcompID</param>
		/// <param name="langID">Dse歌声の言語ID</param>
		/// <param name="aiLangIDs">合成歌声のLangIDsリスト</param>
		private static VoiceBank? AvailableVoiceBank(string voiceBankID, int langID, List<int> aiLangIDs) {
			return App.DatabaseManager?.GetAvailableVoiceBank(voiceBankID, langID, aiLangIDs);
		}

		/// <summary>
		/// 使用できる歌声を取得する
		/// </summary>
		/// <param name="voiceBankID">Ai歌声のcompID</param>
		/// <param name="aiLangIDs">合成歌声の言語IDリスト</param>
		/// <param name="langID">Dse歌声の言語ID</param>
		private static VoiceBank? AvailableInSequenceAiVoiceBank(string voiceBankID, List<int> aiLangIDs, int langID) {
			return App.DatabaseManager?.GetAvailableInSequenceAiVoiceBank(voiceBankID, aiLangIDs, langID);
		}

		/// <summary>
		/// 設定されている歌声が存在しない場合に代用歌声に置き換える
		/// </summary>
		/// <param name="midiPart">MidiPart</param>
		/// <returns>成功した場合はtrue</returns>
		public bool ReplaceVoice(WIVSMMidiPart midiPart) {
			// CheckVoice picks its branch from the track type, while the lines below branch on the
			// part's IsAi flag.
			var replaceVoiceBank = this.CheckVoice(midiPart);
			if (midiPart.IsAi) {
				var aiVoiceBankID = midiPart.AiVoiceBankID ?? string.Empty;
				if (replaceVoiceBank != null && aiVoiceBankID != replaceVoiceBank.CompID) {
					if (!midiPart.SetAiVoiceBankID(replaceVoiceBank.CompID)) {
						return false;
					}
					// After the bank changes, every note is updated; the method returns false at
					// the first failed step, and steps already applied are not undone here.
					if (!midiPart.SetDvqmToAllNotes(true)) {
						return false;
					}
				}
				// The DSE bank is re-checked against languages taken from the AI bank now set, so
				// the pair stays consistent; this change is not recorded in the list or the cache.
				var voiceBank = AvailableVoiceBank(midiPart.VoiceBankID, midiPart.LangID, midiPart.LangIDsFromAiVoiceBank());
				if (voiceBank != null && midiPart.VoiceBankID != voiceBank.CompID) {
					if (!midiPart.SetVoiceBankID(voiceBank.CompID)) {
						return false;
					}
				}
			}
			else {
				var voiceBankID = midiPart.VoiceBankID ?? string.Empty;
				if (replaceVoiceBank != null && voiceBankID != replaceVoiceBank.CompID) {
					if (!midiPart.SetVoiceBankID(replaceVoiceBank.CompID)) {
						return false;
					}
					if (!midiPart.SetDvqmToAllNotes(true)) {
						return false;
					}
				}
				// The AI bank is re-checked in the same way, using the language of the DSE bank
				// now set; it is likewise not recorded.
				var aiVoiceBank = AvailableInSequenceAiVoiceBank(midiPart.AiVoiceBankID, midiPart.AiLangIDs, midiPart.LangIDFromVoiceBank());
				if (aiVoiceBank != null && midiPart.AiVoiceBankID != aiVoiceBank.CompID) {
					if (!midiPart.SetAiVoiceBankID(aiVoiceBank.CompID)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 置き換えられた歌声一覧ダイアログの表示
		/// </summary>
		/// <param name="window">親ウィンドウ</param>
		/// <param name="context">DataContext</param>
		public void ShowReplaceVoices(Window window, object context) {
			// Voices replaced because they were not installed go to the first dialog. Each dialog
			// is modal, so the second opens only after the first closes.
			var voices = this.replaceVoices.Where(x => x.BeforeUnavailable == false).ToList();
			if (voices != null && 0 < voices.Count) {
				// インストールされていないため置き換えた歌声一覧ダイアログの表示
				new VoiceChangedDlg(voices) { Owner = window, DataContext = context }.ShowDialog();
			}
			var uninstalledVoices = this.replaceVoices.Where(x => x.BeforeUnavailable == true).ToList();
			if (uninstalledVoices != null && 0 < uninstalledVoices.Count) {
				// 利用できない最新でない歌声の置き換え確認ダイアログの表示
				new ReplaceUnavailableVoiceDlg(uninstalledVoices) { Owner = window, DataContext = context }.ShowDialog();
			}
		}
	}

	/// <summary>
	/// 置き換えた歌声リストの追加情報
	/// 挿入の重複チェックで、BeforeIDとAfterIDのHashcodeを使うが、
	/// BeforeUnavailableと、その他は、挿入の重複チェックでは使わないが表示に使う
	/// </summary>
	public class ReplaceVoiceInfo {
		/// <summary>
		/// 置き換え前のID (HashCode用)
		/// </summary>
		public string BeforeID { get; private set; }

		/// <summary>
		/// 置き換前の歌声名
		/// </summary>
		public string BeforeName { get; private set; }

		/// <summary>
		/// インストールされていない最新でない歌声かどうか
		/// </summary>
		public bool BeforeUnavailable { get; private set; }

		/// <summary>
		/// 置き換え後のID (HashCode用)
		/// </summary>
		public string AfterID { get; private set; }

		/// <summary>
		/// 置き換後の歌声名
		/// </summary>
		public string AfterName { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="beforeID">置き換前のID</param>
		/// <param name="beforeName">置き換前の歌声名</param>
		/// <param name="beforeUnavailable">インストールされていない最新でない歌声かどうか</param>
		/// <param name="afterID">置き換え後のID</param>
		/// <param name="afterName">置き換え後の歌声名</param>
		public ReplaceVoiceInfo(string beforeID, string beforeName, bool beforeUnavailable, string afterID, string afterName) {
			this.BeforeID = beforeID;
			this.BeforeName = beforeName;
			this.BeforeUnavailable = beforeUnavailable;
			this.AfterID = afterID;
			this.AfterName = afterName;
		}

		/// <summary>
		/// Hashの比較
		/// </summary>
		/// <param name="obj">比較対象</param>
		public override bool Equals(object? obj) {
			// Names and the unavailable flag are ignored, so a second entry with the same before
			// and after IDs counts as a duplicate, and the first entry stays in the list.
			if (obj is ReplaceVoiceInfo rv) {
				return this.BeforeID == rv.BeforeID && this.AfterID == rv.AfterID;
			}
			return false;
		}

		/// <summary>
		/// HashCodeの取得
		/// </summary>
		public override int GetHashCode() {
			// The hash is built from the same two fields as Equals, so equal entries always get
			// equal hash codes.
			var hash = new System.HashCode();
			hash.Add(this.BeforeID);
			hash.Add(this.AfterID);
			return hash.ToHashCode();
		}
	}
}
