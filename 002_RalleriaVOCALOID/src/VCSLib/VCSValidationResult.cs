using System;

using Newtonsoft.Json.Linq;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationResult
    {
        public string? ComponentID { get; set; }
        public DateTime? ActivatedTime { get; set; }
        public int? RemainingCount { get; set; }
        public int? TotalCount { get; set; }
        public bool Validity { get; set; }

        public VCSValidationResult(dynamic json)
        {
            // A missing "componentID" gives null, which prints as an empty value.
            ComponentID = (string)json["componentID"];
            ActivatedTime = VCSDateTimeExtension.CreateDateTimeFromJson(json, "activatedTime");

            RemainingCount = ReadNullableInt(json, "remainingCount");
            TotalCount = ReadNullableInt(json, "totalCount");
            // Missing or null "validity" makes this cast fail rather than default to false; the
            // other fields tolerate absence.
            Validity = (bool)json["validity"];
        }

        private static int? ReadNullableInt(dynamic json, string propertyName)
        {
            // Absent keys map to null, so the count lines are simply skipped when printed.
            if (json == null || json.ContainsKey(propertyName)==false)
            {
                return null;
            }
            object? obj = json[propertyName];
            // Only a JSON integer token yields a value; a float, string or null token gives null
            // instead of failing.
            if (obj is JToken jtoken && jtoken.Type == JTokenType.Integer)
            {
                return jtoken.Value<int>();
            }
            return null;
        }

        public override string ToString()
        {
            string ret;
            ret = "componentID:" + this.ComponentID + "\n";
            if (this.ActivatedTime != null)
                ret += "activatedTime:" + VCSDateTimeExtension.ISO8601ExtendedRepresentation((DateTime)this.ActivatedTime) + "\n";
            if (this.RemainingCount != null)
                ret += "remainingCount:" + this.RemainingCount.ToString() + "\n";
            if (this.TotalCount != null)
                ret += "totalCount:" + this.TotalCount.ToString() + "\n";
            // Validity is always printed, even when no other field but the identifier is present.
            ret += "validity:" + this.Validity.ToString() + "\n";

            return ret;
        }
    }
}
