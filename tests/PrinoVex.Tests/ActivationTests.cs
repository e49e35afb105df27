using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using PrinoVex.Controls;
using PrinoVex.Core;
using PrinoVex.Host;
using PrinoVex.Views;

namespace PrinoVex.Tests;

/// <summary>
/// Activation on a fresh install, as the Android host starts it: MainWindow opens the activation
/// page, whose form is filled and whose button is pressed as a user does.
/// </summary>
[Collection(nameof(StartTests))]
public sealed class ActivationTests : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string _folder = Directory.CreateTempSubdirectory("PrinoVexActivation-").FullName;

    public ActivationTests()
    {
        Environment.SetEnvironmentVariable("HOME", _folder);
        // A database an earlier test left open is closed first: this install has none yet.
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();
    }

    /// <summary>
    /// The database is made and opened with the password typed for it, which encrypts it (no
    /// plain SQLite header, another key is refused), the standalone tick is saved, the engine
    /// reads back both typed passwords, and the licence, whose key this is not, stays refused.
    /// </summary>
    [Fact]
    public async Task FreshInstall_EndsInSuccess_WithTheDatabaseMade_TheChoiceSaved_AndTheTypedPasswordsRead()
    {
        using var host = new HostPlatform(DevicePlatform.Android);
        Window window = host.Start();
        var page = host.Invoke(() => Assert.IsType<ActivationPage>(((NavigationPage)window.Page!).CurrentPage));

        host.Invoke(() =>
        {
            var entries = page.GetVisualTreeDescendants().OfType<Entry>().ToList();
            entries.Single(e => e.Placeholder == "Licentiesleutel").Text = "GEEN-LICENTIE";
            entries.Single(e => e.Placeholder == "Naam van de vereniging").Text = "Schietvereniging De Roos";
            var passwords = page.GetVisualTreeDescendants().OfType<PasswordControl>().ToList();
            void Type(string hint, string text) => passwords.Single(p => p.Hint.Contains(hint)).GetVisualTreeDescendants().OfType<Entry>().Single().Text = text;
            Type("database", "db-wachtwoord-7");
            Type("data in transit", "comms-wachtwoord-3");
            Type("systeem beheerder", "beheerder-wachtwoord");
            page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Activeer applicatie").SendClicked();
            return true;
        });

        for (int i = 0; i < 200 && host.Invoke(() => ShownAlert(host)) is null; i++)
            await Task.Delay(50);
        Assert.Equal("Activatie succesvol", host.Invoke(() => ShownAlert(host)));
        Assert.Equal(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3"), App.Engine.ConnectionInformation);
        Assert.Equal("1", (await App.Engine.Database.LoadSetting("StandAloneMode")).Value);
        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(App.Engine.ConnectionInformation!), 0, 15));
        Assert.Throws<SQLite.SQLiteException>(() =>
        {
            using var otherKey = new SQLite.SQLiteConnection(new SQLite.SQLiteConnectionString(App.Engine.ConnectionInformation!, true, "een-ander-wachtwoord"));
            return otherKey.ExecuteScalar<int>("SELECT COUNT(*) FROM Setting");
        });
        Assert.Equal("db-wachtwoord-7", App.Engine.DatabasePassword);
        Assert.Equal("comms-wachtwoord-3", App.Engine.CommunicationsPassword);
        Assert.False(await App.Engine.IsLicenseValid());
    }

    /// <summary>
    /// The last alert a page asked the window for: the host shows it until it is answered, as the
    /// platform's alert waits for its OK.
    /// </summary>
    internal static string? ShownAlert(HostPlatform host) => host.Alerts.LastOrDefault()?.Title;

    public void Dispose()
    {
        App.Engine.LockDbForBackup().GetAwaiter().GetResult();
        App.Engine.ReleaseDbForBackup();
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_folder, true);
    }
}
