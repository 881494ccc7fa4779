using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// A failing HTTP status whose reply carried no body.
    /// </summary>
    public class VCSHttpResponseException : Exception
    {
        public int StatusCode { get; }

        public VCSHttpResponseException(int statusCode)
            : base("VCS: http status " + statusCode.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
            StatusCode = statusCode;
        }

        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>
    /// A reply body that could not be read as the expected JSON; keeps the status and raw text.
    /// </summary>
    public class VCSJSONParseException : Exception
    {
        public int StatusCode { get; }
        public string Jsonstring { get; }

        public VCSJSONParseException(int statusCode, string jsonstring)
            : base("VCS: json parse error (" + statusCode.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")")
        {
            StatusCode = statusCode;
            Jsonstring = jsonstring;
        }

        public override string ToString()
        {
            return Message + "\n" + Jsonstring;
        }
    }
}
