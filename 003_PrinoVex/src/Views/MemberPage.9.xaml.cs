/*
 * Code-behind for the member page: the bookmark button saves through the page view model and
 * refocuses the member-number entry, while two buttons each generate a PDF report and push it in a
 * viewer page.
 */
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    MemberPageViewModel? _PageViewModel;


    private void OnNummerBookMarkButtonClicked(object? sender, EventArgs e)
    {
        Save();
    }

    private void LidnummerEntry_OnFocused(object? sender, FocusEventArgs e)
    {
        lidnummer.SelectAllText();
    }

    private void Save()
    {
        _PageViewModel.Save();
        // Focus returns to the number entry after each save, so the next number can be typed
        // straight away.
        lidnummer.Focus();
    }

    private async void ChecklistNieuwLid_Clicked(object sender, EventArgs e)
    {
        PdfResult pdfResult = await PrinoVex.PdfReports.NieuwLidChecklist.GenerateFromForm();
        // An unsuccessful checklist result returns without any message, unlike the locker report
        // below.
        if (!pdfResult.Success)
        {
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("Checklist nieuwe leden", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }

    private async void LockerReportButton_Clicked(object sender, EventArgs e)
    {
        PdfResult? pdfResult = await PrinoVex.PdfReports.LockerOverviewReport.GenerateFromForm();
        // A null result or a null ErrorMessage falls back to the fixed error text.
        if (pdfResult == null || !pdfResult.Success)
        {
            await DisplayAlertAsync("Fout", pdfResult?.ErrorMessage ?? "Er is een fout opgetreden bij het genereren van het PDF-bestand.", "OK");
            return;
        }

        PdfViewerPage viewer = new PdfViewerPage("PDF viewer", "< Terug");

        viewer.LoadDocument(pdfResult.FileFolderPath);

        await Navigation.PushAsync(viewer);
    }
}
