using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.GunCage;
using PrinoVex.Interfaces;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.PdfViewer;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Canteen;

/// <summary>
/// Canteen sales page of the application
/// </summary>
public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    /// <summary>
    /// View model class for binding view items on this page
    /// </summary>
    private CanteenPageViewModel _PageViewModel = new CanteenPageViewModel();

    /// <summary>
    /// Constructor for the page
    /// </summary>
    public CanteenPage()
    {
        InitializeComponent();

        // Bind the view model class to this page
        BindingContext = _PageViewModel;
    }

    private async Task StartOfDayRoutine()
    {
        await DisplayAlertAsync("Start van de dag routine", "Welkom, de start van de dag routine dient te worden uitgevoerd aangezien dit de eerste keer is vandaag dat het systeem is opgestart", "Okay");

        // The routine opens as a pushed page, so this method returns once the page is pushed, not
        // when staff finish the routine.
        await Navigation.PushAsync(new StartOfDayPage(GlobalDefaults.eChashManagementTypes.SOD, "Kantine"));
    }

    private async Task<bool> ConfirmRestart()
    {
        bool confirmed = await DisplayAlertAsync("Weet u het zeker?", "Alle ingevoerde gegevens worden verwijderd als u teruggaat naar deze pagina. Weet u zeker dat u een nieuwe schutter wilt aanmelden en alle ingevoerde gegevens worden gewist?", "Ja", "Nee");

        // Only a "Ja" answer restarts; "Nee" leaves all entered data in place, and the caller
        // receives the answer either way.
        if (confirmed == true)
        {
            await Restart();
        }

        return confirmed;
    }

    private async void btnRegisterMemberNumberConvert_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_PageViewModel.CanteenShoppingBasket.RegisterNumberConvert) == true)
        {
            _PageViewModel.StatusMessage = "Er is geen schutter nummer ingevoerd dus kan dit niet worden omgetoverd tot een numeriek waarde";
            _PageViewModel.StatusMessageColor = Colors.Red;
            _PageViewModel.GridStatusMessageIsVisible = true;

            // Restarts the hide timer so the error disappears after the default delay.
            _TriggerOnDelayCompleted.SetDelay();
            return;
        }

        try
        {
            // Only a parsable number reaches the lookup; any other text, including a negative or
            // out-of-range number that int cannot hold, drops to the red message below.
            if (int.TryParse(_PageViewModel.CanteenShoppingBasket.RegisterNumberConvert, out int MemberID) == true)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // An unknown member number yields an empty ShooterDataModel rather than null,
                    // so the steps below still run and the basket gets that empty model's RowGuid.
                    ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true) ?? new ShooterDataModel();

                    // Clearing first removes whatever was entered for the previous shooter before
                    // the new member data is loaded.
                    _PageViewModel.Clear();
                    await _PageViewModel.MemberData.Update(member);

                    // Set the member for the shopping basket
                    _PageViewModel.CanteenShoppingBasket.MemberRowGuid = member.RowGuid;
                    _PageViewModel.RegisterMemberCtrlIsVisible = false;
                    _PageViewModel.MemberOverviewCtrlIsVisible = true;
                    _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.canteen_sales;

                    // The green selection message is only shown when no status message is already
                    // set; otherwise the existing message is kept and only its hide delay is
                    // restarted.
                    if (string.IsNullOrWhiteSpace(_PageViewModel.StatusMessage) == true)
                    {
                        _PageViewModel.GridStatusMessageIsVisible = true;
                        _PageViewModel.StatusMessage = $"Lidnummer {member.MemberNumber} schutter {member.FullName} is geselecteerd";
                        _PageViewModel.StatusMessageColor = Colors.Green;
                        _TriggerOnDelayCompleted.SetDelay(5);
                    }
                    else
                    {
                        _TriggerOnDelayCompleted.SetDelay(5);
                    }
                });
            }
            else
            {
                _PageViewModel.StatusMessage = "De input kan niet worden omgezet tot een numeriek getal";
                _PageViewModel.StatusMessageColor = Colors.Red;
                _PageViewModel.GridStatusMessageIsVisible = true;

                _TriggerOnDelayCompleted.SetDelay();
            }
        }
        catch (Exception ex)
        {
            ex.ErrorLog();

            _PageViewModel.StatusMessage = "De numerieke input kon niet worden omgetoverd tot een numeriek getal";
            _PageViewModel.StatusMessageColor = Colors.Red;
            _PageViewModel.GridStatusMessageIsVisible = true;

            _TriggerOnDelayCompleted.SetDelay();
        }
    }
}
