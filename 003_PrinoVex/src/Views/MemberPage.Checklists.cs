/*
 * Two click handlers copy the current member's Naam, Base64Image and Lid_nr from the page view
 * model into a checklist data model, generate a PDF from it, and push a PDF viewer page onto the
 * navigation stack when generation succeeds.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using Syncfusion.Maui.Popup;
using System;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    private async void OnNieuweGastChecklist(object sender, EventArgs e)
    {
        var model = new NewGuestMemberChecklistDataModel
        {
            Surname = _PageViewModel.MemberData.Naam,
            Member_foto = _PageViewModel.MemberData.Base64Image,
            MemberID = _PageViewModel.MemberData.Lid_nr
        };

        // Only this generator gets a logger, built from the app-wide App.Logger factory and typed
        // to the generator class; the other checklist generator is constructed without one.
        var pdfGen = new NewGuestMemberChecklist(App.Logger.CreateLogger<NewGuestMemberChecklist>());
        var result = await pdfGen.GenerateFromForm(model);

        // When Success is false the handler returns without navigating, so the user stays on this
        // page with no message.
        if (result.Success)
        {
            var viewer = new PdfViewerPage("Checklist nieuwe gastleden", "< Terug");
            viewer.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewer);
        }
    }

    private async void OnNieuwLidChecklist(object sender, EventArgs e)
    {
        var model = new NewMemberChecklistDataModel
        {
            Surname = _PageViewModel.MemberData.Naam,
            Member_foto = _PageViewModel.MemberData.Base64Image,
            MemberID = _PageViewModel.MemberData.Lid_nr
        };

        var pdfGen = new NewMemberChecklist();
        var result = await pdfGen.GenerateFromForm(model);

        if (result.Success)
        {
            var viewer = new PdfViewerPage("Checklist nieuwe leden", "< Terug");
            viewer.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewer);
        }
    }
}
