/*
 * Classifies a photographed identity document from the recognized text lines in the view model,
 * then combines the result with a scanned or typed KNSA shooter barcode to fill in guest details,
 * membership expiry, nationality and flag. CameraViewClick saves the photo and stores its path,
 * which ProcessIdentityDocumentImage later reads together with ID_ImageDetailsList and, for
 * passports and cards, a sidecar .json file whose parts are separated by '|'. ProcessKnsaqr runs
 * that document step first for Ordinary shooters, then splits the barcode into comma fields,
 * checks membership and picks the nation. The keyboard handlers and
 * ShowCheckidentificationdocument feed into ProcessKnsaqr or the view model's sales-counter calls.
 * Page fields such as IdNumber, DateOfBirth, ShooterScanAllowed and KnsaDailySales carry state
 * between these steps.
 */
using Camera.MAUI;
using Camera.MAUI.ZXing;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Maui.Graphics.Text;
using Syncfusion.Maui.PdfViewer;

namespace PrinoVex.Views
{
    public partial class EnrollMatchShooterPage : ContentPage
    {
        /// <summary>
        /// Signature for a notification that takes no arguments and returns nothing.
        /// </summary>
        public delegate void MatchShooterAdded();

        /// <summary>
        /// Returns false only in the passport branch, when no sidecar json file exists or the
        /// receipt check digit fails; every other path, including under-age rejections and expired
        /// documents, returns true with the outcome left in ScanStatus. Parse and index failures
        /// are not caught and surface as exceptions from the returned task.
        /// </summary>
        private async Task<bool> ProcessIdentityDocumentImage()
        {
            // CameraViewClick sets this path after saving the snapshot, so a photo has to be taken
            // before this runs.
            string imFilePath = _PageViewModel.IdPhotoFilePath;     // A jpg image
            _PageViewModel.IdCardImage = ImageSource.FromFile(imFilePath);

            // The count uses substring matching, but the first two guards use List.Contains, which
            // needs a whole element equal to the phrase. Guards run top to bottom, so with one
            // line such as "front of identity document" the first two guards fail and the
            // passport-image checks run next. A count of 0 or 2 or more goes straight to default,
            // even when a passport line is present.
            switch (_PageViewModel.ID_ImageDetailsList.Count(line => line.Contains("identity document") || line.Contains("identiteitsdocument")))
            {
                // Both guards share one block; one of them holds only when an element is exactly
                // one of the two phrases.
                case 1 when _PageViewModel.ID_ImageDetailsList.Contains("identity document"):           // Taiwan residential ID card
                case 1 when _PageViewModel.ID_ImageDetailsList.Contains("identiteitsdocument"): 
                    {
                        _PageViewModel.IdTypeString = Lang.TranslationManager.Translate("identity card (Taiwan, TW)");
                        List<string> sl = _PageViewModel.ID_ImageDetailsList;

                        // The ID number is the element two places after the first line holding the
                        // phrase, e.g. phrase at index 3 gives the number at index 5.
                        _PageViewModel.IdNumber = sl[sl.FindIndex(n => n.Contains("identity document")) + 2];

                        int iDate = _PageViewModel.ID_ImageDetailsList.FindIndex(n => n.Contains("date of birth"));
                        // Dots are removed before parsing, so "2001.03.15" becomes "20010315" and
                        // parses as yyyyMMdd.
                        if (iDate >= 0) _PageViewModel.Date = DateTime.ParseExact(sl[iDate + 1].Replace(".", ""), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        else 
                        {   // ID card issued in 1992 has something odd in the machine readable zone -> date of birth weirdly positioned.
                            // Without a birth-date label, the issue date two lines after "issued"
                            // is parsed as day.month.year with one or two digit day and month.
                            // Only when its year is 1992 is the birth date read two lines after
                            // the line holding the label below; any other year throws.
                            string dateS = sl[sl.FindIndex(n => n.Contains("issued")) + 2];
                            DateTime sDate = DateTime.ParseExact(dateS, "d'.'M'.'yyyy", CultureInfo.InvariantCulture);
                            if (sDate.Year == 1992) 
                            {
                                string sBirthDate = sl[sl.FindIndex(n => n.Contains("身分證字號")) + 2];
                                _PageViewModel.Date = DateTime.ParseExact(sBirthDate.Replace(".", ""), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                            }
                            else throw new Exception("No date of birth?????");
                        }

                        // Only an element equal to that exact name sets the fixed guest name and
                        // switches the grids; otherwise GuestName is left as it was.
                        if (_PageViewModel.ID_ImageDetailsList.Contains("JOHN DOE"))
                        {
                            _PageViewModel.GuestName = "John Doe";
                            _PageViewModel.GridGetGuestDetailsIsVisible = false;
                            _PageViewModel.GridKnsaNumberReaderIsVisible = true;
                            _PageViewModel.GridIdPhotoIsVisible = true;
                        }
                    break;
                    }
                // Reached only when the exact-phrase guards above fail; each guard passes the
                // image path and a pair of phrases to CheckPassportImageOk, and either one passing
                // enters this block.
                case 1 when IDCheckHelper.CheckPassportImageOk(imFilePath, "notification", "uitreikingsinstantie"):
                case 1 when IDCheckHelper.CheckPassportImageOk(imFilePath, "the proposed address will meet", "van het voorgestelde adres voldoet"):
                {
                    bool correctID;
                    string line1, FullName, IdTypeCode, IdNumber, CountryOfBirth;
                    DateTime IdExpiryDate, DateOfBirth;

                    // The json name is built from the bare file name, so File.Exists resolves it
                    // against the process's current directory, not the photo's folder. For
                    // "X_NJ_7.jpg" the first try is "X_NJ_7.json", the second "X_NI_7.json",
                    // because every "NJ" is replaced.
                    string imFileName = Path.GetFileName(imFilePath);                              // A jpg image
                    string jsonFile = Path.GetFileNameWithoutExtension(imFileName) + ".json";      // A json file containing ID image details
                    string jsonFile2 = jsonFile.Replace("NJ", "NI");
                    if (false == File.Exists(jsonFile))
                    {
                        jsonFile = jsonFile2;
                        if (false == File.Exists(jsonFile)) 
                        {
                            // Missing files only produce a trace line here; the existence check
                            // below then fails and the placeholder values at the end of this block
                            // are used.
                            Trace.WriteLine(Lang.TranslationManager.Translate(ErrorText(imFileName, new Exception(Lang.TranslationManager.Translate("of identity card/residence certificate could not be processed"))))); 
                        }
                    }   

                    string[] sa;
                    if (File.Exists(jsonFile))
                    {
                        // Exactly two '|' parts is read as an identity card; any other count goes
                        // to the residence-certificate layout, which also reads the second part,
                        // so the content needs at least two parts.
                        string[] sl = (await File.ReadAllTextAsync(jsonFile)).Split('|');
                        if (sl.Length == 2)       // identity card image
                        {
                            // Verify identity card image 
                            sa = sl[0].Split(',');
                            // sa stays in use after both layouts: the code after them reads sa[3]
                            // and sa[4] as country and city of residence, so the first part needs
                            // at least five comma fields in either layout.
                            FullName = sa[0].Trim();
                            IdTypeCode = sa[1].Trim();
                            IdNumber = sa[2].Trim();

                            line1 = sl[1];
                            // A second part longer than 30 characters is parsed as a
                            // machine-readable line; shorter ones take the fixed positions of the
                            // other branch.
                            if (line1.Length > 30)
                            {
                                // Country of birth is the three characters at positions 2 to 4.
                                CountryOfBirth = line1.Substring(2, 3);
                                string s = DateTime.Now.ToString("yy");
                                // The birth date is located by the first occurrence of the current
                                // year's last two digits: if they first appear at index 40, i
                                // becomes 42 and the birth date is read from 42 to 47. If they are
                                // absent, IndexOf gives -1 and i becomes 1.
                                int i = line1.IndexOf(s) + 2;
                                DateOfBirth = ConvertingIdCardDate(line1.Substring(i, 6));
                                i += 7;
                                // i moves 7 past the birth-date start to the check digit, e.g. 42
                                // to 49, and that character must equal the digit CheckIDNumber
                                // computes for this position.
                                correctID = line1.Substring(i, 1) == IDCheckHelper.CheckIDNumber(line1, i);

                                i += 8; // Now i=idExpiryDate
                                // With i at 49 this reads the expiry from 57 to 62.
                                IdExpiryDate = ConvertingIdCardDate(line1.Substring(i, 6));

                                // Combined Check Digit
                                i = 10;        // Combined Check Digit positioned 10, i.e. start of 2nd line in MRZ
                                // The &= keeps any earlier failed check false.
                                correctID &= line1.Substring(i, 1) == IDCheckHelper.CheckMRZ(line1, i);
                                if (false == correctID) Trace.WriteLine(Lang.TranslationManager.Translate("MRZ number on 1st line does not check"));

                                // Check identity card number
                                string s1 = sl[0].Split(',')[2].Trim();
                                // The ID number taken from the first part must appear somewhere in
                                // the line; IndexOf returns -1 when it does not.
                                int i1 = line1.IndexOf(s1);
                                correctID &= i1 >= 0;
                                if (false == correctID) Trace.WriteLine(Lang.TranslationManager.Translate("Cannot find identity card number in MRZ"));
                            }
                            else                    // REPUBLIC OF CHINA (TAIWAN)
                            {                        
                                // This layout starts with a seven-character birth date, which
                                // ConvertingIdCardDate handles.
                                DateOfBirth = ConvertingIdCardDate(line1.Substring(0, 7));
                                correctID = FullName == line1.Substring(51, 6).TrimEnd(); 

                                // Country of birth is fixed for this layout instead of read from
                                // the line.
                                CountryOfBirth = "TWN";
                                string s = DateTime.Now.ToString("yy");
                                int i = line1.IndexOf(s) + 2;
                                correctID = line1.Substring(i, 1) == IDCheckHelper.CheckIDNumber(line1, i);
                                string s1 = line1.Substring(i-7, 15);
                                IdNumber = IdNumber.Substring(0, 10);
                                correctID = s1 == IdNumber;
                                
                                i += 8; // Now i=idExpiryDate
                                // As in the longer layout, the expiry sits 8 characters after the
                                // check digit.
                                IdExpiryDate = ConvertingIdCardDate(line1.Substring(i, 6));

                                // Combined Check Digit
                                i = 10;        // Combined Check Digit positioned 10, i.e. start of 2nd line in MRZ
                                correctID &= line1.Substring(i, 1) == IDCheckHelper.CheckMRZ(line1, i);
                                if (false == correctID) Trace.WriteLine(Lang.TranslationManager.Translate("MRZ number on 1st line does not check"));
                            }

                            // A birth date in the future is moved back 100 years, so a two-digit
                            // year that converted into the coming century lands in the previous
                            // one.
                            if (DateOfBirth > DateTime.Now) DateOfBirth = new DateTime(DateOfBirth.Year - 100, DateOfBirth.Month, DateOfBirth.Day);
                            // The expiry is raised to the 26th birthday whenever it is earlier, so
                            // a card is never treated as expiring before the holder turns 26.
                            if (IdExpiryDate < new DateTime(DateOfBirth.Year + 26, DateOfBirth.Month, DateOfBirth.Day)) 
                                IdExpiryDate = new DateTime(DateOfBirth.Year + 26, DateOfBirth.Month, DateOfBirth.Day);
                            if (false == correctID) Trace.WriteLine(Lang.TranslationManager.Translate("Combined check digit on identity card does not agree"));
                        }
                        else               // Probably residence certificate 
                        {
                            // Residence layout: first-part fields are ID number, birth date,
                            // expiry, residence-until date, surname and given names.
                            // DateTime.Parse uses the current culture.
                            sa = sl[0].Split(',');
                            IdNumber = IDCheckHelper.FormatResidenceCertificateId(sa[0].Trim()); 
                            DateOfBirth = DateTime.Parse(sa[1].Trim());
                            IdExpiryDate = DateTime.Parse(sa[2].Trim());
                            PeriodOfResidenceUntil = DateTime.Parse(sa[3].Trim());
                            SurName = sa[4].Trim();
                            FirstMiddleName = sa[5].Trim();
                            IdTypeCode = "ZZZ";

                            line1 = sl[1];
                            // The last seven characters of the second part are dropped before
                            // splitting on ','.
                            string[] sa0 = line1[..(line1.Length - 7)].Split(',');  // Original value
                            CountryOfBirth = "TWN";
                            // int.Parse throws on a non-numeric address field, while the two
                            // Enum.TryParse calls leave Sex and Residence unchanged when the text
                            // is not a member name.
                            Address = int.Parse(sa0[0]);
                            if (Enum.TryParse(sa0[1], out Gender g)) Sex = g;
                            if (Enum.TryParse(sa0[2], out Residence r)) Residence = r;
                            
                            // An empty override keeps the value from the first part; a filled one
                            // must be yyyyMMdd.
                            DateOfBirth = sa0[3] == "" ? DateOfBirth : DateTime.ParseExact(sa0[3], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                            SurName = sa0[4] == "" ? SurName : sa0[4];
                            FirstMiddleName = sa0[5] == "" ? FirstMiddleName : sa0[5];
                            // The full name keeps a trailing comma, e.g. "A,B,".
                            FullName = SurName + ',' + FirstMiddleName + ',';
                            IdExpiryDate = sa0[6] == "" ? IdExpiryDate : DateTime.ParseExact(sa0[6].Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        }

                        #region Calculating age of visiting shooter ...
                        // The age rules apply only to Ordinary shooters; other status types skip
                        // straight to publishing the details.
                        if (_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary)
                        {
                            TimeSpan dt = DateTime.Now - DateOfBirth;
                            // Integer division by 365 ignores leap days: 6569 days gives (6569 +
                            // 1) / 365 = 18, so the holder counts as adult.
                            int years = (dt.Days + 1) / 365;
                            Trace.WriteLine($"age={years}");
                            if (years < 18)
                            {
                                // A minor is accepted when born in the current year, when the
                                // country of birth names a Region member, or when the birth year
                                // equals a Region's numeric value.
                                bool isEntitled = (DateTime.Now.Year == DateOfBirth.Year || EntitledToVisit(CountryOfBirth, DateOfBirth.Year));
                                
                                string scanStatus = String.Format("{0} {1} {2}. ", Lang.TranslationManager.Translate("Personal document of"), FullName, Lang.TranslationManager.Translate("scanned in"));
                                if (isEntitled) scanStatus += Lang.TranslationManager.Translate("and processed successfully!");
                                else scanStatus += Lang.TranslationManager.Translate("but not accepted.");
                                _PageViewModel.ScanStatus = scanStatus;
                                // A rejection still returns true; the caller reads the outcome
                                // from ScanStatus.
                                if (isEntitled == false) return true;

                                // PhotoiIdentityCheck is static and shared by every page instance;
                                // when it holds IdExpiresBeforeDateOfBirth the expiry is replaced
                                // by the tenth birthday before the expiry test.
                                if (PhotoiIdentityCheck == IDCheckHelper.PhotoIdCheck.IdExpiresBeforeDateOfBirth) IdExpiryDate = DateOfBirth.AddYears(10);
                                if (IdExpiryDate < DateTime.Now) 
                                {
                                    _PageViewModel.ScanStatus += $"{Lang.TranslationManager.Translate("Passport expired on")} {IdExpiryDate}!";
                                    return true;
                                }
                            }
                        }
                        #endregion

                        // The details are published to the view model only when the age checks
                        // above did not return early.
                        _PageViewModel.GuestName = FullName;
                        _PageViewModel.CountryOfResidence = sa[3].Trim();
                        _PageViewModel.CityOfResidence = sa[4].Trim();
                        _PageViewModel.NationalityCode = IdTypeCode;
                        _PageViewModel.IdPhotoImage = ImageSource.FromFile(imFilePath);
                        _PageViewModel.GridGetGuestDetailsIsVisible = true;
                        _PageViewModel.GridKnsaNumberReaderIsVisible = true;
                        _PageViewModel.GridIdPhotoIsVisible = true;
                    }
                    else
                    {
                        // Without a sidecar file, fixed placeholder values are shown and the photo
                        // grid stays hidden.
                        _PageViewModel.IdNumber = "A000000000000000";
                        _PageViewModel.IdTypeString = Lang.TranslationManager.Translate("OVERSEAS CHINESE ID CARD");
                        _PageViewModel.Date = DateTime.ParseExact("19900425", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        _PageViewModel.GuestName = "Jane Roe";
                        _PageViewModel.GridGetGuestDetailsIsVisible = true;
                        _PageViewModel.GridKnsaNumberReaderIsVisible = true;
                        _PageViewModel.GridIdPhotoIsVisible = false;
                    }
                    break;
                }
                // Reached only when exactly one identity-document line exists and an element
                // equals this phrase.
                case 1 when _PageViewModel.ID_ImageDetailsList.Contains("a close up of a passport"):
                {
                    _PageViewModel.IdTypeString = Lang.TranslationManager.Translate("International passport");

                    string imFileName = Path.GetFileName(imFilePath);                         // A jpg image
                    string jsonFile1 = Path.GetFileNameWithoutExtension(imFileName) + ".json";// A json file containing passport details
                    // The fallback name swaps one specific suffix for another, so a file name
                    // without that suffix yields the same name twice.
                    string jsonFilePassport = jsonFile1.Replace("_PP_EN_C_NJ", "_PP_MR_XX_NI");
                    Trace.WriteLine(jsonFile1);
                    Trace.WriteLine(jsonFilePassport);

                    if (false == File.Exists(jsonFile1))
                    {
                        jsonFile1 = jsonFilePassport;
                        if (false == File.Exists(jsonFile1)) 
                        {
                            Trace.WriteLine(Lang.TranslationManager.Translate(ErrorText(jsonFile1, new Exception(Lang.TranslationManager.Translate("of international passport could not be processed")))));
                            // Neither json name exists, so the existence check below always passes
                            // after this point.
                            return false;
                        }
                    }

                    if (File.Exists(jsonFile1))
                    {
                        string[] sl = (await File.ReadAllTextAsync(jsonFile1)).Split('|');
                        // sl0 holds the first part's comma fields and sl1 the second part's; the
                        // indexing below needs at least 10 fields in sl0 and 5 in sl1.
                        string[] sl0 = sl[0].Split(',');
                        // The second part is split into its comma-separated fields.
                        string[] sl1 = sl[1].Split(',');

                        // When sl0[1] is longer than 29 characters, its character at index 29 is
                        // tested for a gender letter in either case.
                        if (sl0[1].Length > 29)                        
                        {
                            if (sl0[1].Substring(29, 1) != "M" && sl0[1].Substring(29, 1) != "m"
                                && sl0[1].Substring(29, 1) != "F" && sl0[1].Substring(29, 1) != "f")
                            {
                                // Without a gender letter, 7 characters are cut from the expiry
                                // field and 1 from the following field. If the expiry is then 6
                                // characters, fields shift: sl0[10] takes sl0[9], sl0[9] becomes
                                // "M", and sl1 moves one place right, e.g. ["a","b","c"] becomes
                                // ["","a","b"], dropping its last element. This needs at least 11
                                // fields in sl0.
                                sl0[8] = sl0[8].Substring(0, sl0[8].Length - 7);
                                sl0[9] = sl0[9].Substring(0, sl0[9].Length - 1);
                                if (sl0[8].Length == 6) 
                                {
                                    sl0[10] = sl0[9]; 
                                    sl0[9] = "M";
                                    Array.Copy(sl1, 0, sl1, 1, sl1.Length - 1);
                                    sl1[0] = "";
                                }
                            }
                            else if (sl0[9] == "") sl0[8] = sl0[8].Substring(0, sl0[8].Length - 8);
                        }

                        // The receipt check covers sl1[0] from position 26 against the check value
                        // in sl1[2]; a mismatch ends processing with false.
                        bool correct = IDCheckHelper.CheckIDNumber(sl1[0], 26, sl1[2]);
                        if (!correct) 
                        {
                            Trace.WriteLine(Lang.TranslationManager.Translate("Check digit on receipt is not correct"));
                            return false;
                        }

                        // Exactly 11 fields takes nationality from sl0[9]; any other count takes
                        // code and text from sl0[3] and sl0[4] and also sets the view model's
                        // surname, given names and guest name.
                        if (sl0.Length == 11)       // Unknown gender
                        {
                            SurName = sl0[0];
                            FirstMiddleName = sl0[1];
                            AuxillaryDataWhatever = sl0[5];
                            PhotoGender = sl0[6];       // When applicable

                            IdTypeCode = sl0[2];
                            NationalityCode = sl0[9];
                        }
                        else
                        {
                            _PageViewModel.GuestName = _PageViewModel.SurName = sl0[0];
                            _PageViewModel.FirstMiddleName = sl0[1];
                            // AuxillaryDataWhatever -> For passports: COUNTRY.
                            AuxillaryDataWhatever = sl0[5];
                            PhotoGender = sl0[6];       // When applicable

                            IdTypeCode = sl0[2];
                            NationalityCode = sl0[3];
                            NationalityText = sl0[4];
                        }
                        IdNumber = sl0[7];
                        // After the trimming above the expiry field must be exactly eight digits
                        // in yyyyMMdd form, or ParseExact throws.
                        IdExpiryDate = DateTime.ParseExact(sl0[8], "yyyyMMdd", CultureInfo.InvariantCulture);
                        IdGender = sl0[9];

                        CountryOfBirth = sl1[3];
                        // sl1[4] starts with a six-character birth date followed by a gender
                        // character; any character other than m or M is recorded as F.
                        DateOfBirth = ConvertingIdCardDate(sl1[4].Substring(0, 6));
                        IdpGender = sl1[4].Substring(6, 1).ToUpper() == "M" ? "M" : "F";
                        // In cases where gender is specified in both the MRZ as well the published one, 
                        // then the MRZ wins -> it shall be the same for all ID documents
                        if (IdpGender == "M" || IdpGender == "F") { IdGender = IdpGender; PhotoGender = IdpGender; };
                        // Substring(15, 14) throws when sl1[4] is shorter than 29 characters.
                        PersonalNumber = sl1[4].Substring(15, 14);                             // Does not always exist

                        // Both entry grids are hidden because the passport supplies the details.
                        _PageViewModel.GridGetGuestDetailsIsVisible = false;
                        _PageViewModel.GridKnsaNumberReaderIsVisible = false;

                        #region Calculating age of visiting shooter ...
                        // Same age, entitlement and expiry rules as in the identity-card branch.
                        if (_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary)
                        {
                            TimeSpan dt = DateTime.Now - DateOfBirth;
                            int years = (dt.Days + 1) / 365;
                            Trace.WriteLine($"age={years}");
                            if (years < 18)
                            {
                                bool isEntitled = (DateTime.Now.Year == DateOfBirth.Year || EntitledToVisit(CountryOfBirth, DateOfBirth.Year));
                                                                
                                string scanStatus = String.Format("{0} {1} {2}. ", Lang.TranslationManager.Translate("Personal document of"), FullName, Lang.TranslationManager.Translate("scanned in"));
                                if (isEntitled) scanStatus += Lang.TranslationManager.Translate("and processed successfully!");
                                else scanStatus += Lang.TranslationManager.Translate("but not accepted.");
                                _PageViewModel.ScanStatus = scanStatus;
                                if (isEntitled == false) return true;

                                if (PhotoiIdentityCheck == IDCheckHelper.PhotoIdCheck.IdExpiresBeforeDateOfBirth) IdExpiryDate = DateOfBirth.AddYears(10);
                                if (IdExpiryDate < DateTime.Now) 
                                {
                                    _PageViewModel.ScanStatus += $"{Lang.TranslationManager.Translate("Passport expired on")} {IdExpiryDate}!";
                                    return true;
                                }
                            }
                        }
                        #endregion
                    }
                    break;
                }
                // Any other single identity-document line: its first element becomes the ID
                // number, with a fixed type, birth date and name.
                case 1:                      // Other OCR recognition + Drivers license ???
                    _PageViewModel.IdNumber = _PageViewModel.ID_ImageDetailsList.First();
                        _PageViewModel.IdTypeString = Lang.TranslationManager.Translate("Permanent resident identity card");
                    _PageViewModel.Date = DateTime.ParseExact("19900425", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                    _PageViewModel.GuestName = "Jane Roe";
                    _PageViewModel.GridGetGuestDetailsIsVisible = false;
                    _PageViewModel.GridKnsaNumberReaderIsVisible = true;
                    _PageViewModel.GridIdPhotoIsVisible = true;
                    break;
                // Zero or several identity-document lines end here; the KNSA reader grid is shown
                // for manual entry.
                default:
                    _PageViewModel.IdTypeString = Lang.TranslationManager.Translate("Unknown ID document, please use separate KNSA reader. Thanks!");
                    _PageViewModel.GridGetGuestDetailsIsVisible = false;
                    _PageViewModel.GridKnsaNumberReaderIsVisible = true;
                    break;
            }

            return true;
        }

        /// <summary>
        /// All parameters are ignored. The fixed seed makes d the same on every call. When the
        /// translated message contains '!', the pair is (1, message); otherwise it is (d, message).
        /// Callers treat a '!' in the message as not found.
        /// </summary>
        private static (double, string) CheckKnsaMembership(
            string knsaId, string nameId, DateTimeOffset birthDate, Region region, string optionalData, DateTimeOffset? expirationDate)
        {
            Random r = new(52);
            double d = r.NextDouble();
            string s = Lang.TranslationManager.Translate("Knsa membership not found!");
            return s.Contains('!') ? (1, s) : (d, s);
        }
                    
        #region Catching KNSA number entered from keyboard + rotary barcode scanner
        /// <summary>
        /// Only hides the grid; the entered number stays in the view model.
        /// </summary>
        private void KnsaNumberReader_Cancel_Clicked(object sender, EventArgs e) 
            => _PageViewModel.GridKnsaNumberReaderIsVisible = false;            // Cancel keyboard reader for KNSA number entered

        void OnKeyEntered(string barcode)
        {
            // Non-numeric, negative or too-large input becomes 0, which OnKeyboardEnter treats as
            // nothing entered.
            _PageViewModel.KnsaNumber = uint.TryParse(barcode, out var knsaId) ? knsaId : 0;
            ShowKNSANumber();
        }

        void OnKeyPressed(object sender, EventArgs e)
        {
            // The prefix check compares in upper case, so "knsa-123" and "KNSA-123" both become
            // "123".
            if (KnsaNumberReader.Text.ToUpper().StartsWith("KNSA-"))
                KnsaNumberReader.Text = KnsaNumberReader.Text[5..];

            _PageViewModel.KnsaNumber = uint.TryParse(KnsaNumberReader.Text, out var knsaId) ? knsaId : 0;
            ShowKNSANumber();
        }

        void ShowKNSANumber()
        {
            // Shows the parsed number, keeps the entry field and Enter button visible and hides
            // all four result labels until Enter is pressed.
            KnsaNumberResult0.Text = $"{Lang.TranslationManager.Translate("Entered KNSA number")}: {_PageViewModel.KnsaNumber}";
            KnsaNumberReader.IsVisible = KnsaNumberReader_Enter.IsVisible = true;
            KnsaNumberResult0.IsVisible = KnsaNumberResult1.IsVisible = KnsaNumberResult2.IsVisible = KnsaNumberResult3.IsVisible = false;
        }

        async void OnKeyboardEnter(object sender, EventArgs e)
        {
            // When the number is 0 the prompt goes to the first result label, and execution still
            // continues to the reset below.
            if (_PageViewModel.KnsaNumber == 0)
                KnsaNumberResult0.Text = Lang.TranslationManager.Translate("Please enter KNSA number");
            else 
            {
                if (KnsaNumberReader.Text.ToUpper().StartsWith("KNSA-"))
                    KnsaNumberReader.Text = KnsaNumberReader.Text[5..];
                string text = KnsaNumberReader.Text;
                _PageViewModel.KnsaNumber = uint.TryParse(KnsaNumberReader.Text, out var knsaId) ? knsaId : 0;

                // The raw text, with the prefix removed, is passed on as the barcode, so typed and
                // scanned numbers follow the same path.
                bool ok = await ProcessKnsaqr(barcode: text);       // Checking members and associate membership strings entered. 
                if (false ==ok) 
                {
                    // On failure the number is cleared and the callback runs, but the entry field
                    // stays visible for another try.
                    _PageViewModel.KnsaNumber = 0;
                    if (dgl != null) dgl();
                    return;
                }
            }

            KnsaNumberReader.Text = "";
            KnsaNumberReader.IsVisible = KnsaNumberReader_Enter.IsVisible = false;
            KnsaNumberResult0.IsVisible = KnsaNumberResult1.IsVisible = KnsaNumberResult2.IsVisible = KnsaNumberResult3.IsVisible = true;
            // On success, or after the zero-number prompt, the entry field is cleared and hidden
            // and the result labels are shown.
            dgl?.Invoke();
        }
        #endregion

        #region Point-of-Service Processing of Identity Documents
        // Called from camera identified KNSA barcode or ID barcode or ocr
        async Task<bool> ProcessKnsaqr(string barcode)      // Checking KNSA members & associate membership strings entered
        {                                                   
            // Ordinary shooters have their ID photo processed first and may finish there;
            // otherwise the barcode is split into comma fields, membership is checked and, for
            // Ordinary shooters, the expiry date, nation and flag images are set. Returns false
            // only when the ID step's IsDataValid call yields false or the membership message
            // contains '!'.
            GuestProgress.IsRunning = GuestProgress.IsVisible = true;
            ScanResult.IsVisible = false;
            // EN or NL 
            TranslationSource.Instance.CurrentCulture = CultureInfo.CreateSpecificCulture(AppSettings.Language); 

            // Captured at entry and used later to pick the sales-agent branch when choosing the
            // nation.
            var wasAvailableForStockSale = _PageViewModel.AvailableForSale;
            Region membershipRegion = Region.Unknown;

            #region For tourists and people who forgot shooter card
            if (_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary)
            {
                bool IdDocumentProcessedOk = await ProcessIdentityDocumentImage();
                GuestProgress.IsVisible = false;

                string status = _PageViewModel.ScanStatus;
                if (IdDocumentProcessedOk == false)
                {
                    // With the document rejected, the status text depends on whether the
                    // guest-details grid was left visible.
                    status = !_PageViewModel.GridGetGuestDetailsIsVisible
                        ? " . . . " + Lang.TranslationManager.Translate("not a visitor from the EU region")
                        : " . . . " + Lang.TranslationManager.Translate("ID uses older format, please handle manually");
                }
                else if (status.Contains('!')) return true;

                ScanResult.Text = $"{_PageViewModel.IdTypeString} {status}";
                ScanResult.IsVisible = !_PageViewModel.GridIdPhotoIsVisible;

                // Processing ends here when the details grid is hidden or no line holds any of the
                // four document markers; only documents with a marker and a visible details grid
                // continue to the barcode step.
                if (_PageViewModel.GridGetGuestDetailsIsVisible == false
                    || (_PageViewModel.ID_ImageDetailsList.Count(line => line.Contains("a close up of a passport")) == 0
                    && _PageViewModel.ID_ImageDetailsList.Count(line => line.Contains(".# Identity Card")) == 0
                    && _PageViewModel.ID_ImageDetailsList.Count(line => line.Contains("# 居留證")) == 0
                    && _PageViewModel.ID_ImageDetailsList.Count(line => line.Contains("# 中華民國")) == 0))
                {
                    // ID document Ok
                    if (ScanResult.Text.Length > 2 && ScanResult.Text[^1] != '.')
                        ScanResult.Text += " .";                      // Kludge: TranslationSource.cs ignores sentence endings with a dot
                    // An empty guest name falls back to the surname field.
                    _PageViewModel.GuestName = string.IsNullOrWhiteSpace(_PageViewModel.GuestName) ? SurName : _PageViewModel.GuestName; 
                    _PageViewModel.NationalityCode = IdTypeCode;

                    bool result = await _PageViewModel.IsDataValid(IdDocumentProcessedOk); 

                    GuestProgress.IsRunning = GuestProgress.IsVisible = ScanResult.IsVisible = false;
                    return result;
                }
            }
            #endregion

            // Carriage returns are removed and only the text before the first space is split, e.g.
            // "A,B,C D" gives ["A","B","C"]. The null-forgiving operator does not guard: a null
            // barcode throws.
            string[] shooterDetails = [.. barcode!.Replace("\r", "").Split(' ')[0].Split(',')];
            _PageViewModel.KnsaNumber = 0;

            #region Find nlshooterscard data if the quest scanner does not perform character erasures ...
            // A single field with a known, registered card type rebuilds the barcode from the card
            // type, barcode, associate ID and guest name joined by spaces. Since only the text
            // before the first space is split again, the new fields come from the card type string
            // alone.
            if (shooterDetails.Length < 2 && _PageViewModel.KnsaNumber == 0)
            {
                // Process KNSA membership and substitute barcode with shooter card data for further processing ...
                if (NlShootersCardTypeString.Contains(_PageViewModel.NlShootersCardTypeString) && _PageViewModel.NlShooterMembershipRegistered)
                {
                    // Only a positive number from the reader text replaces the reset KNSA number.
                    if (int.TryParse(KnsaNumberReader.Text, out int result)) { if (result > 0) _PageViewModel.KnsaNumber = (uint)result; }
                    barcode = _PageViewModel.NlShootersCardTypeString + ' ' + barcode + ' ' + _PageViewModel.KnsaAssociateMembershipId + ' ' + _PageViewModel.GuestName;
                    shooterDetails = barcode.Replace("\r", "").Split(' ')[0].Split(',');
                }
            }
            #endregion

            string nlshooterCardTypeString = shooterDetails[0];
            // An unknown first field falls back to the first known card type.
            _PageViewModel.NlShootersCardTypeString = NlShootersCardTypeString.Contains(nlshooterCardTypeString) ? nlshooterCardTypeString : NlShootersCardTypeString[0];

            #region Record KNSA membership shooter numbers ...
            if (_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary)
            {
                string s;
                string knsaId = shooterDetails[0].Trim();
                // A second field is required here; with only one field this indexing throws.
                string nameId = shooterDetails[1].Trim();
                if (string.IsNullOrWhiteSpace(nameId)) nameId = GuestName;
                _PageViewModel.GuestName = nameId;
                DateTimeOffset birthDate;
                string optionalData;
                DateTimeOffset? expirationDate;
                Region region;

                // More than two fields with a non-empty ID means a full card scan: field 5 is the
                // birth date and field 2 an ISO-style expiry with offset.
                if (shooterDetails.Length > 2 && string.IsNullOrWhiteSpace(knsaId) == false)            // e.g. NL quest scanner
                {
                    // Card layout: field 5 is the birth date and field 2 the expiry. The HH
                    // pattern is 24-hour.
                    birthDate = DateTimeOffset.ParseExact(shooterDetails[5], "yyyy-MM-dd", CultureInfo.InvariantCulture);   // Date of Birth
                    optionalData = $"NlShootersCardTypeString={_PageViewModel.NlShootersCardTypeString}";                 // Optional data
                    expirationDate = DateTimeOffset.ParseExact(shooterDetails[2], "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
                    region = Region.Unknown;
                    _PageViewModel.NationalityCode = region.ToString();
                }
                else                                                                                    // KNSA membership found -> Look up data ...
                {
                    // Without card data a fixed placeholder birth date and no expiry are passed to
                    // the membership check.
                    birthDate = new DateTimeOffset(1901, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    optionalData = "none";
                    expirationDate = null;
                    region = Region.Unknown;
                }

                (double duration, s) = CheckKnsaMembership(knsaId, nameId, birthDate, region, optionalData, expirationDate);
                _PageViewModel.ShooterMessage = s;
                if (_PageViewModel.ShooterMessage.Contains('!'))
                {
                    ShooterScanAllowed = false;
                    _PageViewModel.KnsaNumber = 0;
                    GuestProgress.IsRunning = GuestProgress.IsVisible = ScanResult.IsVisible = false;
                    // The button label comes from a setting keyed by the two-letter language, e.g.
                    // "en" gives "enButtonAcceptId", with "OK" as default.
                    await ShowModalPage(_PageViewModel.ShooterMessage, AppSettings.GetSettingsValue(Lang.TranslationManager._UserLoginCulture.TwoLetterISOLanguageName + "ButtonAcceptId", "OK"));
                    return false;
                }

                // The expiry is stored as a culture-formatted string and parsed back with
                // DateTimeOffset.Parse further down.
                _PageViewModel.KnsaMembershipExpireDate = DateTimeOffset.Now.ToString();

                if (duration > 0)
                {
                    Trace.WriteLine(duration);
                    const double second = 1.0 / (24 * 3600);
                    // second is one second expressed in days, so a duration of 1 puts the expiry
                    // two seconds after now; a duration of 0 leaves it at now.
                    _PageViewModel.KnsaMembershipExpireDate = DateTimeOffset.Now.AddDays(second * duration + second).ToString();
                }

                Region nation;
                // The || order matters: the length test comes first, so the later fields are only
                // indexed when at least eight exist. A non-empty field 2 shorter than four
                // characters makes [..4] throw.
                if (shooterDetails.Length < 8 || shooterDetails[2] == "" || shooterDetails[2][..4] == "2000" || shooterDetails[5] == "None")   
                {   // e.g. NL Club member
                    // The nation code is read from characters 6 and 7 of CountryCodes, which needs
                    // at least eight characters.
                    string countryCode = _PageViewModel.CountryCodes[6..8];
                    // A successful parse has already stored its value in nation, so nothing else
                    // runs for that case.
                    if (Enum.TryParse(countryCode, out nation)) ;
                    else if (countryCode == "BE") nation = Region.Belgium;
                    else 
                    {
                        nation = Region.Netherlands;
                        Trace.WriteLine("Undefined nationality code = " + _PageViewModel.CountryCodes[6..8]);
                    }
                    membershipRegion = IDCheckHelper.Netherland;
                }
                else                                                                                                    // e.g. NL QR Code quest scanner
                { 
                    const string s1 = "2000-01-01T00:00:00+00:00";
                    // Field 20 is split on spaces, commas and slashes; a single token uses the
                    // fixed fallback date, otherwise the third token is parsed after removing
                    // dots. Exactly two tokens make sa[2] throw.
                    string[] sa = [.. shooterDetails[20].Split([" ", ",", "/"], StringSplitOptions.RemoveEmptyEntries)];
                    DateTimeOffset nlShooterCardValidToDate = DateTimeOffset.Parse((sa.Length == 1 ? s1 : sa[2]).Replace(".", ""));

                    DateTimeOffset knsaMembershipExpireDate = DateTimeOffset.Parse(_PageViewModel.KnsaMembershipExpireDate);
                    // delta.Days truncates toward zero, so a gap of 2.9 days counts as 2.
                    TimeSpan delta = knsaMembershipExpireDate - nlShooterCardValidToDate;
                    int deltaDays = delta.Days;
                    // An unparsable field 19 defaults the nation to the Netherlands.
                    if (false == Enum.TryParse(shooterDetails[19], out nation)) nation = Region.Netherlands;
                                                   
                    // The one-time notice shows the card's valid-to date with fields 9 and 10 and
                    // the translated Netherland name, then the extended membership date.
                    if (deltaDays < Lang.TranslationManager.CurrentKnsaMembershipExtensionDays)
                    {
                        membershipRegion = nation;
                        if (firstTimeNlShooterMembershipextension == false) firstTimeNlShooterMembershipextension = true;

                        if (firstTimeNlShooterMembershipextension)
                        {
                            firstTimeNlShooterMembershipextension = false;     // One time warning box …
                            await ShowModalPage(
                                string.Format(Lang.TranslationManager.Translate(
                                "Your NL shooter card is set to expire on {0}. Your KNSA membership has been extended accordingly to {1}."),
                                $"({nlShooterCardValidToDate:MM/dd/yyyy} " + shooterDetails[9]
                                + shooterDetails[10] + $" {TranslationSource.Instance[IDCheckHelper.Netherland.ToString()]}).", $"({knsaMembershipExpireDate:MM/dd/yyyy}).")                               
                                + $"\r\r{Lang.TranslationManager.Translate("Please visit")}\rwww.shooter-registration.example\r{Lang.TranslationManager.Translate("to register …")}",
                                Lang.TranslationManager.Translate("Please read"));
                        }
                    }
                }

                #region Select flag/nationality from KNSA machine readable zone (track 1) if exists - otherwise get it from nl_shooterscard
                {
                    // This branch needs the associate membership ID to have at least six
                    // characters, with "11" at positions 4 and 5.
                    if (wasAvailableForStockSale && _PageViewModel.KnsaAssociateMembershipId[4..6] == "11")    // At Dutch sales agent pressed "ID document valid ?"
                    {
                        // An EU passport with a recognized, unexpired machine-readable zone clears
                        // the country list to "None" and marks the sales-agent dropdown as
                        // selected.
                        if (_PageViewModel.IdPhotoImage != null && _PageViewModel.ID_ImageDetailsList.Count() > 0
                            && _PageViewModel.ID_ImageDetailsList.Count(line => line.Contains("a close up of a passport")) > 0
                            && _PageViewModel.PassportNotExpiredMachineReadableZoneRecognised	// Passport from EU region
                            && EntitledToVisit(_PageViewModel.NationalityCodeMrz, IdBirthDate_.Date.Year))  
                        {
                            Trace.WriteLine(_PageViewModel.CountryCodes);
                            _PageViewModel.CountryCodes = "None";
                            Lang.TranslationManager.IsKnsaSalesAgentDropdownSelected = true;
                        }
                        else 
                        {
                            // Select flag/nationality from nl_shooterscard if exists - otherwise get it by rotational function "GetNext()":
                            _PageViewModel.CountryCodes = _PageViewModel.CountryCodes.Replace("None", "");
                            if (_PageViewModel.NationalityCode.Length == 3)
                                _PageViewModel.NationalityCode = IDCheckHelper.Nationality(_PageViewModel.NationalityCode);
                            Lang.TranslationManager.IsKnsaSalesAgentDropdownSelected = false;
                        }

                        // i caps the rotation: GetNext is called at most five times, and the loop
                        // stops early once the nation's name matches NationalityCode.
                        int i = 0;
                        if (_PageViewModel.CountryCodes.Contains(_PageViewModel.NationalityCode)
                        && membershipRegion != IDCheckHelper.Netherland)
                        {
                            do
                            {
                                if (i > 4) break;
                                nation = _PageViewModel.CountryCodes.GetNext();
                                ++i;
                            } while (_PageViewModel.NationalityCode != nation.ToString());
                        }
                        else if (wasAvailableForStockSale) if (int.Parse(_PageViewModel.KnsaAssociateMembershipId[5..6]) % 3 == 0) _PageViewModel.increaseAsalesDailyCount();
                    } 
                    
                    _PageViewModel.UtilityNamesGunClubsBindingSource(nation, GunClub.Text);
                    _PageViewModel.NationalityCode = nation.ToString();
                    // Alpha members get the small PNG flag from the Flags folder and a fitted
                    // aspect; others get a JPG from FlagsMale, filled to the frame.
                    AlphaFlag.Source = ImageSource.FromFile(isAlphaMember ? Path.Combine(_rcrs, "Flags", $"24px-Flag_of_{_PageViewModel.NationalityCode}.svg.png")
                        : Path.Combine(_rcrs, "FlagsMale", $"Flag_of_{_PageViewModel.NationalityCode}.jpg"));
                    AlphaFlag.Aspect = isAlphaMember ? Aspect.AspectFit : Aspect.AspectFill;
                    QrCodeToggleButton.Source = ImageSource.FromFile(isAlphaMember ? flag_of_ : Path.Combine(_rcrs, "QrCode", "qr_code6f2.png"));
                }
                #endregion

                // The membership message replaces any earlier scan text.
                ScanResult.Text = _PageViewModel.ShooterMessage;
            }
            #endregion
            
            // Non-Ordinary shooters skip both Ordinary blocks and reach this point with only the
            // card type set.
            GuestProgress.IsRunning = GuestProgress.IsVisible = ScanResult.IsVisible = false;
            _PageViewModel.HuntingGuideEmail = "";
            return true;
        }

        /// <summary>
        /// Set to false by ReceiptPrintingClick and by the sales-counter path of
        /// ShowCheckidentificationdocument, and back to true only by CloseReceiptPrintingClick.
        /// </summary>
        bool CloseReceiptPrintingClick_Executed = true;
        void CloseReceiptPrintingClick(object sender, EventArgs e)  {  CloseReceiptPrintingClick_Executed = true;  }
        void ReceiptPrintingClick(object sender, EventArgs e) {  CloseReceiptPrintingClick_Executed = false;  }

        /// <summary>
        /// DisplayAlert takes the accept label before the cancel label, so the translated s0 is the
        /// accepting button and "Help" the cancelling one; the result is true only when the s0
        /// button is pressed.
        /// </summary>
        async Task<bool> ShowModalPage(string s1, string s0)
        {
            GuestProgress.IsRunning = GuestProgress.IsVisible = true;
            ScanResult.IsVisible = false;

            var message1 = $"{s1}";
            var cancel =  TranslationSource.Instance[s0];
            bool result = await DisplayAlert(null, message1, cancel, TranslationSource.Instance["Help"]);
            if (result == false) {
                Trace.WriteLine($"{s1} help");
               }

            GuestProgress.IsRunning = GuestProgress.IsVisible = ScanResult.IsVisible = false;
            return result;
        }

        private async void IdCardViewClick(object sender, EventArgs e)
        {
            // Before showing the photo grid, the guest name is fetched from CardViewS and the
            // stored card image becomes the shown photo.
            if (_PageViewModel.GridIdPhotoIsVisible == false)
            {
                _PageViewModel.GuestName = await CardViewS.GetName(_PageViewModel);
                _PageViewModel.IdPhotoImage = _PageViewModel.IdCardImage;
            }
            _PageViewModel.GridIdPhotoIsVisible = !_PageViewModel.GridIdPhotoIsVisible;
        }

        /// <summary>
        /// Static, so one value is shared by every page instance; it stays null unless assigned
        /// elsewhere.
        /// </summary>
        private static IDCheckHelper.PhotoIdCheck? PhotoiIdentityCheck = null;

        /// <summary>
        /// Both the card view and the ID-check buttons follow the same purchase flag.
        /// </summary>
        public void OnPurchaseAccepted() => CardView.IsVisible = IDCheck_Buttonstack.IsVisible = Environment.IsPurchaseAccepted;

        private string QuestCode = "";                              // One-time quest code entered manually ...

        /// <summary>
        /// Resets the one-time extension notice flag, takes a JPEG snapshot and stores its saved
        /// path, which ProcessIdentityDocumentImage reads later.
        /// </summary>
        async void CameraViewClick(object sender, EventArgs e)
        {
            firstTimeNlShooterMembershipextension = true;
            var imageStream = await CameraViewCtrl.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
            // A null stream only shows an alert; the previous photo path stays in place.
            if (imageStream == null) await DisplayAlert("Error", Lang.TranslationManager.Translate("Unable to take a snapshot"), "OK");
            else
            {
                CameraProgress.IsRunning = CameraProgress.IsVisible = true;
                CameraView.IsVisible = false;

                // The camera view is hidden and the progress indicator shown while the bytes are
                // saved.
                string idCardPdÍmageFilePath = _PageViewModel.SaveIdPhoto(await imageStream.ToByteArray());
                _PageViewModel.IdPhotoFilePath = idCardPdÍmageFilePath;
                _PageViewModel.IdPhotoImage = ImageSource.FromFile(idCardPdÍmageFilePath);

                CameraProgress.IsRunning = CameraProgress.IsVisible = false;
                CameraView.IsVisible = true;

                // Refreshes the view model's values and placeholders after the new photo is
                // stored.
                _PageViewModel.SetValue(); _PageViewModel.SetPlaceholders();
            }
        }
        async void DocumentViewClick(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"{Lang.TranslationManager._UserLoginCulture.TwoLetterISOLanguageName} ButtonAcceptId");
            // The hint text comes from a setting keyed by the two-letter language, e.g.
            // "enHintSendIdToBookingsite", falling back to the header text with line breaks turned
            // into spaces.
            bool result = await ShowModalPage(
                Lang.TranslationManager.Translate(
                AppSettings.GetSettingsValue(Lang.TranslationManager._UserLoginCulture.TwoLetterISOLanguageName + "HintSendIdToBookingsite", DocumentViewHeader.Text.Replace('\n', ' '))),
                AppSettings.GetSettingsValue(Lang.TranslationManager._UserLoginCulture.TwoLetterISOLanguageName + "ButtonAcceptId", "OK"));

            // Camera permission is requested only when the accepting button is pressed.
            if (result) await MauiProgram.mauiAppDelegateAction.RequestPermissions(typeof(Permissions.Camera));
        }

        // Called from ValidIdCheckBoxClick()
        private async Task<bool> ShowCheckidentificationdocument()
        {
            // Starts with result true unless the guest is available for sale. A pending
            // KnsaDailySales is handled first, and a long associate membership ID returns from
            // that block; otherwise tourists with a photo may be validated, and any false result
            // ends with an alert and IsDataValid with IdImpossible set.
            ScanResult.IsVisible = false;
            IDCheckHelper.IdImpossible = false;
            bool result = _PageViewModel.AvailableForSale ? false : true;
            
            // EN or NL 
            TranslationSource.Instance.CurrentCulture = CultureInfo.CreateSpecificCulture(AppSettings.Language); 

            #region ["valid ID check" Email Notification ...]
            // KnsaDailySales is set to null at the end of the long-ID branch, so that branch runs
            // once per pending sale.
            if (KnsaDailySales != null)
            {
                _PageViewModel.HuntingGuideEmail = "";

                if (_PageViewModel.KnsaAssociateMembershipId.Length > 12)
                {
                    // Either assigned an NL/Shooterscard member to a desired point-of-service Dutch sales counter 
                    result = await _PageViewModel.AssignNlShootersCardTostockSaleOfflineCounter(KnsaDailySales);
                    // The daily count rises for every assignment attempt, whether it succeeded or
                    // not.
                    _PageViewModel.increaseAsalesDailyCount(1);

                    if (_PageViewModel.BuySeatInSelectedPointOfService) ShooterScanAllowed = true; // Receptionist at booking counter entered the NL/Shooterscard

                    if (false == result && ShooterScanAllowed)
                    {
                        // For a passport the birth country code, type string, guest-name fallback
                        // of surname and given names, and the auxiliary field are set, while
                        // result stays false for the check below.
                        if (OcrText == "passport")
                        {
                            // Process an EU passport at the sales counter - pressing the button "Personal document check"
                            int countryCode_BirthPlace = (int)IDCheckHelper.Nation(_PageViewModel.CountryCodes);
                            IdTypeString = Lang.TranslationManager.Translate("international passport");
                            _PageViewModel.GuestName = _PageViewModel.GuestName == "" ? SurName + " " + FirstMiddleName : _PageViewModel.GuestName;
                            AuxillaryDataWhatever = countryCode_BirthPlace.ToString();      // PLACE OF BIRTH: AuxillaryDataWhatever="COUNTRY" or ISO 3166 3-letter country code 

                            if (EntitledToVisit(CountryOfBirth, DateOfBirth.Year)) // Shooter is a child ages 16+17, check entitled to visit transferring from country of birth
                            {
                                // The card type string becomes the shooter status only when it
                                // names a ShooterStatusType member.
                                if (Enum.TryParse(_PageViewModel.NlShootersCardTypeString, out ShooterStatusType i))
                                {
                                    _PageViewModel.ShooterStatusType = i;
                                }
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }

                    if (result == false)
                    {
                        _PageViewModel.HuntingGuideEmail = "";
                        // Only documents whose type starts with the translated "identity card" are
                        // revalidated as impossible; every other type counts as success.
                        if (_PageViewModel.IdTypeString.StartsWith(Lang.TranslationManager.Translate("identity card")))
                        {
                            IDCheckHelper.IdImpossible = true;
                            _PageViewModel.KnsaNumber = 0;
                            result = await _PageViewModel.IsDataValid(IdImpossible: true);
                        }
                        else result = true;
                    }

                    CloseReceiptPrintingClick_Executed = false;
                    KnsaDailySales = null;
                    GuestProgress.IsRunning = GuestProgress.IsVisible = false;
                    return result;
                }

                // Either a tourist who has lost his booking card, or a member of The Netherlands shooting associations 
                if ((_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary && _PageViewModel.KnsaNumber > 0)
                    || NlShootersCardTypeString.Contains(_PageViewModel.NlShootersCardTypeString[..4]))
                {
                    GuestProgress.IsRunning = GuestProgress.IsVisible = true;
                    result = await _PageViewModel.AssignNlShootersCardTostockSaleOfflineCounter(KnsaDailySales);
                    _PageViewModel.increaseAsalesDailyCount(1);
                    GuestProgress.IsRunning = GuestProgress.IsVisible = false;
                }
                else result = true; // Foreign quest (e.g. Belgium) is sent to processing after its country de-selected
            }
            #endregion

            #region [Receptionist at booking counter entered the NL/Shooterscard]
            // The flag can only be turned on here; it is turned off in ProcessKnsaqr when
            // membership is not found.
            if (_PageViewModel.BuySeatInSelectedPointOfService) ShooterScanAllowed = true; // Receptionist at booking counter entered the NL/Shooterscard

            GuestProgress.IsRunning = GuestProgress.IsVisible = true;
            if (ShooterScanAllowed)
            {
                if (_PageViewModel.ShooterStatusType == ShooterStatusType.Ordinary && _PageViewModel.KnsaNumber == 0 
                    && _PageViewModel.IdPhotoImage != null && _PageViewModel.ID_ImageDetailsList.Count() > 0)
                {
                    // Tourist (no knsa number found) that needs a quest code
                    _PageViewModel.HuntingGuideEmail = "";
                    // IsDataValid runs only for the two camera barcode scan types; for any other
                    // scan type the current result is returned unchanged.
                    if (_ScanAType == ScanAType.CameraBarCodeImpClickControl || _ScanAType == ScanAType.CameraBarCodeImpClickControl1)
                    {
                        result = await _PageViewModel.IsDataValid();

                        _PageViewModel.KnsaNumber = 0;      // Clear the buffer ...
                    }
                    GuestProgress.IsRunning = GuestProgress.IsVisible = false;
                    return result;
                }
            }
            GuestProgress.IsRunning = GuestProgress.IsVisible = false;
            #endregion

            // Only a false result reaches the alert and the impossible-ID validation below.
            if (result) return result;

            // Error message, e.g. "Already assigned!"
            await DisplayAlert(
                Lang.TranslationManager.Translate(GuestName),
                Lang.TranslationManager.Translate(_PageViewModel.ShooterStatus),
                Lang.TranslationManager.Translate("OK"));

            _PageViewModel.HuntingGuideEmail = "";
            _PageViewModel.KnsaNumber = 0;
            // The final outcome comes from IsDataValid with IdImpossible set, after the email and
            // number are cleared.
            return await _PageViewModel.IsDataValid(IdImpossible: true);
        }
        #endregion

        #region NETHERLANDS: Check the eID document / national driving license and get the NL number etc.
        /// <summary>
        /// Keeps KnownIdCheckbox_SizeChanged from starting the OCR setup again while it is already
        /// running.
        /// </summary>
        bool ocrIdProcessOn = false;

        private static bool EntitledToVisit(string countryOfBirth, int birthYear)
        {
            // Matches when countryOfBirth equals a Region member's name, e.g. "Belgium", or when
            // birthYear equals a member's numeric value.
            var e = Enum.GetValues(typeof(Region)).Cast<Region>();
            return e.Any(s => s.ToString() == countryOfBirth) || Enumerable.Any(e, s => (int)s == birthYear);
        }

        private async void KnownIdCheckbox_SizeChanged(object sender, EventArgs e)
        {
            if (!ocrIdProcessOn)
            {
                ocrIdProcessOn = true;
                // On every platform except WinUI the OCR provider key is written; on WinUI the OCR
                // text key is written instead.
                bool p = DeviceInfo.Current.Platform != DevicePlatform.WinUI;     // No IDocument barcode
                await Microsoft.Maui.Storage.SecureStorage.SetAsync(p ? "OcrProvider" : "OcrText", p 
                    ? "Azure:<OCR_API_KEY>"
                    : "OcrWindows:<OCR_APP_ID>");

                // DocumentViewClick is async void and not awaited, so the flag is cleared as soon
                // as it first awaits, before the alert is answered.
                DocumentViewClick(null, e);
                ocrIdProcessOn = false;
            }
        }
        #endregion
    }
}
