namespace PrinoVex.Controls;

/// <summary>
/// The FTP server settings that Models/FtpSettings reads (server, user, password, the SYTAREX and
/// the database backup folders), shown on the settings page and saved under the same keys.
/// </summary>
public partial class FtpSettingsControl : ContentView
{
    static readonly (string Key, Func<FtpSettingsControl, Entry> Entry)[] Fields =
    {
        ("FtpServer", c => c.EntryFtpServer),
        ("FtpUsername", c => c.EntryFtpUsername),
        ("FtpPassword", c => c.EntryFtpPassword),
        ("FtpSytarexUploadLocation", c => c.EntryFtpSytarexLocation),
        ("FtpDatabaseUploadLocation", c => c.EntryFtpBackupLocation),
    };

    public FtpSettingsControl()
    {
        InitializeComponent();
        Loaded += async (_, _) => await Load();
    }

    public async Task Load()
    {
        foreach (var field in Fields)
            field.Entry(this).Text = (await App.Engine.Database.LoadSetting(field.Key)).Value;
    }

    public async Task Save()
    {
        foreach (var field in Fields)
            await App.Engine.Database.SaveSetting(new() { Key = field.Key, Value = field.Entry(this).Text ?? string.Empty });
    }

    private async void ButtonSave_Clicked(object sender, EventArgs e) => await Save();
}
