using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.ControlsModels;
using PrinoVex.Core;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Views;
using PrinoVex.XlsReports;
using PrinoVex.XlsReports.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.RadialMenu;
using Syncfusion.Pdf;
using System.CodeDom.Compiler;
using System.ComponentModel;


namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    #region Setup

    private readonly ILogger<MemberPage> _Log;
    private readonly ViewModels.MemberPageViewModel _PageViewModel;
    private readonly ControlsModels.HeaderBarMemberPageControlViewModel headerBarViewModel;

    private readonly string _errorMessage;
    private XlsReports.DynamicXlsGenerator dynamicXlsGenerator;

    #endregion
    //=================================================================================================================

    #region XlsExport







    #endregion
    //=================================================================================================================

    //=================================================================================================================
    //=================================================================================================================

    //=================================================================================================================


    #region MemberID
    #endregion
    #region Geboorte Datum
    #endregion

    //=================================================================================================================

    #region Betaald
    #endregion
    #region Start lidmaatschap
    #endregion
    #region Datum Proef lid
    #endregion
    #region Datum Volwaardig
    #endregion
    #region Einde Lidmaatschap
    #endregion







    //=================================================================================================================







    //=================================================================================================================



    //=================================================================================================================













    //=================================================================================================================

    private static nint[] stateTable;

    private static void BranchOnSender(ref int nextState, ref int exitState, ref int scratch, ref string propertyName, object sender, System.ComponentModel.PropertyChangedEventArgs args, MemberPage page)
    {
        int hasSender;
        if (sender == null) hasSender = 0;
        else hasSender = 1;
        nextState = hasSender * 1 + 10;
    }

    private static void BranchOnMemberData(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasData;
        if (page._PageViewModel.MemberData == null) hasData = 0;
        else hasData = 1;
        nextState = hasData * 1 + 68;
    }

    private static void BranchOnSelectedSLid(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        PrinoVex.Models.SearchType selected = page.ComboBoxSearchType_S_Lid.SelectedItem as PrinoVex.Models.SearchType;
        searchType = selected;
        int hasSelection;
        if (searchType == null) hasSelection = 0;
        else hasSelection = 1;
        nextState = hasSelection * 1 + 66;
    }

    private static void FinishConstructorStep(ref int nextState, ref int exitState, ref int scratch, MemberPage page)
    {
        exitState = 7;
    }

    private static void SetBusyTitle(ref int nextState, ref int exitState, ref int scratch, MemberPage page, string title)
    {
        page._PageViewModel.BusyIndicatorTitle = title;
        exitState = 0;
    }

    private static void EndSearchTypeStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void ApplyMemberId(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.AvailableMemberID memberId, MemberPage page)
    {
        page._PageViewModel.MemberData.Lid_nr = memberId.MemberID;
        exitState = 0;
    }

    private static void EndSelectionStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void EndCategoryStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void BranchOnMemberDataForGender(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasData;
        if (page._PageViewModel.MemberData == null) hasData = 0;
        else hasData = 1;
        nextState = hasData * 1 + 98;
    }

    private static void EndNewMemberStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void EndSearchStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void BranchOnViewModel(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasViewModel;
        if (page._PageViewModel == null) hasViewModel = 0;
        else hasViewModel = 1;
        nextState = hasViewModel * 1 + 60;
    }

    private static void StartAttributeEnumeration(ref int nextState, ref int exitState, ref int scratch, System.Exception error, ref System.Collections.Generic.List<ReportParameters>.Enumerator enumerator, ref ReportParameters current, MemberPage page)
    {
        page._PageViewModel.XlsSelectedAttributes.Clear();
        System.Collections.Generic.List<ReportParameters>.Enumerator attributes = page.dynamicXlsGenerator.GetAllAvailableAttributes<MemberData>().GetEnumerator();
        enumerator = attributes;
        nextState = 123;
    }

    private static void EndImageStep(ref int nextState, ref int exitState, ref int scratch)
    {
        exitState = 0;
    }

    private static void UpdateBusyTitle(ref int nextState, ref int exitState, ref int scratch, MemberPage page, string title)
    {
        page._PageViewModel.BusyIndicatorTitle = title;
        exitState = 0;
    }

    private static void RaiseDisappearing(ref int nextState, ref int exitState, ref int scratch, MemberPage page)
    {
        page.OnDisappearing();
        exitState = 0;
    }

    private static void BranchOnSelectedGender(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasSelection;
        if (page.ComboBoxSearchType_Gender.SelectedItem == null) hasSelection = 0;
        else hasSelection = 1;
        nextState = hasSelection * 1 + 94;
    }

    private static void EndGenderResetStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        exitState = 0;
    }

    private static void SetStandAloneTitle(ref int nextState, ref int exitState, ref int scratch, MemberPage page)
    {
        page.Title = "BRIVEVIO Leden administratie (StandAlone)";
        exitState = 7;
    }

    private static void EndMemberIdStep(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.AvailableMemberID memberId, MemberPage page)
    {
        exitState = 0;
    }

    private static void BranchOnSelectedCategory(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        PrinoVex.Models.SearchType selected = page.ComboBoxSearchType_Member_Category.SelectedItem as PrinoVex.Models.SearchType;
        searchType = selected;
        int hasSelection;
        if (searchType == null) hasSelection = 0;
        else hasSelection = 1;
        nextState = hasSelection * 1 + 80;
    }

    private static void ApplyGender(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        page._PageViewModel.MemberData.Geslacht = searchType.Name;
        exitState = 0;
    }

    private static void AttachDataHandlers(ref int nextState, ref int exitState, ref int scratch, MemberPage page)
    {
        page._PageViewModel.MemberData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(page.MemberData_PropertyChanged);
        page._PageViewModel.LoadData();
        App.Engine.MessageQueue.AttendanceDataChanged += page.MessageQueue_AttendanceDataChanged;
        int connected;
        if (App.Engine.IsStandAlone) connected = 0;
        else connected = 1;
        nextState = connected * 1 + 5;
    }

    private static void BranchOnSelectedMemberId(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.AvailableMemberID memberId, MemberPage page)
    {
        int hasSelection;
        if (page.ComboMemberID.SelectedItem == null) hasSelection = 0;
        else hasSelection = 1;
        nextState = hasSelection * 1 + 54;
    }

    private static void EndPropertyChangedStep(ref int nextState, ref int exitState, ref int scratch, ref string propertyName, object sender, System.ComponentModel.PropertyChangedEventArgs args, MemberPage page)
    {
        exitState = 0;
    }

    private static void BranchOnSearchTypeName(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasName;
        if (searchType.Name == null) hasName = 0;
        else hasName = 1;
        nextState = hasName * 1 + 70;
    }

    private static void BranchOnGenderName(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasName;
        if (searchType.Name == null) hasName = 0;
        else hasName = 1;
        nextState = hasName * 1 + 100;
    }

    private static void BranchOnGenderCombo(ref int nextState, ref int exitState, ref int scratch, ref PrinoVex.Models.SearchType searchType, MemberPage page)
    {
        int hasCombo;
        if (page.ComboBoxSearchType_Gender == null) hasCombo = 0;
        else hasCombo = 1;
        nextState = hasCombo * 1 + 92;
    }

    private static void ShowAttributesPopup(ref int nextState, ref int exitState, ref int scratch, System.Exception error, ref System.Collections.Generic.List<ReportParameters>.Enumerator enumerator, ref ReportParameters current, MemberPage page)
    {
        page.PopupXlsAttributesSelection.Show(true);
        exitState = 0;
    }

    //=================================================================================================================
    // The page's constructor and handlers run the steps above in the order their states name.

    private static void InitializeStateTable() => stateTable = [];

    static MemberPage() => InitializeStateTable();

    public MemberPage()
    {
        InitializeComponent();
        headerBarViewModel = new ControlsModels.HeaderBarMemberPageControlViewModel()
        {
            HeaderTitle = string.Empty,
            ButtonBackIsEnabled = true,
            ButtonBackIsVisible = true,
            ButtonNextIsEnabled = true,
            ButtonNextIsVisible = true
        };
        headerBar.BindingContext = headerBarViewModel;
        headerBar.AddMenuPressed(async (_, _) => await ToggleMenu());
        headerBar.AddMenuActionBack(async (_, _) => { await CheckForSave(); await _PageViewModel.PreviousRecord(); });
        headerBar.ButtonNextPressed(NextButton_Clicked);
        headerBar.AddSearchTextChanged(SearchFilter_ButtonClicked);
        headerBar.AddTitlePressed(HeaderTitle_Clicked);
        BirthDate.Culture = new System.Globalization.CultureInfo("nl-NL");
        _Log = App.Logger.CreateLogger<MemberPage>();
        _PageViewModel = new ViewModels.MemberPageViewModel(App.Logger.CreateLogger<ViewModels.MemberPageViewModel>());
        BindingContext = _PageViewModel;
        dynamicXlsGenerator = new XlsReports.DynamicXlsGenerator();

        int nextState = 0, exitState = 0, scratch = 0;
        AttachDataHandlers(ref nextState, ref exitState, ref scratch, this);
        if (nextState == 5)
            SetStandAloneTitle(ref nextState, ref exitState, ref scratch, this);
        else
            Title = $"{App.Engine.ClubSettings.Name} Leden administratie";
    }

    private Task CheckForSave() => _PageViewModel.CheckForSave(this);

    private void ContributionSender_StatusUpdate(Send.SendContribution source, string status) => _PageViewModel.BusyIndicatorTitle = status;

    private void MemberData_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender != null && e.PropertyName == "Lid_Cat")
            ComboBoxSearchType_Member_Category.SelectedItem = _PageViewModel.SearchTypes_Member_Category.FirstOrDefault(type => type.ID == _PageViewModel.MemberData.Lid_Cat);
    }

    private void MessageQueue_AttendanceDataChanged(MessageQueue source, Database.Models.Attendance attendance) => EventReset(attendance);

    private void ComboMemberID_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        int nextState = 0, exitState = 0, scratch = 0;
        PrinoVex.Models.AvailableMemberID memberId = null;
        BranchOnSelectedMemberId(ref nextState, ref exitState, ref scratch, ref memberId, this);
        if (nextState == 55 && ComboMemberID.SelectedItem is PrinoVex.Models.AvailableMemberID selected)
        {
            memberId = selected;
            ApplyMemberId(ref nextState, ref exitState, ref scratch, ref memberId, this);
        }
    }

    private void ComboBoxSearchType_Gender_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        int nextState = 0, exitState = 0, scratch = 0;
        PrinoVex.Models.SearchType searchType = null;
        BranchOnSelectedGender(ref nextState, ref exitState, ref scratch, ref searchType, this);
        if (nextState == 95 && ComboBoxSearchType_Gender.SelectedItem is PrinoVex.Models.SearchType selected)
        {
            searchType = selected;
            BranchOnGenderName(ref nextState, ref exitState, ref scratch, ref searchType, this);
            if (nextState == 101)
                ApplyGender(ref nextState, ref exitState, ref scratch, ref searchType, this);
        }
    }

    private void ComboBoxSearchType_S_Lid_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        int nextState = 0, exitState = 0, scratch = 0;
        PrinoVex.Models.SearchType searchType = null;
        BranchOnSelectedSLid(ref nextState, ref exitState, ref scratch, ref searchType, this);
        if (nextState == 67)
        {
            BranchOnSearchTypeName(ref nextState, ref exitState, ref scratch, ref searchType, this);
            if (nextState == 71)
                _PageViewModel.MemberData.S_Lid = searchType.Name;
        }
    }

    private void ComboBoxSearchType_Member_Category_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        int nextState = 0, exitState = 0, scratch = 0;
        PrinoVex.Models.SearchType searchType = null;
        BranchOnSelectedCategory(ref nextState, ref exitState, ref scratch, ref searchType, this);
        if (nextState == 81 && _PageViewModel.SearchTypes_Member_Category.Any(type => type.ID == searchType.ID))
            _PageViewModel.MemberData.Lid_Cat = searchType.ID;
    }

    /// <summary>
    /// Lists every member field as a column to choose and opens the choice.
    /// </summary>
    private void DynamicReport_Clicked(object sender, EventArgs e)
    {
        int nextState = 0, exitState = 0, scratch = 0;
        System.Collections.Generic.List<ReportParameters>.Enumerator attributes = default;
        ReportParameters current = null;
        StartAttributeEnumeration(ref nextState, ref exitState, ref scratch, null, ref attributes, ref current, this);
        while (attributes.MoveNext())
            _PageViewModel.XlsSelectedAttributes.Add(attributes.Current);
        ShowAttributesPopup(ref nextState, ref exitState, ref scratch, null, ref attributes, ref current, this);
    }

    private async void XlsExport_Clicked(object sender, EventArgs e)
    {
        PopupXlsAttributesSelection.Dismiss();
        await dynamicXlsGenerator.CreateReport(_PageViewModel.XlsSelectedAttributes);
    }

    private async void MenuFlyoutItemShowDeletedMembers_Clicked(object sender, EventArgs e)
    {
        // The menu text and the reload both follow the toggled flag, so these steps must stay in
        // this order.
        _PageViewModel.ShowDeletedItems = !_PageViewModel.ShowDeletedItems;
        MenuFlyoutItemShowDeletedMembers.Text = _PageViewModel.ShowDeletedItems ? "Verberg verwijderde leden" : "Toon verwijderde leden";

        await _PageViewModel.LoadData();


    }

    private async void MenuFlyoutItemAbout_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new AboutPage());
    }
}
