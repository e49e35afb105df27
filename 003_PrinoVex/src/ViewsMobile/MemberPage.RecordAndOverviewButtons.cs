
#if WINDOWS
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
#endif

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    private async void btnNext_Clicked(object sender, EventArgs e)
    {
        await CheckForSave();
        await _PageViewModel.NextRecord();
    }

    private async void btnPrevious_Clicked(object sender, EventArgs e)
    {
        await CheckForSave();
        await _PageViewModel.PreviousRecord();
    }

    private async void btnLast_Clicked(object sender, EventArgs e)
    {
        await _PageViewModel.GoToLastRecord();
    }

    private async void btnFirst_Clicked(object sender, EventArgs e)
    {
        await _PageViewModel.GoToFirstRecord();

    }

    private async void btnOverzichtPdf_Clicked(object sender, EventArgs e)
    {
        var PdfReport = new PdfReports.MemberFinancialOverview();
        var result = await PdfReport.GenerateFromForm();
        if (result.Success)
        {
            var pdfViewer = new Views.PdfViewerPage("PDF viewer", "< Terug");
            pdfViewer.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(pdfViewer);
        }
    }


    private async void btnOverzichtXlsx_Clicked(object sender, EventArgs e)
    {
        await PrinoVex.XlsReports.OverviewMembersFinancial.Generate();
    }
   
}
