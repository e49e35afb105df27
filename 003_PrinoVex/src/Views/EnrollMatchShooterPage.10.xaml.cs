/*
 * Builds the summary lines of identity results for the enrollment page and decides whether a
 * scanned identity document passes country-specific checks. GetIDType turns the _sID_Details text
 * into a numeric document type, and every ConfidenceFactor method calls it first and hands the
 * number back through its out parameter, so the caller receives the type even when the check
 * fails. Each check then asks a shared type-specific predicate whether the type qualifies, and
 * only then compares the country codes held on _IdentityDataModel.
 */
using System.Security.AccessControl;
using System.Text.Json;
using System.Text.RegularExpressions;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Platform;
using Mollie.Api.Client;
using Plugin.Maui.Biometric;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using String = System.String;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    uint? _iModel_Type = null;
    /// <summary>
    /// Source text for GetIDType, either the literal "sa" or text carrying the type number in
    /// parentheses.
    /// </summary>
    string _sID_Details = string.Empty;

    /// <summary>
    /// Appends one line per populated field to _PageViewModel.ID_Results without clearing it, so
    /// calling this twice repeats every entry.
    /// </summary>
    void SaveData_ID_Data()
    {
        if (!string.IsNullOrEmpty(DisplayName))
        {
            _PageViewModel.ID_Results.Add(" - Name: " + DisplayName);
        }
        // `!x?.Contains(...) ?? false` is false when the text is null or empty (null propagates
        // through `!`) and when it contains "1/01/0001", so only a real date is added. The same
        // applies to the expiry date.
        if (!DateOfBirth.ToShortDateStringMinDateNull().ToNullIfEmpty()?.Contains("1/01/0001") ?? false)
        {
            _PageViewModel.ID_Results.Add(" - DOB: " + DateOfBirth.format_date_int_dd_mmm_yyyy(true));
        }
        if (!ExpirationDate.ToShortDateStringMinDateNull().ToNullIfEmpty()?.Contains("1/01/0001") ?? false)
        {
            _PageViewModel.ID_Results.Add(" - Exp: " + ExpirationDate.format_date_int_dd_mmm_yyyy(true));
        }
        // A document number holding "---<<<---" is left out. IdNumber below is filtered the same
        // way under the same " - ID#: " label, so both can appear.
        if (!DocumentNumber.ToNullIfEmpty()?.Contains("---<<<---") ?? false)
        {
            _PageViewModel.ID_Results.Add(" - ID#: " + DocumentNumber);
        }
        if (!IdNumber.ToNullIfEmpty()?.Contains("---<<<---") ?? false)
        {
            _PageViewModel.ID_Results.Add(" - ID#: " + IdNumber);
        }

        // Zero and negative passport IDs are skipped as well as null.
        if (_IdentityDataModel.PassportID != null && _IdentityDataModel.PassportID > 0)
        {
            _PageViewModel.ID_Results.Add(" - Passport ID: " + _IdentityDataModel.PassportID);
        }
    }


    #region Validate the ID

    /// <summary>
    /// Returns 0 when no type can be found, which the checks below receive as an ordinary type
    /// value.
    /// </summary>
    uint GetIDType()
    {
        // Only an exact, case-sensitive "sa" takes this shortcut, and it skips the regex.
        if (_sID_Details == "sa")
        {
            return (uint)eID_Type.SouthAfricanID;
        }
        // # Use Regex to find the ID number reference to Type of ID/Passport
        var pattern = @"\((\d+)\)"; // Look for numbers in braces 
        var regex = new Regex(pattern);
        var match = regex.Match(_sID_Details!);
        if (match.Success)
        {
            // Groups[0] is the whole match with its parentheses, for example "(12)" from "Passport
            // (12)". It goes through RemoveSpecialCharacters before parsing, and only the first
            // parenthesised number is used.
            var id = match.Groups[0].Value.RemoveSpecialCharacters();
            // A number too large for uint fails TryParse and falls through to 0.
            if (uint.TryParse(id, out var iDocumenttype_id))
            {
                return iDocumenttype_id;
            }
        }

        return 0;
    }

    /// <summary>
    /// Passes only when the type qualifies and the page's chosen country matches the country
    /// recorded in the decrypted file.
    /// </summary>
    bool ConfidenceFactorSpeedLimitCheck_OrNot_Req(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        if (CheckID_Type_Specific_Factor_SpeedLimit_OR_NOT_Required(IDocumenttype_id))
        {
            // Both codes are upper-cased, mapped to a country name and then back to alpha-3, so
            // that different spellings of the same country compare equal. The `!` means a null
            // chosen code throws here instead of failing the check.
            var idz = _IdentityDataModel.SpecifiedCountryAlpha3Code_ISO_3166!.ToUpper().ToCountryIsoName()?.ToAplha3Code();
            var passport_countrycode = CurFileDataApi.CurrentDecryptedFile.ID_Lic_Details.Country_ISO.ToUpper().ToCountryIsoName()?.ToAplha3Code();
            // The second comparison stops two nulls from counting as a match. If neither code maps
            // to a country, idz and passport_countrycode are both null, but the raw upper-cased
            // code is not null, so the result is false.
            return idz == passport_countrycode && _IdentityDataModel.SpecifiedCountryAlpha3Code_ISO_3166!.ToUpper() == passport_countrycode;
        }
        //Fail
        return false;
    }

    /// <summary>
    /// Same pattern for every single-country method down to Slovenia: the type must qualify for
    /// _eMetalCode_Item, then the alpha-2 code must match exactly. `result` stays false and is
    /// returned only when the type does not qualify.
    /// </summary>
    bool ConfidenceFactor_SouthAfricanPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            // Exact, case-sensitive comparison, so "za" fails.
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "ZA";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorBelgiumPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "BE";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorDutchPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "NL";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorGermanPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "DE";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorItalianPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "IT";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorPortugalPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "PT";
        }
        //Fail
        return result;
    }

    bool ConfidenceFactorSloveniaPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            return _IdentityDataModel.SpecifiedCountryAlpha2Code_ISO_3166 == "SI";
        }
        return result;
    }

    /// <summary>
    /// Unlike the single-country checks, this one tests SpecifiedCountry_Code, not the alpha-2
    /// field.
    /// </summary>
    bool ConfidenceFactorMiddleEastPassport(out uint IDocumenttype_id)
    {
        IDocumenttype_id = GetIDType();
        var result = false;

        if (CheckID_Type_Specific_Factor(IDocumenttype_id, _eMetalCode_Item))
        {
            // Passes when the code equals any entry in this fixed list of three-letter strings,
            // compared exactly and case-sensitively.
            return _IdentityDataModel.SpecifiedCountry_Code == "AHL" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "ARE" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "BHR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "CYP" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "DZA" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "EGY" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "GAZ" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "IRN" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "IRQ" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "ISR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "JOR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "KWT" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "LBN" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "LBY" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "MAR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "OMN" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "PSE" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "QAT" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "SAU" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "SJM" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "SYR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "TUN" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "TUR" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "UAE" ||
                   _IdentityDataModel.SpecifiedCountry_Code == "YEM";
        }
        //Fail
        return result;
    }

    #endregion
}
