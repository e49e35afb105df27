/*
 * Code-behind for a settings page that turns card selections into a loaded member view, opens a
 * card editor on double-tap, and shows a member popup for an attendance entry. The constructor
 * builds a delay trigger whose completion clears the card-processing flag, then starts loading
 * cards without waiting. When an available card is chosen, the member is read by ID, the view
 * model is cleared and refilled, the page switches to the member overview, and the trigger's delay
 * is shortened.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Settings.Controls;
using PrinoVex.Settings.ViewModels;
using System.Collections.ObjectModel;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    /// <summary>
    /// Cast on every access, so the BindingContext must already be a SettingsSYTAREXPageViewModel
    /// before any handler runs, or this throws.
    /// </summary>
    private SettingsSYTAREXPageViewModel _PageViewModel => (SettingsSYTAREXPageViewModel)BindingContext;
    public ObservableCollection<SytarexCards> SytarexCards { get; set; } = new();
    TriggerWithIntDelay _TriggerOnDelayCompleted;
    public SettingsSYTAREXPage()
	{
		InitializeComponent();
        // The trigger starts with a delay of 2000; its completion callback resets the processing
        // flag.
        _TriggerOnDelayCompleted = new TriggerWithIntDelay(2000);
        _TriggerOnDelayCompleted.OnDelayCompleted = () => _is_processing_sytarex_card = false;
        // Not awaited, so the constructor returns before the cards finish loading.
        _ = LoadSYTAREX();
    }
    /// <summary>
    ///  This event will be triggered when there is an SYTAREX card selected we have to check if
    /// the card is available in the database.
    /// If the card is available we will load the member.
    /// </summary>
    public async Task OnSelectSytarex(SytarexCards data)
    {
        // Returning here skips the flag reset at the end, so the flag stays set until something
        // else clears it.
        if (!Main.Current.CheckValidMembersession())
            return;

        if (data.Available)
        {
            int MemberID = data.MemberID;

            ShooterDataModel GoedePassageMember = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);
            // Clearing before the update keeps the previous member's data from mixing with the new
            // member's.
            await _PageViewModel.Clear();
            await _PageViewModel.MemberDataUpdate(GoedePassageMember);

            await _PageViewModel.SetMemberByRowGuid(GoedePassageMember.RowGuid);

            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = true;
            _PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;

            // Shortens the pending delay to 10 once a member is loaded.
            _TriggerOnDelayCompleted.SetDelay(10);
        }
        // Also reached for unavailable cards, so their selection only releases the flag.
        _is_processing_sytarex_card = false;
    }

    private async void SytarexCard_DoubleTapped(object sender, TappedEventArgs e)
    {
        if (!Main.Current.CheckValidMembersession())
            return;

        Label? SenderValue = (sender as Label);
        if (SenderValue != null && SenderValue.BindingContext != null)
        {
            // The cast throws if the label is bound to anything other than a card.
            SytarexCards card = (SytarexCards)SenderValue.BindingContext;
            await App.Page.Navigation.PushAsync(new AddSytarexCardPage(card.MemberID));
        }
    }
    private async void ShowAttendanceMemberOverview(Attendance attendance)
    {
        // check if we have the person already in our array
        _PageViewModel.PopupMemberData = null;
        MemberData? memberData = null;
        // A member already in the view model's list is reused; only unknown members are read from
        // the database.
        if (_PageViewModel.MemberDataList.Any(p => p.MemberDataModel.RowGuid == attendance.MemberRowGuid))
        {
            MemberOverview data = _PageViewModel.MemberDataList.FirstOrDefault(p => p.MemberDataModel.RowGuid == attendance.MemberRowGuid);
            if (data != null && data.MemberDataModel != null)
            {
                memberData = data.MemberDataModel;
            }
        }
        else
        {
            memberData = await App.Engine.Database.GetMemberDataByMemberGuid(attendance.MemberRowGuid);
        }
        if (memberData != null)
        {
            _PageViewModel.PopupMemberData = memberData;
            // DateTime.Now.Date is local midnight, so only today's attendance is fetched.
            _PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);

            ShowMemberOverviewPopup();
        }
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        await App.Page.Navigation.PopAsync();
    }
}
