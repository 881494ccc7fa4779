/*
 * Models a three-part application version that can be filled from a parsed JSON object, from three
 * integers or from a dotted string, and compared by equality or ordering. It also holds an
 * app-name request parameter. A response type parses JSON text into server status plus an optional
 * version, or carries an exception through its base result type.
 */
using System;
using Newtonsoft.Json;
using System.Reflection.Emit;
using System.Globalization;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSAppVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }

        /// <summary>
        /// Each key is read from the dynamic JSON object and converted to int at runtime through
        /// dynamic binding.
        /// </summary>
        public VCSAppVersion(dynamic json)
        {
            Major = json["major"];
            Minor = json["minor"];
            Revision = json["revision"];
        }
        
        public VCSAppVersion(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }
        
        public VCSAppVersion(string versionString)
        {
            if(!string.IsNullOrEmpty(versionString))
            {
                var ss = versionString.Split('.');
                if(ss.Length >= 3)
                {
                    Major = int.Parse(ss[0], CultureInfo.InvariantCulture);
                    Minor = int.Parse(ss[1], CultureInfo.InvariantCulture);
                    Revision = int.Parse(ss[2], CultureInfo.InvariantCulture);
                }
            }
        }

        public override string ToString()
        {
            return "major:" + Major + "\n" +
                "minor:" + Minor + "\n" +
                "revision:" + Revision + "\n";
        }

        /// <summary>
        /// A null argument is never equal, so it returns false.
        /// </summary>
        public bool Equal(VCSAppVersion v)
        {
            if (v == null) return false;
            return (Major == v.Major && Minor == v.Minor && Revision == v.Revision);
        }

        /// <summary>
        /// Compares Major first, then Minor, then Revision as integers. For 5.2.0 against 5.10.0
        /// the majors tie and 2 &lt; 10, so the result is true. A null argument returns false.
        /// </summary>
        public bool Less(VCSAppVersion v)
        {
            if (v == null) return false;
            if (Major == v.Major)
            {
                if (Minor == v.Minor)
                {
                    return Revision < v.Revision;
                }
                else
                {
                    return Minor < v.Minor;
                }
            }
            else
            {
                return Major < v.Major;
            }
        }
    }

    public class VCSAppVersionParam
    {
        public string Appname { get; set; }

        public VCSAppVersionParam()
        {
            Appname = string.Empty;
        }

        public VCSAppVersionParam(string appname)
        {
            Appname = appname;
        }

        public override string ToString()
        {
            return "appname:" + Appname + "\n";
        }
    }

    public class VCSAppVersionResponse : VCSResult
    {
        public VCSServerStatusResponse StatusResponse { get; set; }
        public VCSAppVersion Version { get; set; }

        /// <summary>
        /// StatusResponse is built even when parsing yields null. Version stays null unless the
        /// parsed object has a "version" key.
        /// </summary>
        public VCSAppVersionResponse(string jsonstring)
        {
            dynamic json = JsonConvert.DeserializeObject(jsonstring);
            StatusResponse = new VCSServerStatusResponse(json);
            if(json != null)
            {
                if(json.ContainsKey("version"))
                {
                    Version = new VCSAppVersion(json["version"]);
                }
            }
        }

        /// <summary>
        /// Both properties stay null here, so ToString returns only a newline.
        /// </summary>
        public VCSAppVersionResponse(Exception ex) : base(ex)
        {
        }

        public override string ToString()
        {
            // The null-conditional turns a missing status into an empty string before the newline
            // is appended.
            var s = StatusResponse?.ToString() + "\n";
            if (Version != null)
            {
                s += Version.ToString() + "\n";
            }
            return s;
        }
    }
}
