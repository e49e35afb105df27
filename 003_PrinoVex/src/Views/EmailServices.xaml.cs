/*
 * Exports a bulk e-mail as a draft file instead of sending it: the board addresses go in To and
 * every member with a valid address goes in Bcc. The message is written as an .eml file into a
 * MailTemp folder, which is emptied of earlier .eml files first. The From header is then rewritten
 * to X-Unsent: 1, so that mail clients that honour that header open the file as an editable,
 * unsent draft.
 */
namespace PrinoVex.Views;

using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

public partial class EmailServices : ContentPage
{
    private readonly ILogger<EmailServices> _Log;
    private readonly EmailServicesViewModel pageViewModel;

    public EmailServices()
    {
        InitializeComponent();
        _Log = App.Logger.CreateLogger<EmailServices>();
        pageViewModel = (EmailServicesViewModel)BindingContext;
    }

    /// <summary>
    /// Only .eml files directly inside the folder are deleted; a file that fails to delete is
    /// logged and left behind, so Save later rewrites it and alerts for it too.
    /// </summary>
    private void PurgeEmails(string folderPath)
    {
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath, "*.eml");
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    _Log.LogInformation(ex.ToString());
                }
            }
        }
    }

    private async void buttonExportEmail_Clicked(object sender, EventArgs e)
    {
        string template = Path.Combine(Engine.GetBrivevioPath, "MailTemp");
        Directory.CreateDirectory(template);
#nullable disable
        // Purging first means the folder normally holds just the new message when Save lists it.
        PurgeEmails(template);
        List<ShooterDataModel> rows = await App.Engine.Database.GetAllMembers();

        List<string> toEmailAddresses = new();

        MailMessage message = new MailMessage();
        message.From = new MailAddress("noreply@association.example");
        string[] BoardAddresses = await App.Engine.GetBoardEmailAddresses();

        foreach (var item in BoardAddresses)
        {
            message.To.Add(item);
        }

        try
        {
            foreach (ShooterDataModel item in rows)
            {
                // A malformed or empty address is skipped and logged, so the export still completes.
                if (MailAddress.TryCreate(item.E_Mail, out MailAddress address))
                {
                    message.Bcc.Add(address);
                }
                else
                {
                    _Log.LogWarning("Skipped member with invalid e-mail address: {Address}", item.E_Mail);
                }
            }
            message.Subject = pageViewModel.Subject;
            message.IsBodyHtml = true;
            message.Body = "";

            Save(message, template, true);
        }
        catch (Exception ex)
        {
            _Log.LogInformation(ex.Message, eMessageLevel.Error);
        }
    }

    private async void Save(MailMessage message, string folderPath, bool NewWindow2 = false)
    {
        // Pickup-directory delivery writes the message as an .eml file in the folder and opens no
        // network connection.
        Directory.CreateDirectory(folderPath);
        using SmtpClient netSmtp = new();

        netSmtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
        netSmtp.PickupDirectoryLocation = folderPath;
        netSmtp.Send(message);
        // Every .eml file in the folder is processed, including any the purge could not remove.
        string[] Files = Directory.GetFiles(folderPath, "*.eml");
        foreach (string file in Files)
        {
            string EmailFile = file;

            // Read the current file contents
            string fileContents = File.ReadAllText(EmailFile);
            // Replace the 'From' header with 'X-Unsent' using regex
            fileContents = System.Text.RegularExpressions.Regex.Replace(
            fileContents,
            @"From: .*?\r\n",
            "X-Unsent: 1\r\n");
            // Open the file for editing
            using (FileStream stream = File.Open(EmailFile, FileMode.Create))
            {
                // Writing the byte array directly adds no length prefix, and FileMode.Create has
                // already truncated the old contents.
                using (BinaryWriter sw = new(stream))
                {
                    sw.Write(System.Text.Encoding.UTF8.GetBytes(fileContents));
                }
            }
            // One alert is shown for each processed file.
            await DisplayAlertAsync("Mail template ready", $"E-mail template is ready and can be opened here: \r\n\r\n{EmailFile}", "Okay");
        }
    }

}
