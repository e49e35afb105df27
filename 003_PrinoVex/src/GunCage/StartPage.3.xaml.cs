/*
 * Prepares the kiosk start page by making sure the shared engine, message queue and database
 * exist, then running the once-a-day start routine when the database flags it. The App static
 * fields hold the engine, service provider and message queue, so later calls and other pages reuse
 * the same instances. The page shows its app version and sets the start-of-day context on the main
 * thread. A confirmation step lets the operator clear all entered shooter data, which posts a red
 * alert message and restarts the page when confirmed.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls.Hosting;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.MessageQueue;
using PrinoVex.Models;
using PrinoVex.Models.Kiosk;
using Syncfusion.Maui.Picker;
using PrinoVex.Database.Models;
using Plugin.Maui.Audio;
using PrinoVex.Services;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using Camera.MAUI;
using PrinoVex.Interfaces;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Networking;
using PrinoVex.Database;
using System.Runtime.InteropServices;
using Plugin.Maui.Biometric;
using EASendMail;

using Microsoft.Maui.Controls;
using PrinoVex.Controls.Kiosk;
using PrinoVex.Communication.Models.RabbitMq;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models.GunCageModels;
using Syncfusion.Maui.Popup;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.GunCage.Models;
using PrinoVex.Models.Weapons;
using PrinoVex.Database.Models.WeaponsModel;
using PrinoVex.Helpers;


namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    #region constructor
    public async Task StartPageInitializeAsync(bool pageIsRestarted)
    {
        // The page's service provider is copied into the App static so that later lookups through
        // App use it.
        App._ServiceProvider = _ServiceProvider;

        // The engine and MQTT reference are resolved only on the first call, and later calls keep
        // that first instance.
        if (App.Engine == null)
        {
            App.Engine = (Engine)App._ServiceProvider.GetService<PrinoVex.Communication.IEngine>();
            App.MQTT = App.Engine.MessageQueue;
        }

        // The database is opened only when the engine has none yet.
        if (App.Engine.Database == null)
        {
            App._ServiceProvider.GetService<IEngineEvents>();
            App._ServiceProvider.GetService<PrinoVex.Communication.IEngine>();

            App.Engine.Start();

            // The start-of-day flag is false here because the routine is driven by the stored
            // setting checked below.
            await App.Engine.Database.Open(_StartOfDayRoutine: false);

        }

        // The routine runs only when the returned setting's RowGuid is not Guid.Empty, and the setting
        // is deleted right after it has run.
        Setting _settingStartOfDayRoutine = await App.Engine.Database.GetSetting("StartOfDayRoutine");

        if (Guid.Empty != _settingStartOfDayRoutine.RowGuid)
        {
            // start of the day routine on first start of the day.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(RunStartOfDayRoutineAsync);
            await App.Engine.Database.DeleteSetting("StartOfDayRoutine");
        }

        _PageViewModel.AppVersion = AppInfo.Current.PackageName + " " + AppInfo.Current.VersionString + " " + AppInfo.Current.BuildString;
        // Awaits may resume off the UI thread, so the page-context update is marshalled back to
        // the main thread.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(SetStartOfDayContext);
    }
    #endregion

    #region methods

    /// <summary>
    /// Returns the user's yes/no answer and restarts the page only on yes.
    /// </summary>
    private async Task<bool> DeleteShoppingbasket()
    {
        bool result = false;

        result = await DisplayAlert("Weet u het zeker?", "Alle ingevoerde gegevens worden verwijderd als u teruggaat naar deze pagina. Weet u zeker dat u een nieuwe schutter wilt aanmelden en alle ingevoerde gegevens worden gewist?", "Ja", "Nee");

        // The message is sent before the answer is checked, so it goes out on both answers. Start
        // and end credit are the same cash value and the total price is 0.
        App.Engine.MessageQueue.GunCageDisplayAlertMesssage(new DisplayAlertMessage()
        {
            Message = "Betaling is niet gelukt of is afgebroken.",
            EndCredit = _PageViewModel.MemberData.MemberWallet.CashValue,
            StartCredit = _PageViewModel.MemberData.MemberWallet.CashValue,
            PaymentType = EnumPaymentType.not_set,
            TotalPrice = 0d,
            Color = Colors.Red
        });

        if (result)
        {
            await Restart(true);
        }

        return result;
    }

    #endregion
}
