/*
 * Runs a multi-step web sign-in as a chain of asynchronous HTTP requests, each one started by a
 * change of State. StartAuth stores the credentials and sets Boot. OnAuthStateChanged then starts
 * the request for that state. Each response callback extracts what it needs and sets the next
 * state, which starts the next request. The values it extracts are the cookie and form
 * anti-forgery tokens, an identity cookie with a redirect Location, an access token in a redirect
 * fragment, and a JSON verification result. Later steps read those private fields, so the order is
 * fixed: token, login, authenticate, verify, user info. Every request also gets a thread-pool wait
 * that aborts it after Settings.Timeout and, except for the user-info step, ends the run in Error.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

public class G2GAuth : MonoBehaviour
{
	#region inner Classes
	/// <summary>
	/// JSON reply of the token-verification endpoint; Newtonsoft fills the private setters through
	/// the mapped names, and ToString shows only the user id so logging it never prints the tokens.
	/// </summary>
	public class AuthenticationResult
	{
		[JsonProperty("access_token")]
		public string AccessToken { get; private set; }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; private set; }

		[JsonProperty("userid")]
		public int UserID { get; private set; }

		public override string ToString()
		{
			return (UserID.ToString());
		}
	}

	/// <summary>
	/// User profile from the user-data endpoint, filled the same way; ToString gives "id.username",
	/// e.g. ID 42 and "bob" log as "42.bob".
	/// </summary>
	public class UserInfo
	{
		[JsonProperty("Id")]
		public int ID { get; private set; }

		[JsonProperty("Username")]
		public string Username { get; private set; }

		[JsonProperty("Email")]
		public string EMail { get; private set; }

		[JsonProperty("Role")]
		public string Role { get; private set; }

		[JsonProperty("G2GScore")]
		public int G2GScore { get; private set; }

		[JsonProperty("Level")]
		public int Level { get; private set; }

		[JsonProperty("IsBanned")]
		public bool IsBanned { get; private set; }

		[JsonProperty("ThreadsCount")]
		public int ThreadCount { get; private set; }

		[JsonProperty("IdeasCount")]
		public int IdeaCount { get; private set; }

		[JsonProperty("BugsCount")]
		public int BugCount { get; private set; }

		[JsonProperty("CreatedAt")]
		public DateTime CreatedAt { get; private set; }

		[JsonProperty("UpdatedAt")]
		public DateTime UpdatedAt { get; private set; }

		public override string ToString()
		{
			return (string.Format("{0}.{1}", ID, Username));
		}
	}

	/// <summary>
	/// Endpoints, limits and patterns shared by every step. Timeout is in milliseconds (15000 = 15
	/// s) and serves both as the request timeout and as the thread-pool wait that aborts a request.
	/// Redirects stay off because the login and authenticate steps read the 302 headers themselves.
	/// </summary>
	private abstract class Settings
	{
		internal static readonly Uri TokenURI = new Uri("https://login.portal.example/Account/Login/");
		internal static readonly Uri UserInfoURI = new Uri("https://data.portal.example/v1/users/");
		internal static readonly Uri Origin = new Uri("https://login.portal.example");
		internal const int Timeout = 15000;
		internal const bool AutoRedirect = false;
		internal const string TokenName = "__RequestVerificationToken";
		/// <summary>
		/// Lazy match up to the first semicolon, so the match still holds the "name=" prefix and
		/// the trailing ';', both stripped in GetTokenCallback.
		/// </summary>
		internal const string TokenRegexCookie = @"__RequestVerificationToken=.*?;";
		/// <summary>
		/// Greedy up to the name attribute, then lazy to the first "/&gt;"; since '.' does not
		/// cross newlines, the whole input tag must sit on one line.
		/// </summary>
		internal const string TokenRegexFormInput = @"<input.*name=""__RequestVerificationToken"".*?/>";
		internal const string TokenRegexFormValue = @"value="".+?""";
		internal const string IdentityName = "_g2g_identity_";
		/// <summary>
		/// The value part takes word characters only, so it stops at the first ';' or other
		/// separator without trimming.
		/// </summary>
		internal const string IdentityRegex = @"_g2g_identity_=[\w]+";
		internal static readonly Uri LoginURI = new Uri("https://login.portal.example/Account/Login?redirectUrl=%2FOAuth2%3Fresponse_type%3Dtoken%26client_id%3DYOUR_CLIENT_ID%26redirect_uri%3Dhttp%253A%252F%252Fwww.portal.example%252F%2523%252Faccess_token%26state%3D%2523%252F%26scope%3Ddefault");
		internal static readonly Uri AuthURI = new Uri("https://login.portal.example/Account/Login/");
		/// <summary>
		/// Searched only in the authenticate redirect's fragment: digits, any one character, then
		/// 32 lowercase letters or digits.
		/// </summary>
		internal const string AccessTokenRegex = @"\d+.[a-z0-9]{32}";
		/// <summary>
		/// The {0} is filled with the access token through string.Format in VerifyAccessTokenAsync.
		/// </summary>
		internal static readonly Uri VerifyTokenURI = new Uri("https://login.portal.example/Token/verify?client_id=YOUR_CLIENT_ID&access_token={0}");
	}

	/// <summary>
	/// A run moves Idle, Boot, AwaitingToken, AwaitingUserValidation, Logging, Logged,
	/// Authenticating, Authenticated, ValidatingToken, TokenValidated, OK; BadPassword and Error
	/// end it. Only Boot, AwaitingUserValidation, Logged, Authenticated and OK start a request; the
	/// others just mark progress.
	/// </summary>
	public enum AuthState
	{
		Idle = 0,
		Boot = 1,
		AwaitingToken = 2,
		AwaitingUserValidation = 3,
		Logging = 4,
		Logged = 5,
		Authenticating = 6,        
		Authenticated = 7,
		ValidatingToken = 8,
		TokenValidated = 9,
		OK = 200,
		BadPassword = 403,
		Error = 500,
	}

	/// <summary>
	/// Passed as the async state of the login request; the response callback reads back only
	/// Request.
	/// </summary>
	class LoginState
	{
		public LoginState(HttpWebRequest request, byte[] bytes)
		{
			Request = request;
			Bytes = bytes;
		}

		public HttpWebRequest Request { get; private set; }

		public byte[] Bytes { get; set; }
	}
	#endregion

	#region Private fields
	/// <summary>
	/// Backing field of State; assign through the property so OnAuthStateChanged runs.
	/// </summary>
	private AuthState state;
	/// <summary>
	/// Set by OnTokenFound; the login POST sends cookieToken in the Cookie header and formToken in
	/// the body.
	/// </summary>
	private string cookieToken;
	private string formToken;
	/// <summary>
	/// Set from the login 302 and used by AuthenticateAsync; accessToken then comes from the
	/// authenticate redirect and feeds verification.
	/// </summary>
	private string authLocation;
	private string g2gIdentity;
	private string accessToken;

	/// <summary>
	/// Stored by StartAuth and read by the login POST.
	/// </summary>
	private string username = string.Empty;
	private string password = string.Empty;
	#endregion

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened component.
	/// </summary>
	public static G2GAuth Instance
	{
		get;
		private set;
	}

	public AuthenticationResult Result
	{
		get;
		private set;
	}

	public G2GAuth.UserInfo Info
	{
		get;
		private set;
	}

	public AuthState State
	{
		get
		{
			return (state);
		}
		// Assigning the current value does nothing; any change calls OnAuthStateChanged inside the
		// setter, so the assignment can start the next network request before it returns.
		private set
		{
			if (state != value)
			{
				AuthState previousState = state;
				state = value;
				OnAuthStateChanged(previousState, value);
			}
		}
	}

	/// <summary>
	/// A run is accepted only from Idle or after BadPassword or Error. While a run is in progress,
	/// or after OK, it returns false and keeps the old credentials. Setting Boot starts
	/// GetTokenAsync through the setter.
	/// </summary>
	public bool StartAuth(string username, string password)
	{
		switch (State)
		{
			case AuthState.Idle:
			case AuthState.BadPassword:
			case AuthState.Error:
			this.username = username;
			this.password = password;
			State = AuthState.Boot;
			return (true);
		}
		return (false);
	}

	#region Private methods
	/// <summary>
	/// Masks a token for logs. Null or empty passes through unchanged, and eight characters or
	/// fewer become all stars. Longer tokens keep their first four characters, e.g. a 12-character
	/// token logs as its first 4 characters followed by 8 stars.
	/// </summary>
	private static string FormatToken(string token)
	{
		if (string.IsNullOrEmpty(token))
		{
			return (token);
		}
		return ((token.Length <= 8) ? new string('*', token.Length) : token.Substring(0, 4) + new string('*', token.Length - 4));
	}

    #region Events
	/// <summary>
	/// Dispatch of the chain: each listed state starts its request, and that request sets the
	/// following states itself (GetTokenAsync sets AwaitingToken first); unlisted states are only
	/// logged.
	/// </summary>
	private void OnAuthStateChanged(AuthState previousState, AuthState newState)
	{
        Network.Log("[G2GAuth] OnAuthStateChanged {0}->{1}.", previousState, newState);
		switch (newState)
		{
			case AuthState.Boot:
			GetTokenAsync();
			break;

			case AuthState.AwaitingUserValidation:
			LoginAsync();
			break;

			case AuthState.Logged:
			AuthenticateAsync();
			break;

			case AuthState.Authenticated:
			VerifyAccessTokenAsync();
			break;

			case AuthState.OK:
			FetchUserInfoAsync();
			break;
		}
    }

	/// <summary>
	/// The state field already defaults to Idle (0), so this assignment is not a change and
	/// OnAuthStateChanged is not called.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		State = AuthState.Idle;
	}

	private void Update()
	{
	}
    #endregion

    #region Found Events
    /// <summary>
    /// Both tokens are needed for the login POST, so if either is null or empty the run ends in
    /// Error.
    /// </summary>
    void OnTokenFound(string cookieToken, string formToken)
	{
		if (!string.IsNullOrEmpty(cookieToken) && !string.IsNullOrEmpty(formToken))
		{
			// The fields must be stored before State changes, because AwaitingUserValidation
			// immediately calls LoginAsync, which reads them.
			this.cookieToken = cookieToken;
			this.formToken = formToken;
			State = AuthState.AwaitingUserValidation;
			Network.Log("[G2GAuth] Cookie Token: {0}.", FormatToken(cookieToken));
			Network.Log("[G2GAuth] Form   Token: {0}.", FormatToken(formToken));
		}
		else
		{
			State = AuthState.Error;
			Network.LogError("[G2GAuth] Error.");
		}
	}

	/// <summary>
	/// Called with nulls for any non-302 login answer; a missing identity cookie or Location counts
	/// as BadPassword rather than Error. Fields are stored before Logged starts AuthenticateAsync,
	/// which reads them.
	/// </summary>
	void OnIdentityFound(string location, string identity)
	{
		if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(identity))
		{
			authLocation = location;
			g2gIdentity = identity;
			Network.Log("[G2GAuth] G2G Identity: {0}", FormatToken(identity));
			State = AuthState.Logged;
		}
		else
		{
			State = AuthState.BadPassword;
		}
	}

    /// <summary>
    /// An empty token (no regex match) or null ends in Error; otherwise it is saved before
    /// Authenticated starts VerifyAccessTokenAsync.
    /// </summary>
    void OnAccessTokenFound(string token)
    {
        if (!string.IsNullOrEmpty(token))
        {
            accessToken = token;
            Network.Log("[G2GAuth] Access Token: {0}", FormatToken(token));
            State = AuthState.Authenticated;
        }
        else
        {
            State = AuthState.Error;
        }
    }
    #endregion

    #region Async Events
	/// <summary>
	/// First request: a plain GET of the login page, whose Set-Cookie header and HTML form each
	/// carry an anti-forgery token.
	/// </summary>
	private void GetTokenAsync()
	{
		State = AuthState.AwaitingToken;
		HttpWebRequest request = WebRequest.Create(Settings.TokenURI) as HttpWebRequest;
		request.AllowAutoRedirect = Settings.AutoRedirect;
		request.Timeout = Settings.Timeout;
        IAsyncResult asyncResult = request.BeginGetResponse(new AsyncCallback(GetTokenCallback), request);
		// Waits on the async handle for Timeout ms on a thread-pool thread. Because
		// executeOnlyOnce is true, it fires once: either when the response completes (timedOut
		// false, ignored) or on timeout.
		ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, TokenTimeoutCallback, request, Settings.Timeout, true);
    }

    /// <summary>
    /// A WebException from EndGetResponse reports nulls, which OnTokenFound turns into Error.
    /// </summary>
    private void GetTokenCallback(IAsyncResult asyncResult)
	{
		string cookieToken = null;
		string formToken = null;
        HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
		HttpWebResponse response;
		try
		{
			response = (HttpWebResponse)request.EndGetResponse(asyncResult);
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			OnTokenFound(null, null);
			return;
		}
        Network.Log("[G2GAuth] Status: {0}({1}).", response.StatusCode, (int)response.StatusCode);
        // Uses the first Set-Cookie header naming the token. E.g. "__RequestVerificationToken=abc;
        // path=/" matches up to "abc;", and stripping the prefix and ';' leaves "abc". With no
        // such header, cookieToken stays null.
        for (int i = 0; i < response.Headers.Count; ++i)
		{
			if (string.CompareOrdinal(response.Headers.GetKey(i), "Set-Cookie") == 0 && response.Headers.Get(i).Contains(Settings.TokenName))
			{
				Regex regex = new Regex(Settings.TokenRegexCookie);
                Capture capture = regex.Match(response.Headers.Get(i));
                cookieToken = capture.Value.Replace(string.Format("{0}=", Settings.TokenName), string.Empty).TrimEnd(';');
				break;
			}
		}
		try
		{
			using (Stream stream = response.GetResponseStream())
			using (StreamReader reader = new StreamReader(stream))
			{
				string result = reader.ReadToEnd();
				Regex regexInput = new Regex(Settings.TokenRegexFormInput);
				Regex regexValue = new Regex(Settings.TokenRegexFormValue);
				// Finds the input tag, then its value attribute, so value="xyz" becomes xyz. With
				// no tag, both matches are empty and formToken ends as an empty string, which
				// OnTokenFound rejects.
				formToken = regexValue.Match(regexInput.Match(result).Value).Value.Replace("value=", string.Empty).Trim('"');
			}
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
		}
		finally
		{
			response.Close();
			OnTokenFound(cookieToken, formToken);
		}
    }

    /// <summary>
    /// Sends the credentials with the form token in the body and the cookie token as a cookie. The
    /// body is written synchronously before BeginGetResponse; only the response is awaited
    /// asynchronously.
    /// </summary>
    private void LoginAsync()
    {
		try
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.LoginURI);
			request.AllowAutoRedirect = Settings.AutoRedirect;
			request.Timeout = Settings.Timeout;
			request.Accept = "text/html,application/xhtml+xml";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Headers.Add("Origin", Settings.Origin.ToString());
			request.Headers.Set(HttpRequestHeader.Cookie, string.Format("{0}={1}", Settings.TokenName, cookieToken));
			request.Method = "POST";
			// Username and password are percent-escaped because they go into a form-urlencoded
			// body; the redirect part of the literal is already escaped, and formToken is inserted
			// unchanged.
			string login = string.Format(@"{0}={1}&RedirectUrl=%2FOAuth2%3Fresponse_type%3Dtoken%26client_id%3DYOUR_CLIENT_ID%26redirect_uri%3Dhttp%253A%252F%252Fwww.portal.example%252F%2523%252Faccess_token%26state%3D%2523%252F%26scope%3Ddefault&Username={2}&Password={3}",
			                             Settings.TokenName, formToken, Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty));
			byte[] bytes = Encoding.UTF8.GetBytes(login);
			// Must be the UTF-8 byte count, not the string length, since non-ASCII characters take
			// more than one byte.
			request.ContentLength = bytes.Length;
			Stream requestStream = request.GetRequestStream();
			requestStream.Write(bytes, 0, bytes.Length);
			requestStream.Close();
			LoginState requestState = new LoginState(request, bytes);				
            IAsyncResult asyncResult = request.BeginGetResponse(new AsyncCallback(LoginGetResponseCallback), requestState);
			ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, LoginTimeoutCallback, requestState.Request, Settings.Timeout, true);
			State = AuthState.Logging;
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
    }

    /// <summary>
    /// Auto-redirect is off, so a successful login shows up here as a 302 carrying the identity
    /// cookie and Location; any other status is treated as wrong credentials.
    /// </summary>
    private void LoginGetResponseCallback(IAsyncResult asyncResult)
	{
		HttpWebResponse response = null;
		string identity = null;
		string location = null;
		try
		{
			LoginState state = (LoginState)asyncResult.AsyncState;
			response = (HttpWebResponse)state.Request.EndGetResponse(asyncResult);
			Network.Log("[G2GAuth] Status: {0}({1}).", response.StatusCode, (int)response.StatusCode);
			if ((int)response.StatusCode == 302)
			{
				for (int i = 0; i < response.Headers.Count; ++i)
				{
					if (string.CompareOrdinal(response.Headers.GetKey(i), "Set-Cookie") == 0 && response.Headers.Get(i).Contains(Settings.IdentityName))
					{
						Regex regex = new Regex(Settings.IdentityRegex);
						Capture capture = regex.Match(response.Headers.Get(i));
						// Only the "name=" prefix needs removing, since IdentityRegex never takes
						// the ';'.
						identity = capture.Value.Replace(string.Format("{0}=", Settings.IdentityName), string.Empty);
						break;
					}
					if (string.CompareOrdinal(response.Headers.GetKey(i), "Location") == 0)
					{
						location = response.Headers.Get(i);
					}
				}
				OnIdentityFound(location, identity);
			}
			else
			{
				OnIdentityFound(null, null);
			}
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
		finally
		{
			if (response != null)
			{
				response.Close();
			}
		}
	}

    /// <summary>
    /// Follows the login redirect by hand. A relative Location is resolved against AuthURI, while
    /// an absolute one replaces it. The identity cookie is sent so the server answers with the
    /// access-token redirect.
    /// </summary>
    private void AuthenticateAsync()
    {
		try
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Settings.AuthURI, authLocation));
			request.AllowAutoRedirect = Settings.AutoRedirect;
			request.Timeout = Settings.Timeout;
			request.Accept = "text/html,application/xhtml+xml";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Headers.Add("Origin", Settings.Origin.ToString());
			request.Headers.Set(HttpRequestHeader.Cookie, string.Format("{0}={1}", Settings.IdentityName, g2gIdentity));
			request.Method = "GET";
			IAsyncResult asyncResult = request.BeginGetResponse(new AsyncCallback(AuthenticateGetResponseCallback), request);
			ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, AuthTimeoutCallback, request, Settings.Timeout, true);
			State = AuthState.Authenticating;
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
    }

    /// <summary>
    /// Expects a 302 whose Location carries the access token in its fragment; if several Location
    /// headers appear, the last one is used. No redirect, or no match, gives OnAccessTokenFound an
    /// empty value and so Error.
    /// </summary>
    private void AuthenticateGetResponseCallback(IAsyncResult asyncResult)
	{
		HttpWebResponse response = null;
        try
		{
			HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
			response = (HttpWebResponse)request.EndGetResponse(asyncResult);
            Network.Log("[G2GAuth] Status: {0}({1}).", response.StatusCode, (int)response.StatusCode);
			string location = null;
			for (int i = 0; i < response.Headers.Count; ++i)
			{
				if (string.CompareOrdinal(response.Headers.GetKey(i), "Location") == 0)
				{
					location = response.Headers.Get(i);
				}
            }
			if ((int)response.StatusCode == 302 && !string.IsNullOrEmpty(location))
			{
				Uri fragment = new Uri(location);
                Regex regex = new Regex(Settings.AccessTokenRegex);
                // Only the part after '#' is searched, so digits elsewhere in the URL are not
                // taken as the token.
                Capture capture = regex.Match(fragment.Fragment);
				string token = capture.Value;
				OnAccessTokenFound(token);
			}
			else
			{
				OnAccessTokenFound(null);
            }
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
		finally
		{
			if (response != null)
			{
				response.Close();
			}
		}
    }

    /// <summary>
    /// Asks the token endpoint to confirm the access token; its JSON reply supplies the user id and
    /// token that FetchUserInfoAsync uses.
    /// </summary>
    private void VerifyAccessTokenAsync()
    {
		try
		{
			string url = string.Format(Settings.VerifyTokenURI.ToString(), accessToken);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = Settings.AutoRedirect;
			request.Timeout = Settings.Timeout;
			request.Accept = "text/html,application/xhtml+xml";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Headers.Add("Origin", Settings.Origin.ToString());
			request.Method = "GET";
			IAsyncResult asyncResult = request.BeginGetResponse(new AsyncCallback(VerifyAccessTokenGetResponseCallback), request);
			ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, AccessTokenTimeoutCallback, request, Settings.Timeout, true);
			State = AuthState.ValidatingToken;
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
	}

    /// <summary>
    /// Any reply that deserializes to a non-null object counts as success; a null result or a web
    /// or JSON error ends in Error.
    /// </summary>
    private void VerifyAccessTokenGetResponseCallback(IAsyncResult asyncResult)
	{
		HttpWebResponse response = null;
		try
		{
			HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
			response = (HttpWebResponse)request.EndGetResponse(asyncResult);
			Network.Log("[G2GAuth] Status: {0}({1}).", response.StatusCode, (int)response.StatusCode);
			using (Stream stream = response.GetResponseStream())
			using (StreamReader reader = new StreamReader(stream))
			{
				string result = reader.ReadToEnd();
				// TokenValidated is set before parsing, so the log shows it even when Error
				// follows.
				State = AuthState.TokenValidated;
				Result = JsonConvert.DeserializeObject<AuthenticationResult>(result);
				if (Result != null)
				{
					Network.Log("[G2GAuth] AuthResult: {0}", Result.ToString());
				}
				// OK starts FetchUserInfoAsync, which reads Result, so Result has to be assigned
				// before this line.
				State = (Result != null) ? AuthState.OK : AuthState.Error;
            }
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
			State = AuthState.Error;
		}
		catch (JsonException e)
		{
			Network.LogError("[G2GAuth] JsonException: {0}", e.Message);
			State = AuthState.Error;
		}
		finally
		{
			if (response != null)
			{
				response.Close();
			}
		}
	}

    /// <summary>
    /// Last step: GET UserInfoURI plus the user id (id 42 gives ".../v1/users/42"), with a Bearer
    /// header from Result. It never changes State, so failures here are only logged and the run
    /// stays at OK.
    /// </summary>
    private void FetchUserInfoAsync()
	{
		try
		{
			Uri uri = new Uri(G2GAuth.Settings.UserInfoURI, Result.UserID.ToString());
			HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
			request.Accept = "application/json, text/plain, */*";
			request.Headers.Add("Origin", G2GAuth.Settings.Origin.ToString());
			request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/44.0.2403.155 Safari/537.36";
			request.Headers.Set(HttpRequestHeader.Authorization, "Bearer " + Result.AccessToken);
			IAsyncResult asyncResult = request.BeginGetResponse(new AsyncCallback(FetchUserInfoGetResponseCallback), request);
			ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, FetchUserInfoTimeoutCallback, request, Settings.Timeout, true);
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
		}
	}

	/// <summary>
	/// On a web or JSON error, Info keeps whatever value it had before.
	/// </summary>
	private void FetchUserInfoGetResponseCallback(IAsyncResult asyncResult)
	{
		HttpWebResponse response = null;
		try
		{
			HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
			response = (HttpWebResponse)request.EndGetResponse(asyncResult);
			using (Stream stream = response.GetResponseStream())
			using (StreamReader reader = new StreamReader(stream))
			{
				string result = reader.ReadToEnd();
				Info = JsonConvert.DeserializeObject<UserInfo>(result);
				if (Info != null)
				{
					Network.Log("[G2GAuth] UserInfo: {0}", Info.ToString());
				}
			}
		}
		catch (WebException e)
		{
			Network.LogError("[G2GAuth] WebException: {0}", e.Message);
		}
		catch (JsonException e)
		{
			Network.LogError("[G2GAuth] JsonException: {0}", e.Message);
		}
		finally
		{
			if (response != null)
			{
				response.Close();
			}
		}
	}
	#endregion

	#region TimeOut Events
	/// <summary>
	/// Only a real timeout acts. Aborting makes the pending response fail as well, and that second
	/// report of Error is ignored because the setter sees no change.
	/// </summary>
	private void TokenTimeoutCallback(object state, bool timedOut)
	{
		if (timedOut)
		{
			Network.LogWarning("[G2GAuth] TimeOut."); //timeout while accessing this page
			var request = state as HttpWebRequest;
			if (request != null)
			{
				request.Abort();
			}
			OnTokenFound(null, null);
		}
	}

    /// <summary>
    /// A login timeout gives Error, not BadPassword.
    /// </summary>
    private void LoginTimeoutCallback(object state, bool timedOut)
	{
		if (timedOut)
		{
			Network.LogWarning("[G2GAuth] TimeOut.");
			var request = state as HttpWebRequest;
			if (request != null)
			{
				request.Abort();
			}
			State = AuthState.Error;
		}
	}

	/// <summary>
	/// Same pattern for the authenticate GET.
	/// </summary>
	private void AuthTimeoutCallback(object state, bool timedOut)
	{
		if (timedOut)
		{
			Network.LogWarning("[G2GAuth] TimeOut."); //timeout while accessing this page
			var request = state as HttpWebRequest;
			if (request != null)
			{
				request.Abort();
			}
			State = AuthState.Error;
		}
	}

	/// <summary>
	/// Same pattern for token verification.
	/// </summary>
	private void AccessTokenTimeoutCallback(object state, bool timedOut)
	{
		if (timedOut)
		{
			Network.LogWarning("[G2GAuth] TimeOut."); //timeout while accessing this page
			var request = state as HttpWebRequest;
			if (request != null)
			{
				request.Abort();
			}
			State = AuthState.Error;
		}
	}

	/// <summary>
	/// Only aborts the request; State stays OK and Info keeps its previous value.
	/// </summary>
	private void FetchUserInfoTimeoutCallback(object state, bool timedOut)
	{
		if (timedOut)
		{
			Network.LogWarning("[G2GAuth] FetchUserInfo timed out.");
			var request = state as HttpWebRequest;
			if (request != null)
			{
				request.Abort();
			}
		}
	}
	#endregion
	#endregion
}
