using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.ControlsModels;
using PrinoVex.Core;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;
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
    private readonly ControlsModels.HeaderBarMemberPageControlViewModel hBBNVM;

    private readonly string _errorMessage;
    private XlsReports.DynamicXlsGenerator dynamicXlsGenerator;

    #endregion
    //=================================================================================================================

    #region XlsExport

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem MenuFlyoutItemShowDeletedMembers;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem SytarexReportWin;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem AttendanceReport;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem DynamicReport;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem MenuFlyoutItemSendMembershipfeeEmails;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private MenuFlyoutItem MenuFlyoutItemAbout;
#pragma warning restore IDE1006 // Naming Styles

    #endregion
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private ScrollView ScrollViewMemberPage;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private PrinoVex.ControlsMobile.HeaderBarMemberPageControl headerBar;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfButton ImageFoto;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private Label LabelDeleted;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private Syncfusion.Maui.Core.SfBusyIndicator busyindicator;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private Syncfusion.Maui.Inputs.SfComboBox ComboMemberID;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfComboBox ComboBoxSearchType_S_Lid;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfComboBox ComboBoxSearchType_Member_Category;
#pragma warning restore IDE1006 // Naming Styles
    #region MemberID
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private Entry EntryMemberID;
#pragma warning restore IDE1006 // Naming Styles
    #endregion
    #region Geboorte Datum
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry BirthDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfComboBox ComboBoxSearchType_Gender;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxMembershipPayed;
#pragma warning restore IDE1006 // Naming Styles
    #region Betaald
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry PaymentDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion
    #region Start lidmaatschap
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry EnrollmentDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion
    #region Datum Proef lid
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry TraineeMembershipDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion
    #region Datum Volwaardig
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry FullMembershipDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion
    #region Einde Lidmaatschap
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfMaskedEntry MembershipEndDate;
#pragma warning restore IDE1006 // Naming Styles
    #endregion

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox checkboxEigenWapen;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxEigenWapen;
#pragma warning restore IDE1006 // Naming Styles


    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxNoEmail;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxCardAuthorization;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxRegisterForSYTAREX;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxInternetPrivacy;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxChairman;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxSecretary;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxTreasurer;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxWeaponsManager;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxCanteenManager;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxSystemAdministrator;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxAmmunitionManager;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private CheckBox CheckboxGuestMatchShooter;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private Border menuItems;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfButton ButtonBackupRestore;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfButton ButtonEmailLists;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfButton ButtonExportXls;
#pragma warning restore IDE1006 // Naming Styles
    //=================================================================================================================
    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenu radialMenu;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuPrint;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RaidalMenuPrintTemplates;
#pragma warning restore IDE1006 // Naming Styles


    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RaidalMenuPrintCheckLists;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuEmail;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RaidalMenuSendContribution;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuSettings;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuNewUser;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuSave;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuUndo;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfRadialMenuItem RadialMenuDeleteUser;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfPopup PopupAttendance;
#pragma warning restore IDE1006 // Naming Styles

    [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
#pragma warning disable IDE1006 // Naming Styles
    private SfPopup PopupXlsAttributesSelection;
#pragma warning restore IDE1006 // Naming Styles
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
        PrinoVex.Models.SearchType selected = ((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)page.ComboBoxSearchType_S_Lid).SelectedItem as PrinoVex.Models.SearchType;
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
        page._PageViewModel.MemberData.Lid_nr = memberId.ID;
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
        if (((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)page.ComboBoxSearchType_Gender).SelectedItem == null) hasSelection = 0;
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
        PrinoVex.Models.SearchType selected = ((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)page.ComboBoxSearchType_Member_Category).SelectedItem as PrinoVex.Models.SearchType;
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
        if (((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)page.ComboMemberID).SelectedItem == null) hasSelection = 0;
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
}
