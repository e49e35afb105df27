namespace PrinoVex.Models;

using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Controls;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public partial class MemberData : ObservableObject, IDisposable
{
	readonly ILogger<MemberData> _Log;

	string _Base64Image;
	public string _FileName;
	bool _RequestingWalletDataInProgress;
	DateTime _StoredGeb_Dat;

#region Data model properties
	/// <summary>
	/// ID, this is a Primary Key of 'Leden'.
	/// </summary>
	[ObservableProperty] int _ID;

	/// <summary>
	/// RowGuid - unique row identifier of the member
	/// </summary>
	[ObservableProperty] Guid _RowGuid;

	/// <summary>
	/// LidNr - probably shooters member id... 
	/// </summary>
	[ObservableProperty] int _Lid_nr;

	/// <summary>
	/// S_Lid - 0 = Lid, 1 = S-Lid
	/// </summary>
	[ObservableProperty] string? _S_Lid;

	/// <summary>
	/// KNSANr - UBRNr in KNSA-TUC
	/// </summary>
	[ObservableProperty] uint _KNSA_nr;

	/// <summary>
	/// Naam - Personal last name 
	/// </summary>
	[ObservableProperty] string? _Naam;

	/// <summary>
	/// Tussenv - Personal middle name
	/// </summary>
	[ObservableProperty] string? _Tussenv;

	/// <summary>
	/// Voornamen - Personal first names
	/// </summary>
	[ObservableProperty] string? _Voornamen;

	/// <summary>
	/// FullName - first names, middle name and last name
	/// </summary>
	[ObservableProperty] string? _FullName;

	/// <summary>
	/// ShortName - call name, middle name and last name
	/// </summary>
	[ObservableProperty] string? _ShortName;

	/// <summary>
	/// VL - 0/1 whether this person is a club member (volledig lid)
	/// </summary>
	[ObservableProperty] string? _VL;

	/// <summary>
	/// Roepnaam - Personal first call name
	/// </summary>
	[ObservableProperty] string? _Roepnaam;

	/// <summary>
	/// Geb_Dat - Personal date of birth
	/// </summary>
	[ObservableProperty] string? _Geb_Dat;

	/// <summary>
	/// Geb_Plaats - Personal place of birth
	/// </summary>
	[ObservableProperty] string? _Geb_Plaats;

	/// <summary>
	/// Adres - Personal address (street) 
	/// </summary>
	[ObservableProperty] string? _Adres;

	/// <summary>
	/// PC - Personal zip/post code
	/// </summary>
	[ObservableProperty] string? _PC;

	/// <summary>
	/// Woonplaats - Personal city
	/// </summary>
	[ObservableProperty] string? _Woonplaats;

	/// <summary>
	/// Tel_Prive - Personal phone 
	/// </summary>
	[ObservableProperty] string? _Tel_Prive;

	/// <summary>
	/// Mobiel - Personal mobile 
	/// </summary>
	[ObservableProperty] string? _Mobiel;

	/// <summary>
	/// E_Mail - Personal e-mail 
	/// </summary>
	[ObservableProperty] string? _E_Mail;

	/// <summary>
	/// Bank_Nr - Personal bank account
	/// </summary>
	[ObservableProperty] string? _Bank_Nr;

	/// <summary>
	/// Reg_Marine - No longer used
	/// </summary>
	[ObservableProperty] string? _Reg_Marine;

	/// <summary>
	/// Pasnr_MBK - Personal DBBO licence number
	/// </summary>
	[ObservableProperty] string? _Pasnr_MBK;

	/// <summary>
	/// Geldig_tot - Legacy DBBO licence expiry date
	/// Personal DBBO licence valid until (as no overview of MBK expirydate, put in 'geldig_tot')
	/// </summary>
	[ObservableProperty] DateTime _Geldig_tot;

	/// <summary>
	/// EHBO - Personal first aid certificate or competence
	/// </summary>
	[ObservableProperty] bool _EHBO;

	/// <summary>
	/// AED - Personal first aid automatic external defibrillator certificate or competence
	/// </summary>
	[ObservableProperty] bool _AED;

	/// <summary>
	/// AED_valid_until - AED-certificate or competence valid until (must be renewed)
	/// </summary>
	[ObservableProperty] DateTime _AED_valid_until;

	/// <summary>
	/// Paspoort/ID-kaart/Rijbewijs - Passport | ID card | Drivers License - A. Passport, B. ID Card, C. Drivers License
	/// </summary>
	[ObservableProperty] string? _Paspoort_ID_kaart_Rijbewijs;

	/// <summary>
	/// Nummer ID - Visible and friendly Membership ID
	/// </summary>
	[ObservableProperty] string? _Nummer_ID;

	/// <summary>
	/// LidCat - 0          = Not applicable,
	///          1 - Green  = Regular member, 
	///          2 - Red    = External member (e.g. from another club), 
	///          3 - Black  = Seasonal/temporary member
	/// </summary>
	[ObservableProperty] int _Lid_Cat;

	/// <summary>
	/// KNSA_contributief - KNSA contributory (bijdragend lid)?
	/// </summary>
	[ObservableProperty] string? _KNSA_contributief;

	/// <summary>
	/// Hoofdlid_KNSAbij - Shooter has a KNSA ID on their name that is not shooter themselves
	/// </summary>
	[ObservableProperty] string? _Hoofdlid_KNSA_bij;

	/// <summary>
	/// Club_Nr - Club/accountID of external shooter belonging to this account
	/// </summary>
	[ObservableProperty] string? _Club_Nr;

	/// <summary>
	/// Temporary verlof - Temporary approval (14 days) from Dutch Justice department
	/// </summary>
	[ObservableProperty] string? _Verlof_NR;

	/// <summary>
	/// Gemeente - Municipality that certified their legitimacy for ownership of a weapon
	/// </summary>
	[ObservableProperty] string? _Gem_v_Afgifte;

	/// <summary>
	/// Datum_van_afgifte - Certification date
	/// </summary>
	[ObservableProperty] string? _Datum_van_afgifte;

	/// <summary>
	/// Bloedgroep - Personal blood type: A, B, AB, O
	/// </summary>
	[ObservableProperty] string? _Bloedgroep;

	/// <summary>
	/// Geslacht - Personal Gender: M, F, X
	/// </summary>
	[ObservableProperty] string? _Geslacht;

	/// <summary>
	/// Relatie - Personal Marital status: Married, Unmarried, Divorced, Widowed
	/// </summary>
	[ObservableProperty] string? _Relatie;

	/// <summary>
	/// R_Naam - In case of emergency: in need of attention, tell THIS PERSON
	/// </summary>
	[ObservableProperty] string? _R_Naam;

	/// <summary>
	/// R_Adres - Their address
	/// </summary>
	[ObservableProperty] string? _R_Adres;

	/// <summary>
	/// R_PC - Their zip/post code
	/// </summary>
	[ObservableProperty] string? _R_PC;

	/// <summary>
	/// R_Woonplaats - Their city
	/// </summary>
	[ObservableProperty] string? _R_Woonplaats;

	/// <summary>
	/// R_Telefoonnr - Their phone number
	/// </summary>
	[ObservableProperty] string? _R_Telefoonnr;

	/// <summary>
	/// R_Mobiel - Their mobile number
	/// </summary>
	[ObservableProperty] string? _R_Mobiel;

	/// <summary>
	/// Contributie_Betaald - Confirm whether fees are paid
	/// </summary>
	[ObservableProperty] bool _Contributie_Betaald;

	/// <summary>
	/// Bet_per - Fee payment is by month (=M), quarter (=Q) or year (=Y)? ("maand","kwartaal","jaar") - Defaults to ""
	/// </summary>
	[ObservableProperty] string? _Bet_per;

	/// <summary>
	/// Bet_Dat - When was latest fee paid? ("dd-mm-yyyy")
	/// </summary>
	[ObservableProperty] string? _Bet_Dat;

	/// <summary>
	/// Datum_inschrijven - When did they subscribe/started membership?
	/// </summary>
	[ObservableProperty] string? _Datum_inschrijven;

	/// <summary>
	/// D_A_LID - Thanks and goodbye
	/// </summary>
	[ObservableProperty] string? _D_A_LID;
	
	/// <summary>
	/// Dat_Lid - (thanks/goodbye) date
	/// </summary>
	[ObservableProperty] string? _Dat_Lid;

	/// <summary>
	/// Dat_Einde - No longer used
	/// </summary>
	[ObservableProperty] string? _Dat_Einde;

	/// <summary>
	/// Functie_BRIVEVIO - No longer used
	/// </summary>
	[ObservableProperty] string? _Functie_BRIVEVIO;

	/// <summary>
	/// Opmerking - No longer used
	/// </summary>
	[ObservableProperty] string? _Opmerking;

	/// <summary>
	/// Bijzonderheden - Special notes
	/// </summary>
	[ObservableProperty] string? _Bijzonderheden;

	/// <summary>
	/// Inschrijf - No longer used
	/// </summary>
	[ObservableProperty] string? _Inschrijf;

	/// <summary>
	/// Geen_E_mail - User opted out for e-mail
	/// </summary>
	[ObservableProperty] bool _Geen_E_mail;

	/// <summary>
	/// Member photo, built from the Base64 encoded image
	/// </summary>
	[ObservableProperty] ImageSource _MemberFoto;

	/// <summary>
	/// Deelnemers_SYTAREX_Wedstrijd - Participant in an SYTAREX match
	/// </summary>
	[ObservableProperty] bool _Deelnemers_SYTAREX_Wedstrijd;

	/// <summary>
	/// Whether this person joined any SYTAREX match, ever.
	/// </summary>
	[ObservableProperty] bool _Registered_For_SYTAREX;

	/// <summary>
	/// Whether we are allowed to publish personal data of this member.
	/// </summary>
	[ObservableProperty] bool _InternetPrivacy;

	/// <summary>
	/// Vrijwilligers - Volunteer
	/// </summary>
	[ObservableProperty] bool _Vrijwilligers;

	/// <summary>
	/// Ledenlijst - Listed on the member list
	/// </summary>
	[ObservableProperty] bool _Ledenlijst;

	/// <summary>
	/// Eigen_Wapen - Whether this member has declared owning a weapon of their own.
	/// </summary>
	[ObservableProperty] bool _Eigen_Wapen;

	/// <summary>
	/// Ranking_KNSA_SYTAREX - Member visible on the ranking
	/// </summary>
	[ObservableProperty] bool _Ranking_KNSA_SYTAREX;

	/// <summary>
	/// Contributie - Fee
	/// </summary>
	[ObservableProperty] string? _Contributie;

	/// <summary>
	/// Whether or not this member holds a valid weapons card
	/// </summary>
	[ObservableProperty] bool _CardAuthorization;

	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _Chairman;

	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _Treasurer;
	
	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _Secretary;

	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _WeaponsManager;
	
	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _CanteenManager;
	
	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _SystemAdministrator;
	
	/// <summary>
	/// Whether or not this member is authorized to operate in a board position
	/// </summary>
	[ObservableProperty] bool _AmmunitionManager;
	
	/// <summary>
	/// Wallet of this member
	/// </summary>
	[ObservableProperty] Wallet _MemberWallet;

	/// <summary>
	/// Whether or not this member is marked as deleted
	/// </summary>
	[ObservableProperty] bool _IsDeleted;
	
	/// <summary>
	/// Whether or not this member is a guest match shooter
	/// </summary>
	[ObservableProperty] bool _IsGuestMatchShooter;
	
	/// <summary>
	/// Date of the last match
	/// </summary>
	[ObservableProperty] DateTime _LastMatchDate;
#endregion Data model properties

	public string Base64Image
	{
		get => _Base64Image;
		set
		{
			_Base64Image = value;
			// An empty or whitespace-only string shows Engine.NoPersonImage instead of trying to
			// decode nothing.
			if (string.IsNullOrWhiteSpace(_Base64Image))
			{
				MemberFoto = Engine.NoPersonImage;
			}
			else
			{
				MemberFoto = ConversionHelper.ConvertBase64ToImage(_Base64Image);
			}
		}
	}

	public string FileName
	{
		get => _FileName;
		set
		{
			_FileName = value;
			// Clearing the file name also clears the image, and through Base64Image the photo
			// falls back to the placeholder.
			if (string.IsNullOrWhiteSpace(_FileName))
			{
				Base64Image = string.Empty;
			}
			else
			{
				// The whole file is read and encoded at once. A missing or unreadable path throws
				// from FileStream inside the setter.
				using (FileStream fileStream = new FileStream(_FileName, FileMode.Open, FileAccess.Read))
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						fileStream.CopyTo(memoryStream);
						Base64Image = ConversionHelper.ConvertStreamToBase64String(memoryStream);
					}
				}
			}
		}
	}

	/// <summary>
	/// Computed on every read and raises no change notification of its own. SystemAdministrator is
	/// not part of this check.
	/// </summary>
	public bool IsBoardMember => Chairman || Secretary || WeaponsManager || Treasurer || CanteenManager || AmmunitionManager;

#region Constructor

	public MemberData()
	{
        _Log = (App.Engine?.LogFactory ?? NullLoggerFactory.Instance).CreateLogger<MemberData>();
		_RequestingWalletDataInProgress = false;

		// The fields are set directly, not through the properties, so that building the object
		// fires no OnRowGuidChanged and sends no wallet request for an empty member.
		_RowGuid = Guid.Empty;
		_MemberFoto = Engine.NoPersonImage;

		// Every instance listens to engine-wide events, so App.Engine and its MessageQueue must
		// exist before any MemberData is built.
		App.Engine.OnWalletChanged += Engine_OnWalletChanged;
		App.Engine.MessageQueue.MemberDataChanged += MessageQueue_MemberDataChanged;
	}

	~MemberData()
	{
		App.Engine.OnWalletChanged -= Engine_OnWalletChanged;
		App.Engine.MessageQueue.MemberDataChanged -= MessageQueue_MemberDataChanged;
	}

	/// <summary>
	/// Removes the same two handlers as the finalizer, so engine events stop reaching this
	/// instance. The finalizer is suppressed because there is nothing left for it to do.
	/// </summary>
	public void Dispose()
	{
		GC.SuppressFinalize(this);
		App.Engine.OnWalletChanged -= Engine_OnWalletChanged;
		App.Engine.MessageQueue.MemberDataChanged -= MessageQueue_MemberDataChanged;
	}

	/// <summary>
	/// Use this instead of the constructor when the record must be fully loaded, wallet included,
	/// before it is used.
	/// </summary>
	public static async Task<MemberData> Create(ShooterDataModel shooterDataModel)
	{
		MemberData memberData = new MemberData();
		await memberData.Update(shooterDataModel);
		return memberData;
	}

	/// <summary>
	/// Copies a freshly constructed model over every field. The wallet wait is skipped when that
	/// model's RowGuid is Guid.Empty.
	/// </summary>
	public async Task Clear()
	{
		await Update(new ShooterDataModel());
	}

	/// <summary>
	/// Convert a database record of a member into a Model
	/// </summary>
	/// <param name="shooterDataModel">Database record</param>
	/// <returns>Model instance</returns>
	public static async Task<MemberData> Convert(ShooterDataModel shooterDataModel)
	{
		MemberData member = new();
		await member.Update(shooterDataModel);
		return member;
	}

	/// <summary>
	/// Fields are copied one by one from the database model. Every property setter raises its own
	/// change notification, and the name setters rebuild FullName and ShortName as they go.
	/// </summary>
	public async Task Update(ShooterDataModel shooterDataModel)
	{
		this.ID = shooterDataModel.ID;
		// Assigning RowGuid here fires OnRowGuidChanged only when the value differs from the
		// current one, because the generated setter skips equal values. Reloading the same member
		// therefore requests no new wallet, and the later wait sees whatever the flag already
		// holds.
		this.RowGuid = shooterDataModel.RowGuid;
		this.Lid_nr = shooterDataModel.Lid_NR;
		this.S_Lid = shooterDataModel.S_Lid;
		this.KNSA_nr = shooterDataModel.KNSA_NR;
		this.Naam = shooterDataModel.Naam;
		this.Tussenv = shooterDataModel.Tussenvoegsel;
		this.Voornamen = shooterDataModel.Voornamen;
		this.VL = shooterDataModel.VL;
		this.Roepnaam = shooterDataModel.Roepnaam;
		// Dates of birth are kept as "dd-MM-yyyy" text for editing. Save parses them back with the
		// same pattern, so both places must change together.
		_StoredGeb_Dat = shooterDataModel.Geb_Dat;
		this.Geb_Dat = shooterDataModel.Geb_Dat.ToString("dd-MM-yyyy");
		this.Geb_Plaats = shooterDataModel.Geb_PL;
		this.Adres = shooterDataModel.Adres;
		this.PC = shooterDataModel.PC;
		this.Woonplaats = shooterDataModel.Woonplaats;
		this.Tel_Prive = shooterDataModel.Tel_Prive;
		this.Mobiel = shooterDataModel.Mobiel;
		this.E_Mail = shooterDataModel.E_Mail;
		this.Bank_Nr = shooterDataModel.Bank_NR;
		this.Reg_Marine = shooterDataModel.Reg_Marine;
		this.Pasnr_MBK = shooterDataModel.Pasnummer_DBBO;
		this.Geldig_tot = shooterDataModel.DBBO_geldig_tot;
		this.EHBO = shooterDataModel.EHBO;
		this.AED = shooterDataModel.AED;
		this.AED_valid_until = shooterDataModel.AED_valid_until;
		this.Paspoort_ID_kaart_Rijbewijs = shooterDataModel.Paspoort_ID_kaart_Rijbewijs;
		this.Nummer_ID = shooterDataModel.Nummer_ID;
		this.Lid_Cat = shooterDataModel.MemberCategoriesID;
		this.KNSA_contributief = shooterDataModel.KNSA_contributief;
		this.Hoofdlid_KNSA_bij = shooterDataModel.Hoofdlid_KNSA_bij;
		this.Club_Nr = shooterDataModel.Club_Nr;
		this.Verlof_NR = shooterDataModel.Verlof_NR;
		this.Gem_v_Afgifte = shooterDataModel.Gem_v_Afgifte;
		this.Datum_van_afgifte = shooterDataModel.Datum_van_afgifte;
		this.Bloedgroep = shooterDataModel.Bloedgroep;
		this.Geslacht = shooterDataModel.Geslacht;
		this.Relatie = shooterDataModel.Relatie;
		this.R_Naam = shooterDataModel.R_Naam;
		this.R_Adres = shooterDataModel.R_Adres;
		this.R_PC = shooterDataModel.R_PC;
		this.R_Woonplaats = shooterDataModel.R_Woonplaats;
		this.R_Telefoonnr = shooterDataModel.R_Telefoonnr;
		this.R_Mobiel = shooterDataModel.R_Mobiel;
		this.Contributie_Betaald = shooterDataModel.Contributie_Betaald;
		this.Bet_per = shooterDataModel.Bet_per;
		this.Bet_Dat = shooterDataModel.Bet_Dat;
		this.Datum_inschrijven = shooterDataModel.Datum_inschrijven;
		this.D_A_LID = shooterDataModel.D_A_Lid;
		this.Dat_Lid = shooterDataModel.Dat_Lid;
		this.Dat_Einde = shooterDataModel.Dat_Einde;
		this.Functie_BRIVEVIO = shooterDataModel.Functie_BRIVEVIO;
		this.Opmerking = shooterDataModel.Opmerking;
		this.Bijzonderheden = shooterDataModel.Bijzonderheden;
		this.Inschrijf = shooterDataModel.Inschrijf;
		this.Geen_E_mail = shooterDataModel.Geen_e_mail;
		// Goes through the Base64Image setter, so MemberFoto is rebuilt from the stored image, or
		// set to the placeholder when none is stored.
		this.Base64Image = shooterDataModel.Afbeelding;
		this.Deelnemers_SYTAREX_Wedstrijd = shooterDataModel.Deelnemers_SYTAREX_wedstrijd;
		this.InternetPrivacy = shooterDataModel.InternetPrivacy;
		this.Registered_For_SYTAREX = shooterDataModel.Registered_For_SYTAREX;
		this.Vrijwilligers = shooterDataModel.vrijwilligers;
		this.Ledenlijst = shooterDataModel.Ledenlijst;
		this.Eigen_Wapen = shooterDataModel.Eigen_Wapen;
		this.Ranking_KNSA_SYTAREX = shooterDataModel.Ranking_KNSA_SYTAREX;
		this.Contributie = shooterDataModel.Contributie;
		this.CardAuthorization = shooterDataModel.CardAuthorization;
		this.Chairman = shooterDataModel.Chairman;
		this.Treasurer = shooterDataModel.Treasurer;
		this.Secretary = shooterDataModel.Secretary;
		this.WeaponsManager = shooterDataModel.WeaponsManager;
		this.CanteenManager = shooterDataModel.CanteenManager;
		this.SystemAdministrator = shooterDataModel.SystemAdministrator;
		this.AmmunitionManager = shooterDataModel.AmmunitionManager;
		this.IsDeleted = shooterDataModel.IsDeleted;
		this.IsGuestMatchShooter = shooterDataModel.IsGuestMatchShooter;
		this.LastMatchDate = shooterDataModel.LastMatchDate;

		// The wait runs only for a real member. When RowGuid was set to a new value above,
		// OnRowGuidChanged has already raised the busy flag and requested the wallet. The wait
		// holds this call until Engine_OnWalletChanged clears the flag or five seconds pass.
		if (this.RowGuid != Guid.Empty)
		{
			await WaitForLoadingCompleted();
		}
	}

	public async Task WaitForLoadingCompleted()
	{
		// Polls roughly every millisecond for at most five seconds. A timeout ends the loop
		// quietly: no exception is thrown and MemberWallet keeps its previous value. The token
		// only serves as a clock and is never passed on.
		CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
		while (_RequestingWalletDataInProgress && !cancellationTokenSource.IsCancellationRequested)
		{
			await Task.Delay(1);
		}
	}
#endregion Constructor

#region Events 

    private async void MessageQueue_MemberDataChanged(MessageQueue source, int memberID)
    {
        // The message carries the member number, so it is compared with Lid_nr, not with the ID
        // primary key. The record is then re-read from the database and copied in through Update,
        // which also waits for the wallet.
        if (memberID == this.Lid_nr)
        {
			ShooterDataModel shooterDataModel = await App.Engine.Database.GetMemberDataByMemberID(memberID, true);
			await Update(shooterDataModel);
		}
    }

	private void Engine_OnWalletChanged(Engine source, Wallet wallet)
	{
		// Wallet events are broadcast for every member, so only the one whose MemberRowGuid
		// matches this record is taken. Clearing the flag here is what releases
		// WaitForLoadingCompleted.
		if (this.RowGuid == wallet.MemberRowGuid)
		{
			MemberWallet = wallet;
			_RequestingWalletDataInProgress = false;
		}
	}

	/// <summary>
	/// Runs whenever RowGuid gets a different value, including Guid.Empty after Clear. The flag
	/// must be set before the request goes out, so that a wallet answer arriving at once still
	/// finds a flag to clear.
	/// </summary>
	partial void OnRowGuidChanged(Guid value)
	{
		_RequestingWalletDataInProgress = true;
		App.Engine.MessageQueue.PP_GetWallet(value);
	}

	/// <summary>
	/// The last name is part of both derived names, so both are rebuilt.
	/// </summary>
	partial void OnNaamChanged(string? value)
	{
		CreateFullName();
		CreateShortName();
	}

	/// <summary>
	/// The middle name is part of both derived names, so both are rebuilt.
	/// </summary>
	partial void OnTussenvChanged(string? value)
	{
		CreateFullName();
		CreateShortName();
	}

	/// <summary>
	/// Rebuilds only ShortName when the call name changes.
	/// </summary>
	partial void OnRoepnaamChanged(string? value)
	{
		CreateShortName();
	}

	/// <summary>
	/// Rebuilds only FullName when the first names change.
	/// </summary>
	partial void OnVoornamenChanged(string? value)
	{
		CreateFullName();
	}
#endregion Events 

#region Public methods

	public async Task<ShooterDataModel> Save()
	{
		// If the text does not match "dd-MM-yyyy", or is null, parsing throws. The error is only
		// logged, and the model keeps the birth date last loaded through Update, or default(DateTime)
		// when none was loaded. For example, "31-12-1980" parses, but "1980-12-31" falls back to that value.
		DateTime _Geb_Dat = _StoredGeb_Dat;
		try
		{
			_Geb_Dat = DateTime.ParseExact(this.Geb_Dat, "dd-MM-yyyy", null);
		}
		catch (Exception ex)
		{
			if (_Log.IsEnabled(LogLevel.Information))
			{
				_Log.LogInformation(ex.Message, eMessageLevel.Notice);
			}
		}
		   // The mapping here must mirror the one in Update field for field. A field left out of
		   // either place is silently lost on the next load or save.
		   var model = new ShooterDataModel()
		   {
				ID = this.ID,
				RowGuid = this.RowGuid,
				Lid_NR = this.Lid_nr,
				S_Lid = this.S_Lid,
				KNSA_NR= this.KNSA_nr,  
				Naam = this.Naam,  
				Tussenvoegsel = this.Tussenv,  
				Voornamen = this.Voornamen,  
				VL = this.VL,  
				Roepnaam = this.Roepnaam,  
				Geb_Dat = _Geb_Dat,  
				Geb_PL = this.Geb_Plaats,  
				Adres = this.Adres,  
				PC = this.PC,  
				Woonplaats = this.Woonplaats,  
				Tel_Prive = this.Tel_Prive,  
				Mobiel = this.Mobiel,  
				E_Mail = this.E_Mail,  
				Bank_NR = this.Bank_Nr,  
				Reg_Marine = this.Reg_Marine,  
				Pasnummer_DBBO = this.Pasnr_MBK,  
				DBBO_geldig_tot = this.Geldig_tot,  
				EHBO = this.EHBO,  
				AED = this.AED,  
				AED_valid_until = this.AED_valid_until,  
				Paspoort_ID_kaart_Rijbewijs = this.Paspoort_ID_kaart_Rijbewijs,  
				Nummer_ID = this.Nummer_ID,  
				MemberCategoriesID = this.Lid_Cat,  
				KNSA_contributief = this.KNSA_contributief,  
				Hoofdlid_KNSA_bij = this.Hoofdlid_KNSA_bij,  
				Club_Nr = this.Club_Nr,  
				Verlof_NR = this.Verlof_NR,  
				Gem_v_Afgifte = this.Gem_v_Afgifte,  
				Datum_van_afgifte = this.Datum_van_afgifte,  
				Bloedgroep = this.Bloedgroep,  
				Geslacht = this.Geslacht,  
				Relatie = this.Relatie,  
				R_Naam = this.R_Naam,  
				R_Adres = this.R_Adres,  
				R_PC = this.R_PC,  
				R_Woonplaats = this.R_Woonplaats,  
				R_Telefoonnr = this.R_Telefoonnr,  
				R_Mobiel = this.R_Mobiel,  
				Contributie_Betaald = this.Contributie_Betaald,  
				Bet_per = this.Bet_per,  
				Bet_Dat = this.Bet_Dat,  
				Datum_inschrijven = this.Datum_inschrijven,  
				D_A_Lid = this.D_A_LID,  
				Dat_Lid = this.Dat_Lid,  
				Dat_Einde= this.Dat_Einde,  
				Functie_BRIVEVIO = this.Functie_BRIVEVIO,  
				Opmerking = this.Opmerking,  
				Bijzonderheden = this.Bijzonderheden,  
				Inschrijf = this.Inschrijf,  
				Geen_e_mail = this.Geen_E_mail,  
				Afbeelding = this.Base64Image,  
				Deelnemers_SYTAREX_wedstrijd = this.Deelnemers_SYTAREX_Wedstrijd,  
				Registered_For_SYTAREX = this.Registered_For_SYTAREX,  
				InternetPrivacy = this.InternetPrivacy,  
				vrijwilligers = this.Vrijwilligers,  
				Ledenlijst = this.Ledenlijst,  
				Eigen_Wapen = this.Eigen_Wapen,  
				Ranking_KNSA_SYTAREX = this.Ranking_KNSA_SYTAREX,  
				Contributie = this.Contributie,  
				CardAuthorization = this.CardAuthorization,  
				Chairman = this.Chairman,  
				Treasurer = this.Treasurer,  
				Secretary = this.Secretary,  
				WeaponsManager = this.WeaponsManager,  
				CanteenManager = this.CanteenManager,  
				SystemAdministrator = this.SystemAdministrator,  
				AmmunitionManager = this.AmmunitionManager,  
				IsDeleted = this.IsDeleted,  
				IsGuestMatchShooter = this.IsGuestMatchShooter,  
				LastMatchDate = this.LastMatchDate,  
			};
	 
		   // Returns the model produced by the database layer, not the local object built here.
		   return await App.Engine.Database.SaveMember(model, false);
	}
#endregion Public methods

#region Helper "Computed Columns" implementation
    public void CreateFullName()
	{
		// Collapses the double space left by an empty middle name. For example, "Jan" + "" +
		// "Jansen" gives "Jan  Jansen", which becomes "Jan Jansen". Only one pass is made, so a
		// run of three spaces becomes two.
		FullName = $"{Voornamen} {Tussenv} {Naam}".Replace("  ", " ");
	}
	public void CreateShortName()
	{
		// Same rule as CreateFullName, but starting from the call name. For example, "Piet" +
		// "van" + "Dijk" gives "Piet van Dijk".
		ShortName = $"{Roepnaam} {Tussenv} {Naam}".Replace("  ", " ");
	}
#endregion Helper "Computed Columns" implementation

}
