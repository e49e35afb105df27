using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;

namespace PrinoVex.SYTAREX.Controls;

/// <summary>
/// Members of the SYTAREX card that its layout, its bindable properties and its pieces name and no
/// file declares: loading the member's card types and calibres, the check that a card can be shown
/// (type and calibre chosen: the member's card of this year, made when missing), and the handlers
/// of the calibre choices and of the ten score-card tiles.
/// </summary>
public partial class SytarexCardControl
{
    private List<SytarexTypes> _SytarexTypes = new();
    private List<SytarexCaliberModel> _CaliberModels = new();

    /// <summary>
    /// Raised when an extra card is put in the basket (OnTarget).
    /// </summary>
    public event EventHandler? OnItemsChanged;

    /// <summary>
    /// The calibre chosen for the card; ChangeButtonSelection sets the type's default calibre here.
    /// </summary>
    private SytarexCaliberModel CaliberModel
    {
        set => StartSale(value);
    }

    private static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((SytarexCardControl)bindable)._DataAvailable = newValue as PrinoVex.Models.MemberData;

    private static void SytarexTypeRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((SytarexCardControl)bindable).ChangeButtonSelection();

    private static void ShowPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SytarexCardControl)bindable;
        control.IsVisible = control.Show;
        OnShowChanged(bindable, oldValue, newValue);
    }

    /// <summary>
    /// Loads the member and the card types: in sale mode those the member holds a card of this
    /// year for (the score cards of that card are sold), otherwise every type (a new card is made
    /// when the member has none).
    /// </summary>
    public async Task Load()
    {
        await _SempaphoreSlim_Load.WaitAsync();
        try
        {
            ButtonBack.IsVisible = !SaleMode;
            SytarexAllCalibersCtrl.IsVisible = false;
            SytarexCalibersSelectionCtrl.IsVisible = false;
            _SytarexButtons.Clear();

            if (MemberDataRowGuid == Guid.Empty)
                return;

            MemberData = await PrinoVex.Models.MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(MemberDataRowGuid));

            _SytarexTypes = SaleMode
                ? await App.Engine.Database.GetSytarexTypesByMemberData(MemberDataRowGuid, DateTime.Now.Year)
                : await App.Engine.Database.GetSytarexTypes();

            _CaliberModels.Clear();
            foreach (var caliber in await App.Engine.Database.GetCalibersAndSortAsync())
                _CaliberModels.Add(await SytarexCaliberModel.FromCaliber(caliber));

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                FillSytarexTypeButtons(_SytarexTypes);
                ChangeButtonSelection();
            });
        }
        finally
        {
            _SempaphoreSlim_Load.Release();
        }
    }

    /// <summary>
    /// With a type and a calibre chosen, shows the member's card of this year, made first when the
    /// member has none.
    /// </summary>
    private async Task CheckForReady()
    {
        if (SytarexTypeRowGuid == Guid.Empty || CaliberRowGuid == Guid.Empty || MemberDataRowGuid == Guid.Empty)
            return;

        var sytarexCard = await App.Engine.Database.GetSytarexCard(MemberDataRowGuid, SytarexTypeRowGuid, CaliberRowGuid, DateTime.Now.Year, 1);
        if (sytarexCard.RowGuid == Guid.Empty)
        {
            await CreateNewCard();
            sytarexCard = await App.Engine.Database.GetSytarexCard(MemberDataRowGuid, SytarexTypeRowGuid, CaliberRowGuid, DateTime.Now.Year, 1);
        }
        SytarexCardRowGuid = sytarexCard.RowGuid;
    }

    private void SytarexAllCalibersCtrl_OnSytarexCaliberChanged(SytarexAllCalibersControl source, SytarexCaliberModel sytarexCaliber) => StartSale(sytarexCaliber);

    private async void SytarexCalibersSelectionCtrl_OnSytarexCaliberChanged(SytarexCalibersSelectionControl source, SytarexCaliberModel sytarexCaliber) => await DoLoad(sytarexCaliber);

    private void SytarexScoreCardResultControl_OnCardHandout(SytarexScoreCardResultControl sender, uint targetNumber, Guid sytarexCardRowGuid) => OnTarget(targetNumber);

    private void SytarexScoreCardResultCtrl_OnPrintAgain(SytarexScoreCardResultControl sender, uint targetNumber, Guid sytarexCardRowGuid) => PrintSytarexCard(sytarexCardRowGuid, targetNumber);

    private void ButtonBack_Clicked(object sender, EventArgs e) => HideCard();

    public async void PrintSytarexCard(Guid sytarexCardRowGuid, uint targetNumber)
    {
        var result = await App.Engine.Database.GetSytarexResultsCurrentAsync(sytarexCardRowGuid, targetNumber);
        await App.Engine.Print(result);
        Clear();
        Show = false;
    }
}
