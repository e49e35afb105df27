/*
 * Fills the enrolment page's identity fields from a scanned ID card. The code counts how many
 * scans in the view model's image list have finished, and the count decides the next step: none
 * finished starts the scans (or a mock path), two finished parses the text, and any other count
 * marks the card invalid. Parsing reads name fields from the first text line and dates from a line
 * containing "10<". The results are written to both `_IdCardDataModel` and `_PageViewModel`, which
 * these methods share.
 */
using Camera.MAUI;
using PrinoVex.ControlsMobile;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Maui.Popup;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using static PrinoVex.Enums.GlobalDefaults;
using PrinoVex.Enums;
using Color = Microsoft.Maui.Graphics.Color;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    async Task<bool> GetIdDetails()
    {
        // Only entries equal to "Scan gereed" or "Scan onderbroken" count, so other entries in the
        // list do not change the branch taken.
        int n = _PageViewModel.ID_ImageDetailsList.Count(item => ((item == "Scan gereed") || (item == "Scan onderbroken")));
        switch (n)
        {
			case 0:
				// When `MockReadIdScanNoMock` is outside 0 to 4, no inner case matches and control
				// falls through to the normal delay-and-scan path below.
				if (MockIdScansOnOff)
				{
					switch (MockReadIdScanNoMock)
					{
						case 0:
							_PageViewModel.ID_DetailsList.Add(DateTime.Now.ToString() + ": Default mock test 0");
							_PageViewModel.ID_ImageDetailsList.Add("identiteitskaart");
							_PageViewModel.ID_ImageDetailsList.Add("Scan gereed");
							_PageViewModel.BitmapImageFrontFilepath = @"C:\Users\testuser\AppData\Local\Packages\8c8b54eb-ab09-4ae7-a6a3-361135f83ca5_ncyqkzzh71214\LocalState\Pictures\IDCardFrontImageRef.jpg";
							_PageViewModel.BitmapImageBackFilepath = @"C:\Users\testuser\AppData\Local\Packages\8c8b54eb-ab09-4ae7-a6a3-361135f83ca5_ncyqkzzh71214\LocalState\Pictures\IDCardBackImageRef.jpg";
							
							_IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
							_PageViewModel.Surname = _IdCardDataModel.Surname;
							_PageViewModel.Initials = _IdCardDataModel.Initials;
							_PageViewModel.FirstName = _IdCardDataModel.FirstName;
							_PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
							_PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
							_PageViewModel.Gender = _IdCardDataModel.Sex;
							_PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");
							return (true);

						case 1:
							_PageViewModel.IdFrontFilepath = await _MockData.GetIdCardFrontImageFilepath();
							_PageViewModel.IdBackFilepath = await _MockData.GetIdCardBackImageFilepath();
							_PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card;
							// This is the only mock case that leaves the page. It returns false
							// after navigating.
							await NextPage();
							return (false);

						case 2:
							await GetIdFrontAsync(new CameraResult(), _PageViewModel.IdType, GlobalDefaults.eIdFront.first_check);
							_PageViewModel.ID_DetailsList.Add(DateTime.Now.ToString() + ": Default mock test 0");
							_PageViewModel.ID_DetailsList.Add("ERROR: identiteitskaart handmatig toegevoegd (met mockdata).");
							return (true);

						case 3:
							await _MockData.SetIdCardDataModel();
							_PageViewModel.ID_DetailsList.Add(DateTime.Now.ToString() + ": Default mock test 0");
							return (true);

						case 4:
							_IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
							bool tf = false;
							return (tf);
					}
				}
				await Task.Delay(delay);
				if (MockDataOnOff)
				{
					SetMockId();
				}
				else
				{
					// Front and back captures run at the same time. The method returns only after
					// both tasks finish.
					await Task.WhenAll(GetIdFrontAsync(new CameraResult(), _PageViewModel.IdType, GlobalDefaults.eIdFront.first_check), GetIdBackAsync(new CameraResult(), _PageViewModel.IdType, GlobalDefaults.eIdFront.first_check));
				}
				return (true);

            case 2:
				await SetIdCardDataModel();
				_PageViewModel.Surname = _IdCardDataModel.Surname;
				_PageViewModel.Initials = _IdCardDataModel.Initials;
				_PageViewModel.FirstName = _IdCardDataModel.FirstName;
				_PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
				_PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
				_PageViewModel.Gender = _IdCardDataModel.Sex;
				_PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");
                return (true);

			// Counts of 1, 3 or more mean the scans are in an unexpected state. The card is marked
			// invalid and the caller gets false.
			default:
				_IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
				return (false);
		}
	}

	async Task<bool> ConfirmIdBackandSide()
    {
		// The match is exact: the list must hold an entry equal to "identiteitskaart", not merely
		// a line containing it.
		if (_PageViewModel.ID_DetailsList.Contains("identiteitskaart"))
		{
			// The id type switches to the back side only after the user has answered the alert.
			await AlertMessageCtrl.WaitForResponse("Scan ook de achterkant!", Colors.Green, default(CancellationToken), true);
			_PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_back;
			return (true);
		}
		return (false);
	}

	/// <summary>
	/// Returns true when the date line was parsed or when no card entry exists. Returns false only
	/// when a card entry exists but no line contains "10&lt;".
	/// </summary>
	async Task<bool> SetIdCardDataModel()
    {
		if (this._PageViewModel.ID_DetailsList.Contains("identiteitskaart"))
		{
			int logCounter = 0;
			foreach (string line in _PageViewModel.ID_DetailsList)
			{
				// Logs each recognised line with its position so the raw text can be compared with
				// the fields parsed from it.
				_Log.LogInformation("Line " + logCounter.ToString() + ": " + _PageViewModel.ID_DetailsList[logCounter], Array.Empty<object>());
				logCounter = logCounter + 1;
			}

			//-------------------------Look for name and additional details in the Machine Readable Line 1 section---------------------------------------------------------------
			List<string> mrz1Fields = this._PageViewModel.ID_DetailsList[0].Split('<').ToList<string>();		
			int cntMrz1Fields = mrz1Fields.Count();

			// If this check fails, the card is marked invalid but parsing continues. The return
			// value still depends only on the date line.
			if ((cntMrz1Fields >= 5) && (mrz1Fields[1] == "NLD"))
			{
				this._IdCardDataModel.Surname = mrz1Fields[4];
				this._PageViewModel.Surname = _IdCardDataModel.Surname;
				this._IdCardDataModel.FirstName = "";
				for (int iField = 5; iField < cntMrz1Fields; iField++)
				{
					this._IdCardDataModel.FirstName = this._IdCardDataModel.FirstName + mrz1Fields[iField] + " ";
				}
				this._PageViewModel.FirstName = _IdCardDataModel.FirstName;
				// Only the view model copy is trimmed. The model's first name keeps a trailing
				// space, which leaves an empty last entry when it is split below.
				this._PageViewModel.FirstName = this._PageViewModel.FirstName.TrimEnd(' ');

				this._IdCardDataModel.Initials = "";
				foreach (string initial in _IdCardDataModel.FirstName.Split(' ').ToList())
				{
					// Empty pieces come from that trailing space and from doubled spaces, and they
					// are skipped. For example, "JAN PIETER " gives the initials "J.P.".
					if (initial !="")
					{
						this._IdCardDataModel.Initials = this._IdCardDataModel.Initials + initial.TrimStart(' ').ElementAt<char>(0) + ".";
					}
				};
				this._PageViewModel.Initials = _IdCardDataModel.Initials;
			}
			else
			{
				this._IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
			}

			//-------------------------Look for date of birth details in the Machine Readable Line 2 section---------------------------------------------------------------
			if (_PageViewModel.ID_DetailsList.Any(line => line.Contains("10<")))
			{
				// `Any` above guarantees a match, so `FirstOrDefault` returns a line here. Spaces
				// are removed so that the fixed offsets below line up.
				string mrz2Fields = _PageViewModel.ID_DetailsList.Where(line => line.Contains("10<")).FirstOrDefault().Replace(" ","").Trim();
				// The first six characters are read as yyMMdd, with day at offset 4 and month at
				// offset 2. `int.Parse` throws if any of them is not a digit.
				int dobday = int.Parse(mrz2Fields.Substring(4, 2));
				int dobmonth = int.Parse(mrz2Fields.Substring(2, 2));

				int dobyear = 0;
				// Two-digit years below 30 are treated as 2000s and the rest as 1900s. For
				// example, "05" becomes 2005 and "85" becomes 1985.
				if (int.Parse(mrz2Fields.Substring(0,2)) < 30)
				{
				   dobyear = 2000 + int.Parse(mrz2Fields.Substring(0, 2));
				}
				else
				{
					dobyear = 1900 + int.Parse(mrz2Fields.Substring(0, 2));
				}

				// Throws if the parsed month or day is out of range for that year.
				DateTime idDateTimeFilesList = new DateTime(dobyear, dobmonth, dobday);
				this._IdCardDataModel.Dob = idDateTimeFilesList;
				this._PageViewModel.DateOfBirth = idDateTimeFilesList.ToString("dd-MM-yyyy");

				// The expiry date is taken from a fixed offset from the start of the spaced-stripped
				// line: the six characters starting at position 8, parsed as yyMMdd. A line
				// that differs from that layout yields the wrong six characters or throws.
				DateTime validuntil = DateTime.ParseExact(mrz2Fields.Substring(8,6), "yyMMdd", null);
				this._IdCardDataModel.ValidUntil = validuntil;
				this._PageViewModel.ValidUntil = validuntil.ToString("dd-MM-yyyy");
				return (true);
			}
			else
			{
				this._IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
				return (false);
			}
		}
		// With no card entry, the model is marked invalid but its current values are still copied
		// to the page, and the method reports true.
		this._IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
		_PageViewModel.Surname = _IdCardDataModel.Surname;
		_PageViewModel.Initials = _IdCardDataModel.Initials;
		_PageViewModel.FirstName = _IdCardDataModel.FirstName;
		_PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
		_PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
		_PageViewModel.Gender = _IdCardDataModel.Sex;
		_PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");
		return (true);
    }
}
