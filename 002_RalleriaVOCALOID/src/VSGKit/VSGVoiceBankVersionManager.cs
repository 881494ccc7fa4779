/*
 * Checks each voice bank's local version against the version the server reports and records which
 * banks are older. A Launch check runs synchronously on the caller and is skipped unless the
 * preference delegate returns true. A Menu check opens a modal wait window; when that window first
 * renders, it calls back to run the check on a worker task, and its cancel button sets a flag that
 * is polled after each request. Only a Launch check that finds old banks shows a message.
 */
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VDM;
using System.Globalization;
using System.Windows;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.VSGKit
{
	public class VSGVoiceBankVersionManager : IVSGWaitWindowDelegate
	{
		public enum CheckType
		{
			Launch,
			Menu,
		}

		public enum CompletionStatus
		{
			Uptodate,
			Old,
			Skip,
			CancelByUser,
		}

		public VoiceBankVersionCheckOnLaunchingFromPreference? VoiceBankVersionCheckOnLaunchingFromPreference { get; set; }

		public List<VersionCheck> VoiceBankVersionCheckList { get; private set; } = new List<VersionCheck>();

		/// <summary>
		/// Written by the cancel callback and read by the worker loop and the dispatcher callback;
		/// reset at the start of each check.
		/// </summary>
		private bool cancelByUser = false;

		private CheckType checkType;


		public VSGVoiceBankVersionManager(List<VoiceBank>? list)
		{
			if (list != null)
			{
				foreach (VoiceBank voiceBank in list)
				{
					// Every bank starts with Error status, which it keeps if the check is skipped
					// or cancelled before reaching it.
					VoiceBankVersionCheckList.Add(new VersionCheck(voiceBank, new VSGVoiceBankVersionStatus(VSGVoiceBankVersionStatusType.Error)));
				}
			}
		}

		public bool ExecuteVoiceBankVersionCheck(CheckType checkType, Window owner)
		{
			this.checkType = checkType;
			this.cancelByUser = false;

			switch (checkType)
			{
				// 起動直後
				case CheckType.Launch:
					{
						CompletionStatus status = GetVoiceBankVersionFromServer();
						ShowResult(owner, status);
						return true;
					}

				// 設定画面から
				case CheckType.Menu:
					{
						VSGWaitWindow window = new VSGWaitWindow(this) { Owner = owner };
						window.ShowDialog();
						return true;
					}
			}
			return false;
		}

		private void ShowResult(Window owner, CompletionStatus status)
		{
			switch (status)
			{
				// 古いバージョンをダウンロードも出来る
				case CompletionStatus.Old:
					{
						if (checkType != CheckType.Launch) return;

						string message = Resources.MsgBox_VoiceBank_Update_Result;

						message += "\n\n";

						int count = 0;
						foreach (VersionCheck check in VoiceBankVersionCheckList)
						{
							if (check.Status.Type != VSGVoiceBankVersionStatusType.Old) continue;

							// Only the first five old banks are listed by name; with seven old
							// banks, five names appear and the remaining line is formatted with 2.
							if (count < 5)
							{
								message += "- " + check.VoiceBank.Name + "\n";
							}

							count++;
						}

						if (count > 5)
						{
							string remaining = Resources.MsgBox_VoiceBank_Update_Remaining;
							message += string.Format(CultureInfo.InvariantCulture, remaining, count - 5);
							message += "\n";
						}

						message += "\n\n";
						message += Resources.MsgBox_VoiceBank_Update_Prompt;

						MessageBoxDeliverer.GeneralInformation(owner, message!);
						break;
					}
			}
		}

		public async void WaitWindowContentRendered(VSGWaitWindow window)
		{
			await Task.Run(() =>
			{
				CompletionStatus status = GetVoiceBankVersionFromServer();

				// Invoke marshals back to the UI thread to close the window and report; after a
				// cancel the window is already closed, so nothing more happens.
				window.Dispatcher.Invoke(() =>
				{
					if (cancelByUser == false)
					{
						window.Close();
						ShowResult(window.Owner, status);
					}
				});
			}).ConfigureAwait(true);
		}

		public void WaitWindowDidCancelByUser(VSGWaitWindow window)
		{
			cancelByUser = true;

			window?.Close();
		}

		private CompletionStatus GetVoiceBankVersionFromServer()
		{
			// パスが無いので起動直後はスキップさせる
			if (checkType == CheckType.Launch)
			{
				// A null delegate also yields Skip, because only an explicit true lets a Launch
				// check go on.
				if (VoiceBankVersionCheckOnLaunchingFromPreference?.Invoke() != true)
				{
					return CompletionStatus.Skip;
				}
			}

			// The overall result is Old if any bank is older and Uptodate otherwise; per-bank
			// errors do not change it.
			CompletionStatus status = CompletionStatus.Uptodate;

			foreach (VersionCheck check in VoiceBankVersionCheckList)
			{
				int major = 0;
				int minor = 0;
				int patch = 0;
				check.VoiceBank.Version(ref major, ref minor, ref patch);
				VCSVoiceBankVersion localVersion = new VCSVoiceBankVersion(major, minor, patch);
				VCSVoiceBankVersionParam targetVersion = new VCSVoiceBankVersionParam(check.VoiceBank.CompID);

				VCSVoiceBankVersionResponse res = VCSServerAPI.Shared().SendVoiceBankVersionRequest(targetVersion);

				// Cancellation is checked only after each request returns, so the pending request
				// finishes before the loop stops, and later banks keep their earlier status.
				if (cancelByUser)
				{
					return CompletionStatus.CancelByUser;
				}

				if (res.IsSuccess)
				{
					if (res.StatusResponse?.IsSuccess == true && res.Version != null)
					{
						if (localVersion.Less(res.Version))
						{
							check.Status.Type = VSGVoiceBankVersionStatusType.Old;
							check.Status.VoiceBankVersion = res.Version;
							status = CompletionStatus.Old;
						}
						else
						{
							check.Status.Type = VSGVoiceBankVersionStatusType.Uptodate;
						}
					}
					else
					{
						check.Status.Type = VSGVoiceBankVersionStatusType.Error;
					}
				}
				else
				{
					check.Status.Type = VSGVoiceBankVersionStatusType.Error;
				}
			}

			return status;
		}
	}
}
