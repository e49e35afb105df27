namespace PrinoVex.Models
{
    /// <summary>
    /// Card fields are kept as strings, so dates and numbers are shown as given, not validated.
    /// </summary>
    public class CandidateTraineeCardDataModel
    {
        public string CandidateNumber { get; set; }

        public string Name { get; set; }

        public string DateOfBirth { get; set; }

        public string BirthPlace { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// DataString is stored apart from the other fields and is not built from them here.
        /// </summary>
        public string DataString { get; set; }

        /// <summary>
        /// The names the member page fills and the card report reads.
        /// </summary>
        public string Surname { get => Name; set => Name = value; }

        public string Membership_number { get => CandidateNumber; set => CandidateNumber = value; }

        public string Dob { get => DateOfBirth; set => DateOfBirth = value; }

        public string FirstName { get; set; }

        public string Member_foto { get; set; }

        public string Date_of_membership { get; set; }
    }
}
