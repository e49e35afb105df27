/*
 * Connects MemberPage's UI events to its page view model and keeps the gender and member-category
 * combo boxes in step with the member record. Most handlers are async void wrappers that await a
 * single view-model method. Shared state is _PageViewModel.MemberData: selection handlers and
 * popup results write into it, and its PropertyChanged notifications come back through
 * OnMemberDataPropertyChanged to refresh the category and gender display. Search, available-ID,
 * upload and progress popups are opened from tap handlers, and only the available-ID popup's
 * result is copied back into the member.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// Reacts only to changes of Lid_Cat and Geslacht and ignores every other property. It reads
    /// the new value from the view model's MemberData rather than from the sender.
    /// </summary>
    private void OnMemberDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var propertyName = e.PropertyName;

        if (propertyName == nameof(MemberData.Lid_Cat))
        {
            UpdateLid_Cat(_PageViewModel.MemberData.Lid_Cat);
        }
        else if (propertyName == nameof(MemberData.Geslacht))
        {
            UpdateGender(_PageViewModel.MemberData.Geslacht);
        }
    }

    private void OnMemberIdSelected(object sender, SearchType e)
    {
        // Copies the chosen entry's Name into S_Lid and its ID into Lid_Cat, so the category
        // follows the search selection.
        _PageViewModel.MemberData.S_Lid = e.Name;
        _PageViewModel.MemberData.Lid_Cat = e.ID;
    }

    private bool HasMemberData()
    {
        return _PageViewModel.MemberData is not null;
    }

    private bool HasSelectedMemberId()
    {
        return ComboBoxSearchType_S_Lid.SelectedItem is not null;
    }

    private async void OnAddItemClicked(object sender, EventArgs e)
    {
        await _PageViewModel.OnAddItemAsync();
    }

    private void ResetMemberCategory()
    {
        // Falls back to the first category in the list, which requires SearchTypes_Member_Category
        // to hold at least one entry.
        _PageViewModel.MemberData.Lid_Cat = _PageViewModel.SearchTypes_Member_Category[0].ID;
    }

    private async void OnSearchMemberTapped(object sender, TappedEventArgs e)
    {
        var selected_member = await Shell.Current.CurrentPage.ShowPopupAsync(new SearchFormMember());
    }

    private SearchType GetSelectedGender()
    {
        return ComboBoxSearchType_Gender.SelectedItem as SearchType;
    }

    /// <summary>
    /// "M" selects index 0 and "V" selects index 1. Any other value, including null or empty, asks
    /// the view model to derive a photo and gender from the current MemberFoto, writes both back,
    /// and then selects by the derived gender. If that is neither "M" nor "V", the selection is
    /// cleared with -1. Because the method is async void, callers continue before the derived
    /// values arrive.
    /// </summary>
    private async void SetGenderSelection()
    {
        if (_PageViewModel.MemberData.Geslacht == "M")
        {
            ComboBoxSearchType_Gender.SelectedIndex = 0;
        }
        else if (_PageViewModel.MemberData.Geslacht == "V")
        {
            ComboBoxSearchType_Gender.SelectedIndex = 1;
        }
        else
        {
            var (foto, geslacht) = await _PageViewModel.DetermineImageByMember(_PageViewModel.MemberData?.MemberFoto, false);

            _PageViewModel.MemberData.MemberFoto = foto;
            _PageViewModel.MemberData.Geslacht = geslacht;

            if (geslacht == "M")
            {
                ComboBoxSearchType_Gender.SelectedIndex = 0;
            }
            else if (geslacht == "V")
            {
                ComboBoxSearchType_Gender.SelectedIndex = 1;
            }
            else
            {
                ComboBoxSearchType_Gender.SelectedIndex = -1;
            }
        }
    }

    private async void OnAddItemCompleted(object sender, EventArgs e)
    {
        await _PageViewModel.OnAddItemAsync();
    }

    private async void OnFindByName()
    {
        var selected_member = await Shell.Current.CurrentPage.ShowPopupAsync(new SearchFormMember());
    }

    private async void UpdateMembers()
    {
        await _PageViewModel.UpdateMembersAsync();
    }

    private async Task<FileResult> PickImageAsync(PickOptions options)
    {
        return await _PageViewModel.AddImageToMemberAsync();
    }

    private async void RefreshMemberPageData()
    {
        await _PageViewModel.UpdateMemberPageData();
    }

    private SearchType FindGender(string valueGeslacht)
    {
        // Maps the gender to a Code_LJ value: null or empty gives -1, "M" gives 3, and anything
        // else gives 2. For example, "V" looks for Code_LJ 2. Any entry whose ID is -1 also
        // matches, so the first entry in list order that meets either condition is returned, or
        // null if none does.
        return _PageViewModel.SearchTypes_Gender.FirstOrDefault(x => x.Code_LJ == (string.IsNullOrEmpty(valueGeslacht) ? -1 : valueGeslacht == "M" ? 3 : 2) || x.ID == -1);
    }

    private async void BrowseMemberImage()
    {
        await _PageViewModel.OnBrowseMemberImage();
    }

    private async void AddImageToMember()
    {
        await _PageViewModel.OnAddImageToMemberAsync();
    }

    private void OnMemberCategorySelected(object sender, SearchType e)
    {
        UpdateLid_Cat(e.ID);
    }

    private async void OnLoadMyPictureClicked(object sender, EventArgs e)
    {
        await _PageViewModel.LoadMyPicture();
    }

    private async void LoadMemberData()
    {
        // Task.WhenAny on one task returns once that task finishes in any state and does not
        // rethrow its exception. IsCompleted is then true even for a faulted or cancelled load, so
        // the entry is shown in those cases too.
        var _loadMemberDataTask = _PageViewModel.LoadMemberDataAsync();
        await Task.WhenAny(_loadMemberDataTask);

        if (_loadMemberDataTask.IsCompleted)
        {
            _PageViewModel.ShowMemberEntry = true;
        }
    }

    private void ResetPopupSize()
    {
        // Zero width and height are written to both popup size properties.
        _PageViewModel.PopupHeight = 0;
        _PageViewModel.PopupWidth = 0;
    }

    private async void DeleteMember()
    {
        await _PageViewModel.OnDeleteItemAsync();
    }

    private async void OnAvailableMemberIdsTapped(object sender, TappedEventArgs e, string Title)
    {
        // Lid_Cat -1 is treated as "no category chosen": the user is warned and no popup opens.
        if (_PageViewModel.MemberData.Lid_Cat == -1)
        {
            await Application.Current.MainPage.DisplayAlert("Waarschuwing!", "Categorie is niet ingevuld.", "OK");
            return;
        }

        // The popup opens when IDs are available or a positive category is set. Its title is built
        // from the Title argument.
        if (_PageViewModel.AvailableMemberIDs.Count > 0 || _PageViewModel.MemberData.Lid_Cat > 0)
        {
            var popupSearch = new SearchFormMember(_PageViewModel.AvailableMemberIDs);
            popupSearch.Title = $"Beschikbare {Title}.";
            var popupRequest = await this.ShowPopupAsync(popupSearch);

            // Only an AvailableMemberID result updates the member, copying its category, number
            // and S_Lid. Any other result, such as a dismissed popup, leaves MemberData unchanged.
            if (popupRequest is AvailableMemberID availableMemberID)
            {
                _PageViewModel.MemberData.Lid_Cat = availableMemberID.cat;
                _PageViewModel.MemberData.Lid_nr = availableMemberID.nr;
                _PageViewModel.MemberData.S_Lid = availableMemberID.s_lid;
            }
        }
    }

    private async void OnProcessMembersTapped(object sender, TappedEventArgs e)
    {
        // The IsBusy check returns before any loading starts, so a second tap while the view model
        // is busy does nothing.
        if (_PageViewModel.IsBusy) { return; }

        var _memberlijst = await _PageViewModel.LoadMemberDataAsync();
        // A fresh progress record starts with error level 0 and both totals set to the loaded
        // list's count, for example 120 members gives TotalItems 120 and TotalX 120. It is passed
        // to the ProgressStatus popup as its request.
        _PageViewModel.ProcesUitvoeren = new ProcesUitvoeren { Err_Level = 0, TotalItems = _memberlijst.Count, TotalX = _memberlijst.Count };

        var result = await this.ShowPopupAsync(new ProgressStatus(), request: _PageViewModel.ProcesUitvoeren);
    }

    private async Task FirstLoadAsync()
    {
        await _PageViewModel.EersteLaden();
    }

    private async void OnMemberDataButtonSelected()
    {
        await _PageViewModel.MemberDataButtonPageSelected();
    }

    private bool HasMemberIdComboBox()
    {
        return ComboBoxSearchType_S_Lid is not null;
    }

    private bool HasPageViewModel()
    {
        return _PageViewModel is not null;
    }

    private async void OnSearchIconTapped(object sender, TappedEventArgs e)
    {
        var selected_member = await Shell.Current.CurrentPage.ShowPopupAsync(new SearchFormMember());
    }

    private async void OnUploadMembersTapped(object sender, TappedEventArgs e)
    {
        // While the busy indicator runs, the upload popup is not opened.
        if (_PageViewModel.BusyIndicatorRunning)
        { return; }

        var selected_member = await Shell.Current.CurrentPage.ShowPopupAsync(new MemberUpload());
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await _PageViewModel.OnSave();
    }

    private SearchType FindMemberCategory(int id)
    {
        // Returns null when no category has this ID.
        return _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(x => x.ID == id);
    }

    private async Task BrowseMemberImageAsync(object sender)
    {
        await _PageViewModel.OnBrowseMemberImage();
    }

    private void OnGenderTapped(object sender, TappedEventArgs e)
    {
        SetGenderSelection();
    }

    private bool HasSelectedMemberCategory()
    {
        return ComboBoxSearchType_Member_Category.SelectedItem is not null;
    }

    private async void OnMemberIdChanged(object sender, EventArgs e)
    {
        await _PageViewModel.OnChangedID();
    }

    private void SelectGender(SearchType gender)
    {
        // IndexOf yields -1 when the gender is null or absent from the list, which the view model
        // receives as-is.
        _PageViewModel.SearchSelectedIndex_Gender = _PageViewModel.SearchTypes_Gender.IndexOf(gender);
    }

    private bool HasMemberCategoryComboBox()
    {
        return ComboBoxSearchType_Member_Category is not null;
    }
}
