/*
 * Keeps a BCC mail address in a two-way bindable property mirrored by an entry field, fills it
 * from the stored setting keyed by the settings type name, and writes it back as JSON on Save.
 * Edits in the entry set the property, and property changes set the entry text; the echo stops
 * because an equal value raises no further change.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.ControlsMobile;

public partial class BccMailSettingsControl : ContentView
{
    public static readonly BindableProperty BccAddressProperty = BindableProperty.Create(nameof(BccAddress), typeof(string), typeof(BccMailSettingsControl), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: BccAddressPropertyChanged);

    public BccMailSettingsControl()
    {
        InitializeComponent();
        // The stored address is loaded without waiting, as the SMTP settings control does.
        MainThread.BeginInvokeOnMainThread(() => LoadSettings());
    }

    public string BccAddress { get { return (string)GetValue(BccAddressProperty); } set { SetValue(BccAddressProperty, value); } }

    private static void BccAddressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is BccMailSettingsControl control)
        {
            // A null value is shown as empty text.
            control.entryBccAddress.Text = newValue as string ?? string.Empty;
        }
    }

    private void entryBccAddress_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is Entry entry)
        {
            BccAddress = entry.Text;
        }
    }

    private async Task LoadSettings()
    {
        Setting? setting = await App.Engine.Database.LoadSetting(nameof(BccMailServicesSettings));

		// An empty RowGuid counts as no stored row, so BccAddress keeps its empty default.
		if (setting.RowGuid != Guid.Empty) 
		{ 
            // If the JSON yields null, a fresh settings object is used instead.
            var settings = JsonConvert.DeserializeObject<BccMailServicesSettings>(setting.Value) ?? new BccMailServicesSettings();

            BccAddress = settings.BccAddress;
        }
    }

    public async Task Save()
    {
        BccMailServicesSettings settings = new BccMailServicesSettings();

        settings.BccAddress = BccAddress;

        // Saved under the same key that LoadSettings reads.
        await App.Engine.Database.SaveSetting(new Setting() { Key = nameof(BccMailServicesSettings), Value = JsonConvert.SerializeObject(settings) }, false);
    }
}
