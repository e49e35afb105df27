/*
 * Parses the three machine readable rows of an ID card, fetched by GetMcrRow for the current
 * country code, into _IdCardDataModel, then copies the results into _PageViewModel for display.
 * Row one gives the issuing country and a grouped ID number. Row two gives birth date, sex, expiry
 * date and nationality. Row three gives surname and first names. Each false return first marks the
 * model not_valid.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;
public partial class EnrollMatchShooterPage : ContentPage
{
    /// <summary>
    /// Reads the three machine readable rows of an ID card (30 characters each)
    /// and puts the found values in the data model and the page view model.
    /// </summary>
    /// <returns>true when the card could be read</returns>
    private async Task<bool> ReadIdCardRowsAsync()
    {
        // confidenceFactor ends up one higher on entry, two higher when only row one is 30
        // characters long, and back to one higher when rows one and three both are.
        confidenceFactor++;
        string _rowOne = GetMcrRow(_countryCode, 1);
        string _rowTwo = GetMcrRow(_countryCode, 2);
        string _mrzTest = GetMcrRow(_countryCode, 3);

        if (30 == _rowOne.Length)
        {
            confidenceFactor++;
            if (30 == _mrzTest.Length)
            {
                confidenceFactor--;
                // Takes characters 2 to 4 and drops trailing '<' fillers, so "AB<" becomes "AB".
                _IdCardDataModel.CountryCode = _rowOne.Substring(2, 3).TrimEnd('<');
                // Joins characters 5 to 13 with characters 15 to 25, skipping character 14, for 20
                // characters in total.
                _IdCardDataModel.ID_Number = _rowOne.Substring(5, 9) + _rowOne.Substring(15, 11);
                // Each insert counts back from the current end, so it skips separators already
                // added: c0..c19 becomes "c0 c1c2c3 c4..c7-c8..c11 c12..c15 c16..c19".
                _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 4, " ");
                _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 9, " ");
                _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 14, "-");
                _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 19, " ");
                _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(1, " ");

                if (GetDateOfBirth(
                    _rowTwo.Substring(0, 7), // the not checkbit
                    out DateTime dt))
                {
                    _IdCardDataModel.Dob = dt;
                    _IdCardDataModel.Sex = _rowTwo.Substring(7, 1);
                    // A filler '<' in the sex position is shown as "n.a." instead.
                    if (_IdCardDataModel.Sex == "<")
                    {
                        _IdCardDataModel.Sex = "n.a.";
                    }

                    if (GetDoE(
                        _rowTwo.Substring(8, 7), // Not the checkbit
                        out DateTime _doe))
                    {
                        _IdCardDataModel.ValidUntil = _doe;
                        _IdCardDataModel.Nationality = _rowTwo.Substring(15, 3);
                        // The surname and the first names are split by the first "<<". Without
                        // one, istart is -1 and the card is not read.
                        int istart = _mrzTest.IndexOf("<<");
                        if (istart < 0)
                        {
                            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
                            return false;
                        }
                        List<string> _surname = new List<string>(_mrzTest.Substring(0, istart).Split('<'));
                        _surname.RemoveAll(s => s.CompareTo("") == 0);
                        // This part starts at the "<<" separator, so the split gives leading empty
                        // strings, which the next line removes.
                        List<string> _name = new List<string>(_mrzTest.Substring(istart).Split('<'));
                        _name.RemoveAll(s => s.CompareTo("") == 0);

                        for (int n = 0; n < _name.Count; n++)
                        {
                            // For "<<ANNA<MARIE" this gives Initials "A.M." and FirstName "ANNA
                            // MARIE ", with a trailing space.
                            _IdCardDataModel.Initials = _IdCardDataModel.Initials + _name[n].TrimStart(' ')[0] + ".";
                            _IdCardDataModel.FirstName = _IdCardDataModel.FirstName + _name[n].TrimStart(' ') + " ";
                        }

                        // Surname parts are joined with single spaces, so "VAN<DER<BERG" becomes
                        // "VAN DER BERG".
                        _IdCardDataModel.Surname = _surname[0].TrimStart(' ');
                        for (int n = 1; n < _surname.Count; n++)
                        {
                            _IdCardDataModel.Surname = _IdCardDataModel.Surname + " " + _surname[n].TrimStart(' ');
                        }

                        // Numbered OCR lines are built and logged only when Information logging is
                        // on.
                        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
                        {
                            int _lineNumber = 1;
                            foreach (var _ocrLine in _ocrLines)
                            {
                                _Log.LogInformation("Line " + _lineNumber + ": " + _ocrLine);
                                _lineNumber++;
                            }
                        }

                        _PageViewModel.Surname = _IdCardDataModel.Surname;
                        _PageViewModel.Initials = _IdCardDataModel.Initials;
                        _PageViewModel.FirstName = _IdCardDataModel.FirstName;
                        _PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
                        // Dates are shown as two digit day, two digit month and four digit year,
                        // separated by '-'.
                        _PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
                        _PageViewModel.Gender = _IdCardDataModel.Sex;
                        _PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");
                        return true;
                    }

                    // Reached when the expiry date in row two can't be parsed.
                    _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
                    return false;
                }
            }
        }

        // Reached when row one or row three isn't 30 characters long, or when the birth date can't
        // be parsed.
        _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
        return false;
    }
}
