/*
 * Shows and edits the club's contact, postbox and bank details, which are kept in Settings.json
 * under the engine's data path. The constructor fills the entry fields through Load, and Okay or
 * Apply run SaveSettings to write them back. SaveSettings re-reads the file, overwrites only the
 * fields shown here, writes the whole object back, and copies the same values into
 * App.Engine.ClubSettings. Okay and Cancel then raise OnClose so the host can remove the view.
 */
using PrinoVex.Models;
using PrinoVex.Core;
using Newtonsoft.Json;

namespace PrinoVex.Settings.Controls
{
    using Settings = PrinoVex.Models.Settings;

    public partial class ClubDetailsControl : ContentView
    {
        /// <summary>
        /// Raised after Okay (once saving has finished) and on Cancel, but not on Apply, so Apply
        /// leaves the panel open.
        /// </summary>
        public event OnCloseHandler OnClose;
        public delegate void OnCloseHandler(ClubDetailsControl source, EventArgs e);

        public ClubDetailsControl()
        {
            InitializeComponent();
            // Load contains no await, so it runs to the end before the constructor returns and the
            // fields are filled at once.
            LoadSettings();
        }

        async void LoadSettings()
        {
            await Load();
        }

        async void ButtonOkay_Clicked(object sender, EventArgs e)
        {
            // Saving comes first so that OnClose handlers already see the new values in
            // App.Engine.ClubSettings.
            await SaveSettings();
            if (OnClose != null)
                OnClose(this, EventArgs.Empty);
        }

        void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            if (OnClose != null)
                OnClose(this, EventArgs.Empty);
        }

        async void ButtonApply_Clicked(object sender, EventArgs e)
        {
            await SaveSettings();
        }

        /// <summary>
        /// Despite the async signature nothing here is awaited, so the file read and write block
        /// the calling thread.
        /// </summary>
        async Task SaveSettings()
        {
            string ClubFile = Path.Combine(Engine.GetBrivevioPath, "Settings.json");
            Settings ClubSettings = new Settings();

            if (File.Exists(ClubFile))
                ClubSettings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(ClubFile)) ?? new Settings();

            ClubSettings.Name = entryClubName.Text;
            ClubSettings.Address = entryAddress.Text;
            ClubSettings.ZipCode = entryZipCode.Text;
            ClubSettings.City = entryCity.Text;
            ClubSettings.PhoneNumber = entryPhoneNumber.Text;
            ClubSettings.KnsaNumber = entryClubNumber.Text;

            ClubSettings.PostboxName = entryPostboxName.Text;
            ClubSettings.PostboxAddress = entryPostboxAddress.Text;
            ClubSettings.PostboxZipCode = entryPostboxZipCode.Text;
            ClubSettings.PostboxCity = entryPostboxCity.Text;

            ClubSettings.BankAccountNumber = entryBankAccountNumber.Text;
            ClubSettings.ChamberOfCommerceNumber = entryChamberOfCommerceNumber.Text;
            ClubSettings.BankAccountName = entryBankAccountName.Text;

            // The engine's existing settings object is updated field by field, not replaced, so
            // other code that holds a reference to it sees the new values.
            App.Engine.ClubSettings.Name = ClubSettings.Name;
            App.Engine.ClubSettings.Address = ClubSettings.Address;
            App.Engine.ClubSettings.ZipCode = ClubSettings.ZipCode;
            App.Engine.ClubSettings.City = ClubSettings.City;
            App.Engine.ClubSettings.PhoneNumber = ClubSettings.PhoneNumber;
            App.Engine.ClubSettings.KnsaNumber = ClubSettings.KnsaNumber;

            App.Engine.ClubSettings.PostboxName = ClubSettings.PostboxName;
            App.Engine.ClubSettings.PostboxAddress = ClubSettings.PostboxAddress;
            App.Engine.ClubSettings.PostboxZipCode = ClubSettings.PostboxZipCode;
            App.Engine.ClubSettings.PostboxCity = ClubSettings.PostboxCity;

            App.Engine.ClubSettings.BankAccountNumber = ClubSettings.BankAccountNumber;
            App.Engine.ClubSettings.ChamberOfCommerceNumber = ClubSettings.ChamberOfCommerceNumber;
            App.Engine.ClubSettings.BankAccountName = ClubSettings.BankAccountName;

            // Any other values read from the file go back into it unchanged, since only the fields
            // above were assigned.
            File.WriteAllText(ClubFile, JsonConvert.SerializeObject(ClubSettings));
        }

        async Task Load()
        {
            string ClubFile = Path.Combine(Engine.GetBrivevioPath, "Settings.json");
            Settings ClubSettings = new Settings();

            // With no file, every entry stays empty except the club name, which shows NO_NAME. A
            // file holding JSON null gives a blank Settings without that placeholder.
            if (File.Exists(ClubFile))
                ClubSettings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(ClubFile)) ?? new Settings();
            else
                ClubSettings.Name = "NO_NAME";

            entryClubName.Text = ClubSettings.Name;
            entryAddress.Text = ClubSettings.Address;
            entryZipCode.Text = ClubSettings.ZipCode;
            entryCity.Text = ClubSettings.City;
            entryPhoneNumber.Text = ClubSettings.PhoneNumber;
            entryClubNumber.Text = ClubSettings.KnsaNumber;

            entryPostboxName.Text = ClubSettings.PostboxName;
            entryPostboxAddress.Text = ClubSettings.PostboxAddress;
            entryPostboxZipCode.Text = ClubSettings.PostboxZipCode;
            entryPostboxCity.Text = ClubSettings.PostboxCity;

            entryBankAccountNumber.Text = ClubSettings.BankAccountNumber;
            entryChamberOfCommerceNumber.Text = ClubSettings.ChamberOfCommerceNumber;
            entryBankAccountName.Text = ClubSettings.BankAccountName;
        }
    }
}
