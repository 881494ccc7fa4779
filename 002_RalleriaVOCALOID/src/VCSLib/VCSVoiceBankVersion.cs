/*
 * Holds a voice-bank version as three integers, read from a JSON object or a dotted string, and
 * compares versions. VCSVoiceBankVersionResponse parses a server reply, passes the whole object to
 * VCSServerStatusResponse, and builds a Version only when a "version" key is present.
 * VCSVoiceBankVersionParam carries the component ID for the request.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Globalization;

namespace Ralleria.VOCALOID.VCSLib{
    public class VCSVoiceBankVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }

        public string DisplayName {
            // Formats the version as "major.minor.revision" with invariant digits, so 1.2.3 gives
            // "1.2.3", unlike the labelled multi-line ToString.
            get =>
                Major.ToString(CultureInfo.InvariantCulture) + "." + Minor.ToString(CultureInfo.InvariantCulture) + "." + Revision.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expects an indexable JSON object whose "major", "minor" and "revision" values convert to
        /// int.
        /// </summary>
        public VCSVoiceBankVersion(dynamic json){
            Major = (int)json["major"];
            Minor = (int)json["minor"];
            Revision = (int)json["revision"];
        }

        public VCSVoiceBankVersion(int major, int minor, int revision){
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
        }

        public VCSVoiceBankVersion(string versionString){
            if(!String.IsNullOrEmpty(versionString)){
                var t = versionString.Split('.');
                if(t.Length >= 3){
                    Major = Int32.Parse(t[0], CultureInfo.InvariantCulture);
                    Minor = Int32.Parse(t[1], CultureInfo.InvariantCulture);
                    Revision = Int32.Parse(t[2], CultureInfo.InvariantCulture);
                }
            }
        }

        public override string ToString()
        {
            var msg = "major:" + Major.ToString() + "\n"+
                "minor:" + Minor.ToString() + "\n"+
                "revision:" + Revision.ToString() + "\n";
            return msg;
        }

        /// <summary>
        /// Returns false for null instead of throwing.
        /// </summary>
        public bool Equal(VCSVoiceBankVersion v){
            if(v == null)
                return false;
            return ((Major==v.Major) && (Minor==v.Minor) && (Revision==v.Revision)); 
        }

        /// <summary>
        /// Compares major, then minor, then revision, so 1.9.5 is less than 1.10.0. Both null and
        /// an equal version return false.
        /// </summary>
        public bool Less(VCSVoiceBankVersion v){
            if(v == null)
                return false;
            if(Major == v.Major){
                if(Minor == v.Minor){
                    return (Revision < v.Revision);
                } else {
                    return (Minor < v.Minor);
                }
            } else {
                return (Major < v.Major);
            }
        }
    }

    public class VCSVoiceBankVersionParam{
        public string compID { get; set; }

        public VCSVoiceBankVersionParam(){
            compID = string.Empty;
        }

        public VCSVoiceBankVersionParam(string compid){
            compID = compid;
        }

        public override string ToString()
        {
            return "compID:" + compID + "\n";
        }
    }

    public class VCSVoiceBankVersionResponse: VCSResult{
        public VCSServerStatusResponse StatusResponse {get; set; }
        public VCSVoiceBankVersion Version {get;set;}

        /// <summary>
        /// Version stays null when the JSON has no "version" key or parses to null.
        /// </summary>
        public VCSVoiceBankVersionResponse(string jsonstring){
            dynamic json = JsonConvert.DeserializeObject<dynamic>(jsonstring);
            StatusResponse = new VCSServerStatusResponse(json);
            if (json != null){
                if(json.ContainsKey("version")){
                    Version = new VCSVoiceBankVersion(json["version"]);
                }
            }
        }

        /// <summary>
        /// Leaves StatusResponse and Version null, so ToString returns an empty string.
        /// </summary>
        public VCSVoiceBankVersionResponse(Exception ex) : base(ex) {
        }

        public override string ToString()
        {
            if(this.StatusResponse == null)
                return String.Empty;
            var msg = this.StatusResponse.ToString() + "\n";
            if(this.Version != null){
                msg += Version.ToString() + "\n";
            }
            return msg;
        }
    }
}
