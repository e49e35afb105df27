/*
 * Builds a membership card PDF from the member data held by the page view model and opens it in a
 * PDF viewer pushed onto the navigation stack.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using Syncfusion.Maui.Popup;
using System;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{

    private async void OnMembershipCardClicked(object sender, EventArgs e)
    {
        var model = new MembershipCardData
        {
            Surname = _PageViewModel.MemberData.Naam,
            Dob = _PageViewModel.MemberData.Geb_Dat,
            Bloodtype = _PageViewModel.MemberData.Bloedgroep,
            Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
            Member_foto = _PageViewModel.MemberData.Base64Image,
            Date_of_issue = DateTime.Now.ToString("dd-MM-yyyy"),
            Date_of_membership = _PageViewModel.MemberData.Dat_Lid,
            KNSA_number = _PageViewModel.MemberData.KNSA_nr.ToString(),
            Date_of_trainee_membership = _PageViewModel.MemberData.D_A_LID,
            PermitNumber = _PageViewModel.MemberData.Verlof_NR
        };

        var pdfGen = new MembershipCard();
        var result = await pdfGen.GenerateFromForm(model);


        // A failed generation leaves the user on this page with no viewer and no feedback.
        if (result.Success)
        {
            // Open PDF viewer
            var viewer = new PdfViewerPage("Lidmaatschapskaart", "< Terug");
            viewer.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewer);
        }

    }
}
