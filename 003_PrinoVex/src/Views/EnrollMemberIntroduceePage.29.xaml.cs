using Azure;
using Azure.AI.Vision.ImageAnalysis;
using System.Threading;
using static PrinoVex.Enums.GlobalDefaults;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
	{

		#region Camera handling

		/// <summary>
		/// Read the text from the image: stream in option
		/// </summary>
		/// <param name="filePath"></param>
		private async Task GetPhotoFromID(string filePath)
		{
			FileStream? fileStream = null;
			try
			{
				_CaptureImageCompleted.SetDelay(100);

				// Create a client
				var imageAnalysisClient = new ImageAnalysisClient(new Uri(sslBackEnd), new AzureKeyCredential(_AzureCommunicationKey));

				CancellationTokenSource cancellationTokenSource = new();

				var options = new ImageAnalysisOptions()
				{
					Language = _localeCultureInfo!.Equals(CaptureImageDefaults.CIDdutchDefaultsStringBuilderString) ? "nl" : "en-US",
					GenderNeutralCaption = true,
					SmartCropsAspectRatios = new[] { (float)2.3156 }
				};

				// FileShare.Read lets other readers keep the photo open while it is analysed.
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				MemoryStream memoryStream = new MemoryStream();
				await fileStream.CopyToAsync(memoryStream);

				// Only the Read (text) feature is requested; the file is sent as one byte array
				// copied from the buffered stream.
				var AnalysisResult = await imageAnalysisClient.AnalyzeAsync(BinaryData.FromBytes(memoryStream.ToArray()), VisualFeatures.Read, options, cancellationTokenSource.Token);

				// Extract data from response
				await this.DumpResultData(AnalysisResult);

				// Show result
				fileStream.Seek(0, SeekOrigin.Begin);//Non-seekable stream error:No image input data was provided
				MemoryStream memoryStreamImageSource = new MemoryStream();
				await fileStream.CopyToAsync(memoryStreamImageSource!);

				// This calls the overload taking the analysis result, not this method again.
				await GetPhotoFromID(AnalysisResult);

				// Step back, now sufficient Data for both file_type : now display for acceptance by user
				_CaptureImageCompleted.Cancel();
				// Both paths are set only after analysis and processing finished; any exception
				// skips them and leaves earlier values in place.
				_PageViewModel!.IdPhotoFilePath = filePath;
				_PageViewModel.IdImageToProcess = filePath;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine($"GetPhotoFromID failed for '{filePath}': {ex}");
			}
			finally
			{
				// Runs on success and on failure, so the file handle is always released.
				if (fileStream != null)
				{
					fileStream.Dispose();
					fileStream = null;
				}
			}
		}//GetPhotoFromID


		#endregion

	}
