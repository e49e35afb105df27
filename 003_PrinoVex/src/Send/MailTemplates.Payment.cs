using PrinoVex.Converters;
using PrinoVex.Models;
using PrinoVex.Send.Models;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
    /// <summary>
    /// The member's confirmation of a paid basket: the receipt's lines, the payment type and the
    /// total, queued for the member's mail address.
    /// </summary>
    public async Task SendPaymentConfirmationEMail(Guid memberRowGuid, IEnumerable<ReceiptItem> receiptItems, EnumPaymentType paymentType, double total)
    {
        var member = await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid);
        string rows = string.Concat(receiptItems.Select(i => $"<tr><td>{i.LineItemName}</td><td>{i.Quantity}</td><td>€ {i.PricePerItem:F2}</td><td>€ {i.TotalPrice:F2}</td></tr>"));
        string body = $"Geachte {member.DisplayName},<br><br><p>U heeft de volgende producten aangeschaft via {EnumToStringConverter.GetPaymentTypeForLable(paymentType)}.</p>"
                    + "<table><caption>Verkoopbon</caption><tr><th>Product</th><th>Aantal</th><th>Prijs per item</th><th>Totaal</th></tr>" + rows
                    + $"<tr><td>Totaal</td><td></td><td></td><td>€ {total:F2}</td></tr></table><br>Met vriendelijke groet,<br>Basis administratie systeem";
        await App.Engine.SendEmailAsync(new BrivevioEmailMessage
        {
            Subject = "Uw aankopen op " + DateTime.Now.ToString("dd-MM-yyyy"),
            Body = body,
            To = [member.E_Mail],
            Bcc = [],
            BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
        });
    }
}
