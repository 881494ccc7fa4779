/*
 * Single shared client for the server's news, contents, content-detail, app-version and
 * voice-bank-version endpoints, built on the base API's request builders and senders. The news,
 * contents and content-detail calls read the server credential from App.DSEManager and add basic
 * authorization. Content detail also signs its body with an HMAC header. Each call turns a null
 * parameter into a response built from an empty string. It wraps transport errors, unparseable
 * JSON and unsuccessful results in a response holding an exception instead of throwing them. News
 * and content detail use SendRequestAsync; the other three use the synchronous SendRequest.
 */
using System;
using Ralleria.VOCALOID.DSE;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralleria.VOCALOID.VCSLib
{
	public sealed class VCSServerAPI : VCSBaseAPI
	{
		/// <summary>
		/// Applied to each request's client before it is sent.
		/// </summary>
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(3); // default: 3 secounds
		/// <summary>
		/// The only instance; the constructor is private, so callers go through Shared().
		/// </summary>
		private static readonly VCSServerAPI shared = new VCSServerAPI();
		public static VCSServerAPI Shared()
		{
			return shared;
		}

        private VCSServerAPI() { }

        private void SetAuthenticationHeader(ref Request req, String appKey, String appSecret)
		{
			// The single date captured here feeds both the signed string and the Timestamp field,
			// so the two always match.
			var date = DateTime.Now;   // UTCではなくローカル時刻
            // The signature covers req.Json, so the body must be set before this call.
            var sig = Signature(req.Method, CanonicalURI(req), req.Json, date, appKey, appSecret);
			string s = "Signature" + " " + "AccessKey" + "=" + appKey + ",";
			s += "Timestamp" + "=" + date.unixTimeStampRepresentation() + ",";
			s += "Signature" + "=" + sig;
            // Adds the header to the request client's default headers without header-format
            // validation.
            req.Client.DefaultRequestHeaders.TryAddWithoutValidation
				("X-Vapi-Content-Authorization", s);
		}

        private String CanonicalURI(Request request)	
		{
			// Takes the path of the full request URI and removes any occurrence of HostURL from
			// it.
			return request.Uri(BaseURL).AbsolutePath.Replace(HostURL, string.Empty, StringComparison.InvariantCulture);
		}

		/// <summary>
		/// Two steps: a SHA-256 hex digest of the canonical string, then that digest and appSecret
		/// passed to the HMAC-SHA256 helper, returning hex.
		/// </summary>
		private string Signature(string method, string canonicalURI, string requestBody, DateTime date, string appKey, string appSecret)	
		{
			string input = VCSServerAPI.CanonicalString(method, canonicalURI, requestBody, appKey, date);
			string fs = VCSCrypto.sha256HexString(input);
			return VCSCrypto.hmacsha256HexString(fs, appSecret);
		}

        /// <summary>
        /// Fields are joined by newlines in a fixed order: method, path, body, access key, Unix
        /// timestamp. Any change in order, spacing or content changes the signature.
        /// </summary>
        private static string CanonicalString(string httpMethod, string canonicalURI, string requestBody, string accessKey, DateTime date)
		{
			return httpMethod + "\n" + canonicalURI + "\n" +
				requestBody + "\n" +
				accessKey + "\n" +
				date.unixTimeStampRepresentation();
		}

        public async Task<VCSNewsResponse> SendNewsRequest(VCSNewsParam param)
		{
			if (param == null)
			{
				return new VCSNewsResponse(String.Empty);
			}

            // get credential;
            Ralleria.VOCALOID.DSE.Credential? e = App.DSEManager?.GetCredential(DSECredentialType.Server);
            // Both the credential name and value must be non-empty strings. A null DSEManager or a
            // missing credential leaves e null and takes the else branch. The empty if block
            // exists only so the bound variables are definitely assigned afterwards.
            if (e is { Name: string EmailForAccount, Value: string LicenseKey } 
				&& !string.IsNullOrEmpty(EmailForAccount) && !string.IsNullOrEmpty(LicenseKey))
            {
            }
			else
			{
				return new VCSNewsResponse(new Exception("invalid credential."));
            }

            Request request = BuildGetRequest("news", param.QueryString);
            // HttpClient does not allow its Timeout to be changed after it has sent a request, so
            // this is set before sending.
            request.Client.Timeout = this.Timeout;
            HttpClient client = request.Client;
            // The client is passed by ref and written back, so any client replaced by
            // AddBasicAuthorization is the one the request uses.
            AddBasicAuthorization(ref client, EmailForAccount, LicenseKey);
            request.Client = client;

            try
			{
				APIResult r = await SendRequestAsync(request).ConfigureAwait(true);
				if (r.IsSuccess)
				{
					// Parsing happens inside the response constructor. If parsing fails, the
					// result becomes a JSON parse error carrying the HTTP status code, or a
					// generic error when no message is present.
					try
					{
						return new VCSNewsResponse(r.Jsonstring);
					}
					catch
					{
						if (r.Message != null)
						{
							return new VCSNewsResponse(new VCSJSONParseException((int)r.Message.StatusCode, r.Jsonstring));
						}
						return new VCSNewsResponse(new Exception("invalid HttpResponseMessage."));
					}
				}
				// Both throws are caught just below and returned as a failed response, so a
				// transport error and an empty failure reach the caller the same way.
				if (r.Exception != null)
				{
					throw r.Exception;
				}
				throw new Exception("invalid news response.");
			}
			catch (Exception e2)
			{
				return new VCSNewsResponse(e2);
			}
		}

        /// <summary>
        /// Unauthenticated version check on "version_check/" followed by the app name, with no
        /// query string.
        /// </summary>
        public VCSAppVersionResponse SendAppVersionRequest(VCSAppVersionParam param)
		{
			if (param == null)
			{
				return new VCSAppVersionResponse(String.Empty);
			}
			Request request = BuildGetRequest("version_check/" + param.Appname, string.Empty);
            request.Client.Timeout = Timeout;
			try
			{
				APIResult r = SendRequest(request);
				if (r.IsSuccess)
				{
					try
					{
						return new VCSAppVersionResponse(r.Jsonstring);
					}
					catch
					{
						if (r.Message != null)
						{
							return new VCSAppVersionResponse(new VCSJSONParseException((int)r.Message.StatusCode, r.Jsonstring));
						}
						return new VCSAppVersionResponse(new Exception("invalid HttpResponseMessage."));
					}
				}
				if (r.Exception != null)
				{
					throw r.Exception;
				}
				throw new Exception("invalid app version response.");
			}
			catch (Exception e)
			{
                return new VCSAppVersionResponse(e);
			}
		}

        /// <summary>
        /// Uses the same "version_check/" prefix as the app check, keyed by the component ID.
        /// </summary>
        public VCSVoiceBankVersionResponse SendVoiceBankVersionRequest(VCSVoiceBankVersionParam param)
		{
			if (param == null)
			{
				return new VCSVoiceBankVersionResponse(String.Empty);
			}
			Request request = BuildGetRequest("version_check/" + param.compID, string.Empty);
            request.Client.Timeout = Timeout;
            try
			{
                
				APIResult r = SendRequest(request);
				if (r.IsSuccess)
				{
					try
					{
						return new VCSVoiceBankVersionResponse(r.Jsonstring);
					}
					catch
					{
						if (r.Message != null)
						{
							return new VCSVoiceBankVersionResponse(new VCSJSONParseException((int)r.Message.StatusCode, r.Jsonstring));
						}
						return new VCSVoiceBankVersionResponse(new Exception("invalid HttpMessageResponse."));
					}
				}
				if (r.Exception != null)
				{
					throw r.Exception;
				}
				throw new Exception("invalid voice bank version response.");
			}
			catch (Exception e)
			{
				return new VCSVoiceBankVersionResponse(e);
			}
		}

        /// <summary>
        /// Synchronous, authenticated GET on "contents" with the parameter's query string.
        /// </summary>
        public VCSContentResponse SendContentRequest(VCSContentParam param)
		{
			if (param == null)
			{
				return new VCSContentResponse(String.Empty);
			}

            // get credential
            Ralleria.VOCALOID.DSE.Credential? e = App.DSEManager?.GetCredential(DSECredentialType.Server);
            if (e is { Name: string EmailForAccount, Value: string LicenseKey } 
				&& !string.IsNullOrEmpty(EmailForAccount) && !string.IsNullOrEmpty(LicenseKey))
            {
            }
            else
            {
                return new VCSContentResponse(new Exception("invalid credential."));
            }

            Request request = BuildGetRequest("contents", param.QueryString);
            request.Client.Timeout = Timeout;
            HttpClient client = request.Client;
            AddBasicAuthorization(ref client, EmailForAccount, LicenseKey);
            request.Client = client;

            try
			{
				APIResult r = SendRequest(request);
				if (r.IsSuccess)
				{
					try
					{
						return new VCSContentResponse(r.Jsonstring);
					}
					catch
					{
						if (r.Message != null)
						{
							return new VCSContentResponse(new VCSJSONParseException((int)r.Message.StatusCode, r.Jsonstring));
						}
						return new VCSContentResponse(new Exception("invalid HttpResponseMessage."));
					}
				}
				// The checks are in the reverse order from the other methods, but the outcome is
				// the same: the stored exception if there is one, otherwise a generic error.
				if (r.Exception == null)
				{
					throw new Exception("invalid content response.");
				}
				throw r.Exception;
			}
			catch (Exception e2)
			{
				return new VCSContentResponse(e2);
			}
		}

        /// <summary>
        /// Authenticated POST to "contents/" followed by the Id, with the key's JSON as the body.
        /// It carries both basic authorization and the signed authentication header.
        /// </summary>
        public async Task<VCSContentDetailResponse> SendContentDetailRequest(VCSContentDetailParam param)
		{
			if (param == null)
			{
				return new VCSContentDetailResponse(String.Empty);
			}

            // get credential;
            Ralleria.VOCALOID.DSE.Credential? e = App.DSEManager?.GetCredential(DSECredentialType.Server);
            if (e is { Name: string EmailForAccount, Value: string LicenseKey } 
				&& !string.IsNullOrEmpty(EmailForAccount) && !string.IsNullOrEmpty(LicenseKey))
            {
            }
            else
            {
                return new VCSContentDetailResponse(new Exception("invalid credential."));
            }
            Request request = BuildPostRequest("contents/" + param.Id.ToString());
            // The body is set before SetAuthenticationHeader below, because the signature includes
            // it.
            request.Json = param.Key.ToJsonString();
            request.Client.Timeout = Timeout;
            HttpClient client = request.Client;
            AddBasicAuthorization(ref client, EmailForAccount, LicenseKey);
            request.Client = client;

            SetAuthenticationHeader(ref request, EmailForAccount, LicenseKey);
            try
			{
				APIResult r = await SendRequestAsync(request).ConfigureAwait(true);
				if (r.IsSuccess)
				{
					try
					{
						return new VCSContentDetailResponse(r.Jsonstring);
					}
					catch
					{
						if (r.Message != null)
						{
							return new VCSContentDetailResponse(new VCSJSONParseException((int)r.Message.StatusCode, r.Jsonstring));
						}
						return new VCSContentDetailResponse(new Exception("invalid HttpResponseMesage."));
					}
				}
				if (r.Exception != null)
				{
					throw r.Exception;
				}
				throw new Exception("invalid content detail response.");
			}
			catch (Exception e2)
			{
				return new VCSContentDetailResponse(e2);
			}
		}

    }
}
