/*
 * Drives a score card result panel that shows which card, price and buttons belong to the current
 * target number. LoadData picks the card row guid and target number from the shopping basket or
 * from the bound properties, reads the matching row or result through DatabaseProvider, sets the
 * card look via SetCardForTargetNumber, advances TargetNumber and finally calls LoadButtons to set
 * button visibility. Button clicks go through DoClick, which resets the card to the first card
 * look, and then raise OnCardHandout or OnPrintAgain with the current guid, target number and sale
 * mode. The load semaphore is shared by WaitForLoad, LoadThisControl and DoClick, each of which
 * takes it and gives it back.
 */
#nullable disable

namespace PrinoVex.SYTAREX.Controls;

using System;
using System.Diagnostics;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;

public partial class SytarexScoreCardResultControl : Grid
{
    public SytarexScoreCardResultControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Raised by the hand out button with the bound card row guid, TargetNumber and SaleMode;
    /// LoadData also raises it, with an empty guid and target 0, when the bound target number has
    /// reached 11.
    /// </summary>
    public delegate void OnCardHandoutHandler(object sender, SytarexScoreCardResultControlEvent e);
    public event OnCardHandoutHandler OnCardHandout;

    /// <summary>
    /// Raised by the print again button, carrying the same fields as a hand out.
    /// </summary>
    public delegate void OnPrintAgainHandler(object sender, SytarexScoreCardResultControlEvent e);
    public event OnPrintAgainHandler OnPrintAgain;


    /// <summary>
    /// Acts as a gate rather than a lock: after a 100 ms pause it waits until the load semaphore
    /// grants entry and hands it straight back, so the caller goes on only once another holder such
    /// as DoClick has released it.
    /// </summary>
    private async Task WaitForLoad()
    {
        await Task.Delay(100);
        try
        {
            await this._SempaphoreSlim_Load.WaitAsync();
        }
        finally
        {
            this._SempaphoreSlim_Load.Release();
        }
    }

    /// <summary>
    /// Takes the load semaphore and gives it back with no other work; a failed wait goes to the
    /// debug output instead of being thrown, since an async void method has no caller to receive
    /// it.
    /// </summary>
    private async void LoadThisControl()
    {
        try
        {
            await _SempaphoreSlim_Load.WaitAsync();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ERROR] LoadThisControl exception->" + ex);
        }
        finally
        {
            _SempaphoreSlim_Load.Release();
        }
    }

    /// <summary>
    /// Target 1 and target 11 set color, text, alignment and columns; 2 to 10 change only the text,
    /// so the color and layout from an earlier target 1 or DoClick remain. Any other value, such as
    /// 0 or 12, changes nothing.
    /// </summary>
    public void SetCardForTargetNumber(uint curTargetNumber)
    {
        if (curTargetNumber == 1)
        {
            this.CardColor = Colors.Green;
            this.CardText = "€ 0,50\r\n1ste kaart";
            this.CardPosition1 = LayoutOptions.Start;
            this.CardPosition2 = LayoutOptions.End;
            this.ColumnPosition1 = 0;
            this.ColumnPosition2 = 1;
        }
        else if (curTargetNumber == 2)
        {
            this.CardText = "€ 0,50\r\n2de kaart";
        }
        else if (curTargetNumber == 3)
        {
            this.CardText = "€ 0,50\r\n3de kaart";
        }
        else if (curTargetNumber == 4)
        {
            this.CardText = "€ 0,50\r\n4de kaart";
        }
        else if (curTargetNumber == 5)
        {
            this.CardText = "€ 0,50\r\n5de kaart";
        }
        else if (curTargetNumber == 6)
        {
            this.CardText = "€ 0,50\r\n6de kaart";
        }
        else if (curTargetNumber == 7)
        {
            this.CardText = "€ 0,50\r\n7de kaart";
        }
        else if (curTargetNumber == 8)
        {
            this.CardText = "€ 0,50\r\n8ste kaart";
        }
        else if (curTargetNumber == 9)
        {
            this.CardText = "€ 0,50\r\n9de kaart";
        }
        else if (curTargetNumber == 10)
        {
            this.CardText = "€ 0,50\r\n10de kaart";
        }
        else if (curTargetNumber == 11)
        {
            // Target 11 switches to the orange card with its own price and card count, keeping the
            // alignment and columns used for target 1.
            this.CardColor = Colors.Orange;
            this.CardText = "€ 3,50\r\n30 kaarten";
            this.CardPosition1 = LayoutOptions.Start;
            this.CardPosition2 = LayoutOptions.End;
            this.ColumnPosition1 = 0;
            this.ColumnPosition2 = 1;
        }
    }

    /// <summary>
    /// Refreshes the card for the current target. reset reads the row and the result for the guid
    /// without a target; incrementTargetNumber applies the card look and advances TargetNumber;
    /// refreshLabelScore lets the score label and card text follow SytarexScore. Any exception is
    /// shown in a dialog prefixed with context, not thrown.
    /// </summary>
    public async Task LoadData(bool reset, bool incrementTargetNumber, string context, bool refreshLabelScore)
    {
        try
        {
            // Waits until the load semaphore is free, so this does not run while DoClick is
            // resetting the card.
            await WaitForLoad();

            var getSytarexConfigError = false;
            var sytarexCardRowGuid = this.SytarexCardRowGuid;
            var targetNumber = this.TargetNumber;

            var sytarexResult = new SytarexResults();
            var sytarexRow = new SytarexRows();

            // Starts from the bound TargetNumber, not the basket's, and is only read in the
            // comparison with 11 below.
            var nextTargetNumber = targetNumber;


            // A basket that carries both a target number and a non-empty card row guid takes
            // precedence over the bound SytarexCardRowGuid and TargetNumber. A basket with only one of
            // the two is ignored here.
            if (this.GunCageShoppingBasket != null && this.GunCageShoppingBasket.TargetNumber.HasValue
                && this.GunCageShoppingBasket.SytarexCardRowGuid.HasValue && this.GunCageShoppingBasket.SytarexCardRowGuid.Value != Guid.Empty)
            {
                sytarexCardRowGuid = this.GunCageShoppingBasket.SytarexCardRowGuid.Value;
                targetNumber = this.GunCageShoppingBasket.TargetNumber.Value;
            }

            // A reset with increment treats the card as restarting, so the hand out for a full
            // card below is not raised.
            if (reset && incrementTargetNumber)
            {
                nextTargetNumber = 1;
            }


            // With an empty row guid nothing is read from the database, so sytarexRow and sytarexResult
            // keep their empty defaults and the card text is built from those.
            if (sytarexCardRowGuid != Guid.Empty)
            {
                bool result;

                if (!getSytarexConfigError)
                {
                    if (reset)
                    {
                        result = await DatabaseProvider.GetRecordSytarexRows(sytarexCardRowGuid, session => { sytarexRow = session; });

                        result = await DatabaseProvider.GetRecordSytarexResult(sytarexCardRowGuid, session => { sytarexResult = session; });

                        // set first result shown target = 1
                        if (sytarexResult.GuidID == Guid.Empty)
                        {
                            // When no result came back for the guid, the result for target 1 is
                            // tried, and only if it exists does the local target number become 1
                            // for the card look below.
                            result = await DatabaseProvider.GetRecordSytarexResult(sytarexCardRowGuid, 1, session => { sytarexResult = session; });
                            if (sytarexResult.GuidID != Guid.Empty)
                            {
                                targetNumber = 1;
                            }
                        }
                    }
                    else
                    {
                        // Without reset only the result for the chosen target number is read; the
                        // row keeps its empty default.
                        result = await DatabaseProvider.GetRecordSytarexResult(sytarexCardRowGuid, targetNumber,
                            session => { sytarexResult = session; });
                    }
                }
            }

            if (incrementTargetNumber)
            {
                // Reached only when reset is false and the bound TargetNumber is 11, so
                // SytarexCurRow here is always the unread default row.
                if (nextTargetNumber == 11)
                {
                    this.OnCardHandout?.Invoke(this, new SytarexScoreCardResultControlEvent() { CurSytarexCardRowGuid = Guid.Empty, CurTargetNumber = 0, CurSaleMode = this.SaleMode, SytarexCurRow = sytarexRow });
                }

                // Each branch passes the local target number, which may come from the basket or be
                // forced to 1 above; values 1 to 11 set the card and any other value leaves it as
                // it was.
                if (targetNumber == 1)
                {
                    this.SetCardForTargetNumber(targetNumber);
                }
                else if (targetNumber == 2)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 3)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 4)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 5)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 6)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 7)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 8)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 9)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 10)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }
                else if (targetNumber == 11)
                {
                    {
                        this.SetCardForTargetNumber(targetNumber);
                    }
                }

                if (targetNumber == 11)
                {
                    nextTargetNumber = 0;
                }


                // The bound TargetNumber, not the local one, advances by one and wraps to 0 when
                // it would reach 14; for example 10 becomes 11 and 13 becomes 0.
                var steekNummer = (this.TargetNumber + 1);
                if (steekNummer >= 14) steekNummer = 0;
                this.TargetNumber = (uint)steekNummer;
            }

            // After the increment, any TargetNumber above 10 hides the score label regardless of
            // refreshLabelScore.
            if (this.TargetNumber > 10)
            {
                this.LabelScoreIsVisible = false;
            }

            // The label and card text follow the score only for a score that is not a hit while
            // TargetNumber is 10 or lower; outside sale mode a score with bonus type 0 just hides
            // the label.
            if (refreshLabelScore && this.TargetNumber <= 10 && this.SytarexScore != null && this.SytarexScore.Hit == false)
            {
                if (this.SaleMode == false && this.SytarexScore.BonusType == 0)
                {
                    this.LabelScoreIsVisible = false;
                }
                else
                {
                    this.LabelScoreIsVisible = true;

                    // Billfiguren
                    if (this.SytarexScore.BonusType == 1)
                    {
                        this.LabelScoreIsVisible = false;
                        if (this.SaleMode == false)
                        {
                            // Outside sale mode the card shows three lines: the basket product
                            // name, the result score formatted by ProductPriceHelper, and the
                            // basket product price.
                            this.CardText = $"{this.GunCageShoppingBasket.ProductName}\r\n{ProductPriceHelper.EditProductPriceAsString((decimal)sytarexResult.Score)}\r\n{this.GunCageShoppingBasket.ProductPrice}";
                        }
                        else
                        {
                            // In sale mode the product name is appended on a new line under the
                            // card text already set.
                            this.CardText = $"{this.CardText}\r\n{this.GunCageShoppingBasket.ProductName}";
                        }
                    }
                    else if (this.SytarexScore.BonusType == 2)
                    {
                        // Foute Schoften
                        this.LabelScoreIsVisible = true;
                        // Bonus type 2 replaces the whole card text with the product name and
                        // keeps the label shown.
                        this.CardText = $"{this.GunCageShoppingBasket.ProductName}";
                    }
                }
            }

            // Buttons are set last so they follow the final TargetNumber and basket state.
            LoadButtons();

        }
        catch (Exception ex)
        {
            await DialogProvider.ShowAsync($"{context}: {ex.Message}");
        }
    }


    /// <summary>
    /// Takes the basket's target number whenever it has one, even without a card row guid, which
    /// LoadData would not accept. As async void it cannot be awaited, and failures are shown in a
    /// dialog.
    /// </summary>
    public async void LoadButtons()
    {
        try
        {
            var saleMode = this.SaleMode;
            var targetNumber = this.TargetNumber;

            if (this.GunCageShoppingBasket != null && this.GunCageShoppingBasket.TargetNumber.HasValue)
            {
                targetNumber = this.GunCageShoppingBasket.TargetNumber.Value;
            }
            if (this.ButtonHandOutIsVisible == false)
            {
                this.ButtonHandOutIsVisible = true;
            }

            // In sale mode print again is hidden for any nonzero target, and GFv2.DoVibration is
            // awaited with 100.
            if (saleMode == true)
            {
                if (targetNumber == 0)
                {
                }
                else
                {
                    if (this.ButtonPrintAgainIsVisible == true)
                    {
                        this.ButtonPrintAgainIsVisible = false;
                    }
                }

                await GFv2.DoVibration(100);
            }
            else
            {
                // Outside sale mode print again is shown for a nonzero target; target 0 leaves it
                // unchanged in both modes.
                if (targetNumber == 0)
                {
                }
                else
                {
                    if (this.ButtonPrintAgainIsVisible == false)
                    {
                        this.ButtonPrintAgainIsVisible = true;
                    }
                }
            }

            // Target 10 hides the hand out button on the control itself, even though
            // ButtonHandOutIsVisible was set true above; in sale mode print again is hidden as
            // well.
            if (targetNumber == 10)
            {
                this.ButtonHandOut.Text = "";
                this.ButtonHandOut.IsVisible = false;

                if (saleMode == true)
                {
                    this.ButtonPrintAgainIsVisible = false;
                }
            }
            else
            {
                this.ButtonHandOut.Text = "VOLGENDE";
                this.ButtonHandOut.IsVisible = true;
            }

            // Outside sale mode print again ends up visible for every target, including 0,
            // whatever the checks above set.
            if (saleMode == false)
            {
                this.ButtonPrintAgainIsVisible = true;
            }
        }
        catch (Exception ex)
        {
            await DialogProvider.ShowAsync(ex.Message);
        }
    }


    private async void ButtonHandOutClicked(object sender, EventArgs e)
    {
        await DoDefaultAction();
    }

    /// <summary>
    /// DoClick resets the card before handlers run, and the event carries the bound guid and
    /// TargetNumber, not the basket's values.
    /// </summary>
    private async Task DoDefaultAction()
    {
        await this.DoClick("DoDefaultAction");
        this.OnCardHandout?.Invoke(this, new SytarexScoreCardResultControlEvent() { CurSytarexCardRowGuid = this.SytarexCardRowGuid, CurTargetNumber = this.TargetNumber, CurSaleMode = this.SaleMode });
    }

    private async void ButtonPrintAgainClicked(object sender, EventArgs e)
    {
        await DoPrintAgainAction();
    }

    /// <summary>
    /// Same order as a hand out: the card is reset first, then OnPrintAgain is raised.
    /// </summary>
    private async Task DoPrintAgainAction()
    {
        await this.DoClick("DoPrintAgainAction");
        this.OnPrintAgain?.Invoke(this, new SytarexScoreCardResultControlEvent() { CurSytarexCardRowGuid = this.SytarexCardRowGuid, CurTargetNumber = this.TargetNumber, CurSaleMode = this.SaleMode });
    }

    /// <summary>
    /// Resets the card to the green first card look with a zero price while holding the load
    /// semaphore. Wait is synchronous, so the calling thread blocks until the semaphore grants
    /// entry; the release in finally runs even when an exception is shown prefixed with
    /// innerContext.
    /// </summary>
    public async Task DoClick(string innerContext)
    {
        try
        {
            this._SempaphoreSlim_Load.Wait();
            this.CardColor = Colors.Green;
            this.CardText = "€ 0,00\r\n1ste kaart";
            this.CardPosition1 = LayoutOptions.Start;
            this.CardPosition2 = LayoutOptions.End;
            this.ColumnPosition1 = 0;
            this.ColumnPosition2 = 1;
        }
        catch (Exception ex)
        {
            await DialogProvider.ShowAsync($"{innerContext}: {ex.Message}");
        }
        finally
        {
            this._SempaphoreSlim_Load.Release();
        }
    }
}
