/*
 * Exchanges an authorization code for tokens by posting a form-encoded request to the token
 * endpoint and returning the raw response body. A non-success status ends in a fixed message
 * string rather than an exception.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Send
{
	internal partial class Office365EWS
	{
		public async Task<string> GetAccessToken(string code, string redirectUri)
		{
			if (_Log.IsEnabled(LogLevel.Information))
				_Log.LogInformation("{log}", "Exchanging code for tokens...");

			// Only the redirect URI is percent-escaped; the code and client ID are inserted as
			// they stand.
			var parameter = $"code={code}&redirect_uri={Uri.EscapeDataString(redirectUri)}&client_id={clientID}&grant_type=authorization_code";

			try
			{
				using var httpClient = new HttpClient();

				var httpContent = new StringContent(parameter, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

				var httpResponse = await httpClient.PostAsync(this.tokenUrl, httpContent);

				// On a non-success status the body is not read and control falls through to the
				// fixed message.
				if (httpResponse.IsSuccessStatusCode)
				{
					var result = await httpResponse.Content.ReadAsStringAsync();

					return result;
				}
			}
			catch (WebException ex)
			{
				// Only protocol errors carry a response to log; other statuses are swallowed.
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					var errorResponse = (HttpWebResponse)ex.Response;

					if (_Log.IsEnabled(LogLevel.Information))
						_Log.LogInformation("{log}", errorResponse.StatusCode);

					using var reader = new StreamReader(errorResponse.GetResponseStream());

					var errorText = await reader.ReadToEndAsync();

					if (_Log.IsEnabled(LogLevel.Information))
						_Log.LogInformation("{log}", errorText);
				}
			}

			// Reached after any non-success status or caught WebException.
			return "EWS Token niet gevonden";
		}
	}
}
