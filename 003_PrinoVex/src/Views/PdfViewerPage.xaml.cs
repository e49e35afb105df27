using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Maui.Devices;

namespace PrinoVex.Views;

public partial class PdfViewerPage : Microsoft.Maui.Controls.ContentPage
{
    public delegate void DocumentPrintedHandler(PdfViewerPage source, EventArgs args);
    private DocumentPrintedHandler? documentPrinted;

    private readonly PdfViewerPageViewModel? pageViewModel;

    public PdfViewerPage()
    {
        InitializeComponent();
        pageViewModel = viewModel;
    }

    /// <summary>
    /// Opens the viewer with a page title and the text of its back button.
    /// </summary>
    public PdfViewerPage(string title, string backButtonText) : this()
    {
        Title = title;
        viewModel.ButtonBackText = backButtonText;
        viewModel.CanGoBack = true;
    }

    private async void PrintDocumentAsync()
    {
        string? filePath = pageViewModel.FileFolderPath;

        if (!string.IsNullOrWhiteSpace(filePath))
        {
            // Read-only and shared: the loaded document still holds the file open.
            using FileStream? fileStream = File.Exists(filePath) ? File.OpenRead(filePath) : null;

            PrintHelper helper = new();

            if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
                await helper.Print(fileStream, filePath, null);
#if WINDOWS
            else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
                await helper.Print(fileStream, filePath, Window.Handler.PlatformView as Microsoft.UI.Xaml.Window);
#endif
            else
                PrintPDF();

            fileStream?.Flush();
            fileStream?.Close();
            fileStream?.Dispose();

            await ClosePdfWindow();
        }
    }

    private async Task ClosePdfWindow()
    {
        ClosePDF();
        await Navigation.PopAsync();
        ButtonBack.IsVisible = true;

        // Fire the DocumentPrinted event
        DocumentPrintedHandler? handler = documentPrinted;
        if (handler is not null)
            handler(this, EventArgs.Empty);
    }

    private async void CloseWindow() => await ClosePdfWindow();

    private void PrintPDF()
    {
        PdfViewer.PrintDocument();
    }

    public void LoadDocument(string filePath)
    {
        pageViewModel.PdfDocumentStream = File.OpenRead(filePath);
        pageViewModel.FileFolderLocation = $"Bestand kan worden geopend van locatie: {filePath}";
        pageViewModel.FileFolderPath = filePath;
    }

    private void ClosePDF()
    {
        // Clear the Document from the PdfViewer Control and close its file to release the document resource
        PdfViewer.UnloadDocument();
        pageViewModel.PdfDocumentStream?.Dispose();
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e) => await ClosePdfWindow();

    private void PdfViewer_SaveClicked(object sender, Syncfusion.Maui.PdfViewer.SaveClickedEventArgs e) => PrintDocumentAsync();

    public event DocumentPrintedHandler DocumentPrinted
    {
        add => documentPrinted = (DocumentPrintedHandler?)Delegate.Combine(documentPrinted, value);
        remove => documentPrinted = (DocumentPrintedHandler?)Delegate.Remove(documentPrinted, value);
    }
}
