/*
 * Handles the introducee enrollment form's send action. A click first asks the database service
 * how many introducees are linked to the page view model's member, then has the enrollment
 * component check last name and email, and only after both checks pass calls the insert. Each
 * check stops the flow early when it fails.
 */
using PrinoVex.Services;
using PrinoVex.Database;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Data.Common;
using ICSharpCode.SharpZipLib.Zip;
using static Microsoft.Maui.ApplicationModel.Permissions;
using PrinoVex.ViewModels;
using PrinoVex.Database.Models;
using Microsoft.Extensions.DependencyInjection;

namespace PrinoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EnrollMemberIntroduceePage : ContentPage
{
    private ILogger _Log = new LoggerFactory().CreateLogger<EnrollMemberIntroduceePage>();
    public EnrollMemberIntroduceePage()
    {
        InitializeComponent();

        OnPropertyChanged();
    }

    /// <summary>
    /// The insert is reached only after both the count limit and the component's validation
    /// succeed.
    /// </summary>
    private async void OnSendButtonClicked(object sender, EventArgs e)
    {
        // Handle the send button click event
        if (await CanAddIntroducee() == false)
        {
            return;
        }
        bool isValid = await enrollMemberComponent.ValidateIntroduceeLastNameAndEmail();
        if (isValid == true)
        {
            // Terms accepted, proceed with the insert
            InsertIntroduceeRegister();
        }

    }

    private async Task<bool> CanAddIntroducee()
    {
        var introduceeList = await App.DbService.GetIntroduceeListBySchutter(_PageViewModel.MlmId);
        // The limit counts existing links: with one linked the add proceeds, and with two a third
        // is refused.
        if (introduceeList.Count >= 2)
        {
            await DisplayAlertAsync("Te veel introducees", "Er zijn al 2 introducees gekoppeld aan deze schutter. Meer is niet toegestaan.", "Terug");
            return false;
        }
        return true;
    }

}
