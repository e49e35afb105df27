namespace PrinoVex.Models
{
    /// <summary>
    /// Reply to a sign-in attempt; a null ErrorMessage does not by itself mean success here.
    /// </summary>
    public class AuthenticationResponse
    {
        /// <summary>
        ///     Gets or sets a value indicating whether a challenge is expected
        /// </summary>
        public bool ExpectsChallenge { get; set; }

        /// <summary>
        ///     Gets or sets the error message
        /// </summary>
        public string ErrorMessage { get; set; }

        public bool Authenticated { get; set; }

        public string Username { get; set; }

        /// <summary>
        ///     Gets or sets the profile of the member who identified (a MemberData)
        /// </summary>
        public object? EmployeeProfile { get; set; }

        public string? AccessToken { get; set; }
    }
}
