using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
	public class VCSValidationResponse
	{
		public Collection<VCSValidationProduct> Products { get; private set; } = new Collection<VCSValidationProduct>();

		public VCSValidationResponse(string jsonstring)
		{
			// Without a target type this yields a JSON token, or null for empty or "null" input,
			// which leaves Products empty.
			var responseObject = JsonConvert.DeserializeObject(jsonstring);
			if (responseObject == null)
				return;

			dynamic data = ((dynamic)responseObject)["data"];
			// A reply without "products" is not an error; Products simply stays empty.
			if (data.ContainsKey("products"))
			{
				foreach (var item in data["products"])
				{
					Products.Add(new VCSValidationProduct(item));
				}
			}
		}

		public override string ToString()
		{
			string ret = string.Empty;
			foreach (var item in Products)
			{
				ret += item.ToString() + "\n";
			}
			return ret;
		}
	}
}
