using System;

namespace PrinoVex.Models
{
    /// <summary>
    /// Login details for the mail server; the password is held as plain text in this model.
    /// </summary>
    public class EWSUserPw
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the pw.
        /// </summary>
        /// <value>
        /// The pw.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the last updated UTC.
        /// </summary>
        /// <value>
        /// The last updated UTC.
        /// </value>
        public DateTime LastUpdatedUTC { get; set; }

        /// <summary>
        /// Gets or sets the email account.
        /// </summary>
        /// <value>
        /// The email account.
        /// </value>
        public string EmailAccount { get; set; }

        /// <summary>
        /// The OAuth 2.0 tokens of the login, who issued them and how the login authenticates.
        /// </summary>
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string OAuthProvider { get; set; }
        public string AuthenticationType { get; set; }
    }
}
