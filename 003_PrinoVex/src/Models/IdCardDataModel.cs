/*
 * A plain record of values read from an ID card, with no change notification. Each of its thirteen
 * private fields has one static reader and one static writer, each taking the model and three int
 * counters by ref. Writers store values unchecked, and every reader and writer writes 0 to status
 * and leaves nextState alone. IdentityDataModel.CopyFromIdCard copies eight of the card's values
 * plus its validity into an identity record, mapping eValidity by member name.
 */
using System;

namespace PrinoVex.Models
{
    public partial class IdCardDataModel
    {
        /// <summary>
        /// IdentityDataModel converts this enum by name, so each member must keep a same-named
        /// member in IdentityDataModel.eValidity.
        /// </summary>
        public enum eValidity
        {
            /// <summary>
            /// Value 0, so a new model reads as not_defined until SetValidity runs.
            /// </summary>
            not_defined,
            /// <summary>
            /// Value 1, the same number as valid in IdentityDataModel.eValidity.
            /// </summary>
            valid,
            /// <summary>
            /// Value 2, matching not_valid in IdentityDataModel.eValidity.
            /// </summary>
            not_valid,
            /// <summary>
            /// Value 3 here but value 4 in IdentityDataModel.eValidity, where
            /// image_processing_error sits at 3.
            /// </summary>
            softfail
        }

        private string _initials;
        private string _surname;
        /// <summary>
        /// The ID number and the document number sit in separate fields with separate writers, so
        /// setting one leaves the other as it was.
        /// </summary>
        private string _id_number;
        private string _country_code;
        /// <summary>
        /// A DateTime struct, so until SetDateOfBirth runs it holds DateTime.MinValue, not null.
        /// </summary>
        private DateTime _date_of_birth;
        private string _nationality;
        private string _sex;
        private string _document_type;
        private string _document_nr;
        private string _type_of_id;
        /// <summary>
        /// The text form of the verdict, kept apart from _validity. SetValidity and SetValidityStr
        /// each write only their own field, so the two can disagree.
        /// </summary>
        private string _validity_str;
        private eValidity _validity;
        /// <summary>
        /// Also holds DateTime.MinValue until SetValidUntil runs.
        /// </summary>
        private DateTime _validuntil;

        /// <summary>
        /// Returns the country code text as stored, or null if it was never set.
        /// </summary>
        private static string GetCountryCode(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string country_code = IdCardDataModel._country_code;
                status = 0;
                return country_code;
        }

        private static void SetIdNumber(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _id_number)
        {
                IdCardDataModel._id_number = _id_number;
                status = 0;
        }

        /// <summary>
        /// Has no range check, so any value cast to eValidity is stored as given.
        /// </summary>
        private static void SetValidity(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, eValidity _validity)
        {
                IdCardDataModel._validity = _validity;
                status = 0;
        }

        private static DateTime GetValidUntil(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                DateTime validuntil = IdCardDataModel._validuntil;
                status = 0;
                return validuntil;
        }

        private static string GetIdNumber(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string id_number = IdCardDataModel._id_number;
                status = 0;
                return id_number;
        }

        /// <summary>
        /// Returns the ID type text, which is a separate field from the document type.
        /// </summary>
        private static string GetTypeOfId(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string type_of_id = IdCardDataModel._type_of_id;
                status = 0;
                return type_of_id;
        }

        private static void SetInitials(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _initials)
        {
                IdCardDataModel._initials = _initials;
                status = 0;
        }

        private static string GetInitials(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string initials = IdCardDataModel._initials;
                status = 0;
                return initials;
        }

        private static string GetDocumentNr(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string document_nr = IdCardDataModel._document_nr;
                status = 0;
                return document_nr;
        }

        private static void SetNationality(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _nationality)
        {
                IdCardDataModel._nationality = _nationality;
                status = 0;
        }

        private static void SetSurname(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _surname)
        {
                IdCardDataModel._surname = _surname;
                status = 0;
        }

        /// <summary>
        /// Writes only the text form; _validity keeps its current value.
        /// </summary>
        private static void SetValidityStr(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _validity_str)
        {
                IdCardDataModel._validity_str = _validity_str;
                status = 0;
        }

        private static string GetSurname(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string surname = IdCardDataModel._surname;
                status = 0;
                return surname;
        }

        private static void SetDocumentNr(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _document_nr)
        {
                IdCardDataModel._document_nr = _document_nr;
                status = 0;
        }

        /// <summary>
        /// Stores the sex text as given, without normalising case.
        /// </summary>
        private static void SetSex(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _sex)
        {
                IdCardDataModel._sex = _sex;
                status = 0;
        }

        /// <summary>
        /// Returns DateTime.MinValue when no date of birth has been stored.
        /// </summary>
        private static DateTime GetDateOfBirth(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                DateTime date_of_birth = IdCardDataModel._date_of_birth;
                status = 0;
                return date_of_birth;
        }

        /// <summary>
        /// Stores the expiry exactly as passed, including its time part.
        /// </summary>
        private static void SetValidUntil(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, DateTime _validuntil)
        {
                IdCardDataModel._validuntil = _validuntil;
                status = 0;
        }

        private static void SetTypeOfId(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _type_of_id)
        {
                IdCardDataModel._type_of_id = _type_of_id;
                status = 0;
        }

        private static string GetDocumentType(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string document_type = IdCardDataModel._document_type;
                status = 0;
                return document_type;
        }

        private static string GetNationality(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string nationality = IdCardDataModel._nationality;
                status = 0;
                return nationality;
        }

        private static void SetDocumentType(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _document_type)
        {
                IdCardDataModel._document_type = _document_type;
                status = 0;
        }

        /// <summary>
        /// Returns not_defined for a model whose validity was never set.
        /// </summary>
        private static eValidity GetValidity(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                eValidity validity = IdCardDataModel._validity;
                status = 0;
                return validity;
        }

        private static void SetDateOfBirth(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, DateTime _date_of_birth)
        {
                IdCardDataModel._date_of_birth = _date_of_birth;
                status = 0;
        }

        private static string GetSex(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string sex = IdCardDataModel._sex;
                status = 0;
                return sex;
        }

        private static string GetValidityStr(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel)
        {
                string validity_str = IdCardDataModel._validity_str;
                status = 0;
                return validity_str;
        }

        /// <summary>
        /// Like the other writers, it accepts null or empty text.
        /// </summary>
        private static void SetCountryCode(ref int nextState, ref int status, ref int reserved, IdCardDataModel IdCardDataModel, string _country_code)
        {
                IdCardDataModel._country_code = _country_code;
                status = 0;
        }
    }

}
