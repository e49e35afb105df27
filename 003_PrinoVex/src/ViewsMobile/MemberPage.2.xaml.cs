/*
 * Code-behind for a member administration page that hands most work to a MemberPageViewModel. The
 * constructor takes that view model from the XAML binding context, loads its data and sets up the
 * header bar. Header-bar, toolbar and popup events are passed to view-model methods, and the page
 * reports progress through the view model's LabelText. Restoring a backup checks media permission
 * and the picked file name, then copies the file into the cache directory before the view model
 * restores it. The dynamic report loads categories and attributes and opens a popup; on OK, the
 * selected attributes are collected and the report is started.
 */
using PrinoVex.ControlsModels;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Syncfusion.Maui.RadialMenu;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    #region Constructor
    public MemberPage()
	{
		// InitializeComponent has to run first, because it creates the binding context that the
		// next lines cast and use.
		InitializeComponent();
        // The title shows standalone mode, or else the server name stored in the application
        // settings.
        Title = $"BRIVEVIO Leden administratie {(App.Engine.IsStandAlone ? $"(StandAlone)" : $"(gekoppeld aan Server={Properties.Settings.Default.ServerName})")}";
        // The direct cast expects the XAML to set the binding context to a MemberPageViewModel.
        _PageViewModel = (MemberPageViewModel)this.BindingContext;
        _PageViewModel.MemberData.PropertyChanged += MemberData_PropertyChanged;
        _PageViewModel.LoadData();
        // The header bar gets an empty title, and its back and next buttons are both shown and
        // enabled.
        headerBarViewModel = headerBar.BindingContext as HeaderBarMemberPageControlViewModel;
        headerBarViewModel.HeaderTitle = String.Empty;
        headerBarViewModel.ButtonBackIsEnabled = true;
        headerBarViewModel.ButtonBackIsVisible = true;
        headerBarViewModel.ButtonNextIsEnabled = true;
        headerBarViewModel.ButtonNextIsVisible = true;
        App.Engine.MessageQueue.AttendanceDataChanged += MessageQueue_AttendanceDataChanged;
        // The birth date control uses the nl-NL culture, so dates follow Dutch formatting whatever
        // the device locale is.
        BirthDate.Culture = new CultureInfo("nl-NL");
    }
    #endregion
    #region EventHandlers WPF
    private void MemberData_PropertyChanged(object? sender, PropertyChangedEventArgs e) { }
    private void HeaderBarOnStatusChanged(object sender, HeaderBarStatusEventArgsMobile e) 
    {
        // Search uses the member combo box as the sender and includes passive members. Next and
        // Previous move through MemberData. Any other button type is ignored.
        switch (e.ButtonType)
        {
            case Common.ButtonType.Search: sender = ComboMemberID;Search(sender!, new SearchTextEventArgs() { showPassiveMembers = true }); break;
            case Common.ButtonType.Next: _PageViewModel.MemberData.MoveToNext(); break;
            case Common.ButtonType.Previous: _PageViewModel.MemberData.MoveToPrevious(); break;
        }
    }
    /// <summary>
    /// The current text of the member combo box is the search term, and the given search options
    /// are passed through unchanged.
    /// </summary>
    private async void Search(object sender, SearchTextEventArgs search) { await _PageViewModel.OnButtonSearchClick(ComboMemberID.Text, search); }
    private async void ToolBarItemRestoreBackupOnClick(object? sender, EventArgs e)
    {
        // The backup file type is given as an extension on Windows, a MIME type on Android and a
        // type identifier on iOS; other platforms have no entry.
        FilePickerFileType customFileType = new(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI,new[] { ".bak" } },
            { DevicePlatform.Android, new[] { "application/vnd.dsvleden.backup" } },
            { DevicePlatform.iOS,new[] { "public.backup" } }
        });
        // If media permission is missing, it is requested, with the status label updated before
        // and after. Any result other than Granted ends the restore.
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Media>();
        if (status != PermissionStatus.Granted)
        {
            _PageViewModel.LabelText = "Vraag toestemming om verbinding met Media te maken.";
            var result = await Permissions.RequestAsync<Permissions.Media>();
            _PageViewModel.LabelText = $"U heeft toestemming gegeven(Status={result}).";
            if (result != PermissionStatus.Granted)
                return;
        }
        try
        {
            var fileResult = await FilePicker.Default.PickAsync(new PickOptions()
            {
                FileTypes = customFileType,
                PickerTitle = "Selecteer te restoren backupbestand"
            });
            if (fileResult is null)
            {
                _PageViewModel.LabelText = "Bestand selectie onderbroken";
                return;
            }
            // The picked file is rejected unless its name contains "zaldavex", compared without
            // regard to case, so a valid backup that was renamed will not be restored.
            if (!fileResult.FileName.Contains("zaldavex", StringComparison.InvariantCultureIgnoreCase))
            {
                _PageViewModel.LabelText = "Ongeldig backup bestand geselecteerd.";
                return;
            }
            // Before restoring, every loaded member entity that has a DeletedAt value gets it
            // cleared.
            foreach(var item in _PageViewModel.MemberData.Entities)
            {
                if(item.DeletedAt is not null)
                    item.DeletedAt = null;
            }
            // RemoveOldFiles runs on the cache directory, then the picked file is copied there
            // under its own name. File.Create overwrites any file that already has that name.
            var path = FileSystem.Current.CacheDirectory;
            var pathBackup = Path.Combine(path, fileResult.FileName);
            RemoveOldFiles(path);
            // Both using declarations keep their streams open until the try block ends, which is
            // after the restore call returns.
            using var stream = await fileResult.OpenReadStreamAsync();
            await using var fileStream = File.Create(pathBackup);
            await stream.CopyToAsync(fileStream);
            await _PageViewModel.OnButtonRestoreClick(fileResult.FullPath);
        }
        catch (Exception ex)
        {
            // An exception from picking, copying or restoring is shown as status text and is not
            // passed on.
            _PageViewModel.LabelText = $"Error tijdens restoren backup. Exception={ex.Message}.";
        }
    }
    private async void SendCheckListOnClick(object sender, EventArgs e)
    {
        // The same media permission gate as in the restore handler runs before the check list is
        // sent.
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Media>();
        if (status != PermissionStatus.Granted)
        {
            _PageViewModel.LabelText = "Vraag toestemming om verbinding met Media te maken.";
            var result = await Permissions.RequestAsync<Permissions.Media>();
            _PageViewModel.LabelText = $"U heeft toestemming gegeven(Status={result}).";
            if (result != PermissionStatus.Granted)
                return;
        }
        await _PageViewModel.OnButtonSendCheckList();
    }
    #endregion
    #region DeleteUser Handlers
    private async void ToolBarItemDeleteUserOnClick(object? sender, EventArgs e)
    {
        // The member is deleted only if the user confirms the dialog, and the information fields
        // are cleared after the view model's delete finishes.
        if (await Common.GetConfirmation("Lid definitief verwijderen!", $"Lid {_PageViewModel.Member.FirstName} {_PageViewModel.Member.LastName} permanent verwijderen? Als waarde Ja, kan het Lid niet meer worden teruggezet."))
        {
            await _PageViewModel.ButtonDeletePermanentlyOnClick();
            ClearInformationFields();
        }
    }
    #endregion
    #region OnDynamicReportClick
    /// <summary>
    /// Eventhandler voor opvragen van de Dynamische overzicht
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void OnDynamicReportClick(object? sender, EventArgs? e)
    {
        try
        {
            // Member categories and report attributes are loaded before the popup opens, so its
            // lists are filled.
            await _PageViewModel.ComboBoxSearchType_Member_Category?.LoadMemberCategories()!;
            await _PageViewModel.GetXlsReportAttributes();
            if(PopupXlsAttributesSelection!.IsOpen) { PopupXlsAttributesSelection.IsOpen = true; PopupXlsAttributesSelection.Refresh(); }
            else PopupXlsAttributesSelection.Show();
        }
        catch (Exception ex)
        {
            // The bare throw passes on the caught exception with its original stack trace.
            throw;
        }
    }
    #endregion

    #region PopupXlsAttributesOnClick
    /// <summary>
    /// Eventhandler voor opvragen van de Dynamische overzicht
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void PopupXlsAttributesOnClick(object sender, AttributesEventMobile e)
    {
        switch (e.ButtonType)
        {
            case Common.ButtonType.OK:
                {
                    // Each attribute marked Selected gets the include option currently chosen in
                    // the view model and is appended to XlsSelectedAttributes. The payment
                    // attributes below are handled the same way.
                    foreach (var attribute in _PageViewModel.XlsMemberReportAttributes)
                    {
                        if(true == attribute.Selected)
                        {
                            attribute.Include = _PageViewModel.SelectedIncludeItem;
                            _PageViewModel.XlsSelectedAttributes.Add(attribute);
                        }
                    }
                    foreach(var attribute in _PageViewModel.XlsPaymentsReportAttributes)
                    {
                        if (true == attribute.Selected)
                        {
                            attribute.Include = _PageViewModel.SelectedIncludeItem;
                            _PageViewModel.XlsSelectedAttributes.Add(attribute);
                        }
                    }
                    // The popup closes only after the report call returns. Cancel closes it
                    // without collecting any attributes.
                    await _PageViewModel.OnButtonStartDynamicReportClick();
                    PopupXlsAttributesSelection.IsOpen = false;
                }
                break;
            case Common.ButtonType.Cancel:PopupXlsAttributesSelection.IsOpen = false;break;
        }
    }
    #endregion
}
