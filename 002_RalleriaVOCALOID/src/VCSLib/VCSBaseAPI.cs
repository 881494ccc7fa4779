/*
 * Base for HTTP API clients. A derived class first builds a GET or POST Request, which gets a new
 * HttpClient carrying the User-Agent header. For POST it then sets Json, and finally calls
 * SendRequest or SendRequestAsync. Sending resolves the path against BaseURL and blocks on
 * HttpClient. The response, a status-code error or any caught exception is then returned as an
 * APIResult. The User-Agent is fixed when a request is built, so later changes to the name
 * properties do not affect requests already built.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSBaseAPI
    {
        public const string EditorUserAgent = "vocaloid editor/5.0";

        /// <summary>
        /// Only derived classes can construct this. They start with a local base URL and the editor
        /// user agent.
        /// </summary>
        protected VCSBaseAPI()
        {
            BaseURL = "http://localhost:3000";
            UserAgentAppName = EditorUserAgent;
            UserAgentSubAppName = string.Empty;
        }
        
        public string BaseURL { get; set; }
        public string UserAgentAppName { get; set; }
        public string UserAgentSubAppName { get; set; }
        
        /// <summary>
        /// With the default app name and an empty sub-app name, this gives "vocaloid editor/5.0
        /// (&lt;OS version string&gt;)/", keeping the trailing slash. A null sub-app name is
        /// treated as empty.
        /// </summary>
        public string UserAgent
        {
            get 
            {
                var os = Environment.OSVersion;
                var subappname = (UserAgentSubAppName == null) ? string.Empty : UserAgentSubAppName;
                return UserAgentAppName + " (" + os.VersionString + ")/" + subappname;
            }
        }

        public string HostURL
        {
            get 
            {
                var urlSplit = BaseURL.Split(new[] { "://" }, StringSplitOptions.None);
                var urlSplit2 = urlSplit[1].Split(new[] { "/" }, StringSplitOptions.None);

                if (urlSplit2.Length > 0)
                {
                    return urlSplit[0] + "://" + urlSplit2[0];
                }
                else
                {
                    return BaseURL;
                }
            }
        }
        private void SetDefaultHeader(ref HttpClient client)
        {
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", UserAgent);
        }
        
        /// <summary>
        /// Path, Method and Query are fixed at construction, while the client and the JSON body can
        /// be replaced afterwards.
        /// </summary>
        protected class Request
        {
            public HttpClient Client { get; set; }
            public string Path { get; }
            public string Method { get; }
            public string Query { get; }
            public string Json { get; set; }

            public Uri Uri(string baseURL)
            {
                string query;
                if (Query != null && 0 < Query.Length)
                {
                    query = Path + "?" + Query;
                }
                else
                {
                    query = Path;
                }

                var uriString = baseURL + "/" + query;
                var uri = new Uri(uriString);
                return uri;
            }

            public Request(HttpClient client, string path, string method, string query)
            {
                Client = client;
                Path = path;
                Method = method;
                Query = query;
                // Json starts empty rather than null, so a POST with no body set sends an empty
                // string instead of failing the null check in SendRequest.
                Json = string.Empty;
            }

            public override string ToString()
            {
                var s = string.Empty;
                if (Path != null)
                {
                    s = s + "path:"   + Path    + "\n";
                }
                if (Method != null)
                {
                    s = s + "method:" + Method  + "\n";
                }
                if (Query != null)
                {
                    s = s + "query:"  + Query   + "\n";
                }
                if (Json  != null)
                {
                    s = s + "json:"   + Json    + "\n";
                }
                return s;
            }
        }

        /// <summary>
        /// Every call creates its own HttpClient with the User-Agent already set.
        /// </summary>
        protected Request BuildGetRequest(string path, string query)
        {
            var client = new HttpClient();
            SetDefaultHeader(ref client);
            return new Request(client, path, "GET", query);
        }
        
        /// <summary>
        /// POST requests get an empty query, so their URI has no "?".
        /// </summary>
        protected Request BuildPostRequest(string path)
        {
            var client = new HttpClient();
            SetDefaultHeader(ref client);
            return new Request(client, path, "POST", string.Empty);
        }

        protected APIResult SendRequest(Request req)
        {
            if (req == null)
            {
                return new APIResult(new System.Exception("invalid request"));
            }
            // The URI is built outside the try block, so a UriFormatException reaches the caller
            // instead of becoming an APIResult.
            var uri = req.Uri(BaseURL);
            try
            {
                HttpResponseMessage res;
                switch (req.Method)
                {
                    case "POST":
                        {
                            // The thrown exception is caught below and returned as an APIResult.
                            if (req.Json == null)
                            {
                                throw new System.Exception("request json is null");
                            }
                            using (var content = new StringContent(req.Json, System.Text.Encoding.UTF8, "application/json"))
                            {
                                // Blocking on .Result waits for the response. Task failures then
                                // surface as AggregateException and are returned through the
                                // general catch.
                                res = req.Client.PostAsync(uri, content).Result;
                            }
                            break;
                        }
                    case "GET": 
                        {
                            res = req.Client.GetAsync(uri).Result;
                            break;
                        }
                    default:
                        {
                            throw new System.Exception("not support method: " + req.Method);
                        }
                }
                var text = res.Content.ReadAsStringAsync().Result;
                // A failure status with an empty or literal "null" body becomes an error result
                // holding the numeric status code. A failure status with any other body is
                // returned like a success, with the response and its text.
                if (!res.IsSuccessStatusCode)
                {
                    if (text == "null" || string.IsNullOrEmpty(text))
                    {
                        return new APIResult(new VCSHttpResponseException((int)res.StatusCode));
                    }
                }

                return new APIResult(res, text);
            }
            catch (HttpRequestException ex)
            {
                return new APIResult(ex);
            }
            catch (Exception ex)
            {
                return new APIResult(ex);
            }
        }

        /// <summary>
        /// Runs the blocking SendRequest on a thread-pool thread. ConfigureAwait(true) resumes on
        /// the captured context.
        /// </summary>
        protected async Task<APIResult> SendRequestAsync(Request req)
        {
            return await Task.Run(()=> {
                return SendRequest(req); 
            }).ConfigureAwait(true);

        }

        public static void AddBasicAuthorization(ref HttpClient client, string username, string password)
        {
            // For user "a" and password "b", the header value is "Basic " followed by the Base64
            // of "a:b". A null client is skipped by the null-conditional.
            var usernameAndPassword = username + ":" + password;
            var base64Credentials = "Basic " + VCSCrypto.Base64Encode(usernameAndPassword);
            client?.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", base64Credentials);
        }
    }
}
