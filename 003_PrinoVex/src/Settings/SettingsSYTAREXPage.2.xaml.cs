/*
 * Provides the settings page for SYTAREX types, backed by a single view model that every handler
 * reads and updates. Button handlers route a type into ShowSYTAREXControl, which either shows the
 * type selection list or fills the view model's SytarexType from the database or from a new
 * user-defined model. The attendance grid handler loads the selected member's data and today's
 * attendance before opening the member overview popup. Events from the type information control
 * are raised again through the page's public events.
 */
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using PrinoVex.Settings.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    /// <summary>
    /// Set once by InitPage during construction and used by every handler afterwards.
    /// </summary>
    private SettingsSYTAREXPageViewModel _PageViewModel { get; set; }

    /// <summary>
    /// Raised again by the private handlers below, with this page as the sender.
    /// </summary>
    public event EventHandler<Control.SYTAREXTypeInformationControl.ExitEventArgs> SYTAREXTypeInformationControl_BeginValidateHandler;
    public event EventHandler<Control.SYTAREXTypeInformationControl.ExitEventArgs> SYTAREXTypeInformationControl_ValidateHandler;
    public event EventHandler<Control.SYTAREXTypeInformationControl.ExitEventArgs> SYTAREXTypeInformationControl_ExitHandler;

    public SettingsSYTAREXPage()
	{
		InitializeComponent();

		// Runs after InitializeComponent, so a BindingContext already set by the XAML is found and
		// kept.
		this.InitPage();
    }

	#region Private methods

	private void OnShowSignedInMembers( object sender, EventArgs e )
	{
		// Each call flips the flag, so the signed-in members list is shown and hidden in turn.
		this._PageViewModel.SignedInMembersIsVisible = ( !this._PageViewModel.SignedInMembersIsVisible );
	}

	private void OnShowSytarexControl( object sender, EventArgs e )
	{
        this.ShowSYTAREXControl( sytarexTypeInformationControl.DataContext as SytarexTypeModel );
    }

    private void OnShowBrivevioMemberSytarexControl( object sender, EventArgs e )
    {
        this.ShowSYTAREXControl( brivevioMemberSytarexControl.DataContext as MemberData );
    }

    private void OnEditSytarexControl( object sender, EventArgs e )
    {
        // Reopens the copy stored by brivevioMemberSytarexControl_ExitHandler; when none is
        // stored, the null argument shows the selection list instead.
        this.ShowSYTAREXControl( ( this._PageViewModel.NewSytarexType ));
    }

	private async void OnShowAttendanceGrideMemberInformation( object sender, EventArgs e ) 
	{
		// Only acts when the grid's current item is an Attendance; any other item does nothing.
		if ( attendaceView.CurrentItem is Database.Models.Attendance attendance )
		{
			this._PageViewModel.PopupHeight = 250;
			this._PageViewModel.PopupWidth = 650;

            var memberData = await App.Engine.Database.GetAttendanceMemberData( attendance );

            // An empty RowGuid means no member was found, so old popup data is cleared instead of
            // being replaced by the empty result.
            if ( Guid.Empty == memberData.RowGuid )
            {
                if ( this._PageViewModel.PopupMemberData != null )
                {
                    await this._PageViewModel.PopupMemberData.Clear();
                }
            }
            else
            {
                this._PageViewModel.PopupMemberData = memberData;
            }

            // DateTime.Now.Date is local midnight today, so the popup shows only the member's
            // attendance for the current day.
            this._PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid( attendance.MemberRowGuid, DateTime.Now.Date );

			this.ShowMemberOverviewPopup();
        }
    }

	private void InitPage()
	{
		// Create view model
		this._PageViewModel = (base.BindingContext as SettingsSYTAREXPageViewModel);

		// Bind view model
		if ( this._PageViewModel != null )
		{
			// An existing view model is kept and not replaced.
			return;
		}
        
        this._PageViewModel = new SettingsSYTAREXPageViewModel();

		// Set datacontext
		BindingContext = this._PageViewModel;
    }

    /// <summary>
    /// For example, a type with Id 0 and Code "X" becomes a new user type with Code "X",
    /// Identification "#" and a USER_DEFINED flag frequency, and no database lookup is made.
    /// </summary>
    private async Task ShowSYTAREXControl( SytarexTypeModel? sytarexType )
    {
        var title = "Getting SYTAREX type details";

        try
        {
            this._PageViewModel.BusyIndicatorTitle = title;
            this._PageViewModel.BusyIndicatorIsBusy = true;

            if ( sytarexType == null )
            {
                // A null type shows the selection list and returns early, after clearing the busy
                // indicator.
                this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = true;

                this._PageViewModel.BusyIndicatorIsBusy = false;
                this._PageViewModel.BusyIndicatorTitle = title;
    
               return;
            }

            // If SytarexType id is set
            if ( sytarexType.Id > 0 )
            {
                // Get SYTAREX type from database
                var sytarexTypes = await App.Engine.Database.GetSytarexTypesByIdAsync( sytarexType.Id );

                // If SYTAREX type is found
                if ( sytarexTypes.Count > 0 )
                {
                    // Only the first result is used when the lookup returns several rows.
                    this._PageViewModel.SytarexType = sytarexTypes[0];
                }
                else
                {
                    // Show info message
                    await DisplayAlert( "SYTAREX details", "There are no details for the selected SYTAREX type found!", "OK" );

                    // After the alert, an empty model replaces the previous type so older details
                    // are not shown.
                    this._PageViewModel.SytarexType = new SytarexTypeModel();
                }
            }
            else
            {
                this._PageViewModel.SytarexType = new SytarexTypeModel() { Code = sytarexType.Code, DefaultFlagFrequency = SytarexTypeModel.DefaultFlagFrequencyEnum.USER_DEFINED, Description = sytarexType.Description, Identification = "#", Name = sytarexType.Name, IsUserType = true };
            }

            this._PageViewModel.BusyIndicatorIsBusy = false;
            this._PageViewModel.BusyIndicatorTitle = title;

            // Hidden only after SytarexType has been set, so the list closes once there is a type
            // to show.
            this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = false;
        }
        catch ( Exception ex )
        {
            // Any failure clears the busy indicator and returns quietly, leaving SytarexType and
            // the list's visibility as they were.
            this._PageViewModel.BusyIndicatorIsBusy = false;
            this._PageViewModel.BusyIndicatorTitle = title;
           
            return;
        }
    }

    private async void ShowMemberOverviewPopup()
    {
        this._PageViewModel.MemberOverviewPopupCtrlIsVisible = true;
    }
    #endregion

    #region Public methods

    protected override bool OnBackButtonPressed()
    {
        // Returning true handles the back button, so pressing it does not leave the page.
        return true;
    }

    #endregion

    #region Event handlers

    private void sytarexTypeInformationControl_ExitHandler( object sender, SYTAREXTypeInformationControl.ExitEventArgs e )
    {
        // The same event arguments are passed on unchanged, only the sender becomes the page.
        this.SYTAREXTypeInformationControl_ExitHandler?.Invoke( this, e );
    }

    private void sytarexTypeInformationControl_ValidateHandler( object sender, Control.SYTAREXTypeInformationControl.ExitEventArgs e )
    {
        this.SYTAREXTypeInformationControl_ValidateHandler?.Invoke( this, e );
    }

    private void sytarexTypeInformationControl_BeginValidateHandler( object sender, Control.SYTAREXTypeInformationControl.ExitEventArgs e )
    {
        this.SYTAREXTypeInformationControl_BeginValidateHandler?.Invoke( this, e );
    }
    #endregion

    private void CommunityToolkit_Maui_Views_Popup_Popup__Opened( object sender, EventArgs e )
    {
        // Old member data is cleared each time the popup opens, and the overview control is set to
        // show no section.
        this._PageViewModel.PopupMemberData?.Clear();

        memberOverviewCtrl.Visibility = UserControls.MemberOverviewControl.Visibility.None;
    }

    private async void brivevioMemberSytarexControl_ExitHandler( object sender, BrivevioMemberSytarexControl.ExitEventArgs e )
    {
        // e.Data is used as the type's Id, and the handler stops silently if no type is found.
        var sytarexType = await App.Engine.Database.GetSytarexTypeByIdAsync( e.Data );

        if ( sytarexType == null )
        {
            return;
        }

        // The copy gets a fresh RowGuid and Id 0, so ShowSYTAREXControl treats it as a new user type
        // rather than loading the stored one by Id.
        var newSytarexType = (SytarexTypeModel) sytarexType.Clone();

        newSytarexType.RowGuid = Guid.NewGuid();
        newSytarexType.Id = 0;

        // Stored on the view model so OnEditSytarexControl can later reopen this same copy.
        this._PageViewModel.NewSytarexType = newSytarexType;

        this.ShowSYTAREXControl( this._PageViewModel.NewSytarexType );
    }
}
