/*
 * Builds a page that prints two checklists for one member record, a new-member checklist and a
 * new-guest checklist. Each print button passes the member's name, Base64 photo and member number
 * from the page's view model to a PDF generator. A successful result's file path is loaded into a
 * new viewer page, which is then pushed onto the navigation stack. The back button pops this page
 * off that stack.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.ViewModels;
using System;

namespace PrinoVex.Views
{
    // All the code in this file is included in all platforms.
    public partial class CheckListsPage : ContentPage
    {

        private readonly CheckListsPageViewModel pageViewModel;

        public CheckListsPage(MemberData memberData)
        {
            // The view model and its MemberData are set before InitializeComponent, so XAML
            // bindings resolve against them when the page loads.
            pageViewModel = new CheckListsPageViewModel { MemberData = memberData };
            BindingContext = pageViewModel;
            InitializeComponent();
        }
        private async void OnButtonBackClicked(object? sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void OnButtonPrintGuestChecklistClicked(object? sender, EventArgs e)
        {
            await PrintNewGuestCheclist();
        }
        private async void OnButtonPrintMemberChecklistClicked(object? sender, EventArgs e)
        {
            await PrintMemberChecklist();
        }
        private async Task PrintMemberChecklist()
        {
            var generator = new NewMemberChecklist();

            // Generate PDF asynchronously
            PdfResult result = await generator.GenerateFromForm(new NewMemberChecklistDataModel()
            {                
                Surname = this.pageViewModel.MemberData.Naam,
                Member_foto = this.pageViewModel.MemberData.Base64Image,
                MemberID = this.pageViewModel.MemberData.Lid_nr

            });
            // When generation fails, the method returns without navigating or showing any message.
            if (result.Success)
            {
                PdfViewerPage pdfViewerPage = new PdfViewerPage("Checklist nieuwe leden", "< Terug");

                // The file path from the result is loaded into the viewer before the viewer is
                // pushed, so it opens with the document already set.
                pdfViewerPage.LoadDocument(result.FileFolderPath);

                await Navigation.PushAsync(pdfViewerPage);
            }
        }
        private async Task PrintNewGuestCheclist()
        {
            // The guest generator gets a typed logger from the application-wide factory, while the
            // member generator is built with no arguments.
            var generator = new NewGuestMemberChecklist(App.Logger.CreateLogger<NewGuestMemberChecklist>());

            // Generate PDF asynchronously
            PdfResult result = await generator.GenerateFromForm(new NewGuestMemberChecklistDataModel()
            {
                Surname = this.pageViewModel.MemberData.Naam,
                Member_foto = this.pageViewModel.MemberData.Base64Image,
                MemberID = this.pageViewModel.MemberData.Lid_nr

            });
            if (result.Success)
            {
                PdfViewerPage pdfViewerPage = new PdfViewerPage("Checklist nieuwe gastleden", "< Terug");

                pdfViewerPage.LoadDocument(result.FileFolderPath);

                await Navigation.PushAsync(pdfViewerPage);
            }
        } 
    }
}
