/*
 * Fills an editor with e-mail addresses for the search type chosen in a combo box, fetched from
 * App.Engine.Database, and lets the user copy them. On Windows the copy button only puts the text
 * on the clipboard and confirms it. On other platforms it also builds a message to those addresses
 * and passes it to MailEngine, showing the last error if sending fails.
 */
using PrinoVex.Models;
using PrinoVex.Send;
namespace PrinoVex.Views;

public partial class EmailListPage : ContentPage
{
    public EmailListPage()
    {
        InitializeComponent();
    }

    private async void ComboBoxSearchType_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (ComboBoxSearchType == null)
            return;

        // The editor is cleared before anything else, so a new choice replaces the old list, and a
        // missing selection leaves it empty.
        EditorEmailList.Text = string.Empty;

        SearchType searchType = ComboBoxSearchType.SelectedItem as SearchType;

        if (searchType == null)
            return;

        List<string> results;

        // Each ID from 1 to 7 picks its own database query; any other ID yields an empty list.
        switch (searchType.ID)
        {
            case 1:
                results = await App.Engine.Database.GetEmailListModelHoofdlidAsync();
                break;
            case 2:
                results = await App.Engine.Database.GetSelectedEmailsAsync();
                break;
            case 3:
                results = await App.Engine.Database.GetAspirantEmails();
                break;
            case 4:
                results = await App.Engine.Database.GetCanteenManagerEmail();
                break;
            case 5:
                results = await App.Engine.Database.GetEmailListModelGastlidAsync();
                break;
            case 6:
                results = await App.Engine.Database.GetEmailListModelInschrijvenAsync();
                break;
            case 7:
                results = await App.Engine.Database.GetAllShootersEmail();
                break;
            default:
                results = new List<string>();
                break;
        }

        if (results != null)
        {
            foreach (var item in results)
            {
                // Each address is followed by a separator, so two addresses give "a;b;" on Windows
                // and "a b " elsewhere.
                string separator = " ";

                if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
                    separator = ";";

                EditorEmailList.Text += item + separator;
            }
        }
    }

    private async void ButtonCopyToClipboard_Clicked(object sender, EventArgs e)
    {
        await Clipboard.Default.SetTextAsync(EditorEmailList.Text);

        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await DisplayAlertAsync("Gecopieerd...", "Tekst naar clipboard gekopieerd.", "Okay");
        }
        else
        {
            // Splitting on spaces matches the separator used on non-Windows platforms.
            BrivevioEmailMessage message = new()
            {
                To = EditorEmailList.Text.Split(' ').ToList(),
                Subject = "BRIVEVIO - ",
                Body = "Geacht lid, ",
                BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.Html,
            };

            MailEngine mailEngine = new();
            // A false result means the message was not sent, so the error is read back from the
            // same engine.
            if (!await mailEngine.SendMessage(message, string.Empty, "Default mail client"))
            {
                var error = await mailEngine.getLastError();

                await DisplayAlertAsync("Email...", "Something went wrong. E-mail not send. Message: " + error.Message + "\r\n", "Okay");
            }
        }
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e)
    {
        // Returns to the page that opened this one.
        await Navigation.PopAsync();
    }
}
