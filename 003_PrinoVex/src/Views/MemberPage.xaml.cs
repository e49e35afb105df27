/*
 * Code-behind for a member administration page that links XAML controls, a header bar and a
 * MemberPageViewModel, which holds the current member in MemberData. The constructor binds both
 * view models, wires header bar actions and event subscriptions, and starts the data load. Combo
 * box selections write into MemberData, and MemberData property changes move the combo boxes back
 * to the matching entry. Button handlers mostly hand off to the view model (navigate, save,
 * delete, reactivate) or open other pages. The remaining handlers open PDF viewers or start XLS
 * report generation.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Controls;
using PrinoVex.ControlsModels;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.XlsReports;
using PrinoVex.XlsReports.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using PrinoVex.Database.Models;
using System.ComponentModel;
using System.Globalization;

#nullable disable
namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    private readonly ILogger<MemberPage> _Log;
    /// <summary>
    /// Holds the most recent file picker result; only its FullPath is passed on, into
    /// MemberData.FileName.
    /// </summary>
    private FileResult _fileResult;
    #region Private Fields
    #region Private Readonly Fields
    private readonly MemberPageViewModel _PageViewModel;                        /// <summary>
    /// HeaderBar class member
    /// </summary>
    private readonly HeaderBarMemberPageControlViewModel headerBarViewModel;                /// <summary>
    /// Constant for error messages
    /// </summary>
    private readonly string _errorMessage;
    #endregion
    #region Private NOT Readonly Fields
    #endregion
    #endregion
    /// <summary>
    /// Used only to list the MemberData attributes offered as columns in the dynamic XLS report
    /// popup.
    /// </summary>
    private DynamicXlsGenerator dynamicXlsGenerator;
    /// <summary>
    /// Initializes a new instance of the <see cref="MemberPage"/> class.
    /// Constructor
    /// </summary>
    public MemberPage()
    {
        // Must run first: headerBar, BirthDate and the other named controls used below are created
        // by InitializeComponent.
        InitializeComponent();
        // Header bar
        headerBarViewModel = new HeaderBarMemberPageControlViewModel()
        {
            HeaderTitle = string.Empty,
            ButtonBackIsEnabled = true,
            ButtonBackIsVisible = true,
            ButtonNextIsEnabled = true,
            ButtonNextIsVisible = true
        };
        headerBar.BindingContext = headerBarViewModel;
        // The header bar receives the page's own handlers, so its back, next, search and mail
        // queue actions run code defined on this page.
        headerBar.AddMenuActionBack(OnPreviousClicked);
        headerBar.ButtonNextPressed(OnNextClicked);
        headerBar.AddSearchTextChanged(SearchTextEventHandler);
        headerBar.AddMailQueuePressed(OnHeaderActionClicked);
        // The date picker uses Dutch culture formatting, whatever the device culture is.
        BirthDate.Culture = new CultureInfo("nl-NL");
        // viewmodel
        _Log = App.Logger.CreateLogger<MemberPage>();
        _PageViewModel = new MemberPageViewModel(App.Logger.CreateLogger<MemberPageViewModel>());
        // The page binds to the page view model, while the header bar keeps its own binding
        // context set above.
        this.BindingContext = _PageViewModel;
        // When not stand-alone, the club name from the engine's settings goes into the title;
        // stand-alone mode uses a fixed name instead.
        if (!App.Engine.IsStandAlone)
        {
            Title = $"{App.Engine.ClubSettings.Name} Leden administratie";
        }
        else
        {
            Title = $"BRIVEVIO Leden administratie (StandAlone)";
        }

        // Set popup size to Zero
        _PageViewModel.PopupHeight = 0;
        _PageViewModel.PopupWidth = 0;

        // UpdateLid_Cat is subscribed before MemberData changes are watched, so the raise in
        // PreLoadEntry_Finished also updates the category box.
        _PageViewModel.OnLid_CatChanged += UpdateLid_Cat;
        dynamicXlsGenerator = new DynamicXlsGenerator();
        // Subscribes to the MemberData instance present at construction time.
        _PageViewModel.MemberData.PropertyChanged += OnPageMemberDataChanged;
        // The lists and the first member load as the page is made.
        RefreshView();
    }

    /// <summary>
    /// Selects the category combo box entry whose ID equals lid_Cat and stops at the first match;
    /// if no entry matches, the current selection stays as it is.
    /// </summary>
    private void UpdateLid_Cat(int lid_Cat)
    {
        foreach (var searchType in _PageViewModel.SearchTypes_Member_Category)
        {
            if (searchType.ID == lid_Cat)
            {
                // Setting SelectedItem raises the category SelectionChanged handler, which writes
                // the same ID back into MemberData.Lid_Cat.
                ComboBoxSearchType_Member_Category.SelectedItem = searchType;
                break;
            }
        }
    }
    /// <summary>
    /// Event handler for PropertyChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPageMemberDataChanged(object sender, PropertyChangedEventArgs e)
    {
        // A null sender is ignored; otherwise the property name decides which combo box is brought
        // in line with MemberData.
        if (sender == null)
            return;
        var fieldName = e.PropertyName;
        // The category, gender and member type boxes follow the member shown (the gender and type
        // boxes show nothing for a value not in their list); all other names are ignored.
        switch (fieldName)
        {
            case "Lid_Cat":
                UpdateLid_Cat(_PageViewModel.MemberData.Lid_Cat);
                break;
            case "Geslacht":
                _PageViewModel.SearchSelectedIndex_Gender = MemberPageViewModel.IndexOfName(_PageViewModel.SearchTypes_Gender, _PageViewModel.MemberData.Geslacht);
                break;
            case "S_Lid":
                _PageViewModel.SearchSelectedIndex_S_Lid = MemberPageViewModel.IndexOfName(_PageViewModel.SearchTypes_S_Lid, _PageViewModel.MemberData.S_Lid);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Event handler for ComboBoxSearchType_GenderSelectionChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBoxSearchType_Gender_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // The selected entry's Name becomes the gender text, even when that Name is null.
        if (ComboBoxSearchType_Gender.SelectedItem is SearchType selectedType)
            _PageViewModel.MemberData.Geslacht = selectedType.Name;
    }

    /// <summary>
    /// Event handler for ComboBoxSearchType_S_LidSelectionChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBoxSearchType_S_Lid_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // Unlike the gender box, an entry with a null Name is skipped and S_Lid keeps its value.
        if (ComboBoxSearchType_S_Lid.SelectedItem is SearchType selectedType && selectedType.Name != null)
            _PageViewModel.MemberData.S_Lid = selectedType.Name;
    }

    /// <summary>
    /// Event handler for ComboBoxMemberCategorySelectedIndexChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBoxSearchType_Member_Category_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (ComboBoxSearchType_Member_Category.SelectedItem is SearchType selectedType)
        {
            // The selected entry's ID is looked up again in the category list; an item not found
            // there changes nothing.
            var category = _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(gt => gt.ID == selectedType.ID);
            if (category != null)
            {
                _PageViewModel.MemberData.Lid_Cat = category.ID;
            }
        }
    }
    /// <summary>
    /// Event handler for PreLoadEntryFinished
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PreLoadEntry_Finished(object sender, Syncfusion.Maui.Inputs.EntryFocusedEventArgs e)
    {
        // Runs when the entry loses focus: it copies the selected category into MemberData and
        // raises OnLid_CatChanged, which calls UpdateLid_Cat. Any exception ends in the empty
        // catch and is not passed on.
        try
        {
            if (ComboBoxSearchType_Member_Category.SelectedItem != null)
            {
                SearchType selectedCategory = ComboBoxSearchType_Member_Category.SelectedItem as SearchType;
                if (selectedCategory != null)
                {
                    var memberID = EntryMemberID.Text;
                    int id = selectedCategory.ID;
                    var mem = _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(id => id.ID == selectedCategory.ID);
                    if (mem != null)
                    {
                        int lidCat = 0;
                        if (!int.TryParse(memberID, out lidCat))
                        {
                            lidCat = 0;
                        }
                        _PageViewModel.MemberData.Lid_Cat = mem.ID;
                        // Takes the category ID, not a list position, as the selected index value.
                        _PageViewModel.SearchSelectedIndex_Member_Category = id;
                        _PageViewModel.OnLid_CatChanged?.Invoke(mem.ID);
                    }
                }
            }
        }
        catch (Exception error)
        {

        }
    }

    #region Event methods
    #region Backup / Restore
    #endregion

    /// <summary>
    /// Event handler for ButtonImageFotoClicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [RelayCommand]
    private async Task OnChooseImageAsync()
    {
        PickOptions options = new()
        {
            PickerTitle = "Selecteer een foto",
            FileTypes = FilePickerFileType.Jpeg,
        };
        // If the picker is cancelled, the previous result is overwritten with whatever PickAsync
        // returns, and the member keeps its photo.
        _fileResult = await FilePicker.PickAsync(options);
        // Only a real pick replaces the stored path, so the existing photo path stays when the
        // picker returns null.
        if (_fileResult != null)
            _PageViewModel.MemberData.FileName = _fileResult.FullPath;
    }
    #endregion


    private async void LoadAttendancePopup(object sender, EventArgs e)
    {
        try
        {
            // Opens the attendance popup with a new Attendance record tied to the current member
            // through its RowGuid; failures are logged under the page name.
            ShowAttendancePopup(new Attendance { MemberRowGuid = _PageViewModel.MemberData.RowGuid });
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, nameof(MemberPage));
        }
    }

    private async void CheckPassword(object sender, EventArgs e)
    {
        // Loads the settings stored under the member's number, overwrites name, role, number, PIN
        // and validity with values from the current member, and saves them.
        UserSettings userSettings = await App.Engine.Database.GetUserSettingsAsync(_PageViewModel.MemberData.Lid_nr);
        userSettings.UserName = _PageViewModel.MemberData.FullName;
        userSettings.UserRoleID = 987123;
        userSettings.Lid_NR = _PageViewModel.MemberData.Lid_nr;
        userSettings.PinCode = _PageViewModel.EnteredPassword;
        // Validity is set 99 years past the current time.
        userSettings.ValidUntil = DateTime.Now.AddYears(99);
        userSettings.Active = true;
        await App.Engine.Database.SaveUserSettings(userSettings, false);
        // Clearing the entered PIN and hiding the prompt happen only after the save has been
        // awaited.
        _PageViewModel.EnteredPassword = String.Empty;
        _PageViewModel.AskForPasswordVisible = false;
    }

    private async void GenerateAttendanceOverview(object sender, EventArgs e)
    {
        await OverviewAttendance.Generate(GridMaster);
    }

    private async void Pdf(object sender, EventArgs e)
       {
    	// The trainee card is filled from the current member's name, number, birth date, photo
    	// data and membership date.
    	var result = await PrinoVex.PdfReports.CandidateTraineeCard.GenerateFromForm(new CandidateTraineeCardDataModel
    	{
    		Surname=_PageViewModel.MemberData.Naam,
    		Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
    		Dob = _PageViewModel.MemberData.Geb_Dat,
    		FirstName = _PageViewModel.MemberData.Voornamen,
    		Member_foto = _PageViewModel.MemberData.Base64Image,
    		Date_of_membership = _PageViewModel.MemberData.Dat_Lid //voor datum lid
    	});
    	// The viewer is opened only on success; otherwise the handler ends without any message.
    	if (result.Success)
    	{
    		var viewer = new PdfViewerPage("PDF viewer", "< Terug");
    		viewer.LoadDocument(result.FileFolderPath);
    		await this.Navigation.PushAsync(viewer);

    	}
    }

       private async void OnNewsLetterButtonClicked(object sender, EventArgs e)
    {
    	EmailListPage emailListPage = new EmailListPage();
    	await Navigation.PushAsync(emailListPage);
    }

    private async void ExportXls(object sender, EventArgs e)
    {
        ExportToXlsPage page = new ExportToXlsPage();

        await Navigation.PushAsync(page);
    }

      private async void Delete(object sender, EventArgs e)
      {
          // Nothing is deleted unless the user confirms with "Ja"; a false result from Delete
          // gives an alert instead of an exception.
          bool result = await DisplayAlertAsync("Gegevens gewijzigd", "Weet u zeker dat u de gegevens wilt verwijderen?", "Ja", "Nee");

          if (result)
          {
    	bool deleted = await _PageViewModel.Delete();
    	if (!deleted)
    	{
    		await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");
    	}
    }
      }

    private async void ExportButton_Clicked(object sender, EventArgs e)
    {
        // Starts the financial members overview XLS report; this page receives no result from it.
        await PrinoVex.XlsReports.OverviewMembersFinancial.Generate();
    }

    private async void MemberReportButton_Clicked(object sender, EventArgs e)
    {
        PdfResult pdfResult = await new PrinoVex.PdfReports.MemberFinancialOverview().GenerateFromForm();
        // A failed PDF generation returns silently; no viewer page is pushed.
        if (!pdfResult.Success)
        {
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("PDF viewer", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }

    private void GoBack()
    {
        // The pop task is discarded, so GoBack returns before navigation finishes.
        _ = Navigation.PopAsync();
    }

    private async void PrevRecordButton_Clicked(object sender, EventArgs e)
    {
        // Unsaved changes are handled before the move, so edits to the shown member are checked
        // before another record replaces it.
        await CheckForSave();
        // The previous-record task is discarded here, while the next-record handler awaits its
        // move.
        _ = _PageViewModel!.PreviousRecord();
    }

    private async void NextRecordButton_Clicked(object sender, EventArgs e)
    {
        await CheckForSave();
        await _PageViewModel!.NextRecord();
    }

    /// <summary>
    /// Returning true tells MAUI that the back press is handled, so only the page's own GoBack
    /// navigation runs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        GoBack();
        return true;
    }

    private async void ZoeklidToevoegenButton_OnClicked(object? sender, EventArgs e)
    {
        await _PageViewModel!.NewMember();
    }

    private async void Save(object sender, EventArgs e)
    {
        // This handler calls CancelUpdates on the view model, not a save.
        await _PageViewModel.CancelUpdates();
    }

    /// <summary>
    /// Passes the page to the view model, which can then show its prompts on this page.
    /// </summary>
    private Task CheckForSave() => _PageViewModel.CheckForSave(this);

    /// <summary>
    /// Lists every member field as a column to choose and opens the choice.
    /// </summary>
    private void DynamicReport_Clicked(object sender, EventArgs e)
    {
        // Clearing first means repeated clicks rebuild the list instead of adding duplicate
        // attributes.
        _PageViewModel.XlsSelectedAttributes.Clear();
        foreach (ReportParameters attribute in dynamicXlsGenerator.GetAllAvailableAttributes<MemberData>())
            _PageViewModel.XlsSelectedAttributes.Add(attribute);
        PopupXlsAttributesSelection.Show(true);
    }

    /// <summary>
    /// async void lets the constructor start the load without awaiting it, so the page is built
    /// before the data arrives.
    /// </summary>
    private async void RefreshView() => await _PageViewModel.LoadData();

    /// <summary>
    /// Copies each contribution-send status text into the busy indicator title.
    /// </summary>
    private void _SendContribution_OnStatusUpdate(Send.SendContribution source, string status) => _PageViewModel.BusyIndicatorTitle = status;

    private async void OnCurrentChanging()
    {
        // 1. Check of er onopgeslagen wijzigingen zijn
        await CheckForSave();

        // 3. Ga naar vorige leden
        await _PageViewModel.PreviousRecord();
    }

    private async void RestoreFromBackup(object sender, EventArgs e)
    {
        var restorePage = new RestoreFromBackupPage();

        // Subscribed before the page is pushed, so a completed restore shows the label text on
        // this page and passes the event args to RestoreResultsArgs.
        restorePage.OnRestoreCompleted += (s,ev) =>
        {
            Error_Label.Text = "Data hersteld..!!";
            Error_Label.IsVisible = true;
            RestoreResultsArgs(ev);
        };

        await Navigation.PushAsync(restorePage);
    }

    private async void DeleteMember(object sender, EventArgs e)
    {
        // Although the handler is named for deleting, it asks to re-activate the member and calls
        // Reactivate.
        bool bYesNo = await DisplayAlertAsync("Gegevens gewijzigd",
                                              "Weet u zeker dat u het lid wilt her-activeren?",
                                              "Ja", "Nee");

        if (!bYesNo)
            return;

        // A false result shows the "not saved" alert; a true result shows nothing.
        bool bOk = await _PageViewModel.Reactivate();
        if (!bOk)
            await DisplayAlertAsync("Gegevens NIET opgeslagen",
                                    "De gegevens zijn niet weggeschreven naar de database?\r\r" +
                                    "b\r\nBel support...!",
                                    "Doorgaan");
    }

    private async void SaveMember(object sender, EventArgs e)
    {
        // Writes the current member to the database through the view model; this handler shows no
        // confirmation.
        await _PageViewModel.SaveToDB();
    }
}
