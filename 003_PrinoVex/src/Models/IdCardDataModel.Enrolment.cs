namespace PrinoVex.Models
{
    // The card's values as IdentityDataModel copies them (CopyFromIdCard); the class holds only their fields.
    public partial class IdCardDataModel
    {
        public string Initials { get => _initials; set => _initials = value; }
        public string Surname { get => _surname; set => _surname = value; }
        public string ID_Number { get => _id_number; set => _id_number = value; }
        public string CountryCode { get => _country_code; set => _country_code = value; }
        public DateTime Dob { get => _date_of_birth; set => _date_of_birth = value; }
        public string Nationality { get => _nationality; set => _nationality = value; }
        public string Sex { get => _sex; set => _sex = value; }
        public DateTime ValidUntil { get => _validuntil; set => _validuntil = value; }
        public eValidity Validity { get => _validity; set => _validity = value; }
    }
}
