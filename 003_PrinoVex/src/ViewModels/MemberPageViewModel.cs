/*
 * Backs a member page: it holds the member being shown or edited in MemberData, the lists behind
 * the member type, member category and gender pickers, and the flags that drive the busy indicator
 * and the save and cancel controls. Member records come from App.Engine.Database and usually pass
 * through MemberDataUpdate, which loads the record, resets the page flags and clears DataChanged.
 * While a member is shown, MemberModel_PropertyChanged watches its property changes and sets
 * DataChanged for real edits. CheckForSave reads that flag to offer saving or dropping the edits
 * before another member is shown. The new-member paths take their member number from
 * AvailableMemberIDs.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.ControlsMobile;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.XlsReports.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        #region Fields
        private readonly ILogger<MemberPageViewModel> _Log;
        private string _errorMessage;
        private MemberData _member;
        /// <summary>
        /// Readonly and exposed through a getter-only property, so a bound view keeps the same
        /// collection instance and only its contents change.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<AvailableMemberID> _availableMemberIDs = new();
        private int p_Error;
        private List<Guid> p_AutomaticTaskIDs;


        private HeaderBarMemberPageControl MyHeaderbar;
        private bool _headerBarActive;
        private bool _myHeaderBarVisible;
        private double _menuYPos;
        private string _icbid;
        private bool _popupVisable;
        private int _xlsSize;
        private int _xlsRowSize;
        private int _xlsRowSize2;
        private bool _askForPasswordVisible;
        private string _enteredPassword;
        private bool _bronzeMedal;
        private double _askForPasswordCtrl_TranslateX;
        private double _askForPasswordCtrl_TranslateY;
        /// <summary>
        /// Nullable so that null can stand for a state not yet recorded; MemberDataUpdate sets it
        /// back to null on every load.
        /// </summary>
        private bool? _CheckboxSystemAdministrator_PreviousState;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports2;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports3;
        private ImageSource _homeButton;
        private string _labelRegisteredForSYTAREX;
        private bool _isVisable;
        private bool _DataChanged;
        /// <summary>
        /// The ID of the last member loaded through MemberDataUpdate; LoadPreviousData and
        /// LidNummerDispayMsgBox2 fall back to it when MemberData.ID is 0.
        /// </summary>
        private int PreviousMemberID;
        private ObservableCollection<EmailResultModel> _emailResults;
        private int _SearchSelectedIndex_Member;
        private int _SearchSelectedIndex_Member_Category;
        private MemberData _storedMemberDataUndoEditsProfile;
        private Attendance _popupAttendanceData;
        private System.Collections.ObjectModel.ObservableCollection<ReportParameters> _ImportData;
    #endregion

    #region Constructor
        public MemberPageViewModel(ILogger<MemberPageViewModel> logger)
        {
            _Log = logger;
        }
    #endregion

    #region Full Public Properties
        public string? ErrorMessage
        {
            get => _errorMessage;
            // Raises PropertyChanged on every set, even when the value is the same.
            set { _errorMessage = value; OnPropertyChanged(); }
        }
        public MemberData Member
        {
            get => _member;
            // SetProperty returns true only when a different instance is stored, so assigning the
            // same member twice does not subscribe the handler a second time.
            set { if (SetProperty(ref _member, value)) OnMemberChanged(value); }
        }
        public System.Collections.ObjectModel.ObservableCollection<AvailableMemberID> AvailableMemberIDs => _availableMemberIDs;
        public int Error
        {
            get => p_Error;
            set { SetProperty(ref p_Error, value); }      //Property changed opgebouwd
        }
        public List<Guid> AutomaticTaskIDs
        {
            get => p_AutomaticTaskIDs;
            set { SetProperty(ref p_AutomaticTaskIDs, value); }      //Property changed opgebouwd
        }
        public HeaderBarMemberPageControl HeaderBar
        {
            get => MyHeaderbar;
            set { SetProperty(ref MyHeaderbar, value); }      //Property changed opgebouwd
        }
        public bool HeaderbarActive
        {
            get => _headerBarActive;
            set { SetProperty(ref _headerBarActive, value); }      
        }

        public bool MyHeaderBarVisable
        {
            get => _myHeaderBarVisible;
            set { SetProperty(ref _myHeaderBarVisible, value); }      
        }
        public double MenuItems_Y_Pos
        {
            get => _menuYPos;
            set { SetProperty(ref _menuYPos, value); }      
        }
        public string ICB_id
        {
            get => _icbid;
            set { SetProperty(ref _icbid, value); }      
        }
        public bool PopupVisable
        {
            get => _popupVisable;
            set { SetProperty(ref _popupVisable, value); }      
        }
        public int Xls_Size
        {
            get => _xlsSize;
            set { SetProperty(ref _xlsSize, value); }      
        }
        public int Xls_RowSize
        {
            get => _xlsRowSize;
            set { SetProperty(ref _xlsRowSize, value); }      
        }
        public int Xls_RowSize2
        {
            get => _xlsRowSize2;
            set { SetProperty(ref _xlsRowSize2, value); }      
        }
        public bool AskForPasswordVisible
        {
            get => _askForPasswordVisible;
            set { SetProperty(ref _askForPasswordVisible, value); }      
        }
        public string EnteredPassword
        {
            get => _enteredPassword;
            set { SetProperty(ref _enteredPassword, value); }      
        }
        public bool BronzeMedal
        {
            get => _bronzeMedal;
            set { SetProperty(ref _bronzeMedal, value); }      
        }
        public double AskForPasswordCtrl_TranslationX
        {
            get => _askForPasswordCtrl_TranslateX;
            set { SetProperty(ref _askForPasswordCtrl_TranslateX, value); }      
        }
        public double AskForPasswordCtrl_TranslationY
        {
            get => _askForPasswordCtrl_TranslateY;
            set { SetProperty(ref _askForPasswordCtrl_TranslateY, value); }      
        }
        public bool? CheckboxSystemAdministrator_PreviousState
        {
            get => _CheckboxSystemAdministrator_PreviousState;
            set { SetProperty(ref _CheckboxSystemAdministrator_PreviousState, value); }      
        }
        public System.Collections.ObjectModel.ObservableCollection<SearchType> Reports
        {
            get => _reports;
            set { SetProperty(ref _reports, value); }      
        }
        /// <summary>
        /// ReportOptions2 and ReportOptions read and write the same field; SetProperty raises
        /// PropertyChanged only under the name of the property that was set.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SearchType> ReportOptions2
        {
            get => _reports2;
            set { SetProperty(ref _reports2, value); }      
        }
        public System.Collections.ObjectModel.ObservableCollection<SearchType> ReportOptions3
        {
            get => _reports3;
            set { SetProperty(ref _reports3, value); }      
        }
        public ImageSource HomeButton
        {
            get => _homeButton;
            set { SetProperty(ref _homeButton, value); }      
        }
        public string LabelRegisteredForSYTAREX
        {
            get => _labelRegisteredForSYTAREX;
            set { SetProperty(ref _labelRegisteredForSYTAREX, value); }      
        }
        public bool IsVisibleCancel
        {
            get => _isVisable;
            set { SetProperty(ref _isVisable, value); }      
        }
        public bool DataChanged
        {
            get => _DataChanged;
            // Written by hand instead of through SetProperty, so PropertyChanged is raised on
            // every set, and the cancel button visibility always follows the flag, including when
            // the value is unchanged.
            set 
            { 
                _DataChanged = value; 
                IsVisibleCancel = _DataChanged;
                if (_Log.IsEnabled(LogLevel.Debug))
                    _Log.LogDebug("DataChanged property set to: {status}", value);
                OnPropertyChanged();
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<SearchType> ReportOptions
        {
            get => _reports2;
            set { SetProperty(ref _reports2, value); }      
        }
        public ObservableCollection<EmailResultModel> EmailResults
        {
            get => _emailResults;
            set { SetProperty(ref _emailResults, value); }      
        }
        public int SearchSelectedIndex_Member
        {
            get => _SearchSelectedIndex_Member;
            set { SetProperty(ref _SearchSelectedIndex_Member, value); }      
        }
        public int SearchSelectedIndex_Member_Category
        {
            get => _SearchSelectedIndex_Member_Category;
            set { SetProperty(ref _SearchSelectedIndex_Member_Category, value); }      
        }
        public Attendance PopupAttendanceData
        {
            get => _popupAttendanceData;
            set { SetProperty(ref _popupAttendanceData, value); }      
        }

        public System.Collections.ObjectModel.ObservableCollection<ReportParameters> ImportData
        {
            get => _ImportData;
            set { SetProperty(ref _ImportData, value); }      
        }

    #endregion

    #region global Methods

        /// <summary>
        /// Null is ignored. For a member, the edit handler is attached and the dirty flag starts
        /// out false.
        /// </summary>
        private void OnMemberChanged(MemberData? value)
        {
            if (value != null)
            {
                value.PropertyChanged += MemberModel_PropertyChanged;
                DataChanged = false;
                Debug.WriteLine("Lid gewijzigd");
            }
        }

        /// <summary>
        /// Decides whether a change on the member is a user edit. Placeholder values that appear
        /// while a record is cleared or loaded are skipped, and so are a fixed set of property
        /// names. Any name not listed counts as an edit.
        /// </summary>
        private void MemberModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            _Log.LogDebug("Property changed: {Property}", e.PropertyName);

            // Controleer of sender een MemberData is, anders stoppen
            if(sender is not MemberData entity)
                return;
            // "__-__-____" is the value of the date field with no digits filled in, so it is not
            // an edit.
            if (e.PropertyName == "Datum_inschrijven")
            {
                if (entity.Datum_inschrijven.Equals("__-__-____"))
                    return;
                else 
                    DataChanged = true;
            }

            else if (e.PropertyName == "Geb_Dat")
            {
                // A blank date is treated as a cleared field, not as an edit; the same rule holds
                // for D_A_LID and Bet_Dat below.
                if (string.IsNullOrWhiteSpace(entity.Geb_Dat))
                    return;
                else
                    DataChanged = true;
            }

            else if (e.PropertyName == "D_A_LID")
            {
                if (string.IsNullOrWhiteSpace(entity.D_A_LID))
                    return;
                else
                    DataChanged = true;
            }

            else if (e.PropertyName == "Bet_Dat")
            {
                if (string.IsNullOrWhiteSpace(entity.Bet_Dat))
                    return;
                else
                {
                    DataChanged = true;
                    Debug.WriteLine("test");
                }
            }

            else if (e.PropertyName == "MemberWallet")
            {
                // Any change to the wallet counts, with no empty-value check.
                DataChanged = true;
            }

            else if (e.PropertyName == "RowGuid")
            {
                // An empty Guid marks a member that has no row yet, so resetting it is not an
                // edit; NewLidData and NewMember assign a new Guid, which does count.
                if(Guid.Empty == entity.RowGuid)
                    return;
                else 
                    DataChanged = true;
            }

            else if (e.PropertyName == "BondDate")
            {
                // This and the names that follow are changed without being treated as edits, so
                // they never turn DataChanged on.
                return; 
            }

            else if (e.PropertyName == "Email")
            {
                return;
            }


            else if (e.PropertyName == "3CPin")
            {
                return;
            }


            else if (e.PropertyName == "D_A_LID_Old")
            {
                return;
            }

            else if (e.PropertyName == "EASwitcher")
            {
                return;
            }

            else if (e.PropertyName == "Datum_Opzeggen")
            {
                return;
            }

            else if (e.PropertyName == "Category")
            {
                return;
            }
            else 
            {
                // Any property name not matched above ends here and marks the member as changed.
                _Log.LogDebug(e.PropertyName);
                if (_Log.IsEnabled(LogLevel.Debug))
                {
                    _Log.LogDebug("Data changed from: " + _DataChanged.ToString() + " to: " + this.DataChanged);
                }
                DataChanged = true;
            }
        }

        private async void OnSearchClickedAsync(string searchCriteria)
        {
        }
        
        /// <summary>
        /// Logs the command and then records the click with the activity tracker.
        /// </summary>
        private async Task OnReportComando()
        {
            _Log.LogDebug("Rapport uitgevoerd");
            // voer onderstaand uit in elke click event
            await Services.Security.ActivityTracker.TrackEventAsync();
        }
        
        private async Task OnPrintIndividualLabelComando()
        {
            

            _Log.LogDebug("Label individueel uitgevoerd");
            // voer onderstaand uit in elke click event
            await Services.Security.ActivityTracker.TrackEventAsync();
        }
    #endregion






        /// <summary>
        /// Rebuilds the three picker lists, loads the first member for the current ShowDeletedItems
        /// setting, and selects that member's gender and member type. It finishes by refreshing the
        /// available member numbers. Delete and ReloadSearchResults call it again to start over.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                // Subscribes the handler on the current MemberData instance; the
                // [ObservableProperty] setter subscribes through OnMemberDataChanged only when a
                // new instance is assigned.
                MemberData.PropertyChanged += MemberModel_PropertyChanged;

                // Cleared first so that repeated calls do not add the database categories twice.
                SearchTypes_S_Lid.Clear();

                // Eerst alle lid soorten uitlezen
                List<MemberCategories> memberCategories_list = await App.Engine.Database.GetMemberCategories();

                foreach (var lidSoort in memberCategories_list)
                {
                    // Voor iedere lid soort een Searchtype object aanmaken
                    SearchTypes_S_Lid.Add(new SearchType { Name = lidSoort.Name, ID = lidSoort.ID });
                }

                // A fixed list; each entry's ID matches the number at the start of its name. No
                // entry has ID 3.
                SearchTypes_Member_Category.Clear();
                SearchTypes_Member_Category.Add(new SearchType { Name = "0 - Niet geselecteerd", ID = 0 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "1 - Burgerambtenaar werkzaam Koninklijke Marine", ID = 1 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "2 - Beroepsmilitair bij de Koninklijke Marine", ID = 2 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "4 - Burgerambtenaar werkzaam bij defensie; (geen Koninklijke Marine)", ID = 4 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "5 - Beroepsmilitair (geen Koninklijke Marine)", ID = 5 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "11 - Gepensioneerd", ID = 11 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "12 - Op wachtgeld gesteld (burgers)", ID = 12 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "13 - Met FLO (functioneel leeftijdsontslag - Militairen)", ID = 13 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "14 - Met VUT (Vrijwillig uitgetreden - burgers)", ID = 14 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "15 - Als militair of burgerambtenaar de dienst verlaten en door het bestuur als lid voorgedragen", ID = 15 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "16 - Voorgedragen door het bestuur van SV \"Voorbeeld\" Havenstad; (Geen binding defensie)", ID = 16 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "21 - echtgenote van onder 01 t/m 16 genoemden", ID = 21 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "22 - Gezinslid van de onder 01 t/m 16 genoemden", ID = 22 });
                SearchTypes_Member_Category.Add(new SearchType { Name = "31 - Leden van een andere bij de KNSA aangesloten vereniging die op uitnodigig van het bestuur gebruik kunnen maken van de faciliteiten van de schietvereniging", ID = 31 });

                // Gender entries are matched by name ("M" or "V") against MemberData.Geslacht, not
                // by ID.
                SearchTypes_Gender.Clear();
                SearchTypes_Gender.Add(new SearchType { Name = "M", ID = 0 });
                SearchTypes_Gender.Add(new SearchType { Name = "V", ID = 1 });

                int AllMembersCount = await App.Engine.Database.GetMemberCount();

                // MemberDataUpdate turns the busy indicator off again once the member is loaded.
                DataLoading(true);
                var shooterDataModel = await App.Engine.Database.LoadFirstMember(ShowDeletedItems);
                await MemberDataUpdate(shooterDataModel);
                // Refilling the lists empties the gender and type boxes; they show the member's values
                // again, also when the member shown keeps the same gender and type.
                SearchSelectedIndex_Gender = IndexOfName(SearchTypes_Gender, MemberData.Geslacht);
                // IndexOfName returns the first entry whose name equals the member's value: with
                // the list M, V and Geslacht "V" it gives 1, and a value not in the list gives -1,
                // which leaves the picker empty.
                SearchSelectedIndex_S_Lid = IndexOfName(SearchTypes_S_Lid, MemberData.S_Lid);
                // Runs after the member is loaded, so the member numbers offered are refreshed
                // last.
                await RefreshAvailableMembers();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException whose text is this prefix
                // followed by the original message.
                _errorMessage = "Error in constructor of Memberpage::LoadData()\r\n";
                _errorMessage = _errorMessage + ex.Message;
                throw new ApplicationException(_errorMessage);
            }
        }

        /// <summary>The position of the entry of that name in the list; -1 (none) when no entry has it.</summary>
        internal static int IndexOfName(IList<SearchType> types, string name) => types.IndexOf(types.FirstOrDefault(t => t.Name == name));

        /// <summary>
        /// The common load step: it copies the record into MemberData, then shows save for a record
        /// with ID 0 and swaps the member number combo for an entry box on such a record. It clears
        /// the dirty flag and remembers the loaded ID.
        /// </summary>
        private async Task MemberDataUpdate(ShooterDataModel shooterDataModel)
        {
            // Cleared before each load so the value recorded for one member does not carry over to
            // the next.
            CheckboxSystemAdministrator_PreviousState = null;
            DataLoading(true);

            await MemberData.Update(shooterDataModel);

            // ID 0 means the record is not yet stored, so only then is the save button shown.
            IsVisibleSave = MemberData.ID == 0;

            // In geval van het aanpassen van het lidnummer is er een nieuwe entry aangemaakt en moet daar met het nieuwe ID verder gewerkt worden.
            if (shooterDataModel.ID == 0)
            {
                ComboMemberIDVisible = false;
                EntryMemberIDVisible = true;
            }


            DataLoading(false);
            // Must come after MemberData.Update: the copy raises property changes that
            // MemberModel_PropertyChanged counts as edits, and this resets them so a freshly
            // loaded member is not reported as changed.
            DataChanged = false;

            // Lid_NR of 0 or more stores the ID; a negative Lid_NR leaves PreviousMemberID at the
            // member loaded before.
            if (0 <= shooterDataModel.Lid_NR)
            {
                PreviousMemberID = shooterDataModel.ID;
            }
        }

        /// <summary>
        /// Loads the first member straight into MemberData without MemberDataUpdate. When the
        /// database has no member, it starts a new one with a fresh RowGuid and a proposed member
        /// number.
        /// </summary>
        private async Task getDetail()
        {
            // Get first member 
            DataLoading(true);
            var shooterDataModel = await App.Engine.Database.LoadFirstMember(ShowDeletedItems);

            // In geval van geen lid
            if (shooterDataModel is null)
            {
                // An empty model gives an empty form; ID is set to 0 so the record counts as not
                // stored.
                await MemberData.Update(new ShooterDataModel());
                MemberData.ID = 0;
                NewLidData();
            }
            else
            {
                await MemberData.Update(shooterDataModel);

                IsVisibleSave = MemberData.ID == 0;
                DataLoading(false);
            }

            // Placed last so the RowGuid and member number that NewLidData writes are not left as
            // pending edits.
            DataChanged = false;
        }

        private async Task LidNummerDispayMsgBox()
        {
            // Proposes the second entry of AvailableMemberIDs, so the collection needs at least
            // two entries or ElementAt throws ArgumentOutOfRangeException.
            bool answer = await Shell.Current.DisplayAlert("Nieuw lid", "Wilt u lid " + AvailableMemberIDs.ElementAt(1).MemberID + " gaan gebruiken?", "Ja", "Nee");
            if (answer == false)
            {
                NewLidData();
            }
            else
            {
                ComboMemberIDVisible = true;
                EntryMemberIDVisible = false;
                MemberData.Lid_nr = AvailableMemberIDs.ElementAt(1).MemberID;
            }

        }

        /// <summary>
        /// Same question as LidNummerDispayMsgBox. On "Nee" it gives MemberData.ID the last loaded
        /// ID again instead of starting a new member.
        /// </summary>
        private async Task LidNummerDispayMsgBox2()
        {
            bool answer = await Shell.Current.DisplayAlert("Nieuw lid", "Wilt u lid " + AvailableMemberIDs.ElementAt(1).MemberID + " gaan gebruiken?", "Ja", "Nee");
            // Reset the value to the state before the changes were made.
            if (answer == false)
            {
                // PreviousMemberID is set by MemberDataUpdate when a record with Lid_NR of 0 or
                // more is loaded.
                MemberData.ID = PreviousMemberID;
            }
            else
            {
                ComboMemberIDVisible = true;
                EntryMemberIDVisible = false;
                MemberData.Lid_nr = AvailableMemberIDs.ElementAt(1).MemberID;
            }

        }

        /// <summary>
        /// Gives the member a new RowGuid and proposes the second available member number in the
        /// combo. The RowGuid change raises an edit through MemberModel_PropertyChanged unless a
        /// caller clears DataChanged afterwards.
        /// </summary>
        void NewLidData()
        {
            MemberData.RowGuid = Guid.NewGuid();
            ComboMemberIDVisible = true;
            EntryMemberIDVisible = false;
            MemberData.Lid_nr = AvailableMemberIDs.ElementAt(1).MemberID;

        }

        [ObservableProperty]
        private int _searchSelectedIndex_S_Lid = -1;

        [ObservableProperty]
        private MemberData _popupMemberData = new();

        /// <summary>
        /// Reloads the member shown, or the last loaded one when the current record has ID 0. It
        /// uses the database lookup by ID with true as its second argument. It only replaces the
        /// form when the lookup returns a record with a nonzero ID.
        /// </summary>
        private async Task LoadPreviousData()
        {
            int memberId = MemberData.ID;
            if (memberId == 0)
            {
                memberId = PreviousMemberID;
            }
            var data = await App.Engine.Database.GetMemberDataByMemberID(memberId, true);
            // A result with ID 0 is taken as no match, and the form stays as it is.
            if (data.ID != 0)
            {
                await MemberDataUpdate(data);
                ComboMemberIDVisible = false;
                EntryMemberIDVisible = true;
            }
        }

        /// <summary>
        /// Emptying SearchResults before LoadData means browsing no longer follows the earlier
        /// search, and the first member is shown again.
        /// </summary>
        private async Task ReloadSearchResults()
        {
            SearchResults.Clear();
            await LoadData();
        }

    #region Page state
        /// <summary>
        /// Replacing this instance runs OnMemberDataChanged, which hooks the edit handler onto the
        /// new member.
        /// </summary>
        [ObservableProperty]
        private MemberData _memberData = new();

        /// <summary>
        /// Passed to LoadFirstMember and LoadLastMember so that deleted members are included in
        /// browsing or skipped.
        /// </summary>
        [ObservableProperty]
        private bool _showDeletedItems;

        [ObservableProperty]
        private bool _isVisibleSave;

        [ObservableProperty]
        private bool _busyIndicatorRunning;

        [ObservableProperty]
        private string _busyIndicatorTitle = string.Empty;

        [ObservableProperty]
        private double _popupHeight;

        [ObservableProperty]
        private double _popupWidth;

        /// <summary>
        /// -1 means no gender is selected; LoadData sets it from the member's Geslacht.
        /// </summary>
        [ObservableProperty]
        private int _searchSelectedIndex_Gender = -1;

        public ObservableCollection<SearchType> SearchTypes_S_Lid { get; } = new();

        public ObservableCollection<SearchType> SearchTypes_Member_Category { get; } = new();

        public ObservableCollection<SearchType> SearchTypes_Gender { get; } = new();

        public ObservableCollection<ReportParameters> XlsSelectedAttributes { get; } = new();

        /// <summary>
        /// The members a search found, in order; browsing walks this list while it holds any.
        /// </summary>
        public List<Guid> SearchResults { get; } = new();

        /// <summary>
        /// Raised with the member category to show when the member's Lid_Cat changes.
        /// </summary>
        public Action<int>? OnLid_CatChanged;

        public event EventHandler? ShooterDataChanged;

        /// <summary>
        /// The toolkit calls this hook only when the generated setter stores a different instance.
        /// </summary>
        partial void OnMemberDataChanged(MemberData value) => OnMemberChanged(value);

        private void DataLoading(bool loading) => BusyIndicatorRunning = loading;
    #endregion

    #region Member actions
        /// <summary>
        /// Writes the member to the database; a new member gets its row there.
        /// </summary>
        public async Task<bool> SaveToDB()
        {
            // A member without a RowGuid gets one before saving, so the saved row and the reload
            // below can be matched to it.
            if (MemberData.RowGuid == Guid.Empty)
                MemberData.RowGuid = Guid.NewGuid();
            ShooterDataModel saved = await MemberData.Save();
            // A null result or one without a RowGuid counts as a failed save; MemberData and
            // DataChanged are left as they are, so the edits stay pending.
            if (saved == null || saved.RowGuid == Guid.Empty)
                return false;
            // Reloading from the saved model clears DataChanged and hides the save button once the
            // stored record has a nonzero ID.
            await MemberDataUpdate(saved);
            return true;
        }

        /// <summary>
        /// Drops unsaved edits by loading the member again from the database.
        /// </summary>
        public async Task CancelUpdates()
        {
            // A member with no RowGuid was never stored, so there is nothing to reload and the
            // form is emptied.
            if (MemberData.RowGuid == Guid.Empty)
            {
                await MemberDataUpdate(new ShooterDataModel());
                return;
            }
            // Reads the stored row by RowGuid and loads it through MemberDataUpdate, which drops
            // the edits and clears DataChanged.
            await MemberDataUpdate(await App.Engine.Database.GetMemberDataByMemberGuid(MemberData.RowGuid));
        }

        /// <summary>
        /// Marks the member deleted and shows the next one.
        /// </summary>
        public async Task<bool> Delete()
        {
            // When the database reports failure, nothing is reloaded and the deleted member stays
            // on screen.
            if (!await App.Engine.Database.DeleteMemberData(MemberData.RowGuid))
                return false;
            // LoadData rebuilds the lists and shows the first member that LoadFirstMember returns
            // for the current ShowDeletedItems setting.
            await LoadData();
            return true;
        }

        /// <summary>
        /// Offers to save unsaved edits before another member is shown; otherwise the edits are
        /// dropped.
        /// </summary>
        public async Task CheckForSave(Page page)
        {
            // No pending edits means no question is asked.
            if (!DataChanged)
                return;
            // "Ja" saves and ignores whether SaveToDB succeeded; "Nee" reloads the stored member,
            // so in both cases DataChanged is cleared when the called method completes its reload.
            if (await page.DisplayAlertAsync("Gegevens gewijzigd", "Wilt u de wijzigingen opslaan?", "Ja", "Nee"))
                await SaveToDB();
            else
                await CancelUpdates();
        }

        public async Task ClearFilter()
        {
            SearchResults.Clear();
            // Awaits a completed task only so the method can be async; the clear itself is
            // synchronous.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Starts an empty member on the first free member number.
        /// </summary>
        public async Task NewMember()
        {
            // Clears the form first; this also resets DataChanged and shows the save button,
            // because the empty model has ID 0.
            await MemberDataUpdate(new ShooterDataModel());
            await RefreshAvailableMembers();
            // The RowGuid must be set before saving so SaveToDB does not need to create it, and
            // this change already counts as an edit in MemberModel_PropertyChanged.
            MemberData.RowGuid = Guid.NewGuid();
            MemberData.Lid_nr = AvailableMemberIDs.First().MemberID;
            // Set explicitly so the cancel button shows and CheckForSave asks about the new member
            // before another one is shown; First throws InvalidOperationException when no member
            // number is available.
            DataChanged = true;
        }

        /// <summary>
        /// Shows an empty member when a searched member number is not found.
        /// </summary>
        private async Task DisabledMember() => await MemberDataUpdate(new ShooterDataModel());

        /// <summary>
        /// Both ends of the member list follow ShowDeletedItems and load through MemberDataUpdate,
        /// so DataChanged is cleared afterwards.
        /// </summary>
        public async Task GoToFirstRecord() => await MemberDataUpdate(await App.Engine.Database.LoadFirstMember(ShowDeletedItems));

        public async Task GoToLastRecord() => await MemberDataUpdate(await App.Engine.Database.LoadLastMember(ShowDeletedItems));

        private async Task GetNextFromSearchResults() => await MemberGotoNext();

        private async Task GetPreviousFromSearchResults() => await MemberGotoPrev();
    #endregion
    }
}
