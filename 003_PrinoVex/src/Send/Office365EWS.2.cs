using PrinoVex.Controls.Grids;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using EASendMail;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Send;

internal partial class Office365EWS
{
    /// <summary>
    /// Get the stored token and refresh it.
    /// </summary>
    /// <returns></returns>
    public async Task<EWSUserPw?> GetToken()
    {
        // Stays null when there is no database, no stored setting, or the stored value does not
        // deserialize.
        EWSUserPw? tmp = null;

        // Without a database no token can be loaded, so the caller falls back to a new sign-in.
        if (App.Engine.Database != null)
        {
            // Load current value
            Setting? setting = await App.Engine.Database.LoadSetting("EWSUserPw");

            // Setting exists?
            if (setting != null && setting.RowGuid != Guid.Empty)
            {
                // Extract value
                tmp = JsonConvert.DeserializeObject<EWSUserPw>(setting.Value);

                // Valid?
                if (tmp != null)
                {
                    // Validate
                    tmp = await Refresh(tmp);
                }
            }
        }

        // A refreshed token has already been saved again by Refresh.
        return tmp;
    }

    /// <summary>
    /// Asks for authorization.
    /// </summary>
    /// <returns></returns>
    public async Task<EWSUserPw?> Authorize()
    {
        // A stored token that loads and refreshes is used as it is; the browser sign-in runs only
        // when nothing usable is stored.
        EWSUserPw? tmp = await GetToken();

        if (tmp == null)
        {
            // Get value
            string? result = await GetAuthoriziationCode();

            // Request without error?
            if (result != null)
            {
                // Create OAuthResponseParser object
                OAuthResponseParser parser = new();

                // load the authorization code and security token from the JSON reply string.
                parser.Load(result);

                // Validate
                if (App.Engine.Database != null)
                {
                    // Log details
                    _Log.LogInformation("Token received for user {user}", parser.EmailInIdToken);

                    // Save the refresh token and security token
                    tmp = new EWSUserPw()
                    {
                        EmailInIdToken = parser.EmailInIdToken,
                        AccessToken = parser.AccessToken,
                        ValidUntil = DateTime.Now.AddSeconds(3600),
                        RefreshToken = parser.RefreshToken,
                        IdToken = parser.IdToken,
                    };

                    // Save
                    await App.Engine.Database.SaveSetting(new()
                    {
                        Key = "EWSUserPw",
                        Value = JsonConvert.SerializeObject(tmp)
                    });
                }
            }
        }

        // Null when the sign-in fails or when there is no database to store the result in.
        return tmp;
    }

    /// <summary>
    /// Get the authorisation code
    /// </summary>
    /// <returns>null in case of faillure</returns>
    protected Task<string?> GetAuthoriziationCode()
    {
        return Task.Run(async () =>
        {
            AuthorizationSession tmp = new()
            {
                http = new HttpListener(),
                responseOutput = null,
            };

            // The prefix must match the redirect address sent in the request, or the reply from
            // the sign-in page never reaches this listener.
            tmp.http.Prefixes.Add(redirectURI);

            // Log
            _Log.LogInformation("Listening on {uri}", redirectURI);

            // Start
            tmp.http.Start();

            // Store
            tmp.authorizationRequest = string.Format("{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&prompt=login",
                authUri,
                scope,
                Uri.EscapeDataString(redirectURI),
                clientID
            );

            // The browser must be opened on the main thread, while this code runs on a pool thread
            // so the wait for the reply does not block the UI.
            MainThread.BeginInvokeOnMainThread(tmp.OpenBrowser);

            // Get context
            HttpListenerContext context = await tmp.http.GetContextAsync();

            // Get response
            HttpListenerResponse response = context.Response;

            // Process
            string responseString = string.Format("<html><head></head><body>Please return to the app and close current window.</body></html>");
            // The length is set from the encoded bytes rather than from the string, since they can
            // differ in UTF-8.
            byte[] buffer = Encoding.UTF8.GetBytes(responseString);

            // Send
            response.ContentLength64 = buffer.Length;
            tmp.responseOutput = response.OutputStream;
            // The write is not awaited, so the query string is checked while the page is still
            // being sent to the browser.
            tmp.responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith(tmp.OnResponseWritten);

            // Error given? Test for code parameter in URL
            if (context.Request.QueryString.Get("error") != null)
            {
                // Error in URL
                _Log.LogInformation("OAuth authorization error: {0}.", context.Request.QueryString.Get("error"));
                tmp.http.Close();

                // A reply carrying an error parameter ends the sign-in with null; nothing is
                // saved.
                return null;
            }
            else if (context.Request.QueryString.Get("code") == null
                && context.Request.QueryString.Get("error") == null)
            {
                // Log
                _Log.LogInformation("Malformed authorization response. {query}", context.Request.QueryString);
                // Neither code nor error was present, so the reply is not treated as an
                // authorization reply.
                tmp.http.Close();

                return null;
            }

            // Locate token
            string? code = context.Request.QueryString.Get("code");
            // Kept as a guard for the nullable type; the checks above mean the code is present
            // here.
            if (code == null)
            {
                // Close
                tmp.http.Close();

                return null;
            }

            // Done
            return code;
        });
    }

    /// <summary>
    /// Refresh the received token
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public async Task<EWSUserPw?> Refresh(EWSUserPw user)
    {
        // Request token
        string? response = await RefreshToken(user.RefreshToken);
        // On a null reply null is returned, so a failed refresh leads the caller to a new
        // sign-in instead of the stored, possibly expired, tokens.
        if (response != null)
        {
            // Parse token
            OAuthResponseParser parser = new ();
            // The reply is read as the JSON token reply; the same parser fills the values saved
            // below.
            parser.Load(response);

            // Log
            _Log.LogInformation("Token received for user {user}", parser.EmailInIdToken);

            // Save the refresh token and security token
            user.EmailInIdToken = parser.EmailInIdToken;
            user.AccessToken = parser.AccessToken;
            // The expiry is always set to one hour from now on the local clock; any expiry value
            // in the reply is not read here.
            user.ValidUntil = DateTime.Now.AddSeconds(3600);
            // The refresh token is replaced with the one from the reply, and the whole object is
            // saved again under the same key.
            user.RefreshToken = parser.RefreshToken;
            user.IdToken = parser.IdToken;

            // Save
            if(App.Engine.Database != null)
                await App.Engine.Database.SaveSetting(new()
                {
                    Key = "EWSUserPw",
                    Value = JsonConvert.SerializeObject(user)
                });
        }

        // The same instance that was passed in is returned, updated in place on success.
        return response != null ? user : null;
    }

    /// <summary>
    /// This function will get the authorization code for the OAuth request
    /// The string can be parsed by the OAuthResponseParser class
    /// </summary>
    /// <returns></returns>
    protected Task<string?> GetAuthorizationCode()
    {
        return Task.Run(async () =>
        {
            var http = new HttpListener();
            http.Prefixes.Add(redirectURI);

            _Log.LogInformation("Listening on {uri}...", redirectURI);

            // Send request
            string address = $"{authUri}?response_type=code&scope={scope}&redirect_uri={Uri.EscapeDataString(redirectURI)}&client_id={clientID}&prompt=login";
            // The browser is opened before the listener starts, so the sign-in page can only reply
            // once Start has run.
            MainThread.BeginInvokeOnMainThread(() => Browser.OpenAsync(address, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,         // How to open the url (SystemPreferred,External)
                TitleMode = BrowserTitleMode.Default,                   // Should the title of the site be displayed, the default behaviour is to show. (Default,Hide/Show)
                PreferredToolbarColor = Colors.AliceBlue,               // Background color of the site, used together with navigation bar
                PreferredControlColor = Colors.Violet,                  // Text color of the site, used together with navigation bar
            }));

            http.Start();

            HttpListenerContext context = await http.GetContextAsync();
            HttpListenerResponse response = context.Response;
            string responseString = string.Format("<html><head></head><body>Please return to the app and close current window.</body></html>");
            byte[] buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            Stream responseOutput = response.OutputStream;

            // The page is fully written before the query is checked, so the browser shows the
            // closing message on every outcome.
            await responseOutput.WriteAsync(buffer, 0, buffer.Length);

            // Test for error
            if (context.Request.QueryString.Get("error") != null)
            {
                Console.WriteLine(String.Format("OAuth authorization error: {0}.", context.Request.QueryString.Get("error")));
                http.Stop();
                return null;
            }

            // Test for code parameter
            if (context.Request.QueryString.Get("code") == null)
            {
                Console.WriteLine("Malformed authorization response. " + context.Request.QueryString);
                http.Stop();
                return null;
            }

            // Locate token
            string? code = context.Request.QueryString.Get("code");
            // Kept as a guard for the nullable type; the check above means the code is present
            // here.
            if (code == null)
            {
                http.Stop();
                return null;
            }

            return code;
        });
    }

    /// <summary>
    /// When the refresh token is available, the refresh token should be used to 
    /// request a new access token
    /// </summary>
    /// <param name="refreshToken"></param>
    /// <returns></returns>
    protected Task<string?> RefreshToken(string refreshToken)
    {
        return Task.Run(() =>
        {
            // Attempt to retrieve token
            WebClient wc = new WebClient();
            try
            {
                // Any failure in the upload, such as a network error or an error status from the
                // token endpoint, is turned into null so the caller keeps the stored token
                // unchanged.
                byte[] result = wc.UploadValues(tokenUri, Post);
                return Encoding.UTF8.GetString(result);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch
            {
                return null;
            }
        });
    }
}
