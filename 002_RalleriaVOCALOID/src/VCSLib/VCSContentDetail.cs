using System;
using Newtonsoft.Json.Linq;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// One downloadable content item of the content service. Id, drp, name and kind are required;
    /// the date, size and download address may be absent (the list gives no address, the detail
    /// request does).
    /// </summary>
    public class VCSContentDetail
    {
        public int Id { get; set; }
        public string Drp { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The kind of resource, one of the keys of the install path dictionary (e.g. "Media").
        /// </summary>
        public string Kind { get; set; }
        public DateTime? Date { get; set; }
        public long? FileSize { get; set; }
        public string Url { get; set; }

        public VCSContentDetail(dynamic json)
        {
            Id = (int)json["id"];
            Drp = (string)json["drp"];
            Name = (string)json["name"];
            Kind = (string)json["kind"];
            Date = VCSDateTimeExtension.CreateDateTimeFromJson(json, "date");
            // Only an integer size counts; a missing or null size leaves FileSize null, which the
            // contents window adds as nothing.
            JToken size = json.ContainsKey("file_size") ? json["file_size"] : null;
            if (size != null && size.Type == JTokenType.Integer)
            {
                FileSize = size.Value<long>();
            }
            string url = json.ContainsKey("url") ? (string)json["url"] : null;
            Url = url ?? string.Empty;
        }

        public override string ToString()
        {
            string s = "id:" + Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
            s += "drp:" + Drp + "\n";
            s += "name:" + Name + "\n";
            s += "kind:" + Kind + "\n";
            if (Date != null)
            {
                s += "date:" + Date.Value.ISO8601ExtendedRepresentation() + "\n";
            }
            if (FileSize != null)
            {
                s += "file_size:" + FileSize.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
            }
            if (!string.IsNullOrEmpty(Url))
            {
                s += "url:" + Url + "\n";
            }
            return s;
        }
    }
}
