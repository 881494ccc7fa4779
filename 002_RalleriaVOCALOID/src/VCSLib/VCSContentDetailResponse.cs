/*
 * Turns a JSON reply string into a server status plus an optional content detail, or builds an
 * error result from an exception through the base class; ToString joins the status and content
 * text, one per line.
 */
using System;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSContentDetailResponse : VCSResult
    {
        public VCSServerStatusResponse StatusResponse { get; set; }

        public VCSContentDetail Content { get; set; }

        public VCSContentDetailResponse(string jsonstring)
        {
            dynamic json = JsonConvert.DeserializeObject<dynamic>(jsonstring);
            StatusResponse = new VCSServerStatusResponse(json);
            // Content stays null when the reply has no "content" key or the JSON is null, and
            // ToString then leaves it out.
            if (json != null && json.ContainsKey("content"))
            {
                Content = new VCSContentDetail(json["content"]);
            }
        }

        /// <summary>
        /// The properties here stay unset, so StatusResponse and Content are both null.
        /// </summary>
        public VCSContentDetailResponse(Exception ex) : base(ex)
        {
            // All of the logic is in VCSResult class
        }

        public override string ToString()
        {
            // If StatusResponse is null, concatenation treats it as empty and the text starts with
            // just "\n".
            string representation = StatusResponse?.ToString() + "\n";

            if (Content != null)
            {
                representation += Content.ToString() + "\n";
            }

            return representation;
        }
    }
}
