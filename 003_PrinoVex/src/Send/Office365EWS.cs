using Microsoft.Extensions.Logging;
using System.Net;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EASendMail;
using PrinoVex.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Send;

#nullable disable

internal partial class Office365EWS
{
    private readonly ILogger<Office365EWS> _Log = App.Engine.LogFactory.CreateLogger<Office365EWS>();

    private const string clientID = "YOUR-CLIENT-ID";

    /// The secret generated for the app. Try to avoid checking it in to source control, and don't use it in production
    private const string clientSecret = "YOUR-CLIENT-SECRET";

    private const string scope = "https://outlook.office.com/EWS.AccessAsUser.All%20offline_access%20email%20openid";

    private const string authUri = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
    private const string tokenUri = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
    private readonly BrivevioEmailMessage _EmailMessage;
    private Exception _LastError;
    private readonly bool UseClientSecretInRequest;

    public Office365EWS(BrivevioEmailMessage emailMessage)
    {
        this._EmailMessage = emailMessage;
        this.UseClientSecretInRequest = false;
    }

    /// Listens on http://localhost:{port}/authorize/ and waits for the Microsoft OAuth 2.0 authorization code flow to complete
    private async Task<string> ListenAndWaitForAuthFlow(string code, string redirectUri)
    {
        var http = new HttpListener();
        // HttpListener prefixes must end with a slash, which the redirect URI built in
        // GetAuthorizationCode always does.
        http.Prefixes.Add(redirectUri);
        Say(string.Format("Listening for a browser call to {0}", redirectUri));
        http.Start();
        // Waits for the first request to the prefix only; any later request is not served.
        var ctx = await http.GetContextAsync();
        // Sends an HTTP response to the browser.
        var response = ctx.Response;
        var responseString = code;
        var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;
        var responseOutput = response.OutputStream;
        var task = responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
        {
            responseOutput.Close();
            http.Stop();
            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation("HTTP server stopped.");
        });

        // The code is read from the callback query string and returned without waiting for the
        // response write; the continuation closes the stream and stops the listener afterwards.
        // Null when the browser call carries no code parameter.
        return ctx.Request.QueryString.Get("code");
    }

    private async Task<(string authorizationRequest, string redirectUri)> GetAuthorizationCode()
    {
        // The redirect URI built here must be passed unchanged to ExchangeCodeForToken, because
        // the token endpoint compares it with the one sent in the authorization request.
        var redirectUri = string.Format("http://localhost:{0}/authorize/", GetAvailablePort());
        // The redirect URI and scope are escaped as data; the scope constant already holds %20
        // separators, so escaping turns them into %2520.
        var authorizationRequest = string.Format("https://login.microsoftonline.com/common/oauth2/v2.0/authorize?redirect_uri={0}&response_type=code&client_id={1}&scope={2}", Uri.EscapeDataString(redirectUri), clientID, Uri.EscapeDataString(scope));

        Say("Opened System Browser with URL: " + authorizationRequest + Environment.NewLine);

        return (authorizationRequest, redirectUri);
    }

    private async Task<EWSUserPw> ExchangeCodeForToken(string code, string redirectUri)
    {
        this.Say("Exchanging code for tokens...");

        // builds the  request to get Auth and Refresh tokens using the code we got back
        string tokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&grant_type=authorization_code", code, Uri.EscapeDataString(redirectUri), clientID);
        // The client secret is sent only when UseClientSecretInRequest is set, which the
        // constructor always sets to false.
        if (this.UseClientSecretInRequest)
            tokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&client_secret={3}&grant_type=authorization_code", code, Uri.EscapeDataString(redirectUri), clientID, clientSecret);


        // sends the request
        var response = await GetHttpContentWithToken(tokenRequestBody);
        // JSON parse failures and missing fields are caught here and reported through _LastError
        // and the log; the method then returns null.
        try
        {
            // converts the response to JSON
            dynamic outh = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response)!;

            // pulls out the Access Token and the Refresh Token
            string accessToken = outh["access_token"];
            string refreshToken = outh["refresh_token"];
            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation("access_token received");

            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation("refresh_token received");

            EWSUserPw _Config = new EWSUserPw();
            // now we have the tokens we can call APIs we have the correct permissions for
            _Config.AccessToken = accessToken;
            _Config.RefreshToken = refreshToken;
            // The mailbox user is the sender address of the message, not an identity read from the
            // token.
            _Config.Username = this._EmailMessage.From;
            _Config.OAuthProvider = "Outlook365";
            _Config.AuthenticationType = "OAuth2";
            return _Config;
        }
        catch (Exception ex)
        {
            this._LastError = ex;
            this.Say("Email OAuth2 Authentication fail , Error" + _LastError.Message);
        }
        return null;
    }

    public async Task<string> GetAuthTokenCode(string clientID)
    {
        var (authorizationRequest, redirectUri) = await GetAuthorizationCode();
        // Blocks the calling thread for two seconds before the browser opens; the listener is not
        // started until after the browser call returns.
        Thread.Sleep(2000);
        await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(authorizationRequest);

        try
        {
            var authCode = await ListenAndWaitForAuthFlow("<html><body><h1>Request Done. Please close browser !</h1></body></html>", redirectUri);//response
            return authCode;
        }
        catch
        {
            return string.Empty;
        }
    }

    public async Task<EWSUserPw> GetAuthToken(string code, string redirectUri)
    {
        // Null or empty codes skip the token request entirely.
        if (!string.IsNullOrEmpty(code))
        {
            // with the code we can finally get the Access Token and Refresh Token
            EWSUserPw EWSReadResult = await ExchangeCodeForToken(code, redirectUri);
            return EWSReadResult;
        }
        return null;
    }

    private async Task<EWSUserPw> Refresh(EWSUserPw EWSData)
    {
        // builds a request to use the Refresh Token
        var tokenRequestBody = string.Format("client_id={0}&refresh_token={1}&grant_type=refresh_token", clientID, EWSData.RefreshToken);
        // Add the Client Secret if we have to
        if (this.UseClientSecretInRequest)
            tokenRequestBody = string.Format("client_id={0}&client_secret={1}&refresh_token={2}&grant_type=refresh_token", clientID, clientSecret, EWSData.RefreshToken);


        // sends the request
        var response = await GetHttpContentWithToken(tokenRequestBody);

        // GetHttpContentWithToken returns an empty string on any network or HTTP error, so an
        // empty response means the refresh failed and null goes back to the caller.
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }
        // converts the response to JSON
        dynamic output = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response)!;

        // pulls out the Access Token and the Refresh Token
        string accessToken = output["access_token"];
        EWSData.AccessToken = accessToken;

        // if we got back a refresh token let's keep it
        string refreshToken = output["refresh_token"];
        // Keeps the previous refresh token when the response carries none, so the next refresh
        // still has one to use.
        if (!string.IsNullOrEmpty(refreshToken))
            EWSData.RefreshToken = refreshToken;

        return EWSData;
    }

    public async Task<bool> SendUsingOAuth(EWSUserPw EWSData)
    {
        // Refresh returns null on failure, so the reads of _Config below throw a
        // NullReferenceException in that case.
        EWSUserPw _Config = await Refresh(EWSData);

        string memberEmailAddress = _EmailMessage.From;
        SmtpServer smtpServer = new SmtpServer("outlook.Office365.com");

        smtpServer.Protocol = ServerProtocol.SMTP;
        smtpServer.ConnectType = SmtpConnectType.ConnectSTARTTLS;
        smtpServer.AuthType = SmtpAuthType.XOAUTH2;
        smtpServer.User = memberEmailAddress;
        // XOAUTH2 takes the token in the Password property.
        smtpServer.Password = _Config.RefreshToken;

        SmtpMail oMail = new SmtpMail("YOUR-EASENDMAIL-LICENSE-CODE");

        oMail.From = memberEmailAddress;

        if (_EmailMessage.To != null)
            foreach (var ToEM in _EmailMessage.To)
                oMail.To.Add(ToEM);

        SmtpClient oSmtp = new SmtpClient();
        oSmtp.SendMail(smtpServer, oMail);
        this._Log.LogInformation("The email has been submitted to server successfully!");

        return true;
    }

    public Exception GetLastError() => _LastError;

    /// <summary>
    /// Sends the message through Exchange with the login stored in the "Office365EWSEmailSettings"
    /// setting; false, with the error in GetLastError, when there is none or sending fails.
    /// </summary>
    public async Task<bool> Send()
    {
        Setting setting = await App.Engine.Database.LoadSetting("Office365EWSEmailSettings");
        Office365EWSEmailSettingsModel login = setting.RowGuid == Guid.Empty ? null : JsonConvert.DeserializeObject<Office365EWSEmailSettingsModel>(setting.Value);
        if (login == null)
        {
            _LastError = new ApplicationException("No Office 365 settings");
            return false;
        }
        return SendEmail(login.Username, login.Password);
    }

    public bool SendEmail(string userName, string password)
    {
        try
        {
            SmtpServer smtpServer = new SmtpServer("outlook.Office365.com");

            // This path uses Exchange Web Services with automatic SSL, while SendUsingOAuth uses
            // SMTP with STARTTLS; the password here is expected to be an OAuth access token.
            smtpServer.Protocol = ServerProtocol.ExchangeEWS;
            smtpServer.ConnectType = SmtpConnectType.ConnectSSLAuto;
            // Microsoft has removed plain text authentication for security reason, so we are using
            // OAUTH 2.0 authentication here
            smtpServer.AuthType = SmtpAuthType.XOAUTH2;
            smtpServer.User = userName;
            smtpServer.Password = password;

            SmtpMail oMail = new SmtpMail("YOUR-EASENDMAIL-LICENSE-CODE");
            oMail.From = userName;

            if (_EmailMessage.To != null)
                foreach (var ToEM in _EmailMessage.To)
                    oMail.To.Add(ToEM);

            // Null subject or body become empty strings so the mail object never gets a null
            // value.
            oMail.Subject = _EmailMessage.Subject ?? string.Empty;
            oMail.HtmlBody = _EmailMessage.Body ?? string.Empty;

            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation("start to send email using OAUTH 2.0 ...");

            SmtpClient oSmtp = new SmtpClient();
            oSmtp.SendMail(smtpServer, oMail);

            if (this._Log.IsEnabled(LogLevel.Information))
                this._Log.LogInformation("The email has been submitted to server successfully!");

            return true;
        } // ---------------------------------------------
        catch (Exception ex)
        {
            this._LastError = ex;
            return false;
        }
    }



    #region - helper methods -

    /// Ignore network errors
    private async Task<string> GetHttpContentWithToken(string tokenRequestBody)
    {
        try
        {
            var tokenRequest = System.Net.WebRequest.Create(tokenUri) as HttpWebRequest;
            tokenRequest!.Method = "POST";
            tokenRequest.ContentType = "application/x-www-form-urlencoded";
            // Sets the Accept header to this literal text, including the leading "Accept=".
            tokenRequest.Accept = "Accept=text/html,application/xhtml+xml,*/*";
            var encoding = new UTF8Encoding();
            var tokenBytes = encoding.GetBytes(tokenRequestBody);
            tokenRequest.GetRequestStream().Write(tokenBytes, 0, tokenBytes.Length);
            var tokenResponse = tokenRequest.GetResponse();
            using (var streamReader = new StreamReader(tokenResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            // Errors are logged as warnings and swallowed; callers see an empty string instead.
            this._Log.LogWarning(ex, message: "Ignore this exception");
        }
        return "";
    }
    private int GetAvailablePort()
    {
        // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so
        // HttpListener can bind the same port, which another process could take in between.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void Say(string message)
    {
        if (this._Log.IsEnabled(LogLevel.Information))
            this._Log.LogInformation(message);
    }
    #endregion
}
