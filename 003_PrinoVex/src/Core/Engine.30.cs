/*
 * Handles two Engine tasks: shutting the app down, optionally after a database backup upload, and
 * emailing an attendee who did not log out. Shutdown pauses the message queue, shows progress on
 * the current page when it supports a busy indicator, and then either starts an FTP backup,
 * handing the rest of shutdown to its completion handler, or quits directly. The notice mail is
 * built as HTML and sent through BccHelper only when the attendee has a logon, the message
 * validates and a BCC mail service record exists.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Send;
using Microsoft.Maui.ApplicationModel.Communication;
using Plugin.Maui.Biometric;
using System.Security.Cryptography;

namespace PrinoVex.Core;

internal partial class Engine
{
    #region Shutdown

    public async Task ExpiredShutdownAppWithBRIVEVIOBackUp(bool UserRequested, bool runFromTimer, bool onlyCloseApp)
    {
        // The queue is suspended before the backup decision, so both the upload path and the
        // direct quit start with it paused.
        await MessageQueue.Suspend(suspend: true);

        // The indicator is found only when the root page is a NavigationPage whose current page
        // implements IContentPageBusyIndicator; otherwise it is null and the status messages are
        // skipped.
        IContentPageBusyIndicator BusyIndicator =
            (App.Page as NavigationPage)?.CurrentPage as IContentPageBusyIndicator;
        BusyIndicator?.ShutDownMessages("Start afsluiten...");

        BusyIndicator?.ShutDownMessages("Backup locatie ophalen...");

        var Args = new BrivevioFtpArguments()
        {
            UserRequested = UserRequested,
            RunFromTimer = runFromTimer,
            OnlyCloseApp = onlyCloseApp
        };
        // Valid settings for the DatabaseBackup location start an upload, while invalid settings
        // quit at once with no backup.
        var FtpSettingsAreValid = await FtpSettings.IsValid(eFtpUploadLocation.DatabaseBackup);
        if (FtpSettingsAreValid)
        {
            var brivevioFtp = new BrivevioFtp(Args);
            // The handler is attached before SaveDbToFTP starts, so a completion raised during the
            // upload is not missed.
            brivevioFtp.OnCompleted += BrivevioFtp_OnCompleted;
            // Not awaited; shutdown continues in BrivevioFtp_OnCompleted once the upload reports
            // completion.
            brivevioFtp.SaveDbToFTP();
        }
        else
        {
            // Shutdown is marked as started before Quit is requested, and Quit is run on the main
            // thread.
            _ShutdownInitiated = true;
            await MainThread.InvokeOnMainThreadAsync(() => Application.Current.Quit());
        }
    }

    #endregion

    #region NoticeNotLoggedOut

    /// <summary>
    /// Because the method is async void, callers cannot await it, and an exception thrown here does
    /// not reach them.
    /// </summary>
    private async void SendMailNotLoggedOut(Attendance attendee)
    {
        // An attendee with no LogonRowGuid gets no mail; a trace activity records the skip and the
        // method returns.
        if (attendee.LogonRowGuid == null)
        {
            using var activity =
                _activitySource.StartActivity(System.Diagnostics.ActivityKind.Server, ActivitySourceTag);
            activity?.SetTag("OperationName", "MailReport() Activity");
            activity?.SetTag("DateTime.Now", DateTime.Now.ToString());
            activity?.SetTag("Process Start", "MailReport()");
            activity?.SetTag("Mail Report", "Not Sending null report mail");

            activity?.Stop();
            return;
        }

        var ShooterData = await App.Engine.Database.GetMemberDataByMemberGuid(attendee.MemberRowGuid);
        var Member = await MemberData.Convert(ShooterData);

        var BccLijstEmails = new List<string>();

        var Setting = await App.Engine.Database.Settings();

        var BccMailInstellingen = await App.Engine.Database.GetOneBccMailServiceAsync();

        var Aanspreken = Setting.ClubName;
        // Without a Roepnaam the salutation is the club name; with Roepnaam "Jan" and Naam
        // "Jansen" it becomes "Jan Jansen".
        if (!string.IsNullOrWhiteSpace(Member.Roepnaam)) Aanspreken = Member.Roepnaam + " " + Member.Naam;

        var Message = new BrivevioEmailMessage();
        Message.Subject = "Melding: Niet afgemeld bij SV 'De Roos' Voorbeeldstad op " + DateTime.Now.ToString("dd-MM-yyyy");

        Message.Body =
            $"Geachte {Aanspreken},<br><br>U heeft zich niet afgemeld op {DateTime.Now:dddd dd MMMM yyyy}. Het is van belang dat U zich afmeld voordat u weggaat. Zonder af te melden en het niet invullen van de baangegevens is onze administratie onvolledig en voldoen we niet aan de afspraken gemaakt met de terreineigenaar (baanbeheerder). U wordt vriendelijk verzocht om u elke keer aan- en af te melden.<br><br>Met vriendelijk groet, <br>Secretaris SV 'De Roos' Voorbeeldstad";

        Message.To = new List<string>(1) { Member.E_Mail };
        Message.BodyFormat = EmailBodyFormat.Html;
        Message.Bcc = BccLijstEmails;
        // If validation fails, the result is logged on a trace activity and nothing is sent.
        var Validate = Message.Validate();
        if (!Validate)
        {
            using var activity =
                _activitySource.StartActivity(System.Diagnostics.ActivityKind.Server, ActivitySourceTag);
            activity?.SetTag("OperationName", "Not Yet Logged Out() Activity");
            activity?.SetTag("DateTime.Now", DateTime.Now.ToString());
            activity?.SetTag("Process Start", "SendEmailNotLoggedOut()");
            activity?.SetTag("Not Logged Out MailInformation - faulty", Validate);

            activity?.Stop();
            return;
        }

        // Without a BCC mail service record, a valid message is dropped without sending.
        if (BccMailInstellingen == null) return;

        // ToList gives the helper a new list of the To recipients, and the server address comes
        // from the BCC settings.
        BccHelper bcc = new BccHelper(new MailSettings()
        {
            DisableDetector = false,
            VrijwilligerId = Member.RowGuid,
            ServerAdress = BccMailInstellingen.ServerAdress,
            EmailList = Message.To.ToList(),
            EmailMessage = Message,
            EmailType = EmailType.NotLoggedOut,
            Subject = Message.Subject,
        });
        await bcc.SendMail();
    }

    #endregion
}
