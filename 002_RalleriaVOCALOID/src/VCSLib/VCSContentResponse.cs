/*
 * Turns a JSON reply into a server status, an optional total entry count and a list of content
 * details, or holds an exception instead; ToString joins these as newline-separated text.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VCSLib
{
	public class VCSContentResponse : VCSResult
	{
		public VCSServerStatusResponse StatusResponse { get; set; }
		public Collection<VCSContentDetail> Contents { get; private set; } = new Collection<VCSContentDetail>();
		public int? TotalEntries { get; set; }

		public VCSContentResponse(string jsonstring)
		{
			// A JSON "null" gives a null object here, which skips both key checks below.
			dynamic jsonobject = JsonConvert.DeserializeObject<object>(jsonstring);
			StatusResponse = new VCSServerStatusResponse(jsonobject);
			if (jsonobject != null)
			{
				if (jsonobject.ContainsKey("total_entries"))
				{
					TotalEntries = (int)jsonobject["total_entries"];
				}
			}
			if (jsonobject != null)
			{
				if (jsonobject.ContainsKey("contents"))
				{
					// Each element of "contents" becomes one VCSContentDetail, kept in the same
					// order.
					foreach (var conts in jsonobject["contents"])
					{
						Contents.Add(new VCSContentDetail(conts));
					}
				}
			}
		}

		/// <summary>
		/// StatusResponse and TotalEntries stay null here, and Contents stays empty.
		/// </summary>
		public VCSContentResponse(Exception ex) : base(ex) { }

		public override string ToString()
		{
			// With no status, the text starts with a lone newline.
			string str = StatusResponse?.ToString() + "\n";

			if (TotalEntries != null)
			{
				str += "total_entries:" + TotalEntries.Value + "\n";
			}

			foreach (var ct in Contents)
			{
				str += ct.ToString() + "\n";
			}

			return str;
		}
	}
}
