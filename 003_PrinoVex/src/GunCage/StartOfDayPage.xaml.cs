/*
 * Lets the user count the cash drawer and book any difference as a correction. The stage it is
 * used for (start of day, end of day or other) sets the correction's label and goes into the alert
 * mail. Both the page button and the calculator control's correction event run the same check.
 * When that check succeeds, they close the page, mark the count valid and raise Finished, which a
 * caller reaches through the callback or by subscribing.
 */
using System;
using Microsoft.Maui.Controls;
using PrinoVex.GunCage.PageViewModels;
using System.Threading.Tasks;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Send;

namespace PrinoVex.GunCage;

public partial class StartOfDayPage
{
    public delegate void FinishedHandler(StartOfDayPage source, EventArgs args);
    public event FinishedHandler? Finished;
    /// <summary>
    /// Becomes true only after a correction has been saved and the page has been popped.
    /// </summary>
    private bool _CashManagementIsValid;
    private readonly string _Location;
    private Enums.GlobalDefaults.eChashManagementTypes _ChashManagementTypes;

    private readonly StartOfDayPageViewModel _PageViewModel;

    public StartOfDayPage(FinishedHandler finishedCallback, string location, Enums.GlobalDefaults.eChashManagementTypes chashManagementTypes)
    {
        this.Finished += finishedCallback;
        this._Location = location;
        this._ChashManagementTypes = chashManagementTypes;

        InitializeComponent();

        // The view model supplies CashDifference. The count totals come from CashCalculatorCtrl.
        BindingContext = _PageViewModel = new StartOfDayPageViewModel();
    }

    /// <summary>
    /// The start page and the canteen open the count without a callback and listen to Finished.
    /// </summary>
    public StartOfDayPage(Enums.GlobalDefaults.eChashManagementTypes chashManagementTypes, string location)
        : this(null, location, chashManagementTypes)
    {
    }

    private async Task<bool> CorrectionCompleted()
    {
        // Rounding to cents keeps tiny floating-point leftovers from counting as a difference. For
        // example, 0.004 becomes 0.
        double cashDifference = Math.Round(this._PageViewModel.CashDifference, 2);

        // A zero rounded difference whose totals still disagree is rejected, and the user has to
        // re-enter the count.
        if (cashDifference == 0 && this.CashCalculatorCtrl.TotalCashInRegister != this.CashCalculatorCtrl.TotalCashCounted)
        {
            await App.Page.DisplayAlertAsync("Corrigeren van de kas...", string.Format("De kas is niet geteld aangezien het start bedrag: € {0:F2}. \r\nen het getelde bedrag is: € {1:F2}.\r\n\r\nU dient het aantal briefgeld en munt geld correct in te voeren.", this.CashCalculatorCtrl.TotalCashInRegister, this.CashCalculatorCtrl.TotalCashCounted), "Opnieuw");
            return false;
        }

        // If the user answers "Nee", nothing is saved and the page stays open.
        if (cashDifference != 0)
        {
            bool tResult = await App.Page.DisplayAlertAsync("Corrigeren van de kas...", string.Format("Het verschil is: € {0:F2}. \r\n\r\nWilt u dit verschil verwerken in de kleine kas?", cashDifference), "Ja", "Nee");

            if (tResult == false)
            {
                return false;
            }
        }

        // A zero difference still reaches this point, so a correction line with price 0 is saved.
        SalesData salesData = new SalesData
        {
            LastChangeDate = DateTime.Now.Date,
            MemberRowGuid = App.Engine.Database.SystemRowGuid,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
            PricePerItem = cashDifference,
            Quantity = 1,
            PaymentType = PrinoVex.Models.EnumPaymentType.cash,
            TotalPrice = cashDifference,
            TransactionId = "999999999"
        };

        switch (this._ChashManagementTypes)
        {
            case Enums.GlobalDefaults.eChashManagementTypes.SOD:
                salesData.LineItemName = "!!Kas correctie (begin dag)!!";
                break;
            case Enums.GlobalDefaults.eChashManagementTypes.EOD:
                salesData.LineItemName = "!!Kas correctie (einde dag)!!";
                break;
            default:
                salesData.LineItemName = "!!Kas correctie!!";
                break;
        }

        // The correction is saved to the database first, then a history copy is queued for
        // sending.
        await App.Engine.Database.SaveSalesData(salesData, false);
        App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.FromSalesData(salesData));

        // The comparison uses the absolute value, so -30 sends the mail and exactly 25 does not.
        if (Math.Abs(cashDifference) > 25)
        {
            await MailTemplates.SendCashCorrectionAlertEmail(this._Location, cashDifference, DateTime.Now, this._ChashManagementTypes);
        }

        return true;
    }

    private async void ButtonStartOfDayCorrection_Clicked(object sender, EventArgs e)
    {
        if (await CorrectionCompleted() == false)
        {
            return;
        }

        // Runs only after the correction has been stored. The page is popped before the flag is
        // set and Finished is raised.
        await Navigation.PopAsync();
        this.CashManagementIsValid = true;
        Finished?.Invoke(this, null);
    }

    private async void CashCalculatorControl_OnSoDCorrectionClicked(CashCalculatorControl source, EventArgs args)
    {
        if (await CorrectionCompleted() == false)
        {
            return;
        }

        await Navigation.PopAsync();
        this.CashManagementIsValid = true;
        Finished?.Invoke(this, null);
    }

    /// <summary>
    /// Callers can read this after Finished to see whether the count was completed.
    /// </summary>
    public bool CashManagementIsValid
    {
        get => _CashManagementIsValid;
        private set => _CashManagementIsValid = value;
    }
}
