/*
 * Runs the ID scan that follows picking an ID type. StartIDScan resolves a ".yolo" file to a path
 * through _GlassyPuppyTrapta and hands that path to a background task. ProcessImageAsync reads the
 * file and sends it to App.Analyzer for text and object detection. ProcessAnalysisResultAsync then
 * crops one detected box into a per-shooter JPEG and shows it on the main thread. Progress and
 * errors are broadcast as string messages through WeakReferenceMessenger.
 */
using Azure;

using Azure.AI.Vision.ImageAnalysis;

using Camera.MAUI;

using Camera.MAUI.ZXingHelper;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

using PrinoVex.Core;
using PrinoVex.GunCage.Controls;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;

using Microsoft.Maui.ApplicationModel.Communication;

using Mollie.Api.Models;

using Newtonsoft.Json;

using NewRelic.MAUI.Plugin;

using Plugin.Maui.Audio;

using Syncfusion.Pdf;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

using Size = Microsoft.Maui.Graphics.Size;
using Color = System.Drawing.Color;
using Rect = System.Drawing.Rectangle;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
	private async void OnIdCardSelected(object sender, EventArgs e)
	{
		// The selector is hidden and its ID type stored on the view model before the scan starts.
		_PageViewModel.IdCardSelectorCtrlIsVisible = false;
		_PageViewModel.IdType = IdCardSelectorCtrl.SelectedIdType();

		await StartIDScan();
	}

	public async Task StartIDScan()
	{
		var file = string.Empty;

		file = GetFile(".yolo");

		string filePath = _GlassyPuppyTrapta.OpenFile(file);

		Debug.WriteLine($"Yolo: {filePath}");

		await Task.Delay(100);
		// The task is discarded, so the caller returns without waiting. ProcessImageAsync catches
		// its own exceptions, so failures surface only as messenger text and debug output.
		_ = Task.Run(() => ProcessImageAsync(filePath));
	}

	async Task ProcessImageAsync(string filePath)
	{
		Debug.WriteLine(" Start async ...");
		try
		{
			WeakReferenceMessenger.Default.Send(new ValueChangedMessage<string>("Started scan ..."));

			var stream = new FileStream(filePath, FileMode.Open);

			using var memoryStream = new MemoryStream();
			stream.CopyTo(memoryStream);
			// Position is reset after copying; otherwise BinaryData would read from the end and
			// get no bytes.
			memoryStream.Position = 0;
			var imageData = BinaryData.FromStream(memoryStream);

			// Read and Objects request text and object detection, but only the object results are
			// used below.
			Response<ImageAnalysisResult> result = await App.Analyzer.AnalyzeAsync(
				imageData,
				VisualFeatures.Read | VisualFeatures.Objects,
				new ImageAnalysisOptions { GenderNeutralCaption = true });

			await ProcessAnalysisResultAsync(result);

			_CaptureImageCompleted.SetDelay(100);

			WeakReferenceMessenger.Default.Send(new ValueChangedMessage<string>("Ended process"));

		}
		catch (Exception ex)
		{
			WeakReferenceMessenger.Default.Send(new ValueChangedMessage<string>("Error processing image: " + ex.Message));
			Debug.WriteLine($"Error processing image: {ex.InnerException}");
		}
	}

	async Task ProcessAnalysisResultAsync(Response<ImageAnalysisResult> result)
	{
		Trace.WriteLine($"Image analysis results:");

		List<ImageBoundingBox> boundingBoxes = new List<ImageBoundingBox>();

		Trace.WriteLine(" Objects:");

		// The first detected object's box is always stored first. A later box is appended only
		// when it is strictly wider and taller than that first one, e.g. 200x120 after 100x60, and
		// it never replaces the first.
		foreach (DetectedObject detectedObject in result.Value.Objects.Values)
		{
			foreach (DetectedTag detectedTag in detectedObject.Tags)
			{
				Trace.WriteLine($"   \"{detectedTag.Name}\", Bounding box {detectedObject.BoundingBox.ToString()}, Confidence {detectedTag.Confidence:F4}");
			}

			ImageBoundingBox firstBox = boundingBoxes.FirstOrDefault();

			if (firstBox == null)
			{
				boundingBoxes.Add(detectedObject.BoundingBox);
			}
			else
			{
				if (firstBox.Width < detectedObject.BoundingBox.Width)
				{
					if (firstBox.Height < detectedObject.BoundingBox.Height)
					{
						boundingBoxes.Add(detectedObject.BoundingBox);
					}
				}
			}
		}

		// This is null when no objects were detected, and then nothing is cropped or shown.
		ImageBoundingBox returnImageBox = boundingBoxes.FirstOrDefault();

		if (returnImageBox != null)
		{
			// For example, Surname "Smith" and IdNumber "123" give capture_Smith_123.jpg. A null
			// surname gives capture__123.jpg.
			_PageViewModel.IdPhotoFilePath = Path.Combine(Engine.GetBrivevioImageProcessingPath, $"capture_{_PageViewModel.Surname}_{_PageViewModel.IdNumber}.jpg");

			// The crop reads the view model's IdImageToProcess, not the analyzed file, and the
			// photo is shown only when CropImage returns true.
			if (ImageProcessing.CropImage(returnImageBox, _PageViewModel.IdImageToProcess, _PageViewModel.IdPhotoFilePath))
			{
				// This code runs on a thread-pool thread from Task.Run, so the UI update is
				// marshalled to the main thread.
				await MainThread.InvokeOnMainThreadAsync(ShowIdPhoto);
			}
		}
	}
}
