using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    MemberPageViewModel? _PageViewModel;

    private async void ChecklistNieuwLid_Clicked(object sender, EventArgs e)
    {
        PdfResult pdfResult = await PrinoVex.PdfReports.NieuwLidChecklist.GenerateFromForm();
        // On failure this returns without showing any message to the user.
        if (!pdfResult.Success)
        {
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("Checklist nieuwe leden", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }

    private async void ExportButton_Clicked(object sender, EventArgs e)
    {
        await PrinoVex.XlsReports.OverviewMembersFinancial.Generate();
    }

    private async void LockerReportButton_Clicked(object sender, EventArgs e)
    {
        PdfResult? pdfResult = await PrinoVex.PdfReports.LockerOverviewReport.GenerateFromForm();
        // The result may be null here, so both null and a failed result show the error message,
        // with a fixed fallback text.
        if (pdfResult == null || !pdfResult.Success)
        {
            await DisplayAlertAsync("Fout", pdfResult?.ErrorMessage ?? "Er is een fout opgetreden bij het genereren van het PDF-bestand.", "OK");
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("PDF viewer", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }

    private async void MemberReportButton_Clicked(object sender, EventArgs e)
    {
        PdfResult pdfResult = await new PrinoVex.PdfReports.MemberFinancialOverview().GenerateFromForm();
        if (!pdfResult.Success)
        {
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("PDF viewer", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }

    private void GoBack()
    {
        _ = Navigation.PopAsync();
    }

    private async void PrevRecordButton_Clicked(object sender, EventArgs e)
    {
        // Runs before moving so pending edits on the current record are handled first; moving
        // earlier would leave them behind.
        await CheckForSave();
        // Not awaited, so the handler finishes before the previous record has loaded, unlike the
        // next-record handler.
        _ = _PageViewModel!.PrevRecord();
    }

    private async void NextRecordButton_Clicked(object sender, EventArgs e)
    {
        await CheckForSave();
        await _PageViewModel!.NextRecord();
    }

    /// <summary>
    /// Returning true tells MAUI the back press is handled, so the default back action is
    /// suppressed and the page is popped only through GoBack.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        GoBack();
        return true;
    }

    private async void ZoeklidToevoegenButton_OnClicked(object? sender, EventArgs e)
    {
        await _PageViewModel!.NewMember();
    }

    private void OnNummerBookMarkButtonClicked(object? sender, EventArgs e)
    {
        Save();
    }

    private void Save()
    {
        _PageViewModel.Save();
        // Focus moves back to the member number field, whose focus handler selects all its text.
        lidnummer.Focus();
    }

    private void LidnummerEntry_OnFocused(object? sender, FocusEventArgs e)
    {
        lidnummer.SelectAllText();
    }
}
