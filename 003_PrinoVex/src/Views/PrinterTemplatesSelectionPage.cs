/*
 * Lets the user pick one of several card layouts for a single member and shows the chosen card as
 * a PDF. The member record passed to the constructor sits in a view model that also serves as the
 * binding context, and the front-side print methods read their fields from it. Each button handler
 * awaits one print method. That method fills a card-specific data model, asks the matching report
 * class to generate a PDF, and on success pushes a viewer page loaded with the file path onto the
 * navigation stack.
 */
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Views;

public partial class PrinterTemplatesSelectionPage : ContentPage
{
    /// <summary>
    /// Holds the member record; both the page markup bindings and the print methods read from this
    /// single instance.
    /// </summary>
    private readonly PrinterTemplatesSelectionPageViewModel pageViewModel;

    public PrinterTemplatesSelectionPage(MemberData memberData)
    {
        pageViewModel = new PrinterTemplatesSelectionPageViewModel { MemberData = memberData };
        // The binding context is assigned before InitializeComponent, so bindings in the page
        // markup resolve against the member's view model from the start.
        BindingContext = pageViewModel;
        InitializeComponent();
    }

    /// <summary>
    /// Event handlers must return void, so each one awaits its print method without handing a task
    /// to the caller, and an exception thrown while printing is not caught here.
    /// </summary>
    private async void ButtonPrintTraineeCardFront_Clicked(object sender, EventArgs e)
    {
        await PrintTraineeMembershipCard();
    }

    private async void ButtonPrintTraineeCardRear_Clicked(object sender, EventArgs e)
    {
        await PrintTraineeMembershipCardBack();
    }

    private async void ButtonPrintGuestCardFront_Clicked(object sender, EventArgs e)
    {
        await PrintGuestMembershipCard();
    }

    private async void ButtonPrintGuestCardRear_Clicked(object sender, EventArgs e)
    {
        await PrintGuestMembershipCardBack();
    }

    private async void ButtonPrintMemberCardFront_Clicked(object sender, EventArgs e)
    {
        await PrintMembershipCard();
    }

    private async void ButtonPrintMemberCardRear_Clicked(object sender, EventArgs e)
    {
        await PrintTraineeMembershipCardBack();
    }

    private async void ButtonPrintPresentTraineeCard_Clicked(object sender, EventArgs e)
    {
        await PrintCandidateCard();
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e)
    {
        // Pops this page and returns to the page that pushed it.
        await Navigation.PopAsync();
    }

    private async Task PrintCandidateCard()
    {
        // The candidate card takes name, date of birth, number, photo and membership date, but no
        // address or KNSA number.
        CandidateTraineeCardDataModel cardData = new CandidateTraineeCardDataModel
        {
            Surname = pageViewModel.MemberData.Naam,
            Dob = pageViewModel.MemberData.Geb_Dat,
            FirstName = pageViewModel.MemberData.Voornamen,
            Membership_number = pageViewModel.MemberData.Lid_nr.ToString(),
            Member_foto = pageViewModel.MemberData.Base64Image,
            Date_of_membership = pageViewModel.MemberData.Dat_Lid
        };

        // Called on the class itself, so no report instance is created here.
        PdfResult result = await CandidateTraineeCard.GenerateFromForm(cardData);
        // When generation fails the method simply returns, with no message and no navigation,
        // leaving the user on this page.
        if (result.Success)
        {
            // The viewer takes a title and a back-button label. The document is loaded before the
            // push, so the page already has the file when it appears.
            PdfViewerPage viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    private async Task PrintGuestMembershipCard()
    {
        GuestMembershipCard card = new GuestMembershipCard();
        GuestMembershipCardDataModel cardData = new GuestMembershipCardDataModel
        {
            Surname = pageViewModel.MemberData.Naam,
            Member_foto = pageViewModel.MemberData.Base64Image,
            Adres = pageViewModel.MemberData.Adres,
            DobAndPlace = pageViewModel.MemberData.Geb_Dat + " " + pageViewModel.MemberData.Geb_Plaats,
            Firstname = pageViewModel.MemberData.Voornamen,
            KNSA_number = pageViewModel.MemberData.KNSA_nr.ToString(),
            Membership_number = pageViewModel.MemberData.Lid_nr.ToString(),
            Zipcode_City = pageViewModel.MemberData.PC + " " + pageViewModel.MemberData.Woonplaats
        };

        PdfResult result = await card.GenerateFromForm(cardData);
        if (result.Success)
        {
            PdfViewerPage viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    private async Task PrintGuestMembershipCardBack()
    {
        // The guest card's back side needs no member data and is generated through a static call.
        PdfResult result = await GuestMembershipCardBack.GenerateFromForm();
        if (result.Success)
        {
            PdfViewerPage viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    private async Task PrintMembershipCard()
    {
        MembershipCard card = new MembershipCard();
        MembershipCardData cardData = new MembershipCardData
        {
            Surname = pageViewModel.MemberData.Naam,
            Dob = pageViewModel.MemberData.Geb_Dat,
            Bloodtype = pageViewModel.MemberData.Bloedgroep,
            Membership_number = pageViewModel.MemberData.Lid_nr.ToString(),
            Member_foto = pageViewModel.MemberData.Base64Image,
            Date_of_issue = DateTime.Now.ToString("dd-MM-yyyy"),
            Date_of_membership = pageViewModel.MemberData.Dat_Lid,
            KNSA_number = pageViewModel.MemberData.KNSA_nr.ToString(),
            Date_of_trainee_membership = pageViewModel.MemberData.D_A_LID,
            PermitNumber = pageViewModel.MemberData.Verlof_NR
        };

        PdfResult result = await card.GenerateFromForm(cardData);
        if (result.Success)
        {
            // This is the only viewer here given its own title instead of the generic one.
            PdfViewerPage viewerPage = new PdfViewerPage("Lidmaatschapskaart", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    private async Task PrintTraineeMembershipCard()
    {
        TraineeMembershipCard card = new TraineeMembershipCard();
        // This model carries the same fields as the guest card, plus the membership date.
        TraineeMembershipCardDataModel cardData = new TraineeMembershipCardDataModel
        {
            Surname = pageViewModel.MemberData.Naam,
            Member_foto = pageViewModel.MemberData.Base64Image,
            Adres = pageViewModel.MemberData.Adres,
            Date_of_membership = pageViewModel.MemberData.Dat_Lid,
            DobAndPlace = pageViewModel.MemberData.Geb_Dat + " " + pageViewModel.MemberData.Geb_Plaats,
            Firstname = pageViewModel.MemberData.Voornamen,
            KNSA_number = pageViewModel.MemberData.KNSA_nr.ToString(),
            Membership_number = pageViewModel.MemberData.Lid_nr.ToString(),
            Zipcode_City = pageViewModel.MemberData.PC + " " + pageViewModel.MemberData.Woonplaats
        };

        PdfResult result = await card.GenerateFromForm(cardData);
        if (result.Success)
        {
            PdfViewerPage viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    private async Task PrintTraineeMembershipCardBack()
    {
        // A fresh report instance is created for each call, and no member data is passed to it.
        PdfResult result = await new TraineeMembershipCardBack().GenerateFromForm();
        if (result.Success)
        {
            PdfViewerPage viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }
}
