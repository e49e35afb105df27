/*
 * Saves a camera snapshot as a JPEG, switches the page to its processing layout and passes the
 * file to ProcessAvatar. ProcessAvatar sets the card-type flags from the file name, uploads the
 * image through Engine and shows the keyboard once member data comes back. The shared
 * _eImageProcessingState field blocks new captures while either step runs, and is set to
 * processing_completed when the flow ends or fails.
 */
using PrinoVex.Controls;
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using PrinoVex.Services;
using Microsoft.Maui.ApplicationModel;
using System.Text;
using PrinoVex.ViewModels;
namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	private async void OnTakePhotoRequested(object sender, EventArgs e)
	{
		// Ignores taps while an earlier capture is still being processed, so a second snapshot
		// cannot overwrite the shared state mid-flow.
		if (_eImageProcessingState == eImageProcessingState.processing_id || _eImageProcessingState == eImageProcessingState.processing_avatar) return;

		try
		{
			CameraViewCtrl.IsBusy = true;

			// The timestamp goes down to hundredths of a second, which keeps the names of
			// successive capture files distinct.
			string filePath = Path.Combine(Engine.GetBrivevioImageProcessingPath, "capture_" + DateTime.Now.ToString("ddMMyyyyHHmmssff") + ".jpg");
			if (await CameraViewCtrl.SaveSnapShot(Camera.MAUI.ImageFormat.JPEG, filePath))
			{
				_eImageProcessingState = eImageProcessingState.processing_id;
				IsPasportChecked = false;
				IsIdCardChecked = false;
				IsDodCardChecked = false;
				CtrlTypeMemberData.IsVisible = true;
				QwertyKeyboardCtrl.IsVisible = false;
				ButtonRegisterGuest.IsVisible = false;
				_PageViewModel.StatusMessage = "Foto wordt verwerkt, even geduld aub...";
				
				await ProcessAvatar(filePath);
			}
		}
		catch (Exception ex)
		{
			_PageViewModel.StatusMessage = "ERROR, even geduld aub...";
			// Resetting the state here lets the guard at the top accept a new capture after a
			// failure.
			_eImageProcessingState = eImageProcessingState.processing_completed;
		}
		finally
		{
			CameraViewCtrl.IsBusy = false;
		}
	}
	private async Task ProcessAvatar(string filePath)
	{
		_eImageProcessingState = eImageProcessingState.processing_avatar;
		
		string fileName = Path.GetFileNameWithoutExtension(filePath);

		if (fileName.Contains(Constants.C_IdCardType_Passport.ToLower()))
		{
			IsPasportChecked = true; IsIdCardChecked = false; IsDodCardChecked = false;
			KeyboardTitle = Languages.GetString("UI_PageEnrollMemberFullName");
		}
		else if (fileName.Contains(Constants.C_IdCardType_IdCard.ToLower()))
		{
			IsPasportChecked = false; IsIdCardChecked = true; IsDodCardChecked = false;
			KeyboardTitle = Languages.GetString("UI_PageEnrollMemberFullName");
		}
		else if (fileName.Contains(Constants.C_IdCardType_ArmedForces.ToLower()))
		{
			IsPasportChecked = false; IsIdCardChecked = false; IsDodCardChecked = true;
			KeyboardTitle = "Kaartnummer";
		}
		ButtonRegisterGuestIsVisible = false;
		await Task.Delay(2500);
		

		var document = await Engine.UploadImageToAzureCloud(filePath);
		if (document != null)
		{
			_PageViewModel.MemberData = document;
			
			QwertyKeyboardCtrlIsVisible = true;
			IdCardSelectorCtrlIsVisible = false;
			ButtonRegisterGuestIsVisible = true;
		}
		
		// This is reached whether or not a document came back; when the upload returned null, the
		// keyboard and register button stay hidden.
		_eImageProcessingState = eImageProcessingState.processing_completed;
	}
    private IDScanPageViewModel _PageViewModel;
}
