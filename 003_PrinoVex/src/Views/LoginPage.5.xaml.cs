/*
 * Handles the login page actions. Two sign-in buttons record the chosen destination, store its
 * name on the page view model and open the matching page. The exit button asks for confirmation
 * before shutting down. The gesture handler runs once the username is correct: it looks up the
 * staff member by the signed-in worker's key, may clear operator sign-in based on permissions,
 * then navigates by the recorded destination. The busy-indicator methods do nothing.
 */
using PrinoVex.Converters;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
{
  /// <summary>
  /// Stays Unknown until a sign-in button is pressed, and no switch case matches Unknown.
  /// </summary>
  private EnumLoginDestination _loginDestination = EnumLoginDestination.Unknown;

  private async void OnHandleSignInGunKeeper(object sender, EventArgs e)
  {
    this._loginDestination = EnumLoginDestination.KioskMode;
    this._PageViewModel!.AuthorizationType = this._loginDestination.ToString();
    await Navigation.PushAsync(new TrainingRegister.SignInOutPage());
  }

  private async void OnHandleSignInGunCage(object sender, EventArgs e)
  {
    this._loginDestination = EnumLoginDestination.GunCageDisplay;
    this._PageViewModel!.AuthorizationType = this._loginDestination.ToString();
    await Navigation.PushAsync(new GunCageDisplay.StartPage());
  }

  private async void ButtonExitClicked(object? sender, EventArgs e)
  {
    // Shutdown runs only when "Ja" is chosen.
    if (await App.Page.DisplayAlertAsync(
            "Applicatie afsluiten...",
            "De applicatie wordt afgelosten zonder een 'Print rapportage' uit te voeren. Dit dient " +
            "alleen gebruikt te worden als er een storing zich heeft voorgedaan.\r\n\r\n" +
            "Weet u zeker dat u de applicatie wilt sluiten?",
            "Ja", "Nee"))
    {
      await App.Engine.ShutdownApplication();
    }
  }

  private async void AuthenticateCtrlOnOnGestureSucceeded(object? sender, EventArgs e)
  {
    // While the username is incorrect, nothing below runs and the handler stays subscribed.
    if (this._PageViewModel!.IsUsernameCorrect)
    {
      // controleer ook of Aanmelden met code mag
      // en indien in gesloten mode -> controleer dan ook op kiosk toestemming

      var personeelslidToken =
          new GetPersoneelslidTokenFromCodeQuery(App.Appl.AuthenticateCtrl.CurrentSignInWorker!.BrivevioKey);

      var qryHandlerPersoneelslid = new PersoneelslidQueryHandler(personeelslidToken);
      var personeelslid = await qryHandlerPersoneelslid.Execute();

      // A result that is not an ENPersoneelslid, null included, leaves SignInOperator untouched.
      if (personeelslid is ENPersoneelslid authorized)
      {
        // Cleared when code login is not permitted, or when IsRealEstate is false and closed-range
        // permission is missing.
        if (!authorized.ToestemmingAanmeldenDoormiddelVanInlogcode ||
            (!_PageViewModel.IsRealEstate && !authorized.ToestemmingVoorAanmeldenOpGeslotenSchietterreinen))
          ControlsMobile.AuthenticateCtrl.SignInOperator = false;
      }

      switch (this._loginDestination)
      {
        case EnumLoginDestination.KioskMode:
          await Navigation.PushAsync(new TrainingRegister.SignInOutPage());
          break;

        case EnumLoginDestination.GunCageDisplay:
          // Only the gun cage path copies the current worker onto the mobile control.
          ControlsMobile.AuthenticateCtrl.CurrentSignInWorker = App.Appl.AuthenticateCtrl.CurrentSignInWorker;
          await Navigation.PushAsync(new GunCageDisplay.StartPage());
          break;
      }

      // Detaching after navigation keeps later PropertyChanged events from navigating again.
      ControlsMobile.AuthenticateCtrl.PropertyChanged -= this.AuthenticateCtrlOnOnGestureSucceeded;
    }
  }

  /// <summary>
  /// Set page in busy mode
  /// </summary>
  /// <param name="indicatorMessage"></param>
  public async Task SetIsBusyAsync(string? indicatorMessage)
  {
    // Completes at once, so no busy state is shown.
    await Task.CompletedTask;
  }

  /// <summary>
  /// Remove page from busy mode
  /// </summary>
  public async Task SetNotBusyAsync()
  {
    await Task.CompletedTask;
  }
}
