/*
 * Reads the three machine-readable rows of an ID card into the shared card data model: country, ID
 * number, birth date, sex and a combined name. It marks the card not valid and returns false when
 * the birth or expiry date cannot be read. Rows of exactly 30 characters raise a confidence count
 * that decides the result.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    public async Task<bool> StartSecondPageEnrollment()
    {
        int _Confidence = 0;

        string[] _MRZlines = [GetMcrRow(_countryCode, 1), GetMcrRow(_countryCode, 2), GetMcrRow(_countryCode, 3)];
        // Confidence ends between 0 and 3, one point per full-length row.
        if (_MRZlines[0].Length == 30) _Confidence++;
        if (_MRZlines[1].Length == 30) _Confidence++;
        if (_MRZlines[2].Length == 30) _Confidence++;

        // Row 1 carries the country at offsets 2–4, with '<' filler trimmed, and a nine-character
        // ID at offset 5; a row shorter than 14 characters makes Substring throw.
        _IdCardDataModel.CountryCode = _MRZlines[0].Substring(2, 3).TrimEnd('<');
        _IdCardDataModel.ID_Number = _MRZlines[0].Substring(5, 9);

        if (GetDateOfBirth(_MRZlines[1].Substring(0, 7), out DateTime _Dob))
        {
            _IdCardDataModel.Dob = _Dob;
            _IdCardDataModel.Sex = _MRZlines[1].Substring(7, 1);
            // A '<' in the sex position is filler, stored as "n.a.".
            if (_IdCardDataModel.Sex == "<") _IdCardDataModel.Sex = "n.a.";
        }
        else
        {
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("ID DoB not present");
            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
            return false;
        }

        // The expiry date only has to parse; it is logged, not stored.
        if (GetDoE(_MRZlines[1].Substring(8, 7), out DateTime _Doe))
        {
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("ID DoE " + _Doe.ToShortDateString());
        }
        else
        {
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("ID DoE not present");
            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
            return false;
        }

        // All "<<"-separated parts of row 3 are joined with single spaces into Surname; single '<'
        // characters remain.
        List<string> _L3split = [.. _MRZlines[2].Split("<<")];
        _IdCardDataModel.Surname = _L3split.ElementAt(0).TrimStart(' ');
        for (int _Count = 1; _Count < _L3split.Count; _Count++)
            _IdCardDataModel.Surname += " " + _L3split.ElementAt(_Count).TrimStart(' ');

        // Empty parts from the first pass leave double spaces, which this second split collapses.
        List<string> _NameSplit = [.. _IdCardDataModel.Surname.Split("  ")];
        _IdCardDataModel.Surname = _NameSplit.ElementAt(0).TrimStart(' ');
        for (int _Count = 1; _Count < _NameSplit.Count; _Count++)
            _IdCardDataModel.Surname += " " + _NameSplit.ElementAt(_Count).TrimStart(' ');

        _IdCardDataModel.Validity = IdCardDataModel.eValidity.valid;

        if (_Log.IsEnabled(LogLevel.Information))
            _Log.LogInformation("Id check confidence level: " + _Confidence.ToString());
        return _Confidence < 2;
    }
}
