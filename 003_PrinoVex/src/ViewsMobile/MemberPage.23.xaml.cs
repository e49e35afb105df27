using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Syncfusion.Maui.Popup;
using Camera.MAUI;
using PrinoVex.XlsReports.Models;

#if ANDROID
    using Button = Microsoft.Maui.Controls.Button;
    using Application = Microsoft.Maui.Controls.Application;
#endif



namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    ReportParameters item;
    #region Global declarations

#if ANDROID
    Android.Graphics.Typeface TF;
#endif

    private readonly MemberPageViewModel ViewModel;

    private readonly IDialogService DialogService;
    private MemberPageModel Model;

    private readonly List<string> OrganisationNames = [];
    private readonly List<string> GenderNames = [];
    private readonly List<string> BonusNames = [];
    private readonly List<string> CategoryNames = [];
    private readonly List<string> DisciplineNames = [];
    private readonly List<string> RemarksNames = [];
    private ObservableCollection<Templates.CheckList> Notes = [];

    #endregion


    #region CONSTRUCTOR


    public MemberPage(MemberPageViewModel VM)
    {
        InitializeComponent();

        BindingContext = ViewModel = VM;
        ViewModel.Claims.CollectionChanged += Claims_CollectionChanged;

        Model = ViewModel.Model;
        Model.Members = [];

        DialogService = ViewModel.BrivevioDialogService;

        LanguageReader.ReadChecklist(DialogService);

        FillPickers();

        SetCamera();
    }

    #endregion


    #region SHowing and Hiding page
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler == null)
        {
            Dispose();
        }
    }

    private void Dispose()
    {
        ControlBase_OnUnLoaded();
    }

    private void Claims_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        MainLayout.HeightRequest = NonVisualUIElementsLayout.ActualHeight;
    }



    #endregion


    #region LOADING Data & waiting



    private void FillPopups()
    {
    }


    #endregion

    #region Timer

    TimeSpan TimeLeft;

    #endregion


    #region Control Events




    #endregion


    #region Form Control Events
    private void CardNumber_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void CardNumber_Unfocused(object? sender, FocusEventArgs e)
    {
        var TXT = (Syncfusion.Maui.Inputs.SfMaskedEdit)sender!;
        if (Model.IsComplete || WhileActivitiingFirstScan)
        {
            TXT.CarretPosition = 6;
        }
    }

    #endregion



    #region Camera

    private void SetCamera()
    {
        Dicipline = "Pistol";
        item = new();
    }



    #endregion

    #region ACtionsheet / actionsheet close

    private async void MemberContentPopup_Close(object? sender, EventArgs e)
    {
        var SavedChanges = false;
        ObservableCollection<Templates.CheckList> CheckList = null;
        switch (sender)
        {
            case TemplateForm:
                SavedChanges = ((Helpers.Forms.FormBase)sender!).ModelView.ItemIsChecked;
                CheckList = ((TemplateForm)sender!).Model.AllData;
                break;
            case SelectedPopup:
                SavedChanges = ((Helpers.Forms.PopupBase)sender!).ModelView.ItemIsChecked;
                CheckList = ((SelectedPopup)sender!).Model.AllData;
                break;
        }

        if (SavedChanges)
        {
            await SaveValues(CheckList);
        }
    }

    #endregion

}
