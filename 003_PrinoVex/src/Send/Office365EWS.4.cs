/*
 * Refreshes an OAuth access token by building a form-encoded body from the caller's credentials,
 * posting it to the token endpoint and parsing the reply. The new access token, expiry and refresh
 * token are written back onto the object that was passed in. Failures are logged and reported as
 * null, and an error reply's body is kept in _LastError for the caller to inspect.
 */
using System.Text.Json;
using System.Web;
using System.Net;
using System.Net.Sockets;
using EASendMail;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;

namespace PrinoVex.Send
{
    internal partial class Office365EWS
    {
        /// <summary>
        /// Returns the same object it was given, updated in place, on success; returns null on any
        /// network failure or error status, with _LastError set only when an error carries a non-empty body.
        /// </summary>
        async Task<EWSUserPw?> TokenUitVernieuwen(EWSUserPw ewsUserPw)
        {
            try
            {
                var datas = RefreshTokenRequestData(ewsUserPw);

                var content = new StringContent(datas, System.Text.Encoding.UTF8,"application/x-www-form-urlencoded");
                using var _httpClient = new HttpClient();
                HttpResponseMessage response = await _httpClient.PostAsync(tokenUri, content);
                // The body is read before the status check so that an error reply's text can still
                // be stored as _LastError.
                string responseContent = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _Log.LogError("Token service returned status {StatusCode}", (int)response.StatusCode);
                    if (!string.IsNullOrEmpty(responseContent))
                        _LastError = new ApplicationException(responseContent);
                    return null;
                }

                OAuthResponseParser oauthResp = new OAuthResponseParser();
                oauthResp.Load(responseContent);
                ewsUserPw.AccessToken = oauthResp.AccessToken;
                // Expiry is measured on the local clock at parse time, so a reply with an expiry
                // of 3600 seconds received at 10:00 gives ValidUntil 11:00.
                ewsUserPw.ValidUntil = DateTime.Now.AddSeconds(oauthResp.TokenExpiresInSeconds);
                // The stored refresh token is replaced as well, so the next refresh sends whatever
                // token this reply issued.
                ewsUserPw.RefreshToken = oauthResp.RefreshToken;
                return ewsUserPw;
            }
            catch (HttpRequestException hex)
            {
                _Log.LogError(hex, "");
            }
            catch (WebException wex)
            {
                _Log.LogError(wex, "");
                // Only protocol errors carry a server response to read; other WebException
                // statuses fall through to null and leave _LastError unchanged.
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = wex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        using (response)
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseMessage = reader.ReadToEnd();//HTTP Code: 400 - Bad Request
                                                                        //Error received : invalid_request
                                                                        //Error Message : AADSTS70002: Error validating credentials. AADSTS90014: The required field 'client_secret' is missing.
                            if (!string.IsNullOrEmpty(responseMessage))
                            {
                                _LastError = new ApplicationException(responseMessage);
                                return null;
                            }
                        }
                    }
                }
            }
            // Reached after a logged HttpRequestException, or after a WebException that had no
            // readable non-empty body.
            return null;
        }
    }
}
