/*
 * Builds and delivers a SYTAREX certificate PDF, and switches the page between its menu positions.
 * When a PDF is ready, the view model creates it while a busy indicator shows. The page then
 * uploads its folder over FTP and swaps the open modal for a PDF viewer with a bilingual alert.
 * The page restarts afterwards, and member login starts again if generation did not succeed. Menu
 * changes hide all five view-model controls first, then show only those the chosen item needs,
 * falling back to member login when the location check fails.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using PdfResult = PrinoVex.Models.PdfResult;

namespace PrinoVex.SYTAREX;
public partial class SytarexScoresPage : ContentPage, IDisposable
{
    /// <summary>
    /// Being async void, callers cannot await this handler; only the viewer and alert steps sit
    /// inside the try block.
    /// </summary>
    private async void OnSytarexPdfReceived()
    {
        // upload SYTAREX pdf
        this._PageViewModel.BusyIndicatorTitle = "SYTAREX PDF genereren";
        this._PageViewModel.BusyIndicatorIsBusy = true;
        PdfResult pdf_result = await this._PageViewModel.UploadSytarexCertificatePdf(this.MenuCtrl.SytarexEventSelected);
        this._PageViewModel.BusyIndicatorIsBusy = false;

        this._PageViewModel.BusyIndicatorTitle = "SYTAREX PDF uploaden";
        // The upload runs on the result folder whether or not generation succeeded; the result
        // code is checked only afterwards.
        await UploadToFtpServer(pdf_result.FileFolderPath);

        bool restart_after_error = false;
        // Any result code other than pdf_gelukt sets the flag that triggers member login after the
        // restart.
        if (pdf_result.PdfResultCode != EnumPdfResults.pdf_gelukt)
        {
            // PDF creation failed, restart application
            restart_after_error = true;
        }

        try
        {
            // show email
            PdfViewerPage pdf = new PdfViewerPage(pdf_result.FileFolderPath, this._clsMemberData);
            pdf.InitializeComponent();
            // The open modal is popped first, so the viewer takes its place instead of stacking on
            // top of it.
            await Navigation.PopModalAsync();
            await Navigation.PushModalAsync(pdf, true);

            // Each {newline} marker is replaced with the platform newline, matched
            // case-insensitively, so the Dutch and English paragraphs appear on separate lines.
            string message = """
                Nederlands: Het SYTAREX formulier is gemaakt als een PDF bestand.{newline}Gebruik het voorbeeld omhoog te schuiven om het document te bekijken, tweemaal het document opent in een nieuw venster voor het afdrukken, delen of opslaan.{newline}Wanneer u klaar bent met controleren, sluit u het PDF voorbeeld en probeert u het SYTAREX formulier opnieuw in te dienen.{newline}{newline}English: The SYTAREX form is delivered in a PDF file.{newline}Use the scroll up example to review the pdf document, pressing the document twicely opens a separate window for printing, sharing or saving.{newline}When you are ready with checking, close the pdf preview and try to submit SYTAREX form again.
                """.Replace("{newline}", Environment.NewLine, StringComparison.OrdinalIgnoreCase);


            await DisplayAlertAsync("SYTAREX formulier", message, "OK");
        }
        catch (Exception ex)
        {
            // The path and exception are logged, while the user only sees a generic bilingual
            // message.
            this._Log.LogError(ex, "Impossible to load pdf file {pdf_file}: {exception}", [pdf_result.FileFolderPath, ex]);

            await DisplayAlertAsync(Titles.SytarexFormAdministration, """
                Nederlands: Fout bij verwerken SYTAREX Scorekaart als pdf document, kontakteer BRIVEVIO-BA via e-mail.
                English: Failure while processing SYTAREX score card as pdf document, contact BRIVEVIO-BA by e-mail. 
                """, Titles.LblOk);
        }

        // Restart runs on both the success and the failure paths.
        await Restart();

        if (restart_after_error)
        {
            MenuCtrl.MemberLogin();
        }
    }

    private async void OnMenuItemReceived(EnumSytarexMenuItems menuItem)
    {
        await MoveToMenuPosition(menuItem);
    }

    /// <summary>
    /// With every flag reset first, an unhandled menu item leaves all controls hidden and is only
    /// logged.
    /// </summary>
    private async Task MoveToMenuPosition(EnumSytarexMenuItems menuItem)
    {
        this._PageViewModel.RegisterMemberCtrlIsVisible = false;
        this._PageViewModel.MemberOverviewCtrlIsVisible = false;
        this._PageViewModel.SignedInMembersIsVisible = false;
        this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = false;
        this._PageViewModel.GridSytarexScoreCardCtrlIsVisible = false;

        switch (menuItem)
        {
            case EnumSytarexMenuItems.select_sytarex_type:
                // This check tests the submit location, not select_sytarex_type itself; the
                // register case below does the same.
                if (this.IsValideMenuLocation(EnumSytarexMenuItems.submit))
                {
                    this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                    this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;
                    this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = true;
                }
                else
                {
                    this.MenuCtrl.MemberLogin();
                }
                break;

            case EnumSytarexMenuItems.register:
                if (this.IsValideMenuLocation(EnumSytarexMenuItems.submit))
                {
                    this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                    // The register item records submit as the active menu item.
                    this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.submit;
                    this._PageViewModel.GridSytarexScoreCardCtrlIsVisible = true;
                }
                else
                {
                    this.MenuCtrl.MemberLogin();
                }
                break;

            case EnumSytarexMenuItems.logout:
                // Restart runs only for a non-zero member number, but Clear runs in either case.
                if (this._PageViewModel.MemberData.Lid_nr != 0)
                {
                    await Restart();
                }

                await this._PageViewModel.Clear();

                this._PageViewModel.RegisterMemberCtrlIsVisible = true;
                this._PageViewModel.SignedInMembersIsVisible = true;
                this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.member_login;
                // Login is queued on the main thread rather than called directly, so it runs after
                // the visibility changes above.
                MainThread.BeginInvokeOnMainThread(() => this.MenuCtrl.MemberLogin());
                break;

            default:
                this._Log.LogInformation("Menu item not implemented: {menu_item}", [menuItem]);
                break;
        }
    }
}
