/*
 * Reads identity documents during member enrollment and fills the page from them.
 * ProcessCapturedImage runs image processing on a captured photo, which fills the view model's OCR
 * row list ID_DetailsList and ID_ImageDetailsList. It then calls SetIdCardToPageByIdValue to
 * detect the card type and fill the entry controls, repairs the machine-readable row through
 * GetString, and runs member searches that append results to the same list. LoadIdCards loads the
 * card templates into ResultDataList, derives the date of birth from EntryDate, and builds and
 * checks a second machine-readable row. It then asks GetBestCardMatch to pick the matching
 * template. These methods share _IdentityDataModel and the positional row list, and
 * UpdateMemberNameAndOverview copies the identity record into the overview controls.
 */
namespace PrinoVex.Views;

using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.ControlsMobile;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    /// <summary>
    /// Shared identity record. LoadIdCards, GetBestCardMatch, GetString and
    /// SetIdCardToPageByIdValue write into it, and UpdateMemberNameAndOverview reads it to fill the
    /// screen.
    /// </summary>
    private readonly IdentityDataModel _IdentityDataModel;

    /// <summary>
    /// Holds the pending debounced name search. PerformQwertySearchFeature cancels it before
    /// replacing it, so only the search for the most recent call survives its delay.
    /// </summary>
    private CancellationTokenSource? _CtsQwerty;
    private int confidenceFactor;
    private readonly TriggerOnDelayCompleted _CaptureImageCompleted;
    private readonly ImageAnalysisClient vision;
    /// <summary>
    /// Holds ID_DetailsList, the OCR rows that most methods read by fixed index and change in
    /// place, and ResultDataList, the card templates used for matching.
    /// </summary>
    private readonly IDScanPageViewModel _PageViewModel;

    /// <summary>
    /// The detected card. SetIdCardToPageByIdValue sets it from OCR detection and LoadIdCards sets
    /// it from the best template match. It is null when detection finds nothing.
    /// </summary>
    private IdCardDataModel? _IdCardDataModel;
    /// <summary>
    /// Country code passed to the date-format check, the AI date extraction, the country date
    /// parser and the OCR row fixer. The fallback template search also compares it with each
    /// template's CountryCode.
    /// </summary>
    private readonly string _countryCode;
    private readonly ILogger<EnrollMemberIntroduceePage> _Log;
    /// <summary>
    /// Starts at PhotoCapture. ProcessCapturedImage returns at once when the state is
    /// PhotoCompleteFlag, and sets it to PhotoLoaded or back to PhotoCapture after a read.
    /// </summary>
    private eImageProcessingState _eImageProcessingState = eImageProcessingState.PhotoCapture;
    private CancellationTokenSource? _Cts = null;


    /// <summary>
    /// Replaces the template list, then works out Dob from EntryDate with a plain parse, refined by
    /// AI extraction when the text fits the country format. It rebuilds a second machine-readable
    /// row from the ID and nationality lookup values plus check digits, and repairs it when its
    /// final check digit does not match. When the whole-row check passes, it normalises the row and
    /// looks up the matching template to fill the card fields. It works with the _countryCode field
    /// throughout.
    /// </summary>
    private async Task LoadIdCards(string countryCode)
    {
        IdCardService idService = new IdCardService();
        List<IdCardDataModel> items = await idService.GetIDCardsAsync();
        // Clearing first keeps repeated loads from duplicating templates in ResultDataList.
        _PageViewModel.ResultDataList.Clear();
        foreach (IdCardDataModel item in items)
        {
            _PageViewModel.ResultDataList.Add(item);
        }

        // The first Dob guess uses a culture-dependent DateTime.TryParse. On failure it is set to
        // DateTime.MinValue, which SetIdCardToPageByIdValue later treats as "no date of birth" and
        // uses to trigger OCR-based recovery.
        if (DateTime.TryParse(EntryDate.Text, out DateTime idDt))
        {
            _IdentityDataModel.Dob = idDt;
            _IdentityDataModel.Dob = idDt;
        }
        else
        {
            _IdentityDataModel.Dob = DateTime.MinValue;
        }

        string testDate = EntryDate.Text;
        // With an empty date entry only the template list and the Dob fallback are set. No row is
        // built and the overview is not refreshed.
        if (!string.IsNullOrEmpty(testDate))
        {
            if (!string.IsNullOrEmpty(testDate))
            {
                if (IdCardHelper.IsValidDateFormat(testDate, _countryCode))
                {
                    DateParseResponse JsonExtractedDateResult = await IdCardHelper.UseAIToExtractDate(_countryCode, EntryDate.Text);
                    // A response Data of the literal "error" or "{}" means no usable date, so the
                    // Dob set above is kept.
                    if (JsonExtractedDateResult.Data != "error" && JsonExtractedDateResult.Data != "{}")
                    {
                        _IdentityDataModel.Dob = IdCardHelper.ParseCountryDate(JsonExtractedDateResult.Data, _countryCode);
                        _IdentityDataModel.Dob = _IdentityDataModel.Dob;
                    }
                }
            }

            await ActivateDOBSearchFeature();

            // Get the check digit For the two fields.
            // Second Row will have Id Number + Nationality + DOB + Check Digit
            string idRow2 = "";
            // The check digit is taken over the date text with '-' and '/' removed, so
            // "12-03-1985" is read as "12031985".
            string dobCheckDigit = IdCardHelper.GetCheckDigit(EntryDate.Text.Replace("-", "").Replace("/", ""), out bool dobIsValid);
            StringBuilder builder = new StringBuilder();
            // time to build the idRow2
            // ID check digit + nationality
            builder.Append(_PageViewModel.IDNummerLookupVal + _PageViewModel.NationalityTextLookupVal);
            // ToFourDigitYear returns a year that already has four digits unchanged, so a 1985
            // birth date adds "1985" after the date check-digit text.
            builder.Append(dobCheckDigit + DateTimeFormatInfo.CurrentInfo.Calendar.ToFourDigitYear(_IdentityDataModel.Dob.Year)); // use 4 digits because field will be filled out.
            // Trailing '<' fillers are removed only for the ID check-digit input. The builder
            // keeps the untrimmed text appended just above.
            dobCheckDigit = dobCheckDigit.TrimEnd('<');
            string idCheckDigit = IdCardHelper.GetCheckDigit(_PageViewModel.IDNummerLookupVal + dobCheckDigit + DateTimeFormatInfo.CurrentInfo.Calendar.ToFourDigitYear(_IdentityDataModel.Dob.Year));
            // StringBuilder.Insert throws ArgumentOutOfRangeException when the builder holds fewer
            // than nine characters, so the ID and nationality lookup values together must supply
            // at least nine.
            builder.Insert(9, idCheckDigit);
            idRow2 = builder.ToString();

            // Validate the entire IdRow2
            string rowCheckDigit = IdCardHelper.GetCheckDigit(idRow2, out bool allIsValid);
            // After trimming the '<' fillers, the digit is compared case-insensitively with the
            // row's last character. On a mismatch the OCR fixer reworks list entry 1, which needs
            // at least two entries. When the fixer changes nothing, a fresh check digit over the
            // row is appended instead, so the row grows by one character.
            rowCheckDigit = rowCheckDigit.TrimEnd('<');
            if (!rowCheckDigit.ToUpper().Equals(idRow2.Substring(idRow2.Length - 1, 1).ToUpper()))
            {
                // Custom OCR FIx
                var fixerservice = new OCRFixers(_Log);
                string newIDRow2 = fixerservice.OCRFixIDRow2(_PageViewModel.ID_DetailsList[1], _countryCode, out bool fixmade);
                if (fixmade)
                {
                    idRow2 = newIDRow2;
                    _PageViewModel.ID_DetailsList[1] = newIDRow2;
                }
                else
                {
                    string appendedCheckDigit = IdCardHelper.GetCheckDigit(idRow2);
                    builder.Append(appendedCheckDigit);
                    idRow2 = builder.ToString();
                }
            }

            // allIsValid comes from the whole-row check digit taken before any repair. When it is
            // false, normalisation and template matching are skipped and only the overview is
            // refreshed.
            if (allIsValid)
            {
                try
                {
                    // A failed extraction leaves Dob as it was and shows the localised text that
                    // IDCheckHelper.GetString returns for the invalid-date message.
                    DateParseResponse JsonDateResult = await IdCardHelper.UseAIToExtractDate(_countryCode, EntryDate.Text);
                    if (JsonDateResult.Data != "error" && JsonDateResult.Data != "{}")
                    {
                        _IdentityDataModel.Dob = IdCardHelper.ParseCountryDate(JsonDateResult.Data, _countryCode);
                        _IdentityDataModel.Dob = _IdentityDataModel.Dob;
                    }
                }
                catch (Exception ex)
                {
                    bool result = IDCheckHelper.GetString("Invalid Date Format. Correct the DOB please.", out string infoMsg);
                    AlertMessageCtrl.Show(infoMsg);
                }

                try
                {
                    var sppModel =
                        await IdCardHelper.UseAIToExtractDateAndNormalizeId(_countryCode, EntryDate.Text, idRow2);
                    if (sppModel != null)
                    {
                        // The whole row is replaced by normalised ID followed by normalised date.
                        // Later fixed-position reads depend on that order.
                        idRow2 = sppModel!.IdIdNormalized + sppModel.DateNormalized;
                    }
                }
                catch (Exception ex)
                {
                    // An exception message containing "No connection" leads to a prompt to use
                    // Demo Mode. Any other failure is reported as an invalid date. In both cases
                    // idRow2 keeps the value built above.
                    if (ex.Message.Contains("No connection"))
                    {
                        string infoMsg2 = "Please switch to Demo Mode to continue.";
                        AlertMessageCtrl.Show(infoMsg2);
                    }
                    else
                    { 
                        bool result = IDCheckHelper.GetString("Invalid Date format. Correct the DOB please.", out string infoMsg);
                        AlertMessageCtrl.Show(infoMsg);
                    }
                }

                TemplateDetectionModel foundCard;

                // find a good match
                foundCard = GetBestCardMatch(_PageViewModel.ResultDataList, idRow2);
                // With no template match the card fields keep their earlier values; only the
                // overview is refreshed before returning.
                if (foundCard == null)
                {
                    UpdateMemberNameAndOverview();
                    return;
                }

                // The match replaces the lookup values that were used to build the row, so a later
                // call builds from the template's ID, nationality and country.
                _IdCardDataModel = foundCard.CardResult;
                _PageViewModel.IdCardDataModel = foundCard.CardResult;
                _PageViewModel.NationalityTextLookupVal = foundCard.Nationality;
                _PageViewModel.IDNummerLookupVal = foundCard.Id;
                _PageViewModel.CountryTextLookupVal = foundCard.Country;

                // Get a distant property from the identity card
                string cityOfResidence = IdentityHelper.GetTemplatePropertyByIdCardModelField(_PageViewModel.IdCardDataModel.IdTemplateFieldModelList.ToList(), IdentityFieldTypes.CityOfResidence);
                // The city of residence from the template overwrites the identity city only when
                // it is non-empty.
                if (!string.IsNullOrEmpty(cityOfResidence))
                {
                    _IdentityDataModel.City = cityOfResidence;
                    _PageViewModel.ID_CityOfResidence = _IdentityDataModel.City;
                }

                _PageViewModel.ImageSliderPosition = 1;
            }

            UpdateMemberNameAndOverview();
        }
    }

    /// <summary>
    /// Runs up to two passes over the templates and returns the chosen one, or null. Callers check
    /// for null. Before returning, it records the outcome as a CardMatchModel through
    /// SaveCardMatch, even when nothing matched. As a side effect it writes ID_Number and
    /// Nationality into the identity record.
    /// </summary>
    private TemplateDetectionModel GetBestCardMatch(
        IEnumerable<IdCardDataModel> resultDataList,
        string extractedIdRow2)
    {
        TemplateDetectionModel? foundCard = null;

        // Get the machine readable type.
        string machineReadableType = extractedIdRow2.Substring(9, 4);

        // find a good match
        foreach (IdCardDataModel item in resultDataList)
        {
            // get the second row of the results.
            string loadedIdRow2 = "", loadedId = "", loadedNationality = "";

            // Each Id field overwrites ID_Number in the identity record, so after the loop it
            // holds the Id of the last template examined, not necessarily the chosen one.
            foreach (IdTemplateFieldModel field in item.IdTemplateFieldModelList.ToList())
            {
                if (field.IdentityFieldType == IdentityFieldTypes.Id)
                {
                    loadedIdRow2 = field.FieldValue.Replace(" ", "");
                    _IdentityDataModel.ID_Number = field.FieldValue;
                    loadedId = field.FieldValue;
                }

                // The nationality is read from the card currently held by the view model, not from
                // the template being examined. When it is non-null, the same value is written into
                // the identity record once per field.
                string _nationalityLabelValue = IdentityHelper.GetTemplatePropertyByIdCardModelField(
                    _PageViewModel.IdCardDataModel.IdTemplateFieldModelList.ToList(),
                    IdentityFieldTypes.Nationality);

                if (_nationalityLabelValue != null)
                {
                    _IdentityDataModel.Nationality = _nationalityLabelValue;
                }

                if (field.IdentityFieldType == IdentityFieldTypes.Nationality)
                {
                    loadedNationality = field.FieldValue.Replace(" ", "");
                }
            }

            string extractedNationality = RowPart(extractedIdRow2, 40, 3);

            // Only templates whose Id field is longer than ten characters once spaces are removed
            // take part. A match on the first nine row characters wins outright; otherwise the
            // template is kept only when characters 41-43 equal characters 9-11.
            if (loadedIdRow2.Length > 10)
            {
                // The candidate is built before it is tested. For example, a row starting
                // "X12345678" matches a template Id "X 1234 5678 9", which becomes "X123456789"
                // once spaces are removed. A template that fails both tests is reset to null and
                // the scan moves on.
                foundCard = new TemplateDetectionModel
                {
                    Id = loadedId.Replace("<", ""),
                    Nationality = loadedNationality,
                    Country = item.Country,
                    CardResult = item,
                    TemplateChecksum = loadedIdRow2
                };

                // compare with the extractedIdRow2
                if (foundCard.TemplateChecksum.Contains(extractedIdRow2.Substring(0, 9)))
                {
                    // gotcha 
                    break;
                }

                // Someone from this country
                if (RowPart(extractedIdRow2, 41, 3) == machineReadableType.Substring(0, 3))
                {
                    break;
                }
                else
                {
                    // wrong country
                    foundCard = null;
                }
            }
        }

        // The fallback pass stops at the first template whose Id is longer than ten characters,
        // whether or not it fits. It does not read loadedId from the fields, so a card found here
        // has an empty Id and takes its nationality from row characters 40 to 42.
        if (foundCard == null)
        {
            // something fought. Search for someone from the same country
            foreach (IdCardDataModel item in resultDataList)
            {
                // get the second row of the results.
                string loadedIdRow2 = "", loadedId = "";

                foreach (IdTemplateFieldModel field in item.IdTemplateFieldModelList.ToList())
                {
                    if (field.IdentityFieldType == IdentityFieldTypes.Id)
                    {
                        loadedIdRow2 = field.FieldValue.Replace(" ", "");
                        _IdentityDataModel.ID_Number = field.FieldValue;
                    }
                }

                string extractedNationality = RowPart(extractedIdRow2, 40, 3);

                if (loadedIdRow2.Length > 10)
                {
                    foundCard = new TemplateDetectionModel
                    {
                        Id = loadedId.Replace("<", ""),
                        Nationality = extractedNationality,
                        Country = item.Country,
                        CardResult = item,
                        TemplateChecksum = loadedIdRow2
                    };

                    // The first template whose CountryCode equals the page's country supplies the
                    // identity nationality, as that template's Country name.
                    IdCardDataModel? machineModel = resultDataList.Where(e => e.CountryCode == _countryCode).FirstOrDefault();
                    if (machineModel != null)
                    {
                        _IdentityDataModel.Nationality = machineModel.Country;
                    }

                    // compare with the extractedIdRow2
                    if (foundCard.TemplateChecksum.Contains(extractedIdRow2.Substring(0, 9)))
                    {
                        // gotcha 
                        break;
                    }

                    // When the first nine characters are not in the template Id, the identity ID
                    // number becomes those nine raw row characters.
                    _IdentityDataModel.ID_Number = extractedIdRow2.Substring(0, 9);

                    // Someone from this country
                    if (machineModel != null && RowPart(extractedIdRow2, 41, 3) == machineReadableType.Substring(0, 3))
                    {
                        foundCard = new TemplateDetectionModel
                        {
                            Id = loadedId.Replace("<", ""),
                            Nationality = extractedNationality,
                            Country = item.Country,
                            CardResult = item,
                            TemplateChecksum = loadedIdRow2
                        };
                        break;
                    }
                    else
                    {
                        // wrong country
                        foundCard = null;
                        break;
                    }
                }
            }
        }

        // Built even when nothing matched, with empty Id, Nationality and Country. DateOfBirth
        // uses "dd-MM-yyyy", so 5 March 1985 gives "05-03-1985" and an unset Dob gives
        // "01-01-0001".
        CardMatchModel? Model = new CardMatchModel
        {
            Template = extractedIdRow2, // Template checksum
            Id = foundCard?.Id.ToString() ?? "",
            Nationality = foundCard?.Nationality ?? "",
            Country = foundCard?.Country ?? "", 
            DateOfBirth = _IdentityDataModel.Dob.ToString("dd-MM-yyyy"),
            CityOfResidence = _IdentityDataModel.City,
            ExtractedId = extractedIdRow2,
            CardResult = foundCard?.CardResult ?? null
        };

        SaveCardMatch(Model);

        return foundCard;
    }

    /// <summary>
    /// Returns an empty string instead of throwing when the row is too short. A 43-character row
    /// read at start 41 for 3 characters needs 44, so the result is "".
    /// </summary>
    private static string RowPart(string row, int start, int length)
    {
        return row.Length >= start + length ? row.Substring(start, length) : "";
    }

    /// <summary>
    /// Updates the "GuestName" on the screen
    /// </summary>
    private void UpdateMemberNameAndOverview()
    {
        // With both name parts empty the name shows as a single space, and an unset Dob shows as
        // "01-01-0001".
        RegisterMemberCtrl.MemberFullName = _IdentityDataModel.FirstName + " " + _IdentityDataModel.Surname;
        MemberOverviewCtrl.ID_Number = _IdentityDataModel.ID_Number;
        MemberOverviewCtrl.DateOfBirth = _IdentityDataModel.Dob.ToString("dd-MM-yyyy");
        MemberOverviewCtrl.MemberName = _IdentityDataModel.FirstName + " " + _IdentityDataModel.Surname;
        MemberOverviewCtrl.Nationality = _IdentityDataModel.Nationality;
        MemberOverviewCtrl.City = _IdentityDataModel.City;
    }

    /// <summary>
    /// Rebuilds a machine-readable row laid out as ID (0-8), ID check digit (9), seven characters
    /// (10-16) with their digit (17), seven characters (18-24), and an overall digit. It recomputes
    /// every check digit and replaces lowercase 'o' with '0' in each segment; an uppercase 'O' is
    /// kept. It returns true only when the recomputed ID digit equals character 9 of the input.
    /// Before building the row it writes the cleaned ID into both the view model and the identity
    /// record.
    /// </summary>
    private bool GetString(string idRow2, out string d)
    {
        // save the old checksum
        string oldCheckSum = idRow2;

        // get the extracted id checksum
        string extractedIdCheckDigit = idRow2.Substring(9, 1);    

        try
        {
            // make new id checksum
            string newIdCheckDigit = IdCardHelper.GetCheckDigit(idRow2.Substring(0, 9).Replace("o", "0"), out bool isGoodSoFar);
            // make new dob checksum
            string newDOBCheckDigit = IdCardHelper.GetCheckDigit(idRow2.Substring(10, 7).Replace("o", "0"), out isGoodSoFar);
            // make new overall checksum
            string overallFinalCheckDigit =
                IdCardHelper.GetCheckDigit(
                    idRow2.Substring(0, 9) + idRow2.Substring(10, 7) + idRow2.Substring(18, 7), out isGoodSoFar);

            _PageViewModel.ID_Number = idRow2.Substring(0, 9).Replace("o", "0");
            _IdentityDataModel.ID_Number = idRow2.Substring(0, 9).Replace("o", "0");
            // change the row
            string correctedRow = "";
            correctedRow += idRow2.Substring(0, 9).Replace("o", "0");
            correctedRow += newIdCheckDigit;
            correctedRow += idRow2.Substring(10, 7).Replace("o", "0");
            correctedRow += newDOBCheckDigit;
            correctedRow += idRow2.Substring(18, 7).Replace("o", "0");
            correctedRow += overallFinalCheckDigit;

            // return the new checksum
            d = correctedRow;

            // Return valid if the id check digit is correct
            if (newIdCheckDigit != extractedIdCheckDigit)
            {
                return false;
            }
            return true;
        }
        catch
        {
            // if it breaks, return the old id.
            d = oldCheckSum.Replace("o", "0");
            // A row shorter than 25 characters makes Substring throw, and that lands here. The
            // caller then gets the input with 'o' replaced and false.
            return false;
        }
    }

    /// <summary>
    /// Asks the OCR detector for the card type. When nothing is found it hides the selector and
    /// returns false. Otherwise it adds the card to ResultDataList if no template shares its
    /// country code, and fills headers, image names and entry fields according to IdTypeCode:
    /// "P-Type" for passports, "ID-Type", or any other type. It then repairs the last row when its
    /// ID part fails validation, and recovers a missing Dob from row 1 through the OCR fixer.
    /// Finally it refills the entry fields and returns true.
    /// </summary>
    private async Task<bool> SetIdCardToPageByIdValue()
    {
        // avoid ghost OCR reads; don't overwrite controls when no card was detected
        _IdCardDataModel = await IdCardHelper.DetectIdCardFromOcr(
            _Log,
            _PageViewModel.ID_ImageDetailsList,
            _PageViewModel.ID_DetailsList,
            _PageViewModel.ResultDataList);
        
        // error - not detected
        if (_IdCardDataModel == null)
        {
            IdCardSelectorCtrl.Hide();
            return false;
        }

        // visualise in a templated way
        if (!_PageViewModel.ResultDataList.Any(a => a.CountryCode == _IdCardDataModel.CountryCode))
        {
            // add the type to the collection
            _PageViewModel.ResultDataList.Add(_IdCardDataModel);
        }

        MemberImage ctrl = GetMemberImageRowCtrl();

        // For passports the captured and cropped images go to the member image row, and the
        // passport layout and header names are selected.
        if (_IdCardDataModel.IdTypeCode == "P-Type")
        {
            // pass detection
            ctrl.CameraImage14 = _PageViewModel.PhotoCaptureImage;
            ctrl.CameraImageCroppedStream14 = _PageViewModel.IdCardCroppedImageStream;
            ctrl.CameraImageCroppedImageSource14 = _PageViewModel.IdCardCroppedImageSource;
       
            _PageViewModel.JsonExtractLayoutFileName = IdCardHelper.PASSPORTIMAGE;
            _PageViewModel.CameraImageName16 = IdCardHelper.PASSPORTHEADERIMAGE;
            _PageViewModel.CameraImageCroppedStreamName16 = IdCardHelper.PASSORTHEADERSTREAM;

            var resultData = _PageViewModel.ResultDataList.FirstOrDefault(e => e.IdTypeCode == "P-Type");
            if (resultData != null)
            {
                MemberOverviewCtrl.IDTitle = resultData.IdentityCardType;
            }

            if (_PageViewModel.ID_DetailsList.Count > 1)
            {
                // Row 1 is cut at fixed positions: 0-8 for the number, 9-12 for the type and 15-17
                // for the city. This branch has no try, so a row 1 shorter than 18 characters
                // throws out of the method.
                EntryIdNumber.Text = _PageViewModel.ID_DetailsList[1].Substring(0, 9).Replace(" ", "");
                EntryIdType.Text = _PageViewModel.ID_DetailsList[1].Substring(9, 4).Replace(" ", "");
                EntryCityOfResidence.Text = _PageViewModel.ID_DetailsList[1].Substring(15, 3).Replace(" ", "");
            }

            ButtonRegisterGuest.IsVisible = true;
            ImageButtonPhoto.IsVisible = true;
        }
        else
        {
            if (_IdCardDataModel.IdTypeCode == "ID-Type")
            {
                if (_PageViewModel.ID_DetailsList.Count > 2)
                {
                    // With three rows, positions 3, 2 and 1 from the end are indexes 0, 1 and 2.
                    EntryIdNumber.Text = GetIdDetailFromEnd(3);
                    EntryIdType.Text = GetIdDetailFromEnd(2);
                    EntryCityOfResidence.Text = GetIdDetailFromEnd(1); ;
                }
            }
            else
            {
                // visualise in a templated way
                if (!_PageViewModel.ResultDataList.Any(a => a.CountryCode == _IdCardDataModel.CountryCode))
                {
                    // add the type to the collection
                    _PageViewModel.ResultDataList.Add(_IdCardDataModel);
                }
            }

            // shortcircuite it
            var resultData = _PageViewModel.ResultDataList.FirstOrDefault(e => e.CountryCode == _IdCardDataModel.CountryCode);
            if (resultData != null)
            {
                // ToUpperInvariant binds to the literal only, so a card type "Identity Card" shows
                // as "Identity Card DATA".
                LabelPassportData.Text = resultData.IdentityCardType + " Data".ToUpperInvariant();
                MemberOverviewCtrl.IDTitle = resultData.IdentityCardType;
            }

            _PageViewModel.CameraImageName14 = IdCardHelper.ANEWIDIMAGE;
            _PageViewModel.CameraImageCroppedStreamName14 = IdCardHelper.ANEWIDSTREAM;
        }

        // Looks up the template for the detected country, which the step above adds when it is
        // missing, and shows its card type and country.
        var countryCardResult = _PageViewModel.ResultDataList.FirstOrDefault(e => e.CountryCode == _IdCardDataModel.CountryCode);
        if (countryCardResult != null)
        {
            MemberOverviewCtrl.Passport = countryCardResult.IdentityCardType;
            MemberOverviewCtrl.PassportCountry = countryCardResult.Country;
        }

        // The ID number is checked in the last entry, and the repair reads and writes that same
        // entry.
        if (_PageViewModel.ID_DetailsList.Count >= 2)
        {
            // validate important fields
            if (!IdCardHelper.IsValidId(_PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(0, 9)))
            {
                var fixerservice = new OCRFixers(_Log);
                _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1] = fixerservice.OCRFixIDRow2(_PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1], _countryCode, out bool fixmade1);
            }
        }

        if (_PageViewModel.ID_DetailsList.Count >= 2)
        {
            // DateTime.MinValue means the date parse in LoadIdCards failed. Row 1 is then rerun
            // through the fixer, and when it changes, row characters 13 to 18 are formatted and
            // sent for AI date extraction. The date is marked valid before the extraction result
            // is known.
            if (_IdentityDataModel.Dob == DateTime.MinValue)
            {
                // strip the idrow2
                var fixerservice = new OCRFixers(_Log);
                string idRow2 = fixerservice.OCRFixIDRow2(_PageViewModel.ID_DetailsList[1], _countryCode, out bool fixmade);
                if (fixmade)
                {
                    _PageViewModel.ID_DetailsList[1] = idRow2;
                    MemberOverviewCtrl.DateBirthIsValid = true;
                    DateParseResponse JsonDateResult = await IdCardHelper.UseAIToExtractDate(_countryCode, IdCardHelper.IdFieldFormat(idRow2.Substring(13, 6)));
                    if (JsonDateResult.Data != "error" && JsonDateResult.Data != "{}")
                    {
                        _IdentityDataModel.Dob = IdCardHelper.ParseCountryDate(JsonDateResult.Data, _countryCode);
                        _IdentityDataModel.Dob = _IdentityDataModel.Dob;
                    }
                    UpdateMemberNameAndOverview();
                }
            }
        }

        // The type field is exactly "P" only when the characters read earlier reduce to "P".
        // Re-reading the last row inside the try turns a short row into a log entry and a user
        // alert instead of an exception.
        if (EntryIdType.Text == "P")
        {
            if (_PageViewModel.ID_DetailsList.Count > 0)
            {
                try
                {
                    EntryIdNumber.Text = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(0, 9).Replace(" ", "");
                    EntryIdType.Text = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(9, 4).Replace(" ", "");
                    EntryCityOfResidence.Text = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(15, 3).Replace(" ", "");
                }
                catch (Exception ex)
                {
                    // Show error to user and log error
                    _Log.LogError($"Error parsing passport data: {ex.Message}");
                    AlertMessageCtrl.Show("Passport data is incomplete. Please ensure the passport is fully visible and try again.");
                }
            }
        }
        else
        {
            // With more than two rows this replaces the ID-Type values set earlier, using a
            // different order: the number from the last row, the type from third-from-last and the
            // city from second-from-last.
            if (_IdCardDataModel.IdTypeCode == "ID-Type")
            {
                // add TD1 info to the overview and store it in the viewmodel
                if (_PageViewModel.ID_DetailsList.Count > 2)
                {
                    if(_PageViewModel.ID_DetailsList.Count > 1) 
                        EntryIdNumber.Text = GetIdDetailFromEnd(1);

                    EntryIdType.Text = GetIdDetailFromEnd(3);
                    EntryCityOfResidence.Text = GetIdDetailFromEnd(2); ;
                }
            }
            else
            {
                // add detected data to the tabular layout
                EntryIdNumber.Text = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(0, 9).Replace(" ", "");
                EntryIdType.Text = _IdCardDataModel.IdentityCardType;
                EntryCityOfResidence.Text = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Substring(15, 3).Replace(" ", ""); ;
            }
        }

        return true;
    }

    /// <summary>
    /// Position 1 is the last entry, so with three entries position 3 is index 0. It returns "" for
    /// an empty list; a position larger than the count throws from ElementAt.
    /// </summary>
    private string GetIdDetailFromEnd(int positionFromEnd)
    {
        if (_PageViewModel.ID_DetailsList.Count > 0)
        {
            return _PageViewModel.ID_DetailsList.ElementAt(_PageViewModel.ID_DetailsList.Count - positionFromEnd).Replace(" ", "");
        }

        return "";
    }

    /// <summary>
    /// Perform a rapid Qwerty Search Feature for the member name
    /// </summary>
    public async Task PerformQwertySearchFeature(string val)
    {
        // Each call cancels the previous wait. Typing quickly therefore runs only one search, 800
        // ms after the last call, and the cancelled waits end in the TaskCanceledException caught
        // below.
        _CtsQwerty?.Cancel();

        _CtsQwerty = new CancellationTokenSource();
        var token = _CtsQwerty.Token;

        try
        {
            await Task.Delay(800, token);

            // The search uses EntryGuestName.Text as it stands when the delay ends; the val
            // argument is not read.
            string ctrlName = await GetAllMembersMatchingName(EntryGuestName.Text);
            if (ctrlName == null)
            {
                ctrlName = "No results";
            }

            if (_PageViewModel.ID_DetailsList.Count == 0)
            {
                _PageViewModel.ID_DetailsList.Add(ctrlName);
            }
            else
            {
                // List.Remove deletes the first element equal to the trimmed last entry. It
                // removes nothing when trimming changed that value, and can remove an earlier
                // entry when values repeat.
                _PageViewModel.ID_DetailsList.Remove(_PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1].Trim());
                _PageViewModel.ID_DetailsList.Add(ctrlName);
            }
        }
        catch (TaskCanceledException)
        {
            // searches are cancelled while typing
        }
    }

    /// <summary>
    /// Handles one captured photo. It runs image processing into the OCR lists, stops with an error
    /// message on failure, and switches the validation view on non-desktop devices. It sets the
    /// card type through SetIdCardToPageByIdValue, updates the processing state, and repairs the
    /// row's check digits. It then searches for members by name and by ID, appending results to
    /// ID_DetailsList, and finally shows the register button.
    /// </summary>
    public async Task ProcessCapturedImage(string path)
    {
        if (_eImageProcessingState == eImageProcessingState.PhotoCompleteFlag)
        {
            // dismiss if already complete
            return;
        }

        int imageDetectionSteps;

        // Check if it's member 1 without a captured image
        if (GetCurrentMemberImage().MemberId == 1 && GetCurrentMemberImage().CapturedImageSource == null)
        {
            _PageViewModel.PhotoCapturedImageSource = "welbeno.png";
        }

        TrainingRegister.Controls.MemberImage memberImage = GetMemberImageRowCtrl();
        memberImage.IsVisible = true;

        imageDetectionSteps = await IdCardHelper.PerformImageProcessing(_Log, path, _PageViewModel.ID_DetailsList, _PageViewModel.ID_ImageDetailsList);

        // Zero means success. Any other result puts the PhotoError crash text on the image source,
        // and result 3 shows RetryAgainFlag as the caption instead.
        if (imageDetectionSteps != 0)
        {
            // an error ocurred or the image is rejected
            string cameraError = eImageProcessingState.PhotoError + "CrashDetectedInTheCamerSystem";
            _PageViewModel.PhotoCaptureImageSource = cameraError;
            if (imageDetectionSteps == 3)
            {
                cameraError = eImageProcessingState.RetryAgainFlag.ToString();
            }

            _PageViewModel.PhotoCaptureText = cameraError;
            try
            {
                // The task is discarded without being awaited, so this catch sees only exceptions
                // thrown before its first await.
                _ = SwitchValidationModeToCamera();
            }
            catch
            {
            }

            if (_PageViewModel.NRICDetailsData != null)
            {
                _PageViewModel.NRICDetailsData.Content.Text = cameraError;
            }

            return;
        }

        // do not switch mode for id card reads
        if (DocumentScanner.IsDesktop == false)
        {
            // Only while still in PhotoCapture does the view switch, to the camera for the non-Jav
            // camera type or to the image view otherwise.
            if (_eImageProcessingState == eImageProcessingState.PhotoCapture)
            {
                if (_PageViewModel.CameraTypeIsNonJav)
                {
                    await SwitchValidationModeToCamera();
                }
                else
                {
                    await SwitchValidationModeToImage();
                }
            }

            UpdateMemberNameAndOverview();
        }

        // set the type of identity document
        bool validationResult = await SetIdCardToPageByIdValue();

        // image processing states
        if (memberImage.MemberId == 1 && validationResult)
        {
            if (_PageViewModel.CameraTypeIsNonJav && DocumentScanner.IsDesktop == false)
            {
                // simulate out detection state, to allow the user to take another picture
                _eImageProcessingState = eImageProcessingState.PhotoLoaded;
            }
        }
        else
        {
            _eImageProcessingState = eImageProcessingState.PhotoCapture;
        }

        // thrid and final item is the IdRow2
        if (_PageViewModel.ID_DetailsList.Count > 2)
        {
            // final item is the idRow2
            _PageViewModel.ID_DetailsList.RemoveAt(2);

            // find the idRow2 from the _PageViewModel.ID_DetailsList
            string idRow2 = _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1];

            // validate the id row 2 checksum
            if (GetString(idRow2, out string ID_Row2Fixed))
            {
                if (ID_Row2Fixed != null)
                {
                    // count the number of 'o' chaacters in the string.
                    var countLeadingZeros = idRow2.Count(f => f == 'o');

                    if (countLeadingZeros > 1)
                    {
                        _PageViewModel.ID_DetailsList[_PageViewModel.ID_DetailsList.Count - 1] = ID_Row2Fixed;

                        AlertMessageCtrl.Show("Checksums adjusted");
                    }
                }
            }
        }

        // Find the member using the extracted ID document
        try
        {
            string ctrlName = await GetAllMembersMatchingName(EntryGuestName.Text);
            if (ctrlName == null)
            {
                ctrlName = "No results";
            }

            // Remove the old element if it exists.
            if (_PageViewModel.ID_DetailsList.Count == 3)
            {
                _PageViewModel.ID_DetailsList.Remove(_PageViewModel.ID_DetailsList[2].Trim());
            }

            // make sure the field is the correct length if it exists.
            string idField;
            // With two or more entries, row 1 is reformatted and stored back, then used as the ID
            // search key, which replaces the name result. Without a login, row 1 is overwritten
            // with "No results". With a result, the result and the formatted row are both
            // appended.
            if (_PageViewModel.ID_DetailsList.Count > 1)
            {
                // store the unmodified version if the feature works.
                idField = _PageViewModel.ID_DetailsList[1];

                // close gaps
                idField = IdCardHelper.IdFieldFormat(idField);

                _PageViewModel.ID_DetailsList[1] = idField;

                ctrlName = await GetMembersMatchingName(_PageViewModel.ID_DetailsList?[1]);

                if (!UserSessionHelper.IsLoggedOn)
                {
                    AlertMessageCtrl.Show("Login please to search for matching members...");

                    _PageViewModel.ID_DetailsList[1] = "No results";
                }
                else
                {
                    if (ctrlName == null)
                    {
                        ctrlName = "No results";

                        // get rid of existing value and add in new value
                        if (_PageViewModel.ID_DetailsList.Count == 2)
                        {
                            // Removing row 1 and inserting the formatted value at index 1 leaves
                            // it in the same place and drops the "No results" text.
                            _PageViewModel.ID_DetailsList.Remove(_PageViewModel.ID_DetailsList[1].Trim());
                            // normalise the id data for pascal case
                            _PageViewModel.ID_DetailsList.Insert(1, idField);
                        }
                        else if (_PageViewModel.ID_DetailsList.Count == 1)
                        {
                            _PageViewModel.ID_DetailsList.Insert(1, idField);
                        }
                    }
                    else
                    {
                        _PageViewModel.ID_DetailsList.Add(ctrlName);
                        _PageViewModel.ID_DetailsList.Add(idField);
                    }
                }
            }
            else
            {
                // in a Pascal format if the feature is not work.
                idField = IdCardHelper.IdFieldFormat(_PageViewModel.ID_DetailsList[0]);

                await SetIdCardToPageByIdValue(); ;
                _PageViewModel.ID_DetailsList.Add(ctrlName);
                _PageViewModel.ID_DetailsList.Add(idField);
            }
        }
        catch (Exception ex)
        {
            // Any failure in the lookup puts the PhotoError database text on the image source and
            // the NRIC details. The exception message goes only to debug output.
            string eCrash = eImageProcessingState.PhotoError + "DatabaseFailure";
            Debug.WriteLine(ex.Message);
            _PageViewModel.PhotoCaptureImageSource = eCrash;

            if (_PageViewModel.NRICDetailsData != null)
            {
                _PageViewModel.NRICDetailsData.Content.Text = eCrash;
            }
        }

        // Reached after every path except the early returns for a completed state or a failed
        // image processing step.
        ButtonRegisterGuest.IsVisible = true;
    }
}
