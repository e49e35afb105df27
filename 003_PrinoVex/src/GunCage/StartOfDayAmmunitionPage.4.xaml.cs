/*
 * Records start-of-day ammunition actions for the gun cage page. Each action first emails a list
 * of corrected ammunition counts, then turns every basket item into a sales record under one
 * shared transaction ID, queues a history copy of each, and clears the basket. Both methods read
 * and empty the same view-model collections, CorrectedAmmunitions and GunCageShoppingBasket.
 * Exceptions are caught by type, logged, and reported as false; an error midway leaves earlier
 * steps, such as a sent mail or created sales, in place.
 */
using PrinoVex.Database.Models;
using PrinoVex.Send;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.GunCage;
public partial class StartOfDayAmmunitionPage : ContentPage
{
    /// <summary>
    /// The LoggerMessage source generator implements these partial methods; each logs at Error
    /// level with a fixed message naming the exception type and passes the exception along.
    /// </summary>
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "ArgumentException")]
    partial void ArgumentExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "NullReferenceException")]
    partial void NullReferenceExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "InvalidOperationException")]
    partial void InvalidOperationExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "OverflowException")]
    partial void OverflowExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "FileNotFoundException")]
    partial void FileNotFoundExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "OperationCanceledException")]
    partial void OperationCanceledExceptionLog(Exception ex);
    [Microsoft.Extensions.Logging.LoggerMessage(Level = Microsoft.Extensions.Logging.LogLevel.Error, Message = "Exception")]
    partial void ExceptionLog(Exception ex);
    /// <summary>
    /// Returns true once corrections are mailed and the whole basket is booked as sales; returns
    /// false after any caught exception.
    /// </summary>
    private async Task<bool> AmmunitionArrive()
    {
        try
        {
            var emailMessage = string.Empty;
            var changeState = string.Empty;

            //TransactionID voor alle zaken in deze actie. Sneller dan het opnieuw voor iedere kogel opnieuw te berekenen
            var TransactionId = await App.Engine.Database.GenerateTransactionID();

            var WalletTransactions = new List<WalletTransactionHistory>();

            // The stored amount is read before the change so the mail shows old and new side by
            // side, e.g. 50 stored and 48 entered gives "Vorige aantal was: 50 -> nieuw aantal
            // 48".
            foreach (var item in _PageViewModel.CorrectedAmmunitions)
            {
                var old = await App.Engine.Database.GetAmmunitionByGuid(item.RowGuid);
                emailMessage += $"- {item.ReceiptDetails}: Vorige aantal was: {old.Amount} -> nieuw aantal {item.Amount}\n";
            }
            // No mail is sent when there are no corrections.
            if (_PageViewModel.CorrectedAmmunitions.Count > 0)
            {
                _Log.LogInformation("Sending ammunition changes recorded at the start of day.");
                await new MailTemplates().Send_SOD_AmmunitionChange(emailMessage);
            }
            // Cleared only after the mail call returns, so a failed send keeps the corrections for
            // a later attempt.
            _PageViewModel.CorrectedAmmunitions.Clear();
            emailMessage = null;

            foreach (var item in _PageViewModel.GunCageShoppingBasket)
            {
                // Price is in cents and becomes a float in units, e.g. 1250 becomes 12.5; VAT is
                // looked up for the current year, and every row shares TransactionId.
                var NewSale = await App.Engine.Database.CreateSalesData((float)App.Engine.GetCorrectVat(item.UseBtw, DateTime.Now.Year), item.UseBtw, (float)item.Price / 100,
                    DateTime.Now, item.Amount, item.ReceiptType, item.ReceiptDetails, item.Articles, TransactionId, null, item.RevenueTransfered, item.HelperType, item.RowGuid);

                // Each created sale is also queued as a history record.
                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(NewSale));
            }
            changeState = null;

            // The basket is emptied only after every item has been booked, so a failure inside the
            // loop leaves it filled.
            await _PageViewModel.GunCageShoppingBasket.Clear(false);
            return true;
        }
        catch (ArgumentException AEx) { ArgumentExceptionLog(AEx); }
        catch (NullReferenceException NREx) { NullReferenceExceptionLog(NREx); }
        catch (InvalidOperationException IOEx) { InvalidOperationExceptionLog(IOEx); }
        catch (OverflowException OEx) { OverflowExceptionLog(OEx); }
        catch (FileNotFoundException FNFEx) { FileNotFoundExceptionLog(FNFEx); }
        catch (OperationCanceledException OCEx) { OperationCanceledExceptionLog(OCEx); }
        catch (Exception ex) { ExceptionLog(ex); }
        // Reached only when one of the catch blocks above has logged an exception.
        return false;
    }
    /// <summary>
    /// Follows the same steps as AmmunitionArrive and returns true on success or false after a
    /// caught exception.
    /// </summary>
    private async Task<bool> AmmunitionWriteOff()
    {
        try
        {
            var emailMessage = string.Empty;
            var changeState = string.Empty;


            //TransactionID voor alle zaken in deze actie. Sneller dan het opnieuw voor iedere kogel opnieuw te berekenen
            var TransactionId = await App.Engine.Database.GenerateTransactionID();

            foreach (var item in _PageViewModel.CorrectedAmmunitions)
            {
                var old = await App.Engine.Database.GetAmmunitionByGuid(item.RowGuid);

                emailMessage += $"- {item.ReceiptDetails}: Vorige aantal was: {old.Amount} -> nieuw aantal {item.Amount}\n";
                // Builds a second summary holding only the new amount for each corrected item.
                changeState += $"- Aantal: {item.ReceiptDetails}: {item.Amount}\n";
            }
            if (_PageViewModel.CorrectedAmmunitions.Count > 0)
            {
                _Log.LogInformation("Sending ammunition changes recorded at the start of day.");
                await new MailTemplates().Send_SOD_AmmunitionChange(emailMessage);
            }
            _PageViewModel.CorrectedAmmunitions.Clear();
            emailMessage = null;

            foreach (var item in _PageViewModel.GunCageShoppingBasket)
            {
                // Unlike AmmunitionArrive, the item's RowGuid is not passed as a final argument
                // here.
                var NewSale = await App.Engine.Database.CreateSalesData((float)App.Engine.GetCorrectVat(item.UseBtw, DateTime.Now.Year), item.UseBtw, (float)item.Price / 100,
                    DateTime.Now, item.Amount, item.ReceiptType, item.ReceiptDetails, item.Articles, TransactionId, null, item.RevenueTransfered, item.HelperType);

                // Each created sale is also queued as a history record.
                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(NewSale));
            }

            changeState = null;

            _PageViewModel.GunCageShoppingBasket.Clear(false);
            return true;
        }
        catch (ArgumentException AEx) { ArgumentExceptionLog(AEx); }
        catch (NullReferenceException NREx) { NullReferenceExceptionLog(NREx); }
        catch (InvalidOperationException IOEx) { InvalidOperationExceptionLog(IOEx); }
        catch (OverflowException OEx) { OverflowExceptionLog(OEx); }
        catch (FileNotFoundException FNFEx) { FileNotFoundExceptionLog(FNFEx); }
        catch (OperationCanceledException OCEx) { OperationCanceledExceptionLog(OCEx); }
        catch (Exception ex) { ExceptionLog(ex); }
        // Reached only when one of the catch blocks above has logged an exception.
        return false;
    }
}
