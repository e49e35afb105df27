/*
 * Turns OCR output from image analysis into identity fields on the page view model. All recognised
 * text lines are flattened from every block and scanned in order for the first line that opens an
 * ID-card or passport machine-readable zone (MRZ). The matched lines and a document type label go
 * to ParseMRZ, and its result fills the guest's name, document, date and nationality properties.
 * The method returns true only when an MRZ is found and ParseMRZ returns non-null; anything else,
 * including any exception, yields false.
 */
using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.Models;
using PrinoVex.Services;
using MauiShell = Microsoft.Maui.Controls.Shell;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage
{
    #region OCR Helper Methods

    private async Task<bool> ProcessIdentityDocumentDetails(Azure.Response<Azure.AI.Vision.ImageAnalysis.ImageAnalysisResult> result)
    {
        try
        {
            // Get all recognized text lines
            var textLines = result.Value.Read.Blocks
                .SelectMany(block => block.Lines)
                .Select(line => line.Text.Trim())
                .Where(text => !string.IsNullOrEmpty(text))
                .ToList();


            // Try to find MRZ lines (they contain specific patterns)
            // Passports have 2 lines of 44 chars, ID cards have 3 lines of 30 chars
            List<string> mrzLines = [];
            string mrzType = string.Empty;

            // Normalize lines for robust MRZ detection (remove spaces, avoid OCR artifacts)

            // Detect MRZ lines only (strict matching, no fallback)
            bool foundMrz = false;
            for (int i = 0; i < textLines.Count; i++)
            {
                // Spaces are removed only for the prefix and length tests, while the lines added
                // to mrzLines keep their internal spaces, so ParseMRZ receives them as OCR
                // produced them.
                var normLine = textLines[i].Replace(" ", "");

                // 3-line MRZ (ID Card): IDNLD... (varied length, >=25 chars)
                if (i + 2 < textLines.Count)
                {
                    // This needs two more lines after index i, so with 5 lines an ID card can
                    // start at index 2 at the latest. It is tested before the passport check, so
                    // an "IDNLD" line wins at the same index.
                    if (normLine.StartsWith("IDNLD", StringComparison.Ordinal) && normLine.Length >= 25)
                    {
                        mrzLines.Add(textLines[i]);
                        mrzLines.Add(textLines[i + 1]);
                        mrzLines.Add(textLines[i + 2]);
                        mrzType = "ID Card";
                        foundMrz = true;
                        break;
                    }
                }

                // 2-line MRZ (Passport): P<NLD... (varied length, >=35 chars)
                if (i + 1 < textLines.Count)
                {
                    var normLine2 = textLines[i + 1].Replace(" ", "");
                    // Both lines must reach 35 characters once spaces are removed, but only the
                    // first is checked for the "P<NLD" prefix.
                    if (normLine.StartsWith("P<NLD", StringComparison.Ordinal) && normLine.Length >= 35 &&
                        normLine2.Length >= 35)
                    {
                        mrzLines.Add(textLines[i]);
                        mrzLines.Add(textLines[i + 1]);
                        mrzType = "Passport";
                        foundMrz = true;
                        break;
                    }
                }
            }

            if (!foundMrz)
            {
                return false;
            }

            // Reaching this point means foundMrz is true, so the list holds 2 or 3 lines.
            if (mrzLines.Count > 0)
            {
                var mrzData = ParseMRZ(mrzLines, mrzType);

                if (mrzData != null)
                {
                    // Update the page view model with MRZ data
                    _PageViewModel.GuestFirstName = mrzData.FirstName ?? string.Empty;
                    _PageViewModel.GuestLastName = mrzData.LastName ?? string.Empty;
                    // The document number fills both IdNumber and DocumentNumber.
                    _PageViewModel.IdNumber = mrzData.DocumentNumber ?? string.Empty;
                    _PageViewModel.DateOfBirth = mrzData.DateOfBirth ?? string.Empty;
                    // The expiry date is written as year-month-day, and a null date gives an empty
                    // string.
                    _PageViewModel.IdValidTo = mrzData.IdValidTo?.ToString("yyyy-MM-dd") ?? string.Empty;
                    _PageViewModel.IdCardImage = string.Empty;
                    _PageViewModel.DocumentNumber = mrzData.DocumentNumber ?? string.Empty;
                    _PageViewModel.IdType = mrzData.IdType;
                    _PageViewModel.Gender = mrzData.Gender ?? string.Empty;
                    _PageViewModel.Nationality = mrzData.Nationality ?? string.Empty;


                    return true;
                }
            }

            return false;
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory is reported as false after a forced collection, just like "no MRZ
            // found".
            GC.Collect();
            return false;
        }
        catch (Exception ex)
        {
            // Other exceptions are only traced, so a caller cannot tell a failure apart from an
            // image without an MRZ.
            System.Diagnostics.Trace.WriteLine($"Exception: {ex.Message}\n{ex.StackTrace}");
            return false;
        }
    }

    #endregion
}
