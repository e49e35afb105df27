/*
 * Holds a candidate trainee's card details as plain text properties, with no checks or conversions
 * of its own.
 */
namespace PrinoVex.Models
{
    public partial class CandidateTraineeCardDataModel
    {
        public string CandidateNumber { get; set; }

        public string Name { get; set; }

        public string DateOfBirth { get; set; }

        public string BirthPlace { get; set; }

        public string Email { get; set; }

        public string DataString { get; set; }
    }
}
