/*
 * Parses a passport-style machine-readable zone held in the page's view model and copies its
 * fields back into that view model. The text is cleaned, trimmed to start at the first "P", and
 * then only a 44-character result is parsed for names, nationality, passport number, birth date,
 * gender and expiry. The method returns true only when the number and gender are found and the
 * expiry date is not yet past.
 */
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.PdfViewer;
using System.Text.RegularExpressions;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    // MARK: - Functions
    async Task<bool> ProcessMRZ()
    {
        _PageViewModel.ID_DetailsList.Clear();

        var mrzCode = _PageViewModel.MRZ;


        // Opschonen
        Regex regex = new Regex(@"[ ?&^$#@!()+-,:=;%/\\\£{}|>.""]+");
        // Strips spaces and the listed punctuation but keeps '<', because the name and field
        // splits below rely on those fillers.
        var cleanMRZ = regex.Replace(mrzCode, "");

        // Zoek begin code. Verwijder alles wat ervoor staat
        int startThere = cleanMRZ.IndexOf("P");
        // Without a "P" the whole cleaned string is kept, so the length check decides alone.
        if (startThere >= 0)
        {
            cleanMRZ = cleanMRZ.Substring(startThere);
        }

        int IDInMRZ = 0;
        // Only 44 characters are parsed; 30 and any other length fall through to false.
        switch (cleanMRZ.Length)
        {
            case 30:
                break;

            case 44:
                {
                    IDInMRZ++;
                    var documentCode = cleanMRZ.Substring(0, 1);
                    // Three characters from index 2, trailing fillers trimmed, are passed to every
                    // field helper below.
                    var countryCode = cleanMRZ.Substring(2, 3).TrimEnd('<');

                    // Zoek 2 << Split in namen
                    var foundAt = cleanMRZ.Substring(5).IndexOf("<<");
                    // Without a double filler the surname cannot be separated from the given
                    // names.
                    if (foundAt < 0)
                    {
                        return false;
                    }
                    // Example: if the text from index 5 is "AB<CD<<EF<GH", the surname pieces are
                    // "AB" and "CD" and only "AB" is kept.
                    var surnameInMRZ = new List<string>(cleanMRZ.Substring(5, foundAt).Split('<'));//surnameInMRZ
                    surnameInMRZ.RemoveAll(x => x == "");
                    // This substring starts at the "<<" itself, so the leading empty pieces are
                    // removed next.
                    var givenNamesInMRZ = new List<string>(cleanMRZ.Substring(foundAt + 5).Split('<'));
                    givenNamesInMRZ.RemoveAll(x => x == "");

                    IDInMRZ++;
                    _PageViewModel.Surname = surnameInMRZ.FirstOrDefault() ?? string.Empty;

                    _PageViewModel.FirstName = string.Empty;
                    foreach (var name in givenNamesInMRZ)
                    {
                        _PageViewModel.FirstName += name + " ";
                    }
                    _PageViewModel.FirstName = _PageViewModel.FirstName.TrimEnd(' ');

                    int wordIndex = 0;
                    foreach (var word in _PageViewModel.ID_DetailsList)
                    {
                        if (wordIndex == 1)
                        {
                            _PageViewModel.Nationality = word;
                        }
                        wordIndex++;
                    }

                    if (ConfidenceFactorItalianPassport(out int correction))
                    {
                        IDInMRZ += correction;
                    }

                    // Each helper gates the next step: without a passport number or gender the
                    // method reaches the final false.
                    if (GetPasportNumber(cleanMRZ, countryCode, out string? pasportNumber))
                    {
                        _PageViewModel.IdNumber = pasportNumber;
                        _PageViewModel.DateOfBirth = await GetDateOfBirth(cleanMRZ, countryCode);
                        if (GetGender(cleanMRZ, countryCode, out string? gender))
                        {
                            _PageViewModel.Gender = gender;
                            var validDate = await GetPasportValidDate(cleanMRZ, countryCode);
                            _PageViewModel.ValidUntil = validDate.ToDateString();
                            // An expired date returns false, although the fields above have
                            // already been written.
                            if (validDate.dt < DateTime.Now)
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                    break;
                }

            default:
                break;
        }
        return false;
    }
}
