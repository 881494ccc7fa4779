using System;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
	public class VCSValidationProduct
	{
		public string SerialCode { get; set; }
		public DateTime? TimeLimit { get; set; }
		public Collection<VCSValidationResult> Results { get; private set; } = new Collection<VCSValidationResult>();

		public VCSValidationProduct(dynamic json)
		{
			SerialCode = (string)json["serialCode"];

			if (json.ContainsKey("timeLimit"))
			{
				// An empty "timeLimit" string means no expiry: TimeLimit stays null instead of
				// failing the DateTime conversion.
				if (((string)json["timeLimit"]).Length > 0)
				{
					TimeLimit = (DateTime)json["timeLimit"];
				}
			}

			// Missing "results" leaves Results empty, so the product still loads.
			if (json.ContainsKey("results"))
			{
				foreach (var item in json["results"])
				{
					Results.Add(new VCSValidationResult(item));
				}
			}
		}

		public override string ToString()
		{
			string ret = "serialCode:" + SerialCode + "\n";
			// Products without an expiry print only their serial code and results.
			if (TimeLimit != null)
			{
				ret += "timeLimit:" + TimeLimit.Value.ISO8601ExtendedRepresentation() + "\n";
			}

			foreach (var item in Results)
			{
				ret += item.ToString() + "\n";
			}
			return ret;
		}
	}
}
