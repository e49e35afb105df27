/*
 * Code-behind for a mobile member page that ties view-model notifications and UI events to
 * navigation, popups and PDF viewers. The constructor subscribes two handlers to the view model's
 * PropertyChanged: one navigates to the shell base route, the other runs an upload command. Button
 * handlers clear a PDF viewer, load a document and show the shared bottom sheet, and the
 * attendance time popup opens on focus.
 */
using PrinoVex.Converters;
using PrinoVex.Database;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using System.ComponentModel;

namespace PrinoVex.ViewsMobile;
public partial class MemberPage : ContentPage
{
    public MemberPage()
    {
        InitializeComponent();

        // CurrentViewModel casts BindingContext, so the XAML must have set a MemberPageViewModel
        // by the time InitializeComponent returns, or these subscriptions fail.
        CurrentViewModel.PropertyChanged += CheckForDatabaseJustUpdatedEvent;
        CurrentViewModel.PropertyChanged += CheckForNationalStatisticsRefreshEvent;
    }

    #region Helpers

    private void HideKeyboard(object sender = null) => Dispatcher.Dispatch(() => AttendanceTimePopup.Unfocus());

    private void OnFocusedWant(object arg1, FocusEventArgs arg2) => Dispatcher.Dispatch(() => ShowAttendanceTimePopup());

    private void ShowAttendanceTimePopup()
    {
        AttendanceTimePopup.Show();
        AttendanceTimePopup.Focus();
        AttendanceTimeTextBox.Focus();
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Hands the new page size to the view model as a (width, height) tuple so it can position and
    /// size its popups.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height) 
        => CurrentViewModel.UpdatePopupPositionAndSizeCommand.Execute((width, height));

    #endregion

    #region Event listeners

    private void CustomAttendanceTimePicker_FocusChanged(object sender, FocusEventArgs e)
    {
        if (e.IsFocused) ShowAttendanceTimePopup();
        else HideKeyboard();
    }

    private async void OpenWeaponsButton_Clicked(object sender, EventArgs e)
    {
        var viewModel = (MemberPageViewModel)BindingContext;
        if (viewModel == null) return;

        // Clearing first removes any earlier document from the viewer before the new one is
        // loaded.
        if (PdfNivoResultUpdated != null)
        {
            await PdfNivoResultUpdated.Clear();
        }

        // Parsing the localized link as a Uri means a malformed value throws before the viewer or
        // bottom sheet changes.
        Uri file = new(LocalizationResourceManager.Instance[LK.Common_WeaponsListLink]);

        PdfNivoResultUpdated.LoadDocument(file.ToString());
        HeaderLabel.Text = LocalizationResourceManager.Instance[LK.MemberPage_WeaponsListHeaderText];
        // Both PDF handlers show this same bottom sheet; the header text is set only on this path.
        BottomSheetDialog.Show();
    }

    private void CloseButton_Clicked(object sender, EventArgs e) => BottomSheetDialog.Hide();

    private async void OpenNivoResultKnawFileButton_Clicked(object sender, EventArgs e)
    {
        if (PdfNivoResultKnaw != null)
        {
            await PdfNivoResultKnaw.Clear();
        }

        PdfNivoResultKnaw.LoadDocument(Session.NivoResultKnawLink);

        BottomSheetDialog.Show();
    }

    private void PdfViewerToolbarLoaded(object sender, ToolbarLoadedEventArgs e)
    {
        // If the toolbar has no export button, the toolbar is left unchanged.
        if (e.Toolbar.GetVisualChildren("ExportButton").FirstOrDefault() is Syncfusion.Maui.Buttons.SfButton exportButton)
        {
            exportButton.IsVisible = false;
            e.Toolbar.BindingContext = BindingContext;
            // The toolbar's BindingContext is the page's view model, which the button inherits, so
            // this path resolves through the view model. The export button is visible only to admins.
            exportButton.SetBinding(IsVisibleProperty, "UserContext.SelectedElevationMark.IsAdmin");
        }
    }

    #endregion

    #region Listeners to model changes

    private void CheckForDatabaseJustUpdatedEvent(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CurrentViewModel.DatabaseJustUpdated))
        {
            // Dispatching keeps navigation on the UI thread whichever thread raised
            // PropertyChanged.
            Dispatcher.Dispatch(async () => await Shell.Current.GoToAsync(AppShell.Base));
        }
    }

    public MemberPageViewModel CurrentViewModel => (MemberPageViewModel)BindingContext;

    private void CheckForNationalStatisticsRefreshEvent(object sender, PropertyChangedEventArgs e)
    {
        // The command's property name acts as a signal; any notification with this name triggers
        // the upload.
        if(e.PropertyName == nameof(CurrentViewModel.GetImageCommand))
        {
            Dispatcher.Dispatch(async () =>
            {
                await CurrentViewModel.UploadAsyncCommand.ExecuteAsync(null);
            });
        }
    }

    #endregion
}
