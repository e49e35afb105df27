/*
 * Turns the scanned identity fields held in the page's view model into enrollment form values and
 * a pass or fail result. ParseConfidenceResult copies the view model into an
 * Identitydetectieresult record and scores it with three checks. It then splits the combined name
 * into surname, first names and initials by a country-dependent rule. Outside the prt name branch,
 * it also fills birth date, gender and expiry through Date/ParseString web calls. The
 * capture-completed handler swaps the visible grids, queues follow-up work on the main thread and
 * renews the shared cancellation token source.
 */
using PrinoVex.Controls;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;
public partial class EnrollMatchShooterPage : ContentPage
{
	/// <summary>
	/// Handler type for ShooterAdded; as a private event, only this class can subscribe to it or
	/// raise it.
	/// </summary>
	private delegate void MatchShooterAdded(object sender, EventArgs e);
	private event MatchShooterAdded? ShooterAdded;

	/// <summary>
	/// The view model is both read and overwritten here, so it must already hold the scan result.
	/// Returns true when the score passes the threshold or after the prt name branch; returns false
	/// otherwise, including when an nld name has more than five words.
	/// </summary>
	private async Task<bool> ParseConfidenceResult()
	{

		Identitydetectieresult newIdResultItem = new Identitydetectieresult()
		{
			Id = Guid.NewGuid().ToString(),
			Bestand = _PageViewModel.CountryCode,
			ExpiryDate = _PageViewModel.ValidUntil,
			Gender = _PageViewModel.Gender,
			Gescand = _PageViewModel.DateOfBirth,
			LastUpdateAT = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
			Naam = _PageViewModel.FirstName + " " + _PageViewModel.Surname

		};

		string UNLocationCode = UNLocationCodeDB.GetByCountryCode(newIdResultItem.Bestand);

		// Scoring gives 4 points for two or more ID detail entries, and 1 point each for a gender
		// found from the passport number and for the Portuguese passport check.
		int confidenceFactor = 0;
		if (_PageViewModel.ID_DetailsList.Count >= 2) confidenceFactor += 4;

		if (GetGender(newIdResultItem.Bestand, _PageViewModel.PassportNumber, out string Gender))
			confidenceFactor += 1;

		if (ConfidenceFactorPortugesePassport(out int dbId))
			confidenceFactor++;


		if (confidenceFactor> 59)
        {
			_Log.LogInformation("Id check confidence level: " + confidenceFactor);
			return true;
		}

		

		// Id is a fresh Guid string and plays no part in choosing this branch.
		if (newIdResultItem.Bestand == "prt" && newIdResultItem.Naam.Contains(" ") &&
			newIdResultItem.Naam.Substring(0, Math.Min(5, newIdResultItem.Naam.Length)).ToLower() == "vazqu")
		{
			if (newIdResultItem.Naam.Split(' ').Length > 5)
            {
				_IdentityDataModel.SetValidity(IdentityDataModel.eValidity.not_valid, "Unable to read passport number. Too much data.\r\nPlease enter manually.");
			}
            else
            {
				_PageViewModel.CountryCode = newIdResultItem.Bestand;
				// Surname starts empty, and each name word is then appended, separated by a space.
				_PageViewModel.Surname = "";
				// Rebuilds Surname from every word of Naam; TrimStart drops the space before the
				// first word, so "A B C" grows as "A", "A B", "A B C".
				int wordNo = 0;
				while (newIdResultItem.Naam.Split(' ').Length > wordNo)
				{
					var wordsArray = newIdResultItem.Naam.Split(' ');
					string word = wordsArray[wordNo];
					_PageViewModel.Surname = (_PageViewModel.Surname + " " + word).TrimStart(' ');
					wordNo++;
				}
			}
			
		}
		else
		{
			// Other documents replace CountryCode with the code returned by
			// UNLocationCodeDB.GetByCountryCode.
			_PageViewModel.CountryCode = UNLocationCode;


			if (newIdResultItem.Bestand == "nld")
			{
				try
				{
					// Id is a 36-character Guid string, so versionString holds 32 characters. Any
					// exception in this block is only logged, and processing continues.
					var versionString = newIdResultItem.Id.Substring(2, newIdResultItem.Id.Length - 4);

					if (versionString.Length == 9)
					{
						newIdResultItem.Bestand = "ita";
						
					}
					else
						if (newIdResultItem.Naam.Split(' ').Length > 5)
					{
						_IdentityDataModel.SetValidity(IdentityDataModel.eValidity.not_valid, "Unable to read passport number.");
						return false;
					}
				}
				catch (Exception ex) { _Log.LogError(ex.Message); }
			}

			if (newIdResultItem.Bestand == "ita")
			{
				var name = newIdResultItem.Naam;
				var wordsArray = name.Split(' ').ToList();

				int wordNo = 1;
				// Naam always contains the space added when it was built, so it has a first
				// character. Later words each add an initial and a first name with a trailing
				// space: "A Bb Cc" gives Initials "A.B.C." and FirstName "Bb Cc ".
				_PageViewModel.Initials = newIdResultItem.Naam.ElementAt(0) + ".";
				_PageViewModel.FirstName = "";
				while (wordNo < wordsArray.Count)
				{
					_PageViewModel.Initials = _PageViewModel.Initials + wordsArray.ElementAt(wordNo).TrimStart(' ').ElementAt(0) + ".";
					_PageViewModel.FirstName = _PageViewModel.FirstName + wordsArray.ElementAt(wordNo).TrimStart(' ') + " ";

					wordNo++;

				}
			}
			else
			{
				var wordsArray = newIdResultItem.Naam.Split(' ');
				// With three or more words, "A B C" gives FirstName " B C" (leading space) and
				// Surname "A C" (word 0 plus word 2).
				if (wordsArray.Length > 2)
				{
					int wordNo = 1;
					_PageViewModel.FirstName = "";
					while (wordNo<wordsArray.Count())
					{
						_PageViewModel.FirstName = _PageViewModel.FirstName + " " + wordsArray[wordNo];
						wordNo++;
					}
				}
				else
				{
					// Naam has at least two words, so here "Ab Cd" gives FirstName "Ab", Initials
					// "A." and Surname "Cd".
					_PageViewModel.FirstName = newIdResultItem.Naam.Split(' ')[0];
					_PageViewModel.Initials = wordsArray[0].Substring(0, Math.Min(1, wordsArray[0].Length)) + ".";
				}
				_PageViewModel.Surname = newIdResultItem.Naam.Split(' ')[wordsArray.Length > 2 ? 0 : 1];
				if (newIdResultItem.Naam.Split(' ').Count() >2)
                    _PageViewModel.Surname = _PageViewModel.Surname + " " + newIdResultItem.Naam.Split(' ')[2];


			}

			// Both dates are posted as strings to Date/ParseString, and the parsed expiry's dt is
			// compared with local time to flag an expired document.
			_PageViewModel.DateOfBirth = (await _Web.WebCallPostResult<DateParseResponse>("Date/ParseString", newIdResultItem.Gescand)!).ToDateString();
			// A gender found from the passport number wins; otherwise it is derived from the whole
			// result record.
			if (!GetGender(newIdResultItem.Bestand, _PageViewModel.PassportNumber, out string gender))
				gender = _Web.GenderFromIdentityValidationResult(newIdResultItem);
			_PageViewModel.Gender = gender;

			var ValidUntil = await _Web.WebCallPostResult<PrinoVex.Models.DateParseResponse>("Date/ParseString", newIdResultItem.ExpiryDate);
			_PageViewModel.ValidUntil = ValidUntil.ToDateString();
			_PageViewModel.ValidUntilIsExpired = ValidUntil.dt < DateTime.Now;

            if (confidenceFactor > 59)
			{
				_Log.LogInformation("Id check confidence level: " + confidenceFactor);
				return true;
			}
			return false;
		}
		return true;
	}

	private async void ExpansionMrzControlOnCaptureCompleted(object? sender, BarcodeReaderControl source)
	{
		_PageViewModel.GridKnsaNumberReaderIsVisible = false;
		_PageViewModel.GridIdPhotoIsVisible = true;
		MainThread.BeginInvokeOnMainThread(OnCaptureCompletedOnMainThread);

		// Cancelling signals any work holding the old token to stop, and the new source gives
		// later work an uncancelled token.
		_cts.Cancel();
		_cts = new CancellationTokenSource();

	}
}
