/*
 * Observable model for one card's score. Assigning Score checks its range, saves the record
 * through the app database and raises ScoreUpdated. SetItem copies a stored record into the
 * properties and sets Score last, so the ids are already filled in when the score handler runs.
 */
namespace PrinoVex.SYTAREX.Models;

using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.Inputs;
using System;
using System.Diagnostics;

public partial class SytarexScoreModel : ObservableObject
{
    #region =============== - Events - =============

    public delegate void ScoreUpdatedHandler(SytarexScoreModel source, EventArgs eventArgs);

    public event ScoreUpdatedHandler ScoreUpdated;

    #endregion

    #region =============== - Variables - ============

    [ObservableProperty]
    private uint score;

    [ObservableProperty]
    private uint cardNumber;

    [ObservableProperty]
    private string cardNumberString;

    [ObservableProperty]
    private Guid rowGuid;

    [ObservableProperty]
    private Guid sytarexTypeRowGuid;

    [ObservableProperty]
    private Guid memberRowGuid;

    [ObservableProperty]
    private Guid sytarexCardRowGuid;

    [ObservableProperty]
    private DateTime cardHandOutDate;

    [ObservableProperty]
    private bool isHandedOut;

    #endregion

    #region =============== - Events - =============

    /// <summary>
    /// The generated Score setter calls this only when the value actually changes. Setting Score on
    /// a model whose ids are not yet filled in changes the value without saving anything.
    /// </summary>
    async partial void OnScoreChanged(uint value)
    {
        if (RowGuid == Guid.Empty || SytarexTypeRowGuid == Guid.Empty || MemberRowGuid == Guid.Empty || SytarexCardRowGuid == Guid.Empty)
            return;

        // Score is unsigned, so 150 is the only bound to check.
        if (value > 150)
        {
            MainThread.BeginInvokeOnMainThread(async () => await App.Page.DisplayAlertAsync(
                "Ongeldig",
                "Er is een ongeldige score ingegeven. Minimum = 0 en maximum = 150",
                "Okay"));

            // Assigning Score = 0 runs this handler again with 0. That nested call saves 0 and
            // raises ScoreUpdated, and then this call does the same. For example, entering 200
            // shows the alert and ends with 0 stored.
            value = 0;
            Score = 0;
        }

        SytarexResults result = await App.Engine.Database.SaveSytarexResults(new SytarexResults
        {
            RowGuid = RowGuid,
            Score = value,
            CardNumber = CardNumber,
            SytarexTypeRowGuid = SytarexTypeRowGuid,
            MemberRowGuid = MemberRowGuid,
            SytarexCardRowGuid = SytarexCardRowGuid,
            CardHandOutDate = CardHandOutDate
        }, false);

        // Copying the delegate to a local first means the null check and the call use the same
        // handler list.
        ScoreUpdatedHandler handler = this.ScoreUpdated;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    #endregion

    #region =============== - Methods - ============

    public void SetItem(SytarexResults sytarexResults)
    {
        uint cardNumber = sytarexResults.CardNumber;
        // For example, card number 3 gives "Schijf 3".
        this.CardNumberString = "Schijf " + cardNumber.ToString();
        this.RowGuid = sytarexResults.RowGuid;
        if (sytarexResults.SytarexTypeRowGuid == Guid.Empty)
            Debugger.Break();
        this.SytarexTypeRowGuid = ((sytarexResults.SytarexTypeRowGuid != Guid.Empty) ? sytarexResults.SytarexTypeRowGuid : Guid.Empty);
        this.MemberRowGuid = ((sytarexResults.MemberRowGuid != Guid.Empty) ? sytarexResults.MemberRowGuid : Guid.Empty);
        this.SytarexCardRowGuid = ((sytarexResults.SytarexCardRowGuid != Guid.Empty) ? sytarexResults.SytarexCardRowGuid : Guid.Empty);
        this.CardHandOutDate = sytarexResults.CardHandOutDate;
        // A card counts as handed out when any date later than DateTime.MinValue is stored.
        this.IsHandedOut = this.CardHandOutDate > DateTime.MinValue;
        this.CardNumber = sytarexResults.CardNumber;
        // If the loaded score differs from the current one, the save in OnScoreChanged runs during
        // loading too.
        this.Score = sytarexResults.Score;
    }

    #endregion
}
