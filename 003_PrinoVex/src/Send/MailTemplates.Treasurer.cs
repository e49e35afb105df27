#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.Send.Models;

namespace PrinoVex.Send;

internal partial class MailTemplates
{
  /// <summary>
  /// Reports a departing member's wallet balance to the treasurers, so that they can refund or
  /// collect it. The board addresses are added to Bcc.
  /// </summary>
  public static async Task EndOfMembership(MemberData memberData)
  {
    List<string> bcc = new();

    Setting settingValue = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

    // An empty RowGuid is treated as a missing setting, so deserialization is skipped and Bcc
    // stays empty at this point.
    if (Guid.Empty != settingValue.RowGuid)
    {
      BccMailServicesSettings servicesSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<BccMailServicesSettings>(settingValue.Value);
      // The null-conditional handles a Value that deserializes to null, and blank addresses are
      // not added.
      if (!String.IsNullOrWhiteSpace(servicesSettings?.BccAddress))
        bcc.Add(servicesSettings.BccAddress);
    }

    string[] boardEmailAddresses = await App.Engine.GetBoardEmailAddresses();

    bcc.AddRange(boardEmailAddresses);

    // Balance uses the "C" format, so its currency symbol and separators depend on the current
    // culture.
    string body = "Geachte Penningmeester,<br><br><p>Het volgende lid: " + memberData.FullName + " is gestopt bij Schietvereniging Voorbeeld en heeft nog een schuld / tegoed staan van :" + memberData.MemberWallet.Balance.ToString("C") + "</p><p>Het verzoek is om dit bedrag terug te storten / inkasseren (in het geval van een negatief saldo naar het volgende rekeningnummer: " + memberData.Bank_Nr + ".</p><p>Deze aanvraag is verstuurd door: </p>" + App.Engine.LoggedOnUser.ShortName + "<br />" + App.Engine.LoggedOnUser.Mobiel + "<br />";
    body += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Voorbeeld'";

    List<string> to = new();

    // Only treasurers receive the message directly, while board members appear just in Bcc.
    string[] aryTreasurerEmailaddresses = await App.Engine.GetTreasurerEmailAddresses();

    to.AddRange(aryTreasurerEmailaddresses);

    BrivevioEmailMessage email = new BrivevioEmailMessage()
    {
      Subject = "Actie: Tegoed vereffenen stoppen schutter. (" + DateTime.Now.ToString("dd-MM-yyyy") + ")",
      Body = body,
      To = to,
      Bcc = bcc,
      BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
    };

    // The loop only checks whether To has any element. With no treasurer addresses, nothing is
    // queued and the method returns without error.
    bool noRecipients = true;

    foreach (string str in email.To)
      noRecipients = false;

    if (noRecipients == false)
    {
      // BodyFormat is not carried into the queued model. Only To, Body, Subject and Bcc are
      // serialized.
      QueueEmailMessageModel queueEmailMessage = new QueueEmailMessageModel()
      {
        To = email.To,
        Body = email.Body,
        Subject = email.Subject,
        Bcc = email.Bcc
      };

      string data = Newtonsoft.Json.JsonConvert.SerializeObject(queueEmailMessage);

      // The queued JSON in Data is the only output, and nothing is sent from this method.
      await App.Engine.Database.AddToQueue(new MailboxQueue() { Data = data });
    }
  }

  /// <summary>
  /// Alerts the treasurers about a cash correction. SOD selects "begin" in the text and every other
  /// type selects "einde".
  /// </summary>
  public static async Task SendCashCorrectionAlertEmail(string location, double cash, DateTime date, GlobalDefaults.eChashManagementTypes chashManagementTypes)
  {
    string body = "Geachte penningmeester,<br><br><p>Tijdens het " + (chashManagementTypes == GlobalDefaults.eChashManagementTypes.SOD ? "begin" : "einde") + " van de dag is er geconstateerd dat er een grote hoeveelheid contanten in de kas zijn gecorrigeerd. Dit is gedaan op de  " + location + ".</p><p>Er is een bedrag van " + cash.ToString("C") + " gecorrigeerd op " + date.ToString("dd-MM-yyyy") + " bij de " + location + ".</p><p>Deze correctie is uitgevoerd door: </p>" + App.Engine.LoggedOnUser.ShortName + "<br />" + App.Engine.LoggedOnUser.Mobiel + "<br />";
    body += "<br>Met vriendelijk groet, <br>Basis administratie systeem 'Voorbeeld'";
    // Bcc here holds at most the services address, because no board addresses are added.
    List<string> bcc = new List<string>();
    List<string> to = new List<string>();
    string[] aryTreasurerEmailaddresses = await App.Engine.GetTreasurerEmailAddresses();

    to.AddRange(aryTreasurerEmailaddresses);
    Setting settingValue = await App.Engine.Database.LoadSetting("BccMailServicesSettings");

    if (settingValue.RowGuid != Guid.Empty)
    {
      BccMailServicesSettings servicesSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<BccMailServicesSettings>(settingValue.Value);

      if (!string.IsNullOrWhiteSpace(servicesSettings?.BccAddress))
        bcc.Add(servicesSettings.BccAddress);
    }

    BrivevioEmailMessage email = new BrivevioEmailMessage()
    {
      Subject = "Actie: Tegoed vereffenen stoppen schutter. (" + DateTime.Now.ToString("dd-MM-yyyy") + ")",
      Body = body,
      To = to,
      Bcc = bcc,
      BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html
    };
    // Same guard as above: an empty treasurer list means nothing is queued.
    bool noRecipients = true;
    foreach (string str in email.To)
      noRecipients = false;

    if (noRecipients == false)
    {
      QueueEmailMessageModel queueEmailMessage = new QueueEmailMessageModel()
      {
        To = email.To,
        Body = email.Body,
        Subject = email.Subject,
        Bcc = email.Bcc
      };

      string data = Newtonsoft.Json.JsonConvert.SerializeObject(queueEmailMessage);

      await App.Engine.Database.AddToQueue(new MailboxQueue() { Data = data });
    }
  }

}
#pragma warning restore CA1416
