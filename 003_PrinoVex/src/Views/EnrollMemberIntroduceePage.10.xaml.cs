/*
 * Parses identity-document text held in SqueezelineEntry1 and fills _IdCardDataModel and then
 * _PageViewModel with surname, initials, first names, birth date, sex and expiry date.
 * Step1ConfirmScanFrontSideId decides whether to prompt for a back-side scan, while
 * Step1LookForIdProps splits the text on '<', reshapes the pieces into one common layout, and sets
 * a validity grade. Both methods use page state shared with the rest of the class: the view
 * model's detail lists, the id-card model, the confidenceFactor field, _countryCode and the
 * logger. Birth and expiry dates come from fixed offsets in row 2 returned by GetMcrRow, decoded
 * by GetDoE.
 */
namespace PrinoVex.Views
{
    using CommunityToolkit.Mvvm.Messaging;
    using PrinoVex.Models;
    using PrinoVex.ViewModels;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class EnrollMemberIntroduceePage : global::Microsoft.Maui.Controls.ContentPage
    {
        /// <summary>
        /// Returns false without showing anything when ID_DetailsList contains the "defensiepas"
        /// entry. Otherwise it shows a green alert, waits for the user's response, ignores what
        /// that response is, and returns true.
        /// </summary>
        private async Task<bool> Step1ConfirmScanFrontSideId(CancellationToken token = default)
        {
            if (_PageViewModel.ID_DetailsList.Contains("defensiepas") == true)
            {
                return false;
            }
            _ = await AlertMessageCtrl.WaitForResponse("Scan ook de achterkant!", Microsoft.Maui.Graphics.Colors.Green, default, true);
            return true;
        }
        /// <summary>
        /// Returns false and marks the model not_valid when either date in row 2 cannot be decoded.
        /// It returns true after copying the parsed fields into the view model.
        /// </summary>
        async Task<bool> Step1LookForIdProps(CancellationToken token = default)
        {
            // The trimmed text is written back to the entry, so the 44-character length check
            // further down sees the text without its trailing filler.
            SqueezelineEntry1.Text = SqueezelineEntry1.Text.TrimEnd().TrimEnd('<');
            //there are 3 versions of document data
            //version 1: ID-cards issued before 2022 have 2 lines with 44 and 40 characters
            // line 1 is usually: "I NLDTESTER   <<IK VER<<  1<<<<<<<<<<<<<<<<<<<<<<<<<", trimmed
            // line 2 is usually: "9999999936NLD3012242311051207208456<<<20"
            // version 2: ID-cards issued since 2022 have 3 lines with 30, 30, and 29 characters
            // line 1 is "IDNLD99999999<<<<<<<<<<<<<<<"
            // line 2 is "9912209600000031122768<<<<76"
            // line 3 is "SPECIMEN<<IK<VER<<<<<<<<<<<<"
            // individual data fields are positioned on same places as in version 1
            // so I chose to build upoon this parsing and convert version 2 and 3 files to version 1
            // version 3: Driver licences issued since 2025 have 2 lines with 44 and 40 characters
            // ignoring first line, positions of the start of data are the same as in version 1
            string[] splits = SqueezelineEntry1.Text.Split('<');
            List<string> docPortions = [.. splits];
            //becomes:
            // "I NLDTESTER   "
            // ""                            (empty)
            // "IK VER"
            // ""                            (empty)
            // "1"
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // ""                            (empty)
            // "9999999936NLD3012242311051207208456"
            // ""                            (empty)
            // ""                            (empty)
            // "20"
            docPortions.RemoveAll(string.IsNullOrEmpty);
            // A 15-character first piece starting with "ID" keeps only its characters at index 5
            // to 8. Fixed placeholder pieces are then inserted at indexes 2 and 4, which restores
            // the first-line structure of the older layout.
            if (docPortions.ElementAt(0).Length == 15 && docPortions.ElementAt(0).Substring(0, 2) == "ID")
            {
                var s = docPortions.ElementAt(0).Substring(5, 4);
                docPortions[0] = s;
                docPortions.Insert(2, "IK VER");
                docPortions.Insert(4, "1");
                s = docPortions.ElementAt(docPortions.Count - 1);
                // Two characters, starting at index 1 of the current last piece, are appended as a
                // new last piece. The piece that is third from the end then loses its last three
                // characters.
                docPortions.Add(s.Substring(1, 2));
                s = docPortions.ElementAt(docPortions.Count - 3);
                docPortions[docPortions.Count - 3] = s.Substring(0, docPortions.ElementAt(docPortions.Count - 3).Length - 3);
            }
            else
                if (docPortions.ElementAt(0).Length == 14 && docPortions.ElementAt(0).Substring(0, 2) == "SP")
            {
                // For a 14-character first piece starting with "SP", the second piece minus its
                // first three characters replaces the first piece. The two RemoveAt(1) calls then
                // drop the original second and third pieces.
                var s = docPortions.ElementAt(1);

                docPortions[0] = s.Substring(3);
                docPortions.RemoveAt(1);
                docPortions.RemoveAt(1);
            }
            else if (docPortions.ElementAt(0).Length == 12 && docPortions.ElementAt(0).Substring(0, 2) == "ID")
            {
                var s = docPortions.ElementAt(0).Substring(5, 7);
                docPortions[0] = s;
                docPortions.Insert(2, "IK VER");
                docPortions.Insert(4, "1");
                s = docPortions.ElementAt(docPortions.Count - 4);
                // The five new pieces are placed before the last three pieces. They are the first
                // six characters of s, the character at index 7 of s, "1", and two fixed
                // "20300101" values.
                docPortions.InsertRange(docPortions.Count - 3 /*and not: 2*/, [s.Substring(0, 6), s.Substring(7, 1), "1", "20300101", "20300101"]);
                s = docPortions.ElementAt(docPortions.Count - 6);
                docPortions[docPortions.Count - 6] = s.Substring(0, s.Length - 3);
            }
            // confidenceFactor is a field, so it must be reset here before this parse adds its
            // points.
            confidenceFactor = 0;
            // The piece fifth from the end acts as a marker. "f" means the surname is the piece
            // fourth from the end. "d" means the surname is the fourth-from-last and
            // third-from-last pieces joined with a space.
            if (docPortions.ElementAt(docPortions.Count - 5).TrimStart(' ').CompareTo("f") == 0)
                _IdCardDataModel.Surname = docPortions.ElementAt(docPortions.Count - 4).TrimStart(' ');
            else if (docPortions.ElementAt(docPortions.Count - 5).CompareTo("d") == 0)
            {
                _IdCardDataModel.Surname = docPortions.ElementAt(docPortions.Count - 4).TrimStart(' ') + " " + docPortions.ElementAt(docPortions.Count - 3);
                //collect the given names
                int lineIndex = 0;
                List<string> givenNames = [];
                // The loop walks backwards from the marker piece itself, collecting pieces until
                // one equals "b". If no piece equals "b", the index drops below zero and ElementAt
                // throws.
                while (docPortions.ElementAt(docPortions.Count - 5 - lineIndex).CompareTo("b") != 0)
                {
                    givenNames.Add(docPortions.ElementAt(docPortions.Count - 5 - lineIndex));
                    lineIndex++;
                }
                //append initials and first names
                for (int nameIndex = 0; nameIndex < givenNames.Count; nameIndex++)
                {
                    // Names were collected from last to first, so initials and first names are
                    // appended in that order. Both are appended to whatever the model already
                    // holds; they are not cleared here.
                    _IdCardDataModel.Initials += givenNames.ElementAt(nameIndex).TrimStart(' ').ElementAt(0) + ".";
                    _IdCardDataModel.FirstName = _IdCardDataModel.FirstName + givenNames.ElementAt(nameIndex).TrimStart(' ') + " ";
                }
            }

            if (44 == SqueezelineEntry1.Text.Length)
                confidenceFactor++;
            string mrzLine1 = GetMcrRow(_countryCode, 1);
            string mrzLine2 = GetMcrRow(_countryCode, 2);
            string mrzLine3 = GetMcrRow(_countryCode, 3);

            // Row 2 holds the birth date in characters 0 to 6, the sex at index 7, and the expiry
            // date in characters 8 to 14. A failed birth-date decode returns before any later
            // field is set.
            if (GetDoE(mrzLine2.Substring(0, 7), out DateTime dtBirthRecognized) == false)
            {
                _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
                return false;
            }
            _IdCardDataModel.Dob = dtBirthRecognized;

            _IdCardDataModel.Sex = mrzLine2.Substring(7, 1);
            if (_IdCardDataModel.Sex == "<")
                _IdCardDataModel.Sex = "n.a."; //no indication is available
            else
                confidenceFactor++;

            if (GetDoE(mrzLine2.Substring(8, 7), out DateTime dtValidRecognized) == true)
            {
                _IdCardDataModel.ValidUntil = dtValidRecognized;
            }
            else
            {
                _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
                return false;
            }

            int lineCounter = 0;
            foreach (var kws in docPortions)
            {
                // The IsEnabled check avoids building each log string when Information logging is
                // off.
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Line " + lineCounter + ": " + kws);
                lineCounter++;
            }

            _ = _PageViewModel.ID_ImageDetailsList.Count(s => s == "+");
            confidenceFactor += 2 == 0 ? 1 : -1;
            // A _countryCode of "521" forces no_id whatever the confidence. Otherwise may_valid
            // needs a confidence of at least 5, and below that Validity keeps its earlier value.
            if(_countryCode == "521")
                _IdCardDataModel.Validity = IdCardDataModel.eValidity.no_id;
            else if (confidenceFactor >= 5)
                _IdCardDataModel.Validity = IdCardDataModel.eValidity.may_valid;

            _PageViewModel.Surname = _IdCardDataModel.Surname;
            _PageViewModel.Initials = _IdCardDataModel.Initials;
            _PageViewModel.FirstName = _IdCardDataModel.FirstName;
            // IdNumber is copied from the model as it is, because this method never sets
            // ID_Number.
            _PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
            // Dates are shown day-first with zero padding, so 5 March 2031 becomes "05-03-2031".
            _PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
            _PageViewModel.Gender = _IdCardDataModel.Sex;
            _PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");
            return true;
        }

    }
}
