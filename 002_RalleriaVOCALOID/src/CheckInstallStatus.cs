/*
 * One row of display text: name, version and install status.
 */
using Ralleria;


namespace Ralleria.VOCALOID
{
	public class CheckInstallStatus
	{
		public string	NameText { get; set; }
		public string	VersionText { get; set; }
		public string	StatusText { get; set; }
	}

}
