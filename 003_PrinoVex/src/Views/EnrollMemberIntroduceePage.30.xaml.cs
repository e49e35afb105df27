/*
 * Handles a captured ID image file during member enrollment. DoD card front and back captures go
 * to their own analyzers and return early. Any other ID type is buffered into memory, shown on the
 * camera control and sent to Azure image analysis with a 30-second cutoff. On success, the
 * extracted fields are shown, the guest-details grid is hidden and the keyboard opens for the
 * birthplace before the ID type is set to completed.
 */
using Azure.AI.Vision.ImageAnalysis;
using Microsoft.Extensions.Logging;
using static PrinoVex.Enums.GlobalDefaults;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	#region ID Check

	private async Task ProcessIdImage(string filePath)
	{
		try
		{
			if (File.Exists(filePath))
			{
				// The front capture stores its path in both view-model fields before analysis,
				// while the back branch stores no path.
				if (_PageViewModel.IdType == eIdTypes.dod_card_front)
				{
					_PageViewModel.IdFrontPageFilePath = filePath;
					_PageViewModel.IdImageToProcess = filePath;

					if (await AnalyzeDodCardFront())
					{
						_Log.LogInformation("ID card analysis completed successfully.");
					}

					return;
				}

				if (_PageViewModel.IdType == eIdTypes.dod_card_back)
				{
					if (await AnalyzeDodCard())
					{
						_Log.LogInformation("ID card analysis completed successfully.");
					}

					return;
				}

				// The image source reads its stream lazily through a factory on the UI thread, so
				// it gets its own copy rather than sharing the stream consumed by analysis.
				var memoryStream = new MemoryStream();
				var memoryStreamImageSource = new MemoryStream();

				using (var fileStream = File.OpenRead(filePath))
				{
					await fileStream.CopyToAsync(memoryStream);
				}

				memoryStream.Seek(0, SeekOrigin.Begin);
				await memoryStream.CopyToAsync(memoryStreamImageSource);

				memoryStreamImageSource.Seek(0, SeekOrigin.Begin);

				MainThread.BeginInvokeOnMainThread(() => GuavaCameraCtrlImageSource = ImageSource.FromStream(() => memoryStreamImageSource));

				// The copy above left this stream at its end, so without rewinding BinaryData
				// would read no bytes.
				memoryStream.Seek(0, SeekOrigin.Begin);

				// Make sure there isn't an infinite wait time for this task. If so, then log the issue and abort the ID check.
				var cts = new CancellationTokenSource();
				cts.CancelAfter(TimeSpan.FromSeconds(30));

				var result = await vision.AnalyzeAsync(BinaryData.FromStream(memoryStream),
						VisualFeatures.Tags | VisualFeatures.Caption | VisualFeatures.Objects | VisualFeatures.Read | VisualFeatures.SmartCrops | VisualFeatures.People,
						cancellationToken: cts.Token);

				// This check covers the case where the token fired but the call returned without
				// throwing; the result is discarded.
				if (cts.Token.IsCancellationRequested)
				{
					_Log.LogError("Analyzing the ID took too long, the check is being cancelled.");
					_CaptureImageCompleted.SetDelay(100);

					return;
				}

				await GetPhotoFromID(result);

				// One field per line, taken from the view model after GetPhotoFromID.
				LabelPassportData.Text = _PageViewModel.IdNumber + "\n" + _PageViewModel.Surname + "\n" + _PageViewModel.Initials + "\n" + _PageViewModel.DateOfBirth + "\n";
				_CaptureImageCompleted.Cancel();
				_PageViewModel.GridGetGuestDetailsIsVisible = false;

				await DisplayAlertAsync("Vul de volgende gegevens in...", "Geboorteplaats dient handmatig ingevoerd te worden, aangezien ID documenten alleen de plaats van afgifte toont.", "okay");

				_PageViewModel.KeyboardTitle = "Vul de geboorteplaats in:";
				_PageViewModel.QwertyKeyboardCtrlIsVisible = true;
				QwertyKeyboardCtrl.SetFocus();

				_PageViewModel.IdType = eIdTypes.completed;
			}
			else
			{
				_CaptureImageCompleted.Cancel();
			}
		}
		catch (TaskCanceledException ex)
		{
			_Log.LogError(ex, "This can be ignored as the user aborted the ID check.");
			_CaptureImageCompleted.SetDelay(100);
		}
		catch (Exception ex1)
		{
			_Log.LogError(ex1, "{Message}", ex1.Message);
			await DisplayAlertAsync("Foutmelding", "De volgende fout is opgetreden tijdens het ID scan proces:\n\n" + $"{ex1.Message}", "okay");
		}
	}

	#endregion
}
