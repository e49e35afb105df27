/*
 * Obtains and renews OAuth tokens for a mail account through Microsoft's token endpoint.
 * SignInToEWS listens on a loopback address for the authorization redirect and exchanges the
 * returned code through RequestAccessToken. It then stores the resulting tokens as a JSON setting
 * and returns them. RefreshAccessToken overwrites an existing object's access token, expiry and
 * refresh token from a refresh_token grant.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using static PrinoVex.Models.Enums;

namespace PrinoVex.Send
{
	internal partial class Office365EWS
	{
		public async Task<EWSUserPw> SignInToEWS()
		{
			// A random unused port gives this sign-in its own loopback prefix, and the same string
			// is later passed to RequestAccessToken because the code exchange must send the
			// redirect URI the code was issued for.
			String redirect_uri = $"http://127.0.0.1:{GetRandomUnusedPort()}/";

			_Log.LogInformation("redirect URI: {url}", redirect_uri);

			HttpListener http = new HttpListener();
			http.Prefixes.Add(redirect_uri);

			http.Start();
			HttpListenerContext context;
			// Requests without a code query parameter are skipped and the loop waits for the next
			// one, with no timeout, so this awaits until a code arrives.
			do
			{
				context = await http.GetContextAsync();
			} while (context.Request.QueryString.Get("code") == null);

			string code = context.Request.QueryString.Get("code");
			_Log.LogInformation("Authorization code received: {received}", !string.IsNullOrEmpty(code));

			// The listener is closed as soon as the code is read, before the token exchange
			// starts.
			http.Close();

			string fullResponse = await RequestAccessToken(code, redirect_uri);

			_Log.LogInformation("Response received: {received}", !string.IsNullOrEmpty(fullResponse));

			//accessToken,expiresInSeconds,refreshToken
			OAuthResponseParser parser = new OAuthResponseParser();
			parser.Load(fullResponse);

			string? en = parser.EmailInIdToken;
			string? at = parser.AccessToken;
			string? rt = parser.RefreshToken;
			string? it = parser.IdToken;

			_Log.LogInformation("User: {user}", en);
			_Log.LogInformation("RefreshToken received: {received}", !string.IsNullOrEmpty(rt));
			_Log.LogInformation("IdToken received: {received}", !string.IsNullOrEmpty(it));

			// Expiry is fixed at one hour from the local clock here, whereas RefreshAccessToken
			// takes it from the response.
			EWSUserPw ewsUserPw = new EWSUserPw { EmailInIdToken = en, AccessToken = at, ValidUntil = DateTime.Now.AddSeconds(3600), RefreshToken = rt, IdToken = it };

			await App.Engine.Database.SaveSetting(new Setting
			{ Key = "EWSUserPw", Value = JsonConvert.SerializeObject(ewsUserPw) }, false);

			return ewsUserPw;
		}

		/// <summary>
		/// Renews the access token with the stored refresh token and updates the same object in
		/// place. Returns null when the request fails or parsing throws; the changes are not saved here.
		/// </summary>
		public async Task<EWSUserPw> RefreshAccessToken(EWSUserPw ewsUserPw)
		{
			// Requesting offline_access again lets the response carry a new refresh token.
			string postData = $"scope=offline_access%20email%20Mail.Read%20Mail.ReadWrite%20Mail.Send" +
									$"&client_id={client_id}" +
									"&redirect_uri=tauthdemo://redirect" +
									$"&refresh_token={ewsUserPw.RefreshToken}" +
									$"&client_secret={client_secret}" +
									"&grant_type=refresh_token";

			try
			{
				using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
				{
					using System.Net.Http.StringContent stringContent = new(postData, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

					using System.Net.Http.HttpResponseMessage responseMessage = await httpClient.PostAsync
						("https://login.microsoftonline.com/common/oauth2/v2.0/token?client_id=" + client_id, stringContent);
					string response = await responseMessage.Content.ReadAsStringAsync();
					// The body is read before the status check so the endpoint's error text can be
					// logged.
					if (!responseMessage.IsSuccessStatusCode)
					{
						_Log.LogError("Refreshing the token failed: {error}", response);
						return null;
					}

					//accessToken,expiresInSeconds,refreshToken
					OAuthResponseParser parser = new OAuthResponseParser();
					parser.Load(response);

					ewsUserPw.AccessToken = parser.AccessToken;
					// For example, a TokenExpiresInSeconds of 3599 sets ValidUntil just under an
					// hour from now.
					ewsUserPw.ValidUntil = DateTime.Now.AddSeconds(parser.TokenExpiresInSeconds);
					ewsUserPw.RefreshToken = parser.RefreshToken;
					return ewsUserPw;
				}
			}
			catch (WebException ex)
			{
				// Only a WebException that carries a response has its body logged, and every
				// caught failure ends at the null return below.
				if (ex.Response is HttpWebResponse errorResponse)
				{
					using StreamReader reader = new StreamReader(errorResponse.GetResponseStream());
					string error = reader.ReadToEnd();
					_Log.LogError("Refreshing the token failed: {error}", error);
				}
			}
			catch (Exception ex)
			{
				_Log.LogError(ex, "Refreshing the token failed");
			}
			return null;
		}
	}
}
