/*
 * Sends a signed "validate" POST to the activation service and turns the reply into a validation
 * result. SendValidateRequest reads the activation credential from the DSE manager, using its name
 * as the access key and its value as the secret. It builds the request with the parameter JSON,
 * adds an Authorization header, applies the timeout and sends. The header's signature is an
 * HMAC-SHA256 of the SHA-256 hash of a newline-joined canonical string. Success bodies are parsed
 * as a validation response and other statuses as an error response, and a body that fails to parse
 * becomes a JSON parse exception carrying the status code.
 */
using System;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;

using System.Net.NetworkInformation;
using Ralleria.VOCALOID.DSE;
using static System.Net.Mime.MediaTypeNames;

namespace Ralleria.VOCALOID.VCSLib
{
	/// <summary>
	/// Carries one request outcome, either the response with its body text or an exception; the
	/// private flag is fixed by whichever constructor ran.
	/// </summary>
	public class APIResult
	{
		private readonly Result result;
		public HttpResponseMessage Message { get; set; }
		public string Jsonstring { get; set; }
		public Exception Exception { get; set; }

		private enum Result
		{
			Success,
			Failure
		}

		public APIResult(HttpResponseMessage message, string jsonstring)
		{
			result = Result.Success;
			Message = message;
			Jsonstring = jsonstring;
		}

		public APIResult(Exception exception)
		{
			result = Result.Failure;
			Exception = exception;
			// Failure results get an empty body instead of null, so reading Jsonstring needs no
			// null check.
			Jsonstring = string.Empty;
		}

		public bool IsSuccess => result == Result.Success;
		public bool IsFailure => result == Result.Failure;
	}

	public sealed class VCSActivationAPI : VCSBaseAPI
	{
		/// <summary>
		/// Created once, eagerly, and the constructor is private, so Shared() is the only way to
		/// reach it and a Timeout change affects every caller.
		/// </summary>
		private static readonly VCSActivationAPI shared = new VCSActivationAPI();
		public static VCSActivationAPI Shared()
		{
			return shared;
		}
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(3);

		private VCSActivationAPI()
		{

		}

		/// <summary>
		/// 認証ヘッダを生成し、HTTPリクエストヘッダに追加する。
		/// </summary>
		/// <param name="req">リクエスト</param>
		private void SetAuthenticationHeader(ref VCSBaseAPI.Request req, string accessKey, string secretKey)
		{
			// One timestamp feeds both the signed string and the Date field, so the two always
			// match; reading the clock twice could make them differ.
			DateTime now = DateTime.Now;
			string signature = Signature(
										req.Method,
										CanonicalURI(req),
										req.Json,
										now,
										accessKey,
										secretKey);

			// Resulting form: "X-RalleriaVocaloid AccessKey=<key>,Date=<ISO 8601
			// date>,Signature=<hex>".
			string authenticationHeader = "X-RalleriaVocaloid AccessKey=" + accessKey + ",";
			authenticationHeader += "Date=" + now.ISO8601ExtendedRepresentation() + ",";
			authenticationHeader += "Signature=" + signature;
			req.Client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authenticationHeader);

		}

	   /**
		 * Return the canonical URI for the given request.
		 *
		 * @param request the request to create the canonical signature for
		 * @return the canonical URI
		 */
		private string CanonicalURI(VCSBaseAPI.Request request)
		{
			// Takes the path of the full URI built from BaseURL and removes any HostURL text from
			// it, leaving the path that gets signed.
			return request.Uri(BaseURL).AbsolutePath.Replace(HostURL, string.Empty, StringComparison.InvariantCulture);
		}

		/// <summary>
		/// 認証の署名を生成します。
		/// CanonicalString メソッドで作成した文字列のsha256ハッシュを、hmac-sha256と秘密鍵で署名して返します。
		/// </summary>
		/// <returns>署名文字列</returns>
		private string Signature(string method, string canonicalURI, string requestBody, DateTime date, string accessKey, string secretKey)
		{
			string hashtext = VCSCrypto.sha256HexString(CanonicalString(method, canonicalURI, requestBody, accessKey, date));
			string signature = VCSCrypto.hmacsha256HexString(hashtext, secretKey);
			return signature;
		}

		/// <summary>
		/// 指定した条件から正規化した文字列表現を作成します。
		/// 認証に使われる hmac_sha256に渡す文字列になります。
		/// </summary>
		private static string CanonicalString(string httpMethod, string canonicalURI, string requestBody, string accessKey, DateTime date)
		{
			// Fields are joined by "\n" in a fixed order (method, URI, body, access key, date),
			// e.g. "POST\n<uri>\n{...}\n<key>\n<date>" with no trailing newline; any change in
			// order or separator changes every signature.
			string canonicalString = httpMethod + "\n";
			canonicalString += canonicalURI + "\n";
			canonicalString += requestBody + "\n";
			canonicalString += accessKey + "\n";
			canonicalString += date.ISO8601ExtendedRepresentation();
			return canonicalString;
		}

		public VCSValidationResponseResult SendValidateRequest(VCSValidationParam param)
		{
			if (null == param)
			{
				return new VCSValidationResponseResult(new Exception("invalid param."));
			}

			var credential = App.DSEManager?.GetCredential(DSECredentialType.Activation);
			// A missing DSE manager also gives a null credential and ends here; both key and
			// secret must be non-empty.
			if (credential?.Name == null || credential?.Value == null || credential.Name == string.Empty || credential.Value == string.Empty)
			{
				return new VCSValidationResponseResult(new Exception("invalid credential."));
			}

			var accessKey = credential.Name;
			var secretKey = credential.Value;

			var req = BuildPostRequest("validate");
			req.Json = param.ToJsonString();

			// Must follow the Json assignment, because the request body is part of the signed
			// string.
			SetAuthenticationHeader(ref req, accessKey, secretKey);
			req.Client.Timeout = Timeout;

			var apiResult = SendRequest(req);

			if (null == apiResult || null == apiResult.Message || apiResult.IsFailure)
			{
				// When apiResult itself is null, the result is built with a null exception.
				return new VCSValidationResponseResult(apiResult?.Exception);
			}

			// Kept so a parse failure in either branch can report the status that came with the
			// body.
			var httpsTatusCode = (int)apiResult.Message.StatusCode;

			if (apiResult.Message.IsSuccessStatusCode)
			{
				try
				{
					return new VCSValidationResponseResult(new VCSValidationResponse(apiResult.Jsonstring), null);
				}
				catch
				{
					return new VCSValidationResponseResult(new VCSJSONParseException(httpsTatusCode, apiResult.Jsonstring));
				}
			}
			else
			{
				try
				{
					var errorResponse = new VCSActivationErrorResponse(apiResult.Jsonstring);
					return new VCSValidationResponseResult(null, errorResponse);
				}
				catch
				{
					return new VCSValidationResponseResult(new VCSJSONParseException(httpsTatusCode, apiResult.Jsonstring));
				}
			}

		}

	}

	/// <summary>
	/// Reads an error body of the form {"error":{"code":...,"message":...}}; a body without those
	/// keys throws out of the constructor.
	/// </summary>
	public class VCSActivationErrorResponse
	{
		public int ErrorCode { get; set; }
		public string ErrorMessage { get; set; }

		public VCSActivationErrorResponse(string jsonstring)
		{

			// A literal "null" body counts as no error: code 0 and an empty message.
			if (jsonstring == "null")
			{
				ErrorCode = 0;
				ErrorMessage = string.Empty;
				return;
			}

			var obj = JsonConvert.DeserializeObject<dynamic>(jsonstring);

			if (obj != null)
			{
				ErrorCode = (int)obj["error"]["code"];
				ErrorMessage = (string)obj["error"]["message"];
			}
			else
			{
				ErrorCode = 0;
				ErrorMessage = string.Empty;
			}
		}

		public override string ToString()
		{
			var message = "errorCode:" + ErrorCode.ToString() + "\n" + "errorMessage:" + ErrorMessage + "\n";
			return message;
		}
	}

	public class VCSAlreadyDownloadTaskExistException : Exception
	{
		public override string ToString()
		{
			return "VCS: already download task exists!";
		}
	}

}
