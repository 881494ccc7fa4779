/*
 * Reads status, code and message from a dynamic JSON object and classifies the numeric code by its
 * thousands. Code / 1000 in 200–299 is success, in 400–499 is a client error, and exactly 404 is
 * not found. A missing, non-numeric or out-of-range code becomes 499999. That value is a client
 * error (499) but neither success nor not-found.
 */
using System.Globalization;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSServerStatusResponse
    {
        private readonly string status;
        private readonly string message;
        public int Code { get; set; }

        public VCSServerStatusResponse(dynamic json)
        {
            status = (string)json["status"];
            string code = (string)json["code"];
            try
            {
                Code = int.Parse(code, CultureInfo.InvariantCulture);
            }
            catch (System.ArgumentNullException)
            {
                Code = 499999;
            }
            catch (System.FormatException)
            {
                Code = 499999;
            }
            catch (System.OverflowException)
            {
                Code = 499999;
            }
            message = json["message"];
        }

        public override string ToString()
        {
            return "" +
                "status:" + status + "\n" +
                "code:" + Code.ToString() + "\n" +
                "message:" + message + "\n";
        }

        public bool IsSuccess
        {
            get
            {
                // Integer division drops the last three digits. For example, 200001 gives 200,
                // which is success, and 404002 gives 404, which is not found and also a client
                // error.
                int statusCategory = Code / 1000;
                return ((statusCategory >= 200) && (statusCategory < 300));
            }
        }

        public bool IsNotFound
        {
            get
            {
                int statusCategory = Code / 1000;
                return (statusCategory == 404);
            }
        }

        public bool IsClientError
        {
            get
            {
                int statusCategory = Code / 1000;
                return ((statusCategory >= 400) && (statusCategory < 500));
            }
        }
    }
}
