using CommunityToolkit.Mvvm.Input;
using PrinoVex.Controls;
using PrinoVex.ControlsModels;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.XlsReports;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs;
using System.ComponentModel;
using System.Globalization;

#nullable disable
namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    private readonly ILogger<MemberPage> _Log;
    private FileResult _fileResult;
    #region Private Fields
    #region Private Readonly Fields
    private readonly MemberPageViewModel _PageViewModel;                        /// <summary>
    /// HeaderBar class member
    /// </summary>
    private readonly HeaderBarMemberPageControlViewModel hBBNVM;                /// <summary>
    /// Constant for error messages
    /// </summary>
    private readonly string _errorMessage;
    #endregion
    #region Private NOT Readonly Fields
    #endregion
    #endregion
    private DynamicXlsGenerator dynamicXlsGenerator;
    /// <summary>
    /// Initializes a new instance of the <see cref="MemberPage"/> class.
    /// Constructor
    /// </summary>
    public MemberPage()
    {
        InitializeComponent();
        // Header bar
        hBBNVM = new HeaderBarMemberPageControlViewModel()
        {
            HeaderTitle = string.Empty,
            ButtonBackIsEnabled = true,
            ButtonBackIsVisible = true,
            ButtonNextIsEnabled = true,
            ButtonNextIsVisible = true
        };
        headerBar.BindingContext = hBBNVM;
        // Dutch culture makes the birth date follow the nl-NL format, day before month.
        BirthDate.Culture = new CultureInfo("nl-NL");
        // viewmodel
        _Log = App.Engine.Services.GetService<ILogger<MemberPage>>()!;
        _PageViewModel = App.Engine.Services.GetService<MemberPageViewModel>()!;
        this.BindingContext = _PageViewModel;
        if (!App.Engine.IsStandAlone)
        {
            Title = $"{App.Engine.BrivevioClubName} Leden administratie";
        }
        else
        {
            Title = $"BRIVEVIO Leden administratie (StandAlone)";
        }

        // Set popup size to Zero
        _PageViewModel.PopupHeight = 0;
        _PageViewModel.PopupWidth = 0;

        // Attached after BindingContext is set, so category changes from the view model reach the
        // combo box.
        _PageViewModel.OnLid_CatChanged += UpdateLid_Cat;
        this.PropertyChanged += OnPageMemberDataChanged;
    }

    /// <summary>
    /// Selects the category whose ID equals lid_Cat. If no entry matches, the current selection is
    /// left as it is, so an unknown category never clears the combo box.
    /// </summary>
    private void UpdateLid_Cat(int lid_Cat)
    {
        foreach (var searchType in _PageViewModel.SearchTypes_Member_Category)
        {
            if (searchType.ID == lid_Cat)
            {
                // Setting SelectedItem raises the combo's SelectionChanged handler, which writes
                // the same ID back to Lid_Cat; because the value does not change, the loop stops
                // there.
                ComboBoxSearchType_Member_Category.SelectedItem = searchType;
                // IDs are treated as unique, so the first match wins and the search stops.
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
        if (sender == null)
            return;
        var fieldName = e.PropertyName;
        // The page's own PropertyChanged is only acted on for "Lid_Cat"; all other names are
        // ignored.
        switch (fieldName)
        {
            case "Lid_Cat":
                UpdateLid_Cat(_PageViewModel.MemberData.Lid_Cat);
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
        // Gender is stored as the entry's display name, not its ID.
        if (ComboBoxSearchType_Gender.SelectedItem is SearchType swimBadgeLVL)
            _PageViewModel.MemberData.Geslacht = swimBadgeLVL.Name;
    }

    /// <summary>
    /// Event handler for ComboBoxSearchType_S_LidSelectionChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBoxSearchType_S_Lid_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // A null name is skipped so that S_Lid is never cleared by an empty selection.
        if (ComboBoxSearchType_S_Lid.SelectedItem is SearchType swimBadgeLVL && swimBadgeLVL.Name != null)
            _PageViewModel.MemberData.S_Lid = swimBadgeLVL.Name;
    }

    /// <summary>
    /// Event handler for ComboBoxMemberCategorySelectedIndexChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBoxSearchType_Member_Category_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (ComboBoxSearchType_Member_Category.SelectedItem is SearchType swimBadgeLVL)
        {
            // The lookup only confirms that the selected entry is still in the view model's list
            // before Lid_Cat is written. A selection that is not in the list leaves the member
            // record unchanged.
            var mem = _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(gt => gt.ID == swimBadgeLVL.ID);
            if (mem != null)
            {
                _PageViewModel.MemberData.Lid_Cat = mem.ID;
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
        try
        {
            if (ComboBoxSearchType_Member_Category.SelectedItem != null)
            {
                SearchType selectedCategory = ComboBoxSearchType_Member_Category.SelectedItem as SearchType;
                if (selectedCategory != null)
                {
                    var memberID = EntryMemberID.Text;
                    int id = selectedCategory.ID;
                    // The lambda parameter named id hides the local id, and both hold the selected
                    // category's ID.
                    var mem = _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(id => id.ID == selectedCategory.ID);
                    if (mem != null)
                    {
                        // The parsed member number is not used below; Lid_Cat always comes from
                        // the category, never from the entry text.
                        int lidCat = 0;
                        if (!int.TryParse(memberID, out lidCat))
                        {
                            lidCat = 0;
                        }
                        _PageViewModel.MemberData.Lid_Cat = mem.ID;
                        // The view model's index is set to the category ID, not to a position in
                        // the list.
                        _PageViewModel.SearchSelectedIndex_Member_Category = id;
                        // Raising OnLid_CatChanged runs UpdateLid_Cat, which sets the combo
                        // selection again to the same entry.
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
        // returns.
        _fileResult = await FilePicker.PickAsync(options);
    }
    #endregion

}
