namespace PrinoVex.Models
{
    /// <summary>
    /// Pairs a member number with a display name, for example in a selection list.
    /// </summary>
    public class AvailableMemberID
    {
        /// <summary>
        ///     Gets or sets the member id
        /// </summary>
        public int MemberID { get; set; }

        /// <summary>
        ///     Gets or sets the member name
        /// </summary>
        public string Name { get; set; }
    }
}
