/*
 * Lists the weapons a member has on loan and handles handing one back in. The constructor loads
 * the list through GetList, which selects the weapon automatically and enables ButtonNext only
 * when exactly one is found. A click then checks the member's availability through GetDataOf and
 * writes a hand-in PDF. If that PDF is produced, it mails the PDF when the member has an email
 * address and broadcasts a WeaponHandInEventArgs through MessagingCenter. Member, SelectedWeapon
 * and ButtonNext are the shared state these steps read and set.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using PrinoVex.Database.Models;
using PrinoVex.Mail;
using PrinoVex.Models;
using PrinoVex.PdfReports;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    /// <summary>
    /// Every change of Member runs OnContextChanged, so the Next button is turned off each time a
    /// new member is bound.
    /// </summary>
    public static readonly BindableProperty MemberProperty =
        BindableProperty.Create(nameof(Member), typeof(MemberData), typeof(WeaponHandInControl),
            propertyChanged: (b, _, _) => ((WeaponHandInControl)b).OnContextChanged());

    /// <summary>
    /// Any exception here is swallowed after logging only the method name, so the caller never sees
    /// a failure.
    /// </summary>
    private async void OnContextChanged()
    {
        try
        {
            ButtonNext.IsEnabled = false;
        }
        catch (Exception)
        {
            Debug.WriteLine(nameof(OnContextChanged));
        }
    }

    private ObservableCollection<WeaponsModel> AvailableWeapons
    {
        set; get;
    } = new();

    private WeaponsModel SelectedWeapon { set; get; } = new();

    /// <summary>
    /// A value of -1 means no row is chosen; it is set only in the constructor.
    /// </summary>
    private int SelectedWeaponIndex { set; get; }

    public WeaponHandInControl()
    {
        InitializeComponent();

        AvailableWeapons = new ObservableCollection<WeaponsModel>();

        SelectedWeapon = new WeaponsModel();

        SelectedWeaponIndex = -1;

        GetList();
    }

    /// <summary>
    /// Each database record is copied into a new WeaponsModel, with the record's Type stored as
    /// WeaponTypeShortName. The collection is cleared first so repeated calls never duplicate rows.
    /// </summary>
    private async void GetList()
    {
        try
        {
            AvailableWeapons.Clear();

            List<PrinoVex.Database.Models.Weapons>? _weaponList =
                await GunCageFolderDatabase.Weapons.GetWeaponLoanedByShooterAsync(Member.MemberNumber);

            // A null or empty result leaves SelectedWeapon and the button state as they were.
            if ((_weaponList is not null) && (_weaponList.Count != 0))
            {
                foreach (PrinoVex.Database.Models.Weapons _weaponCurrent in _weaponList)
                {
                    WeaponsModel _saveWeaponCurrent = new()
                    {
                        SerialNumber = _weaponCurrent.SerialNumber,
                        Number = _weaponCurrent.Number,
                        Brand = _weaponCurrent.Brand,
                        Calibre = _weaponCurrent.Calibre,
                        WeaponTypeShortName = _weaponCurrent.Type
                    };

                    AvailableWeapons.Add(_saveWeaponCurrent);
                }

                // Automatically select if there's only one weapon
                if (_weaponList.Count == 1)
                {
                    SelectedWeapon = AvailableWeapons[0];
                    ButtonNext.IsEnabled = true;
                }
                else
                {
                    // With two or more weapons, the selection is reset to an empty model and Next
                    // stays disabled.
                    SelectedWeapon = new WeaponsModel();
                    ButtonNext.IsEnabled = false;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex);
        }
    }

    /// <summary>
    /// Returns false whenever no shooter data comes back. As a side effect it stores the report
    /// item's Result in _saveSearchKg.
    /// </summary>
    private async Task<bool> IsAvailable()
    {
        bool _isAvailable = false;

        ShooterDataModel? _dataModel = await GetDataOf(Member.MemberNumber);

        if (_dataModel is not null)
        {
            _saveSearchKg = _dataModel.ReportItem.Result;

            _isAvailable = _dataModel.IsAvailable;
        }
        else
        {
            Debug.WriteLine($"{nameof(IsAvailable)} - _dataModel is null");
        }

        return _isAvailable;
    }

    /// <summary>
    /// Database errors are logged and turned into a null result, which IsAvailable treats as not
    /// available.
    /// </summary>
    private async Task<ShooterDataModel?> GetDataOf(string memberNumber)
    {
        try
        {
            ShooterDataModel? _dataModel =
                await GunCageFolderDatabase.Shooters.GetPersonInfoFromAthsAsync(memberNumber);

            return _dataModel;
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex);
        }

        return null;
    }

    /// <summary>
    /// The hand-in only proceeds when the member is available and the PDF was written; otherwise
    /// nothing is mailed or broadcast.
    /// </summary>
    private async void OnClicked(object? sender, EventArgs e)
    {
        try
        {
            bool _isAvailable = await IsAvailable();

            if (_isAvailable)
            {
                PdfResult? _savePdf = await SaveWeaponHandIn();

                if (_savePdf is not null)
                {
                    // An empty Email string skips mailing, but the event is still sent.
                    if (Member.Email != "")
                        await SendMail(_savePdf);

                    // The row handle comes from the weapon's Number. For example, "12" gives
                    // SelectedRowHandle 12; a non-numeric Number makes int.Parse throw, so the
                    // event is not sent.
                    WeaponHandInEventArgs _newEvent = new()
                        {IsHandedIn = true, SelectedRowHandle = int.Parse(SelectedWeapon.Number)};

                    MessagingCenter.Send(this, nameof(WeaponHandInControl),
                        _newEvent);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex);
        }
        finally
        {
            // Runs on every path, including errors and unavailability, so the control always
            // closes after a click.
            await CloseAsync("wapenInname");
        }
    }

    private async Task SendMail(PdfResult pdfResult)
    {
        // The salutation flag is true only when Gender equals "Heer" exactly.
        GunCageEmailSender _Mail = new(Tekstblok.TekstBlokSmPro);

        bool _result = await _Mail.MailLoanHandInWeapon(Member.Gender.Equals("Heer"), Member.FirstName,
            Member.Email, pdfResult);
    }

    /// <summary>
    /// Template settings come from the shared pdfTemplatesFolder instance; the member fields fill
    /// in the name and number. Returns null if writing fails.
    /// </summary>
    private async Task<PdfResult?> SaveWeaponHandIn()
    {
        try
        {
            LoanWeaponHandIn? _create = new()
            {
                ClothOption = GunCageFolderDatabase.pdfTemplatesFolder.Instance.ClothOption,
                LogoFile = GunCageFolderDatabase.pdfTemplatesFolder.Instance.LogoFile,
                PartA = GunCageFolderDatabase.pdfTemplatesFolder.Instance.PartA,
                PartB = GunCageFolderDatabase.pdfTemplatesFolder.Instance.PartB,
                PartC = GunCageFolderDatabase.pdfTemplatesFolder.Instance.PartC,
                PageFormat = GunCageFolderDatabase.pdfTemplatesFolder.Instance.PageFormat,
                SavePath = GunCageFolderDatabase.pdfTemplatesFolder.Instance.SavePath,
                BrivevioLocation = GunCageFolderDatabase.pdfTemplatesFolder.Instance.BrivevioLocation,
                MemberNumber = Member.MemberNumber,
                ShooterNameAndSob = $"{Member.FirstName} {Member.LastName}",
                WeaponSerialNumber = string.Empty
            };

            PdfResult _result = await _create.WriteData();

            _create = null;

            return _result;
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex);
        }

        return null;
    }

}
