/*
 * Builds a product record from a dynamic JSON object, using an empty string for any missing drp,
 * jp_name or en_name key. ToString relies on those defaults and prints only non-empty fields.
 */
namespace Ralleria.VOCALOID.VCSLib
{

	public class VCSContentProduct
	{
		public string Drp { get; set; }
		public string JPName { get; set; }
		public string ENName { get; set; }

		public VCSContentProduct(dynamic json)
		{
			// The json object must not be null, since ContainsKey is called on it directly.
			if (json.ContainsKey("drp"))
                Drp = (string)json["drp"];
			else
				Drp = string.Empty;

			if (json.ContainsKey("jp_name"))
				JPName = (string)json["jp_name"];
			else
				JPName = string.Empty;

			if (json.ContainsKey("en_name"))
				ENName = (string)json["en_name"];
			else
				ENName = string.Empty;
		}

		public override string ToString()
		{
			// If only Drp is "x", the result is "drp:x\n".
			string representation = string.Empty;
            if(Drp.Length > 0)
            {
				representation += "drp:" + Drp + "\n";
			}
			if(JPName.Length > 0)
			{
				representation += "jp_name:" + JPName + "\n";
			}
			if(ENName.Length > 0)
			{
				representation += "en_name:" + ENName + "\n";
			}
			return representation;
		}
	}
}
