using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using PrinoVex.ControlsMobile;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.PrinoVex.Services.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Services.Interfaces;
using PrinoVex.XlsReports.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        #region Fields
        private static readonly ILogger<MemberPageViewModel> _Log;
        private string _errorMessage;
        private MemberData _member;
        private readonly System.Collections.ObjectModel.ObservableCollection<AvailableMemberID> _availableMemberIDs;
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
        private bool? _CheckboxSystemAdministrator_PreviousState;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports2;
        private System.Collections.ObjectModel.ObservableCollection<SearchType> _reports3;
        private ImageSource _homeButton;
        private string _labelRegisteredForSYTAREX;
        private bool _isVisable;
        private bool _DataChanged;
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
        }
    #endregion

    #region Full Public Properties
        public string? ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(); }
        }
        public MemberData Member
        {
            get => _member;
            // OnMemberChanged only runs when SetProperty reports a different instance; assigning
            // the same member again neither resubscribes nor resets DataChanged.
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
        /// <summary>
        /// Setting the value always raises PropertyChanged, even when it does not change, unlike
        /// the SetProperty-based properties.
        /// </summary>
        public bool DataChanged
        {
            get => _DataChanged;
            set 
            { 
                _DataChanged = value; 
                // The cancel button is visible exactly while there are unsaved edits, and it
                // follows every assignment of DataChanged.
                IsVisibleCancel = _DataChanged;
                // The IsEnabled check avoids the logging call when debug output is off.
                if (_Log.IsEnabled(LogLevel.Debug))
                    _Log.LogDebug("DataChanged property set to: {status}", value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Shares its backing field with ReportOptions2, so setting either property replaces the
        /// list seen through both.
        /// </summary>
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
        /// A null member is not subscribed to and leaves DataChanged as it was.
        /// </summary>
        private void OnMemberChanged(MemberData? value)
        {
            if (value != null)
            {
                value.PropertyChanged += MemberModel_PropertyChanged;
                // Reset after subscribing, so a newly loaded member always starts with no pending
                // edits and the cancel button hidden.
                DataChanged = false;
                Debug.WriteLine("Lid gewijzigd");
            }
        }

        /// <summary>
        /// Decides whether an edit to the shown member counts as a real change. Only the property
        /// names checked below are special; any other name marks the record as changed, so a new
        /// field that should not do so needs its own branch returning early.
        /// </summary>
        private void MemberModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            _Log.LogDebug("Property changed: {Property}", e.PropertyName);

            // Controleer of sender een MemberData is, anders stoppen
            if(sender is not MemberData entity)
                return;
            if (e.PropertyName == "Datum_inschrijven")
            {
                // The field holding exactly the placeholder text "__-__-____" does not count as an
                // edit; any other value, including empty, marks the record as changed.
                if (entity.Datum_inschrijven.Equals("__-__-____"))
                    return;
                else 
                    DataChanged = true;
            }

            else if (e.PropertyName == "Geb_Dat")
            {
                // An empty or whitespace birth date is ignored, so clearing the field alone never
                // marks the record as changed.
                if (string.IsNullOrWhiteSpace(entity.Geb_Dat))
                    return;
                else
                    DataChanged = true;
            }

            else if (e.PropertyName == "D_A_LID")
            {
                // Same rule as Geb_Dat: only a non-blank value marks the record as changed.
                if (string.IsNullOrWhiteSpace(entity.D_A_LID))
                    return;
                else
                    DataChanged = true;
            }

            else if (e.PropertyName == "Bet_Dat")
            {
                // Same rule: blank values are ignored and only a filled-in value counts as an
                // edit.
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
                // Any change to MemberWallet counts, with no check on its value.
                DataChanged = true;
            }

            else if (e.PropertyName == "RowGuid")
            {
                // Guid.Empty is ignored, so only a real identifier marks the record as changed.
                if(Guid.Empty == entity.RowGuid)
                    return;
                else 
                    DataChanged = true;
            }

            else if (e.PropertyName == "BondDate")
            {
                // These properties, down to Category, never mark the record as changed, whatever
                // their new value.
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
                // The old flag is logged before it is set, so the message shows the state as it
                // was before this edit.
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
        /// Logs the report action and then records user activity; every click handler is expected
        /// to end with this tracking call.
        /// </summary>
        private async Task OnReportComando()
        {
            _Log.LogDebug("Rapport uitgevoerd");
            // voer onderstaand uit in elke click event
            await Services.Security.ActivityTracker.TrackEventAsync();
        }
        
        /// <summary>
        /// Same pattern as OnReportComando: log the action, then record user activity.
        /// </summary>
        private async Task OnPrintIndividualLabelComando()
        {
            

            _Log.LogDebug("Label individueel uitgevoerd");
            // voer onderstaand uit in elke click event
            await Services.Security.ActivityTracker.TrackEventAsync();
        }
    #endregion





    }
}
