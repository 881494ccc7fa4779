/*
 * Holds one voice bank's check outcome; the manager sets VoiceBankVersion to the server's version
 * only when it marks the bank Old.
 */
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
	public class VSGVoiceBankVersionStatus
	{
		public VSGVoiceBankVersionStatusType Type { get; set; }

		public VCSVoiceBankVersion? VoiceBankVersion { get; set; }

		public VSGVoiceBankVersionStatus(VSGVoiceBankVersionStatusType type, VCSVoiceBankVersion? voicebankVersion = null)
		{
			Type = type;
			VoiceBankVersion = voicebankVersion;
		}
	}
}
