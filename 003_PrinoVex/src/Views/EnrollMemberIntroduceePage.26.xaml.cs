/*
 * Code-behind for an enrollment page that collects a member's ID or passport details: it shows a
 * camera for the document, captures a frame to an image file, reads the machine-readable zone
 * through BrivevioImageOCR and fills the view model's name, number, birth date, gender, country
 * and validity fields from fixed character positions or markers in that text. Typed ID numbers are
 * checked as the text changes, on focus loss and on completion, and these checks feed ValidId and
 * IDFlow, which set IdValidId1 and start or stop the camera. Passport parsing runs from a
 * BackgroundWorker that hands OCR to the main thread, with a flag that keeps runs from
 * overlapping; ID capture is parsed directly on tap. The Loaded and Unloaded handlers swap each
 * other, so each load is paired with one cleanup of the worker and the validity timer.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using System.Globalization;
using PrinoVex.Helpers;
using Azure.AI.Vision.ImageAnalysis;
using Newtonsoft.Json;
using PrinoVex.Core;
using System.Drawing;
using PrinoVex.Models;
using Azure;
using Camera.MAUI;
using System.Numerics;
using System.ComponentModel;
using System.Diagnostics;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	public EnrollMemberIntroduceePage()
	{
		InitializeComponent();
	}

	#region On Load and Release Events
	/// <summary>
	/// Runs once per load: it unsubscribes itself and subscribes OnPageUnLoaded, which reverses the
	/// swap, so repeated loads never stack handlers. The title comes from the localized strings
	/// table, and focus goes to the ID number box.
	/// </summary>
	async void OnPageLoaded(object? sender, EventArgs e)
	{
        this.Title = _PageViewModel.StringsEnrollMember.Strings["StrPageTitleDetails"];
		this.Loaded -= OnPageLoaded;
		this.Unloaded += OnPageUnLoaded;
        IDNumberTextBox.Focus();
	}

    void OnPageUnLoaded(object? sender, EventArgs e)
	{
        // The worker is disposed but the field keeps its reference; TakePassportPhoto replaces it
        // with a new worker on the next passport capture.
        if (parseCameraWorker != null) parseCameraWorker.Dispose();

        if (_barcodeReaderValidityWatch!= null)
		{
			// The handler removed depends on the current EnrollmentMode, so the mode must match
			// the one in force when the timer was subscribed; removing a handler that was never
			// added does nothing in .NET, so a mismatch leaves the other handler attached.
			if (_PageViewModel.EnrollmentMode == AppConstants.EnrollmentMode.Passport) _barcodeReaderValidityWatch.Elapsed -= OnPassBarcodeReaderValidityTimedEvent;
			else _barcodeReaderValidityWatch.Elapsed -= OnIDBarcodeReaderValidityTimedEvent;

			// Stopped and disposed before the field is cleared, so a later load starts from a null
			// timer.
			_barcodeReaderValidityWatch.Stop();
			_barcodeReaderValidityWatch.Dispose();
            _barcodeReaderValidityWatch = null;
		}


		this.Unloaded -= OnPageUnLoaded;
        this.Loaded += OnPageLoaded;
	}


	void OnBackTapped() { Backtap(Parent); }

    /// <summary>
    /// Navigates back through SendBackButtonPressed. The yes/no prompt appears only when
    /// DataHasChanged is set; a "no" answer keeps the user on the page, and unchanged data goes
    /// back without asking.
    /// </summary>
    async void Backtap(object? pageParent)
	{
        if (_PageViewModel.DataHasChanged)
        {
            // The message joins the trimmed "lost" text and the "sure" text with a newline; the
            // buttons use the localized yes and no strings.
            var result = await Engine.MsgBoxYesNo(
            _PageViewModel.StringsEnrollMember.Strings["ResLost"].Trim() + "\n" +
            _PageViewModel.StringsEnrollMember.Strings["ResSure"],
            _PageViewModel.StringsEnrollMember.Strings["ResYes"],
            _PageViewModel.StringsEnrollMember.Strings["ResNo"]);

            if (result) this.SendBackButtonPressed();
        }
        else
            this.SendBackButtonPressed();
    }
    #endregion

    #region ID/Pass Document Camera Controls

        /// <summary>
        /// The live document camera. It is non-null only between a toggle-on and the teardown done
        /// by a toggle-off, a parse, or a failed ID check; every teardown disconnects its handler,
        /// clears CameraFrame on the dispatcher and then nulls this field.
        /// </summary>
        CameraView? IdPhotoCamera { get; set; }

        /// <summary>
        /// Switching on clears PasswordPassportPhoto, which re-arms ImageGrabberPassport to capture
        /// one frame. The camera is always created but is placed in CameraFrame only when a camera
        /// exists. Width is MainPageHeight and height is four fifths of it, e.g. 800 gives 640.
        /// Switching off tears the camera down and deletes the saved passport images, ignoring any
        /// failure.
        /// </summary>
        public void OnPassportPhotoToggled(object? sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                _PageViewModel.GridIdPhotoCameraIsVisible = true;
				Engine.PasswordPassportPhoto = "";

				IdPhotoCamera = new CameraView()
				{
					WidthRequest = MainPageHeight,
					HeightRequest = (MainPageHeight * 4) / 5
				};
                if (Engine.GetCameraExists) CameraFrame.Content = IdPhotoCamera;
			}
            else
            {
                _PageViewModel.GridIdPhotoCameraIsVisible = false;

                if (IdPhotoCamera != null)
                {
                    IdPhotoCamera.Handler?.DisconnectHandler();
                    // The dispatched action clears only CameraFrame, so nulling IdPhotoCamera
                    // right after does not affect it.
                    IdPhotoCamera.Dispatcher.Dispatch(() =>
                    {
                        CameraFrame.Content = null;
                    });
						
                    IdPhotoCamera = null;
                }

                try
                {
					// Any exception from deleting the stored images is swallowed, so switching off
					// always completes.
					Engine.DeleteAllDirectoryFilesInPath(Engine.GetBrivevioPassportCameraImagePath, 1);
				}
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Same sequence as the passport toggle, for the ID camera and its image folder, except
        /// that no capture latch is reset because ID capture is driven by TakePhotoTapped.
        /// </summary>
        public void OnIDPhotoToggled(object? sender, ToggledEventArgs e) 
        {
            if (e.Value == true)
            {
                _PageViewModel.GridIdPhotoCameraIsVisible = true;

                IdPhotoCamera = new CameraView()
                {
                    WidthRequest = MainPageHeight,
                    HeightRequest = (MainPageHeight * 4) / 5
                };
                if (Engine.GetCameraExists) CameraFrame.Content = IdPhotoCamera;
            }
            else
            {
                _PageViewModel.GridIdPhotoCameraIsVisible = false;

                if (IdPhotoCamera != null)
                {
                    IdPhotoCamera.Handler?.DisconnectHandler();
                    IdPhotoCamera.Dispatcher.Dispatch(() =>
                    {
                        CameraFrame.Content = null;
                    });

                    IdPhotoCamera = null;
                }

                try
                {
                    Engine.DeleteAllDirectoryFilesInPath(Engine.GetBrivevioIdCameraImagePath, 1);
                }
                catch (Exception) { }
			}
        }
		#endregion

		#region WebCamControl Events


		/// <summary>
		/// One-shot frame grabber for passports: it runs only while PasswordPassportPhoto is empty.
		/// The new path is stored before the file-exists check, so later frames skip this body even
		/// when the file is missing, until a toggle clears the path again. On a failed parse it
		/// shows the placeholder image, tears down the camera and clears IdPassportPhotoCheck.
		/// </summary>
		public void ImageGrabberPassport(object? s, CameraFrameArgs e)
		{
			if(Engine.PasswordPassportPhoto == "")
			{
				Engine.DeleteAllDirectoryFilesInPath(Engine.GetBrivevioPassportCameraImagePath, 1);

				Engine.PasswordPassportPhoto = Engine.GetBrivevioPassportCameraPath();

				if (File.Exists(Engine.PasswordPassportPhoto))
				{
                    _PageViewModel.IdImageToProcess = Engine.PasswordPassportPhoto;
					if (ParseOcrImageResult(_PageViewModel.IdImageToProcess)) _PageViewModel.IdPhotoImage = ImageSource.FromFile(Engine.PasswordPassportPhoto);
					else 
					{ 
						_PageViewModel.IdPhotoImage = Engine.NoPersonImage;
						if(IdPhotoCamera != null)
						{
							IdPhotoCamera.Handler?.DisconnectHandler();
							IdPhotoCamera.Dispatcher.Dispatch(() =>
							{
								CameraFrame.Content = null;
							});

							IdPhotoCamera = null;
							_PageViewModel.IdPassportPhotoCheck = false;
						}
					}
				}
			}
		}

        /// <summary>
        /// Clears the passport camera image folder, then records the ID camera image path as
        /// IdImageToProcess when that file exists; parsing happens later in TakePhotoTapped.
        /// </summary>
        public void ImageGrabberID(object? s, CameraFrameArgs e)
        {
			Engine.DeleteAllDirectoryFilesInPath(Engine.GetBrivevioPassportCameraImagePath, 1);

            var img = Engine.GetBrivevioIdCameraPath();

            if (File.Exists(img))
            {
                _PageViewModel.IdImageToProcess = img;
			}
        }
		#endregion

		#region Barcode Control and Parse ID Barcodes
		private DateTime  lastAutoGenScan = DateTime.MinValue;

		/// <summary>
		/// Dispatches by mode. In passport mode it needs IdPassportPhotoCheck and a captured photo
		/// path; a known offline state cancels at once, and otherwise connectivity is checked again
		/// before the background parse starts. In ID mode it needs IdPhotoCheck set,
		/// IdPassportPhotoCheck clear and a live camera.
		/// </summary>
		public async void TakePhotoTapped (object? sender, TappedEventArgs e) 
		{
            if (_PageViewModel.IdPassportPhotoCheck && _PageViewModel.EnrollmentMode == AppConstants.EnrollmentMode.Passport)
			{
				if (Engine.PasswordPassportPhoto != "")
				{
					// _internetExists is checked again only when it was last true; once false,
					// every tap cancels without asking again.
					if (!_internetExists) await CancelScanPassportPhoto();
					else
					{
						_internetExists = await Engine._AppController.UsingInternet();
						if (_internetExists) TakePassportPhoto();
						else await CancelScanPassportPhoto();
					}
				}
			}
			else if (_PageViewModel.IdPassportPhotoCheck == false && _PageViewModel.IdPhotoCheck == true && _PageViewModel.EnrollmentMode == AppConstants.EnrollmentMode.ID)
			{
				if (IdPhotoCamera != null)
				{
					var img = Engine.GetBrivevioIdCameraPath();

					if (File.Exists(img))
					{
						// IdPhotoCheck is cleared whatever the result, so each arming of the check
						// allows one ID parse. Both outcomes tear down the camera; only success
						// shows the captured file, while failure shows the placeholder.
						_PageViewModel.IdImageToProcess = img;
						bool result = ParseOcrImageResult(_PageViewModel.IdImageToProcess);
						_PageViewModel.IdPhotoCheck = false;
						if (result)  
						{ 
							_PageViewModel.IdPhotoImage = ImageSource.FromFile(img);
                            if (IdPhotoCamera != null)
                            {
                                IdPhotoCamera.Handler?.DisconnectHandler();
                                IdPhotoCamera.Dispatcher.Dispatch(() =>
                                {
                                    CameraFrame.Content = null;
                                });

                                IdPhotoCamera = null;
                            }
						}
						else
						{
							_PageViewModel.IdPhotoImage = Engine.NoPersonImage;
                            if (IdPhotoCamera != null)
                            {
                                IdPhotoCamera.Handler?.DisconnectHandler();
                                IdPhotoCamera.Dispatcher.Dispatch(() =>
                                {
                                    CameraFrame.Content = null;
                                });

                                IdPhotoCamera = null;
                            }

                            _PageViewModel.IdPhotoCheck = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens the image viewer only while _photoStackTapped is set.
		/// </summary>
		async void OnPhotoTapped(object? sender, TappedEventArgs e) { if(_photoStackTapped) await PhotoStackTapped(); }

        /// <summary>
        /// Does nothing while the photo still shows the predefined placeholder. Mobile platforms
        /// push a modal page, using the ToString text with its "File: " prefix removed as the path;
        /// other platforms open a popup and need IdPhotoImage to be a FileImageSource, since the
        /// cast throws otherwise.
        /// </summary>
        async Task PhotoStackTapped()
        {
            var img = _PageViewModel.IdPhotoImage.ToString();

			if (img.Contains(AppConstants.BRIVEVIOPredefinedImage) == false)
            {
                if (Engine.DevicePlatform == Devices.Android | Engine.DevicePlatform == Devices.iOS)
                {
                    img = img.Replace("File: ", "");
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImageViewPage(img));
                }
                else
                {
                    BrivevioPopups.ImageViewPopup newPopup = new();
                    newPopup.url = ((FileImageSource)_PageViewModel.IdPhotoImage).File;
                    Engine.ShowBRIVEVIOPopup(newPopup);
                }
            }
        }



		/// <summary>
		/// Hides the camera and shows the no-internet alert, then clears the toggle and the check
		/// so another passport capture must be started from the toggle.
		/// </summary>
		async Task CancelScanPassportPhoto()
		{
			_PageViewModel.IdPhotoCamera_IsVisible = false;
			await Engine.ShowAlert(_PageViewModel.StringsEnrollMember.Strings["ResPhotoCamera"], _PageViewModel.StringsEnrollMember.Strings["ResNoInternetMessage"], _PageViewModel.StringsEnrollMember.Strings["ResOK"]);
			_PageViewModel.IdPassportPhotoToggled = false;
			_PageViewModel.IdPassportPhotoCheck = false;
		}


		async void TakePassportPhoto()
		{
			// Parsing is started from a BackgroundWorker, which hands its UI work to the main
			// thread; OnPageUnLoaded disposes the worker.
			parseCameraWorker = new BackgroundWorker();
			// Completion only resets _gettingPassportPhotographic, so a failure that skips the
			// resets inside the work handler still releases the guard.
			parseCameraWorker.DoWork += ParseCameraWorkerWhorker;
			parseCameraWorker.RunWorkerCompleted += ParseCameraWorkerCompleted;
			parseCameraWorker.RunWorkerAsync();
			await Task.Delay(10);
		}

		/// <summary>
		/// Re-entry guard for passport parsing: set when a run starts and cleared on the
		/// main-thread callback, in either catch block, and when the worker completes.
		/// </summary>
		bool _gettingPassportPhotographic = false;

		/// <summary>
		/// Runs on the worker thread. It sets the waiting message, pauses briefly, then, when a
		/// photo path exists, runs ParseOcrImageResult on the main thread and blocks with Wait
		/// until it finishes, so the worker completes only after the UI has been updated. The
		/// camera is disconnected and CameraFrame cleared on both outcomes, but the field keeps its
		/// reference.
		/// </summary>
		void ParseCameraWorkerWhorker(object? sender, DoWorkEventArgs e)
		{
			if (!_gettingPassportPhotographic) 
			{
				_gettingPassportPhotographic = true;
				_PageViewModel.IdPhotoResult = "";
				string EzoPassportImage = "";
				if (IdPhotoCamera != null)
				{
					Thread.Sleep(10);
					try
					{
						try
						{
							

							_PageViewModel.IdPhotoResult = "Please wait for photographic data to be ready";
							Thread.Sleep(100);

							if (Engine.PasswordPassportPhoto != "")
							{
								EzoPassportImage = Engine.PasswordPassportPhoto;
								_PageViewModel.IdImageToProcess = Engine.PasswordPassportPhoto;
								MainThread.InvokeOnMainThreadAsync(() =>
								{
								bool result = ParseOcrImageResult(Engine.PasswordPassportPhoto);
								_PageViewModel.IdPassportPhotoCheck = false;
								_gettingPassportPhotographic = false;
                                if (result)
                                {
                                    _PageViewModel.IdPhotoImage = ImageSource.FromFile(EzoPassportImage);
                                    
									if (IdPhotoCamera != null)
									{
										IdPhotoCamera.Handler?.DisconnectHandler();
										IdPhotoCamera.Dispatcher.Dispatch(() =>
										{
											CameraFrame.Content = null;
										});
									}
								}
								else
								{
									_PageViewModel.IdPhotoImage = Engine.NoPersonImage;
                                    if (IdPhotoCamera != null)
                                    {
                                        IdPhotoCamera.Handler?.DisconnectHandler();
                                        IdPhotoCamera.Dispatcher.Dispatch(() =>
                                        {
                                            CameraFrame.Content = null;
                                        });
                                    }
                                }
								}).Wait();
							}
						}
						catch (Exception ex)
						{
							// Inner failures are logged and release the guard; the outer handler
							// instead writes the failure text to IdPhotoResult.
							_Log.LogError(ex.Message);
							_gettingPassportPhotographic = false;
						}
					}
					catch (Exception ex)
					{
						_PageViewModel.IdPhotoResult = "Take photograph failed: " + ex.Message;
						_gettingPassportPhotographic = false;
					}
				}
			}
		}

		void ParseCameraWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
		{
			_gettingPassportPhotographic = false;
			return;
		}

		/// <summary>
		/// Parses the MRZ of an image into the view model and OCRChunk. A null region from
		/// GetMrzChunk returns false. Passport mode needs exactly 88 characters and reads fixed
		/// positions; ID mode needs ValidateMrz to pass and reads by markers. Both clear
		/// OCRChunk.TextLines on every exit, and the clamped region image is published to
		/// PlainIdImage on success.
		/// </summary>
		bool ParseOcrImageResult(string Image) 
		{ 
			var dte = new DateParseResponse();
			// Both collections are shared through OCRChunk and cleared first, so a dictionary Add
			// of an existing key cannot fail on a second parse.
			OCRChunk.TextLines.Clear();
			OCRChunk.ParsedInfo.Clear();

			var mrzRegion = BrivevioImageOCR.GetMrzChunk(this, Image);
			if (mrzRegion != null)
			{
                var ocr = new BrivevioImageOCR();
				var tr = ocr.ParseRegionText(mrzRegion);

				// The OCR text with spaces removed is the single line that every position below
				// indexes into.
				var trText = tr._trTextNoSpaces;
				OCRChunk.TextLines.Add(trText);

				var nullchars = new char[] { '<' };

				if (_PageViewModel.EnrollmentMode == AppConstants.EnrollmentMode.Passport)
				{
					if (trText.Length == 88)
					{
						try
						{
							// Characters 5 to 43, leading '<' trimmed, remaining '<' turned into
							// commas: "ABC<<DEF<<<" becomes "ABC,,DEF,,,".
							string Name = trText.Substring(5, 39).TrimStart(nullchars);
							Name = Name.Replace('<', ',');
							_PageViewModel.Surname = Name;
							_PageViewModel.IdValidId1 = true;

							_PageViewModel.SelectedGenderPosition = 0;
                            OCRChunk.Surname = Name;
                            OCRChunk.ParsedInfo.Add("Name", Name);

							// Characters 44 to 52 form the document number and 54 to 56 the
							// country code, each with trailing '<' trimmed; idRow2 is everything
							// from character 64 on.
							string passp = trText.Substring(44, 9).TrimEnd(nullchars);
                            _PageViewModel.IdNumber = passp; //PassportNumber
                            OCRChunk.ParsedInfo.Add("PassportNumber", passp);

							string countryCode = trText.Substring(54, 3).TrimEnd(nullchars);

							var idRow2 = trText.Substring(64);

							// Seven characters starting eleven after the first country code in
							// idRow2; if the code is absent IndexOf gives -1 and the read starts
							// at offset 10.
							string passport = idRow2.Substring(idRow2.IndexOf(countryCode) + 11, 7);
							
							passport = IDCheckHelper.GetCheckDigit(passport, out var checkDigitSuccess);
							// limit is 4 when the check digit passes and 3 when it fails, so
							// ValidityOk is true only when the check digit passes; the popup shows
							// only when it fails.
							var limit = (checkDigitSuccess ? 1 : 0) + 3;
							OCRChunk.ValidityOk = (limit == 4);

							if (!OCRChunk.ValidityOk)
							{
                                BrivevioPopups.ValidityOk valityokPopup = new();
                                valityokPopup.lblvalityok.Text = _PageViewModel.StringsEnrollMember.Strings["ResErrVerifyID"];
                                valityokPopup.lblparsekey.Text = _PageViewModel.StringsEnrollMember.Strings["ResStatusResult"];
                                valityokPopup.lblparseresult.Text = "";
                                valityokPopup.lbllimit.Text = string.Empty;
								valityokPopup.urlgradient.Url = AppConstants.AlertMessage;
								// The close handler hides the stop button, shows the stop text,
								// zeroes the count, stops the timer and closes after a one-second
								// pause on the calling thread.
								valityokPopup.StopTimeAndCloseButton.Clicked += async (object? s, EventArgs e) => {
									valityokPopup.btnStopTime.IsVisible = false;
									valityokPopup.StackStopTimeText.IsVisible = true;
									valityokPopup.Count = 0.0;
									valityokPopup.timer.Stop();
									Thread.Sleep(1000);
									valityokPopup.Close();
								};
                                Engine.ShowBRIVEVIOPopup(valityokPopup);
                            }
							else
							{
								// Cleared on the passport path; the ID path sets it to true after
								// a full parse.
								_PageViewModel.IdDetailsKnown = false;

								DateTime bdate;
								string BirthDate = "";
								var birthDate = trText.Substring(13, 6);

								// The parsed date is shifted forward 100 years before it reaches
								// the picker and ParsedInfo, e.g. a parsed 1925-03-04 is shown as
								// 04/03/2025.
								if (IDCheckHelper.ValidDate(birthDate, out bdate))
								{
									var birthDay = bdate.AddYears(100);

									_PageViewModel.BirthDateSelectionTracking = _PageViewModel.EnrollBirthDatePicker.Date = birthDay;
									BirthDate = birthDay.ToString("dd/MM/yyyy");
									OCRChunk.ParsedInfo.Add("BirthDate", BirthDate);

									int genderId = 0;

									// Character 20 selects female for "F", male for "M" and the
									// other entry for anything else; genderId is the enum value
									// used as an index into GenderList.
									var gender = trText.Substring(20, 1) == "F" ? _PageViewModel.FemaleString : (trText.Substring(20, 1) == "M" ? _PageViewModel.MaleString : _PageViewModel.MaleFemaleString);
									if (gender == _PageViewModel.FemaleString) genderId = (int)AppConstants.Gender.female;
									else if (gender == _PageViewModel.MaleString) genderId = (int)AppConstants.Gender.male;
									else if (gender == _PageViewModel.MaleFemaleString) genderId = (int)AppConstants.Gender.other;
									
									_PageViewModel.SelectedGenderPosition = genderId;
									OCRChunk.Gender = _PageViewModel.GenderList[genderId];
									OCRChunk.ParsedInfo.Add("Gender", _PageViewModel.GenderList[genderId]);

									var nationality = trText.Substring(54, 3).TrimStart(nullchars);
									// IndexOf returns -1 when "RSA" is missing; cc is then null and
									// the nationality read from the zone is used.
									var cc = nationality.IndexOf("RSA") >= 0 ? nationality.Substring(nationality.IndexOf("RSA")) : null;
									if (cc != null)
										_PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf(IDCheckHelper.GetCountryCodeString(cc));
									else
										_PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf(IDCheckHelper.GetCountryCodeString(nationality));

									OCRChunk.ParsedInfo.Add("Nationality", nationality);

									var passportValidDate = idRow2.Substring(idRow2.IndexOf(countryCode) + 18, 7);
									string valid;
									var passportDate = DateTime.MinValue;

									dte.dt = passportDate;
									// DateParse replaces dte through its out parameter; the first
									// six of the seven characters are the date and the check
									// outcome decides ValidityOk below.
									checkDigitSuccess = IDCheckHelper.DateParse(passportValidDate.Substring(0, 6), out dte);
									limit = (checkDigitSuccess ? (int)1 : (int)0) + 113;

									OCRChunk.ValidityOk = (limit == 114);

									if (OCRChunk.ValidityOk)
									{
										valid = dte.dt.ToString("dd/MM/yyyy");
										dte = null;

										OCRChunk.ParsedInfo.Add("PassportValidDate", passportValidDate + '(' + valid + ')');
										_PageViewModel.IdValidDate = valid;

										// Clamps the region to the bitmap: a width above
										// bitmapwidth becomes bitmapwidth minus 1, and an overrun
										// past the right edge becomes bitmapwidth minus X, e.g.
										// width 1000, X 200, width 900 gives 800. The third check
										// compares Y plus Height with bitmapheight and, when
										// exceeded, sets Width and OcrFrameWidth to bitmapheight
										// minus Y.
										if (mrzRegion.Add.Width.Value > Engine.bitmapwidth) mrzRegion.Add.Width = new Dimension((double)Engine.bitmapwidth - 1.0);

										if ((mrzRegion.Add.X + mrzRegion.Add.Width) > (Engine.bitmapwidth)) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapwidth - mrzRegion.Add.X);
										if ((mrzRegion.Add.Y + mrzRegion.Add.Height) > (Engine.bitmapheight)) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapheight - mrzRegion.Add.Y);

										OCRChunk.InputImageWithFrame = OCRChunk.imageCVR.ToBitmap();
										_PageViewModel.PlainIdImage = ImageSource.FromStream(() => { return Engine.BitmapToStream(OCRChunk.imageCV.ToBitmap()); });
									}
								}
							}
							OCRChunk.TextLines.Clear();
							// Returns the last ValidityOk written: false when the check digit
							// fails; when it passes and the birth date parses, the expiry-date
							// result; when it passes but the birth date does not parse, true.
							return OCRChunk.ValidityOk;
						}
						catch(Exception ex)
						{
							_Log.LogError(ex.Message + " to parse as '" + trText + "'.");
							OCRChunk.TextLines.Clear();
							return false;
						}
					}
                    else OCRChunk.TextLines.Clear(); return false;
					
				}
				else if (_PageViewModel.EnrollmentMode == AppConstants.EnrollmentMode.ID)
                {
					
					// ValidateMrz reads TextLines[0], the line added above, so the list must not
					// be cleared before this call.
					if (BrivevioImageOCR.ValidateMrz(this, OCRChunk.TextLines[0]))
					{
						try
						{
							var IDRow1 = OCRChunk.TextLines[0];
                            // The ID number is the text between two BrivevioIDRow markers and the
                            // country code is the text before BrivevioIDCountryRow; a code missing
                            // from CountryCodesList gives position -1.
                            var IDNumber = Engine.ParseOnMarker(IDRow1, AppConstants.BrivevioIDRow, AppConstants.BrivevioIDRow).TrimEnd(nullchars);
							_PageViewModel.IdNumber = IDNumber;
							OCRChunk.ParsedInfo.Add("ID Number", IDNumber);

							var SAcountryCode = Engine.ParseOnMarker(IDRow1, "", AppConstants.BrivevioIDCountryRow);
							_PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf(SAcountryCode);
							OCRChunk.ParsedInfo.Add("Nationality", SAcountryCode);

							var idRow2 = OCRChunk.TextLines[0];
							var DateOfBirth = IDRow1.Substring(0, 6);
							// The first six characters must be digits in yyMMdd form or ParseExact
							// throws and the method returns false. The null provider uses the
							// current culture, whose two-digit year window decides the century,
							// e.g. "490101" becomes 2049 and "500101" 1950 under the default
							// Gregorian setting.
							var birthDay = DateTime.ParseExact(DateOfBirth, "yyMMdd", null);

							dte.dt = birthDay;
							OCRChunk.ParsedInfo.Add("BirthDate", Engine.DisplayParsedDate(birthDay, dte, Engine.LanguageString()));
							_PageViewModel.BirthDateSelectionTracking = birthDay;
							OCRChunk.BirthDate = _PageViewModel.BirthDateSelectionTracking.ToString("dd-MM-yyyy");

							var femalemarker = 'F';
							var malemarker = 'M';

							// The gender character is read just before "RSA" and compared with
							// single-character markers; the nested check decides between the
							// male and other entries.
							var gender = IDRow1.Substring(IDRow1.IndexOf("RSA") -1, 1) == femalemarker.ToString()  ? _PageViewModel.GenderList[(int)AppConstants.Gender.female] : (IDRow1.Substring(IDRow1.IndexOf("RSA") - 1, 1) == malemarker.ToString() ? _PageViewModel.GenderList[(int)AppConstants.Gender.male] : _PageViewModel.GenderList[(int)AppConstants.Gender.other]);
							// When "RSA" is absent the index used above is -2, Substring throws
							// and the catch returns false. gender comes from GenderList, so its
							// index is always found.
							var genderId = _PageViewModel.GenderList.IndexOf(gender);
							_PageViewModel.SelectedGenderPosition = genderId;
							OCRChunk.Gender = _PageViewModel.GenderList[genderId];
							OCRChunk.ParsedInfo.Add("Gender", _PageViewModel.GenderList[genderId]);

							// Surnames lie between the marker followed by '3' and the one followed
							// by '5'; first names lie between the '5' and '6' markers, each with
							// trailing '<' trimmed.
							var Surnames = Engine.ParseOnMarker(idRow2, AppConstants.BrivevioIDRow + '3', AppConstants.BrivevioIDRow + '5').TrimEnd(nullchars);
                            _PageViewModel.Surname = Surnames; //Surname
                            OCRChunk.Surname = Surnames;
							OCRChunk.ParsedInfo.Add("Surnames", Surnames);
							_PageViewModel.IdValidId1 = true;

							var name = Engine.ParseOnMarker(idRow2, AppConstants.BrivevioIDRow + '5', AppConstants.BrivevioIDRow + '6').TrimEnd(nullchars);
							OCRChunk.ParsedInfo.Add("First Names", name);

							// Split on spaces: one part fills FirstNames1, two fill both fields,
							// three fill both and record the third in ParsedInfo; four or more
							// parts leave both fields unchanged. For example "ANNA MARIE" gives
							// "ANNA" and "MARIE".
							var first = name.Split(' ');
                            if (first.Length == 1)
                                _PageViewModel.FirstNames1 = name.Replace('<', ' ');
                            else if (first.Length == 2)
							{
								_PageViewModel.FirstNames1 = first[0].Replace('<', ' ');
								_PageViewModel.FirstNames2 = first[1].Replace('<', ' ');
							}
							else if (first.Length == 3)
							{
								_PageViewModel.FirstNames1 = first[0].Replace('<', ' ');
								_PageViewModel.FirstNames2 = first[1].Replace('<', ' ');
								OCRChunk.ParsedInfo.Add("Third Name", first[2]);
							}
                            _PageViewModel.IdTagInputText = Engine.NameTag(_PageViewModel.FirstNames1);

                            // A full ID parse marks the details known and filled, unlike the
                            // passport path, which clears IdDetailsKnown.
                            _PageViewModel.IdDetailsKnown = true;
							_PageViewModel.IdFilled = true;

							if (mrzRegion.Add.Width.Value > Engine.bitmapwidth) mrzRegion.Add.Width = new Dimension((double)Engine.bitmapwidth - 1.0);

							if ((mrzRegion.Add.X + mrzRegion.Add.Width) > Engine.bitmapwidth) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapwidth - mrzRegion.Add.X);
							if ((mrzRegion.Add.Y + mrzRegion.Add.Height) > Engine.bitmapheight) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapheight - mrzRegion.Add.Y);

							OCRChunk.InputImageWithFrame = OCRChunk.imageCVR.ToBitmap();
							_PageViewModel.PlainIdImage = ImageSource.FromStream(() => { return Engine.BitmapToStream(OCRChunk.imageCVR.ToBitmap()); });
							OCRChunk.TextLines.Clear();
							return true;
						}
						catch (Exception ex)
						{
							_Log.LogError(ex.Message + " to parse as '" + OCRChunk.TextLines[0] + "'.");
							OCRChunk.TextLines.Clear();
							return false;
						}
					}
					else OCRChunk.TextLines.Clear(); return false;
				}

				// Reached only when EnrollmentMode is neither Passport nor ID, since both of those
				// branches always return. Only the Country value "South Africa/ Suid Afrika"
				// parses fields; any other value goes straight to the clamp and returns true.
				try
				{
					switch (Country)
					{
						case "South Africa/ Suid Afrika":
							try
							{
								string BirthDate = "";
								var birthDate = trText.Substring(13, 6);
								// The date check comes from Engine.ValidDate here rather than
								// IDCheckHelper. The picker gets the date shifted 100 years, while
								// BirthDate keeps the unshifted date in dd-MM-yyyy form.
								bool checkDigitSuccess = Engine.ValidDate(birthDate, out var bdate);
								if (checkDigitSuccess)
								{
									var birthDay = bdate;
									var limit = (checkDigitSuccess ? (int)1 : (int)0) * 1 + 57;
									BirthDate = birthDay.ToString("dd-MM-yyyy");
									_PageViewModel.BirthDateSelectionTracking = _PageViewModel.EnrollBirthDatePicker.Date = bdate.AddYears(100);

									int i = 0;
									// Stops at the first GenderList entry that matches: female for
									// "F", male for "M", or the other entry whatever the
									// character, so an other entry placed earlier in the list wins
									// over a later match.
									foreach (string gender in _PageViewModel.GenderList)
									{
										if (trText.Substring(20, 1) == "F" && gender == _PageViewModel.FemaleString)
										{
											_PageViewModel.SelectedGenderPosition = i;
											break;
										}
										else if (trText.Substring(20, 1) == "M" && gender == _PageViewModel.MaleString)
										{
											_PageViewModel.SelectedGenderPosition = i;
											break;
										}
										else if (gender == _PageViewModel.MaleFemaleString)
										{
											_PageViewModel.SelectedGenderPosition = _PageViewModel.GenderList.IndexOf(_PageViewModel.MaleFemaleString);
											break;
										}
										i++;
									}

									var f = trText.Substring(54, 3).TrimStart(nullchars);
									// Throws when "RSA" is missing from the code; the inner catch
									// logs at debug level and the method still goes on to the
									// clamp and returns true.
									var cc = f.Substring(f.IndexOf("RSA"));
									_PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf(IDCheckHelper.GetCountryCodeString(cc));

									string countryCode = trText.Substring(54, 3).TrimEnd(nullchars);
									var idRow2 = trText.Substring(64);

									var passportValidDate = idRow2.Substring(idRow2.IndexOf(countryCode) + 18, 7);
									string valid;
									limit = 0;
									var passportDate = DateTime.MinValue;

									dte.dt = passportDate;
									checkDigitSuccess = IDCheckHelper.DateParse(passportValidDate.Substring(0, 6), out dte);
									limit = (checkDigitSuccess ? (int)1 : (int)0)  + 113;

									OCRChunk.ValidityOk = (limit == 114);
									// Unlike the passport path, the formatted date and ParsedInfo
									// entries are written whether or not DateParse succeeded.
									valid = dte.dt.ToString("dd/MM/yyyy");
									dte = null;

									OCRChunk.ParsedInfo.Add("PassportValidDate", passportValidDate + '(' + valid + ')');
									_PageViewModel.IdValidDate = valid;
									OCRChunk.ParsedInfo.Add("Gender", _PageViewModel.GenderList[_PageViewModel.SelectedGenderPosition]);
									OCRChunk.ParsedInfo.Add("Nationality", f);
									OCRChunk.ParsedInfo.Add("BirthDate", BirthDate);
								}
							}
							catch (Exception ex) { _Log.LogDebug("Could not parse the date. (Exception: " + ex.Message + ")"); }
							break;
					}

					if (mrzRegion.Add.Width.Value > Engine.bitmapwidth) mrzRegion.Add.Width = new Dimension((double)Engine.bitmapwidth - 1.0);

					if ((mrzRegion.Add.X + mrzRegion.Add.Width) > (Engine.bitmapwidth)) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapwidth - mrzRegion.Add.X);
					if ((mrzRegion.Add.Y + mrzRegion.Add.Height) > (Engine.bitmapheight)) mrzRegion.Add.Width = _PageViewModel.OcrFrameWidth = new Dimension((double)Engine.bitmapheight - mrzRegion.Add.Y);

					OCRChunk.InputImageWithFrame = OCRChunk.imageCVR.ToBitmap();
					_PageViewModel.PlainIdImage = ImageSource.FromStream(() => { return Engine.BitmapToStream(OCRChunk.imageCVR.ToBitmap()); });
					return true;
				}
				catch (Exception ex)
				{
					_Log.LogError("Error converting date '" + trText + "'. (Exception: " + ex.Message + ")");
				}
			}
			return false;
		}

		/// <summary>
		/// Reads seven characters starting eleven after countryCode in idRow2, passes them through
		/// GetCheckDigit and parses the result as yyMMdd only when the check passes. Any exception
		/// is logged at information level, and the returned response keeps dt as constructed when
		/// parsing does not happen.
		/// </summary>
		async Task<DateParseResponse> ParsePassportValidDate(string idRow2, string countryCode)
		{
			var dte = new DateParseResponse();
			string passportValidDate = "";
			try
			{
				passportValidDate = idRow2.Substring(idRow2.IndexOf(countryCode) + 11, 7);
				passportValidDate = IDCheckHelper.GetCheckDigit(passportValidDate, out var checkDigitSuccess);
				if (checkDigitSuccess)
				{
					var validDate = DateTime.ParseExact(passportValidDate, "yyMMdd", null);
					dte.dt = validDate;
				}
			}
			catch (Exception ex)
			{
				if (_Log.IsEnabled(LogLevel.Information))
					_Log.LogInformation("Error converting pasport valid date " + passportValidDate + ". (Exception: " + ex.Message + ")");
			}
			return dte;
		}

		/// <summary>
		/// Records every detected tag name in lower case and keeps one bounding box, the tallest
		/// seen, compared once per tag; only a strictly taller box replaces it, so with heights
		/// 120, 300, 300 the first 300 box stays. The crop is saved as
		/// capture_{Surname}_{IdNumber}.jpg and shown on the main thread; no object or a failed
		/// crop shows the placeholder and makes the photo grid visible.
		/// </summary>
		async Task CropIdPhotoFromAnalysis(Response<ImageAnalysisResult> result)
		{
			List<ImageBoundingBox> boxes = new List<ImageBoundingBox>();
			Trace.WriteLine(" Objects:");
			foreach (DetectedObject detectedObject in result.Value.Objects.Values)
			{
				foreach (DetectedTag tag in detectedObject.Tags)
				{
					_PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
					Trace.WriteLine("   Object: '" + tag.Name + "', Bounding box: " + detectedObject.BoundingBox.ToString());
					if (boxes.Count > 0)
					{
						var largestBox = boxes[0];
						if (largestBox.Height >= detectedObject.BoundingBox.Height) continue;
					}
					boxes.Clear();
					boxes.Add(detectedObject.BoundingBox);
				}
			}

			if (boxes.Count > 0)
			{
				var photoBox = boxes.First();
				if (photoBox != null)
				{
					_PageViewModel.IdPhotoFilePath = Path.Combine(Engine.GetBrivevioImageProcessingPath, "capture_" + _PageViewModel.Surname + "_" + _PageViewModel.IdNumber + ".jpg");
					if (ImageProcessing.CropImage(photoBox, _PageViewModel.IdImageToProcess, _PageViewModel.IdPhotoFilePath))
					{
						await MainThread.InvokeOnMainThreadAsync(() => ShowIdPhoto());
						return;
					}
				}
			}

			_PageViewModel.IdPhotoImage = Engine.NoPersonImage;
			_PageViewModel.GridIdPhotoIsVisible = true;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Read from the app's ID configuration on every access, so a change there applies to the
		/// next check.
		/// </summary>
		string Country { get { return Engine._AppController._IdConfig.Strings["StrCountry"]; } }

		/// <summary>
		/// Skips hidden senders. A valid ID sets SelectedGenderPosition from the digit second from
		/// the end, which must be a digit or Convert.ToInt32 throws. IDFlow then runs without being
		/// awaited.
		/// </summary>
		void IDNumberTextBox_Unfocused(object? sender, FocusEventArgs e)
		{
			if (ObjectIsVisible(this, sender) == false) return;
			var tb = sender as TextBox;
			var ii = IDCheckHelper.IDCheck(Country, tb.Text, _PageViewModel);
            _PageViewModel.IdValidId1 = ii;
			if (ii) { _PageViewModel.SelectedGenderPosition = Convert.ToInt32((tb.Text.Substring(tb.Text.Length - 2, 1))); ValidId("Enroll Member ID Number", true); }
			else ValidId("Enroll Member ID Number", false, AppConstants.TextID);

			IDFlow(tb.Text);
		}

		void FirstNames1TextBox_Unfocused(object? sender, FocusEventArgs e)
		{
			if (ObjectIsVisible(this, sender) == false) return;
            var tb = sender as TextBox;
			// A null text is treated as empty before NameTag builds the tag.
			string s = tb.Text != null ? tb.Text.ToString() : "";
            _PageViewModel.IdTagInputText = Engine.NameTag(s);
		}
        
		/// <summary>
		/// Filters ID text by length. Over 13 without the input tag, or 12 with neither tag,
		/// reverts to the old text. Exactly 13 is checked as a date-prefixed number. 11, or 14 and
		/// 15 with the input tag, goes to the last branch; 14 or 15 without it is already caught by
		/// the first branch.
		/// </summary>
		void OnEnrollIDEntered(object? sender, TextChangedEventArgs e)
		{
			if (ObjectIsVisible(this, sender) == false) return;
			var tb = sender as TextBox;
			var s = tb != null && tb.Text != null ? tb.Text : "";

            var it = IDCheckHelper.InputTag(s);
            var m1 = it.Contains(_PageViewModel.BrivevioInputTag.Trim());
			var tag = it.Contains(AppConstants.IdDocumentCountryCode.Trim());

			if (e.NewTextValue.Length > 13 && m1 == false)
			{
				tb.Text = e.OldTextValue;
                _PageViewModel.IdValidId1 = false;
				return;
			}
			else if(e.NewTextValue.Length < 13 && e.NewTextValue.Length > 11 && m1 == false)
            {
                if (tag == false)
                {
                    tb.Text = e.OldTextValue;
                    _PageViewModel.IdValidId1 = false;
					return;
				}
            }
            else if(e.NewTextValue.Length == 13)
            {
                // Any failure reverts the text and marks the ID invalid: a non-numeric value when
                // the country and input tag match, a first-six-character date that ValidDate
                // rejects, or a last character that is not a digit. "8001015009087" passes with
                // "800101" as the date and 7 as the ending.
                var id = true;
                try
                {
					long llid;
					if (Country == "South Africa/ Suid Afrika" && m1 == true)
                    {
                        if (!long.TryParse(e.NewTextValue, out llid))
                            throw new Exception(_PageViewModel.LogSouthAfrica + _PageViewModel.StringsEnrollMember.Strings["EnrollMemberIDMsg1"]);
                    }
                    id = Engine.ValidDate(s.Substring(0, 6), out var dt);
					if (id == false) throw new Exception("Error parsing date.");
					id = Convert.ToInt32(s.Substring(s.Length - 1), CultureInfo.CurrentCulture) >= 0;
                }
                catch (Exception) 
                {
                    id = false;
					tb.Text = e.OldTextValue;
                    
                }

                _PageViewModel.IdValidId1 = id;
				return;
            }
			else if(e.NewTextValue.Length == 11 || e.NewTextValue.Length == 14 || e.NewTextValue.Length == 15)
            {
                int r;
                long l;
                bool t = false, i1;

				if (m1)
				{
					// Text that is not a whole number marks the ID invalid.
					if (!long.TryParse(e.NewTextValue, out l)) { _PageViewModel.IdValidId1 = false; return; }
					// r is GetNumeric's result as an int; only a non-negative value sets
					// IdValidId1, and a negative one leaves it unchanged.
					l = BrivevioTextFieldFilterBehavior.GetNumeric(l);
					r = Convert.ToInt32(l);
                    if (r >= 0) _PageViewModel.IdValidId1 = true;
				}
				else if (tag)
				{
					// Characters 4 to 9, trailing '@' trimmed, must pass the date check and the
					// text must contain one of the listed codes, otherwise the old text is
					// restored. Any text containing "SA" selects "RSA", so the AUS and ENG cases
					// apply only when "SA" is absent.
					i1 = Engine.ValidDate(s.Substring(4, 6).TrimEnd(new char[] { '@' }), out var dt);
					_PageViewModel.IdValidId1 = t = (i1 && (s.Contains("RSA") || s.Contains("SA") || s.Contains("AUS") || s.Contains("ENG")));
                    if (t == false)
                        tb.Text = e.OldTextValue;
					else
                    {
						if (s.Contains("RSA") || s.Contains("SA")) _PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf("RSA");
						else if (s.Contains("AUS")) _PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf("AUS");
						else if (s.Contains("ENG")) _PageViewModel.SelectedCountryPosition = _PageViewModel.CountryCodesList.IndexOf("ENG");
					}
				}
			}
		}

        /// <summary>
        /// Parses the entry as a whole number and uses GetNumeric's digits, so leading zeros are
        /// lost: "0123" becomes "123". IDCheck on that value gives the final IdValidId1, and a
        /// valid ID takes its gender position from the digit second from the end.
        /// </summary>
        void IdNumber2EntryCompleted(object? sender, EventArgs e)
        {
            Entry? id = sender as Entry;
            if (id != null)
			{
                string i = id.Text;
                if (!long.TryParse(i, out var n)) { _PageViewModel.IdValidId1 = false; return; }
                string value = BrivevioTextFieldFilterBehavior.GetNumeric(n).ToString();
                
                _PageViewModel.IdValidId1 = value.Length == 13 ? true : false;
                _PageViewModel.IdValidId1 = IDCheckHelper.IDCheck(Country, value, _PageViewModel);

				if (_PageViewModel.IdValidId1) { _PageViewModel.SelectedGenderPosition = Convert.ToInt32((value.Substring((value.Length - 2), 1))); ValidId("Enroll Member ID Number", true); }
                else ValidId("Enroll Member ID Number", false, AppConstants.TextID);
            }
        }

        /// <summary>
        /// Returns at once when nothing has changed. A non-null ID turns auto-generate on and takes
        /// the filtered number and gender digit from FilteredID; null turns it off. IdDetailsKnown
        /// ends up as whether AddIDImageList returned a positive count, and an invalid ID is
        /// reported through ValidId with "ID mask".
        /// </summary>
        async Task IDFlow(string IDval)
		{
			if (_PageViewModel.DataHasChanged == false) return;

			if (IDval != null)
			{
				_PageViewModel.AutoGenerate_IsChecked = true;

				var str = IDCheckHelper.FilteredID(Country, IDval);
				_PageViewModel.SelectedGenderPosition = Convert.ToInt32(str.Item2);
				_PageViewModel.IdNumber = str.Item1;
			}
			else
				_PageViewModel.AutoGenerate_IsChecked = false;

			try
			{
				int count = await AddIDImageList();
				if (_PageViewModel.IdImageDetailsList.Count > 0 && _PageViewModel.IdDetailsKnown) await Task.Delay(10);
				_PageViewModel.IdDetailsKnown = count > 0;
				await Task.Delay(10);
			}
			catch (Exception ex)
			{
				_Log.LogError(ex.Message);
				return;
			}
			if(_PageViewModel.IdValidId1 == false) ValidId("ID mask", false);
		}

		/// <summary>
		/// The order matters: the ID flow updates the view model before ShowValidResult reads it,
		/// and the messages are updated last.
		/// </summary>
		async void Update_Select_And_Validate()
		{
			await IDFlow(IDNumberTextBox.Text);
			await ShowValidResult();
			Update_Validation_Messages();
		}

		void Update_Validation_Messages()
		{
		}

        /// <summary>
        /// Only "Enroll Member ID Number" has handling, and IdValidId1 is set to test for any id. A
        /// failure shows the placeholder and tears down the camera; a success starts the camera
        /// once, guarded by _IDFilled. On failure value needs at least six characters, since its
        /// first six are read as a date.
        /// </summary>
        void ValidId(string id, bool test, string value = "") 
		{
            switch (id)
            {
                case "Enroll Member ID Number":
                    if (test == false)
					{
						_PageViewModel.IdPhotoImage = Engine.NoPersonImage;
                        string str = value.Substring(0, 6);
                        int ix = -1;
                        var dobdate = Engine.ValidDate(str, out var dt);
                        var IdCheck = IDCheckHelper.GetCheckDigit(value, out var okToSave) == value.Substring(value.Length - 1, 1);
                        if (dobdate)
						{
							IdCheck = IDCheckHelper.GetCheckDigit(value, out okToSave) == value.Substring(value.Length - 1, 1);
							// ix is 0 when the date fails, 2 or 1 by IdValidId1 when the date and
							// check digit both pass, and stays -1, the default case, when the date
							// passes but the check digit does not.
							if (IdCheck) ix = _PageViewModel.IdValidId1 ? 2 : 1;
						}
						else ix = 0;

						String e;
                        switch (ix)
                        {
                            case 0:
                                e = AppConstants.TextID;
                                break;
                            case 1:
                                e = "Invalid date.";
                                break;
                            case 2:
                                e = "Invalid ending.";
                                break;
							default:
								e = "Invalid";
								break;
                        }
						if(IdPhotoCamera != null)
						{
							// This teardown disposes the handler and clears CameraFrame directly
							// rather than through the dispatcher, then clears IdPhotoCheck.
							IdPhotoCamera.Handler?.Dispose();
							CameraFrame.Content = null;

							IdPhotoCamera = null;

							_PageViewModel.IdPhotoCheck = false;
						}
					}
                    else 
                    {
                        if (_IDFilled == false) 
                        {
                            _IDFilled = true;
							if (IdPhotoCamera != null ) IdPhotoCamera.Start();
						}
					}
                    break;
                default: break;
            }
            _PageViewModel.IdValidId1 = test;
        }

        /// <summary>
        /// Clears IdImageDetailsList with short delays around it and returns count, which stays
        /// zero here, so IDFlow sets IdDetailsKnown to false.
        /// </summary>
        private async Task<int> AddIDImageList() 
        {
            int count = 0;

			await Task.Delay(3);

			_PageViewModel.IdImageDetailsList.Clear();
			await Task.Delay(10);
            return count;
        }
		#endregion

		#region Region Class
		/// <summary>
		/// Holds a rectangle, 10 by 10 at the origin by default, and the text and indented JSON of
		/// an image analysis result. SetRegionParseResult throws on a null result and reads the
		/// first text block, so a result with no blocks throws, then calls the completion hook.
		/// </summary>
		public class MrzRegion
		{
			#region Private Member Properties

			private string? _textResult = null;
			private string? _parseResult = null;
			private string? _trTextNoSpaces = null;

			public delegate void RegionParseHandler();
			public event RegionParseHandler? RegionParseComplete;

			private Bitmap? _regionBitmapCopy = null;

			private int _regionWidth = 10;
			private int _regionHeight = 10;
			public int _regionX = 0;
			public int _regionY = 0;

			#endregion

			#region Class Constructors
			public MrzRegion()
			{
			}

			public MrzRegion(int regionX, int regionY, int regionWidth, int regionHeight)
			{
				_regionWidth = regionWidth;
				_regionHeight = regionHeight;
				_regionX = regionX;
				_regionY = regionY;
			}
			#endregion
			#region Class Functions

			public void SetRegionParseResult(ImageAnalysisResult result)
			{
				if (result == null) throw new Exception();
				else
				{
					if (result != null)
					{
						string? text = null;
						text = result.Read.Blocks[0].Lines.ToString();
						_textResult = text;
						// The whole analysis result is kept as indented JSON through
						// Newtonsoft.Json, alongside the first block's lines as text.
						_parseResult = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);

						OnRegionParseComplete();
					}
				}
			}

			void OnRegionParseComplete()
			{
			}


			#endregion
		}
		#endregion

        #region IdPhotoCamera Worker
		/// <summary>
		/// Created anew for each passport capture in TakePassportPhoto and disposed when the page
		/// unloads.
		/// </summary>
		BackgroundWorker? parseCameraWorker = null;

		#endregion
	}
