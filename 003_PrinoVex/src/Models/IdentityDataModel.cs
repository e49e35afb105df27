/*
 * An identity record that takes a person's details either from an IdCardDataModel or from the scan
 * screen's view model. It also keeps a validity verdict with a growing error log. Plain properties
 * wrap the private fields, with static readers and writers beside them. The validity helpers take
 * a message, the record and a candidate eValidity. Some change ErrorLog or Validity, and others
 * only set nextState to a number between 22 and 29 for the caller to branch on; every helper that
 * touches status writes 0.
 */
using System;
using PrinoVex.ViewModels;

namespace PrinoVex.Models
{
    public partial class IdentityDataModel
    {
        public enum eValidity
        {
            not_defined,
            valid,
            not_valid,
            /// <summary>
            /// Value 3. No member of IdCardDataModel.eValidity has this name, so CopyFromIdCard
            /// cannot produce it.
            /// </summary>
            image_processing_error,
            /// <summary>
            /// Value 4, reached by name from the card's softfail.
            /// </summary>
            softfail
        }
        private string _initials;
        private string _surname;
        private string _ID_Number;
        private string _countryCode;
        private DateTime _DOB;
        private string _nationality;
        private string _sex;
        private DateTime _validuntil;
        private eValidity _validity;
        /// <summary>
        /// Null until something writes it; neither copy method touches it.
        /// </summary>
        private string _error_log;

        public string Initials { get => _initials; set => _initials = value; }
        public string Surname { get => _surname; set => _surname = value; }
        public string ID_Number { get => _ID_Number; set => _ID_Number = value; }
        public string CountryCode { get => _countryCode; set => _countryCode = value; }
        public DateTime Dob { get => _DOB; set => _DOB = value; }
        public string Nationality { get => _nationality; set => _nationality = value; }
        public string Sex { get => _sex; set => _sex = value; }
        /// <summary>
        /// Backed by _validuntil. CopyFromIdCard fills it from the card, and CopyFromScan fills it
        /// from parsed scan text.
        /// </summary>
        public DateTime ValidUnil { get => _validuntil; set => _validuntil = value; }
        /// <summary>
        /// A plain setter with no guard; the validity helpers read and write the verdict through
        /// it.
        /// </summary>
        public eValidity Validity { get => _validity; set => _validity = value; }
        public string ErrorLog { get => _error_log; set => _error_log = value; }
        /// <summary>
        /// FirstName and City start as string.Empty, unlike the other string properties, and
        /// neither copy method writes them.
        /// </summary>
        public string FirstName { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;

        private static string GetSurname(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string surname = IdentityDataModel._surname;
                status = 0;
                return surname;
        }

        private static void SetInitials(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _initials)
        {
                IdentityDataModel._initials = _initials;
                status = 0;
        }

        private static void SetSex(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _sex)
        {
                IdentityDataModel._sex = _sex;
                status = 0;
        }

        /// <summary>
        /// Leaves an empty log and not_defined, which is the state on which CheckValidityDefined
        /// gives 26.
        /// </summary>
        private static void ResetValidation(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                IdentityDataModel.ErrorLog = string.Empty;
                IdentityDataModel.Validity = eValidity.not_defined;
                status = 0;
        }

        private static void SetDob(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, DateTime _DOB)
        {
                IdentityDataModel._DOB = _DOB;
                status = 0;
        }

        /// <summary>
        /// Overwrites Validity with the candidate whatever it held before, and leaves nextState as
        /// it was.
        /// </summary>
        private static void ApplyValidity(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                IdentityDataModel.Validity = _validity;
                status = 0;
        }

        private static string GetCountryCode(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string countryCode = IdentityDataModel._countryCode;
                status = 0;
                return countryCode;
        }

        private static void SetSurname(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _surname)
        {
                IdentityDataModel._surname = _surname;
                status = 0;
        }

        /// <summary>
        /// Changes neither the log nor the verdict; only status becomes 0.
        /// </summary>
        private static void FinishValidityUpdate(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                status = 0;
        }

        /// <summary>
        /// Appends val and a CR LF pair, then sets nextState the same way CompareValidity does. val
        /// is not checked here, so a null val appends a bare line break, and a null ErrorLog
        /// concatenates as empty. Starting from an empty log, "blur" gives "blur\r\n", and a second
        /// call with "glare" gives "blur\r\nglare\r\n".
        /// </summary>
        private static void AppendErrorLog(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                IdentityDataModel.ErrorLog = IdentityDataModel.ErrorLog + val + "\r\n";
                // Traced: equal verdicts give (1 − 1) × −1 + 24 = 24, and different ones give (0 −
                // 1) × −1 + 24 = 25.
                int num = (((IdentityDataModel.Validity == _validity) ? 1 : 0) - 1) * -1 * 1 + 24;
                nextState = num;
        }

        /// <summary>
        /// Leaves 27 once any verdict other than not_defined is stored, and 26 while it is still
        /// not_defined, as it is right after ResetValidation.
        /// </summary>
        private static void CheckValidityDefined(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                int num = ((IdentityDataModel.Validity != eValidity.not_defined) ? 1 : 0) * 1 + 26;
                nextState = num;
        }

        private static eValidity GetValidity(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                eValidity validity = IdentityDataModel._validity;
                status = 0;
                return validity;
        }

        /// <summary>
        /// Null, empty and whitespace-only text such as "  \r\n" give 23, and any visible character
        /// gives 22. Neither the log nor the verdict changes.
        /// </summary>
        private static void CheckMessageEmpty(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                int num = (string.IsNullOrWhiteSpace(val) ? 1 : 0) * 1 + 22;
                nextState = num;
        }

        /// <summary>
        /// Overwrites eight fields plus Validity from the card, and leaves ErrorLog, FirstName and
        /// City as they were. The enum parse runs after the eight assignments. If it threw
        /// ArgumentException, the record would keep the new card values with its old verdict.
        /// </summary>
        private static void CopyFromIdCard(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, IdCardDataModel idCardDataModel)
        {
                IdentityDataModel.Initials=idCardDataModel.Initials;
                IdentityDataModel.CountryCode=idCardDataModel.CountryCode;
                IdentityDataModel.ID_Number=idCardDataModel.ID_Number;
                IdentityDataModel.Dob=idCardDataModel.Dob;
                IdentityDataModel.ValidUnil=idCardDataModel.ValidUntil;
                IdentityDataModel.Sex=idCardDataModel.Sex;
                IdentityDataModel.Nationality=idCardDataModel.Nationality;
                IdentityDataModel.Surname=idCardDataModel.Surname;
                // Mapped by name, so softfail (3 on the card) becomes softfail (4) here.
                IdentityDataModel.Validity=(eValidity)Enum.Parse(typeof(eValidity), idCardDataModel.Validity.ToString());
                status = 0;
        }

        /// <summary>
        /// Copies the initials, ID number and surname as text, then parses both dates with
        /// ParseExact against dd-MM-yyyy: a two-digit day, a two-digit month and a four-digit year
        /// separated by hyphens. A year-first or slash-separated string throws FormatException, and
        /// a null string throws ArgumentNullException. The null provider makes the current
        /// culture's settings apply. CountryCode, Sex, Nationality, Validity and ErrorLog are left
        /// unchanged.
        /// </summary>
        private static void CopyFromScan(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, IDScanPageViewModel idScanPageViewModel)
        {
                IdentityDataModel.Initials=idScanPageViewModel.Initials;
                IdentityDataModel.ID_Number=idScanPageViewModel.ID_Number;
                IdentityDataModel.Surname=idScanPageViewModel.Surname;
                // Dob is written before ValidUnil, and both come after the three text fields, so a
                // bad date leaves the earlier assignments in place.
                IdentityDataModel.Dob=DateTime.ParseExact(idScanPageViewModel.DateOfBirth, "dd-MM-yyyy", null);
                IdentityDataModel.ValidUnil=DateTime.ParseExact(idScanPageViewModel.ValidUntil, "dd-MM-yyyy", null);
                status = 0;
        }

        /// <summary>
        /// Reads the field directly: it is null before any write and empty right after
        /// ResetValidation.
        /// </summary>
        private static string GetErrorLog(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string error_log = IdentityDataModel._error_log;
                status = 0;
                return error_log;
        }

        /// <summary>
        /// Performs the same store as ApplyValidity: the candidate replaces the verdict.
        /// </summary>
        private static void ApplyValidityOverride(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                IdentityDataModel.Validity = _validity;
                status = 0;
        }

        private static void SetNationality(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _nationality)
        {
                IdentityDataModel._nationality = _nationality;
                status = 0;
        }

        private static string GetInitials(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string initials = IdentityDataModel._initials;
                status = 0;
                return initials;
        }

        private static void SetIdNumber(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _ID_Number)
        {
                IdentityDataModel._ID_Number = _ID_Number;
                status = 0;
        }

        /// <summary>
        /// Replaces the whole log, unlike AppendErrorLog, which adds to it.
        /// </summary>
        private static void SetErrorLog(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _error_log)
        {
                IdentityDataModel._error_log = _error_log;
                status = 0;
        }

        /// <summary>
        /// Writes the field directly. The Validity property wraps the same field, so both routes
        /// have the same effect.
        /// </summary>
        private static void SetValidity(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                IdentityDataModel._validity = _validity;
                status = 0;
        }

        private static string GetNationality(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string nationality = IdentityDataModel._nationality;
                status = 0;
                return nationality;
        }

        private static DateTime GetValidUntil(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                DateTime validuntil = IdentityDataModel._validuntil;
                status = 0;
                return validuntil;
        }

        /// <summary>
        /// Leaves 24 when the stored verdict equals the candidate and 25 otherwise, and writes
        /// nothing else.
        /// </summary>
        private static void CompareValidity(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                int num = (((IdentityDataModel.Validity == _validity) ? 1 : 0) - 1) * -1 * 1 + 24;
                nextState = num;
        }

        private static DateTime GetDob(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                DateTime date_of_birth = IdentityDataModel._DOB;
                status = 0;
                return date_of_birth;
        }

        /// <summary>
        /// Leaves 28 when the verdict is not_valid and 29 for any other verdict, including
        /// not_defined.
        /// </summary>
        private static void CheckNotValid(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                int num = (((IdentityDataModel.Validity == eValidity.not_valid) ? 1 : 0) - 1) * -1 * 1 + 28;
                nextState = num;
        }

        /// <summary>
        /// Only status changes; the candidate verdict is not stored.
        /// </summary>
        private static void SkipValidityUpdate(ref int nextState, ref int status, ref int reserved, string val, IdentityDataModel IdentityDataModel, eValidity _validity)
        {
                status = 0;
        }

        private static string GetIdNumber(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string ID_Number = IdentityDataModel._ID_Number;
                status = 0;
                return ID_Number;
        }

        private static void SetCountryCode(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, string _countryCode)
        {
                IdentityDataModel._countryCode = _countryCode;
                status = 0;
        }

        private static string GetSex(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel)
        {
                string sex = IdentityDataModel._sex;
                status = 0;
                return sex;
        }

        /// <summary>
        /// Stores the expiry exactly as passed, and then status becomes 0.
        /// </summary>
        private static void SetValidUntil(ref int nextState, ref int status, ref int reserved, IdentityDataModel IdentityDataModel, DateTime _validuntil)
        {
                IdentityDataModel._validuntil = _validuntil;
                status = 0;
        }
    }

}
