using System.Threading.Tasks;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EoDViewerPage : ContentPage, IDisposable
{
    private readonly ILogger<EoDViewerPage> _Log;

    public delegate void DocumentPrintedHandler(EoDViewerPage source, EventArgs args);
    public event DocumentPrintedHandler DocumentPrinted;

    readonly EoDViewerPageVieweModel pageViewModel;

    #region Methods

    public EoDViewerPage(string FileFolderOnScreen)
    {
        InitializeComponent();
        Title = "Controle Eind-Dag-Rapportage";
        this.pageViewModel = new EoDViewerPageVieweModel();
        // This replaces the view model declared in XAML, so bindings and code share the same
        // instance.
        BindingContext = pageViewModel;
        LoadPDF(FileFolderOnScreen);
    }

    void LoadPDF(string fileFolderPath) 
    {
        if (string.IsNullOrEmpty(fileFolderPath))
        {
            pageViewModel.FileFolderLocation = "Kon geen bestands locatie geven!";
            pageViewModel.FileFolderPath = string.Empty;
        }

        // Subscribe before the stream is bound so the automatic print below runs once the viewer
        // finishes loading this document.
        PdfViewer.DocumentLoaded += PdfViewer_DocumentLoaded;
        if (File.Exists(fileFolderPath) == true)
        {
            // The stream stays open while the viewer shows it and is released through
            // UnloadDocument in ClosePDF.
            pageViewModel.PdfDocumentStream = File.OpenRead(fileFolderPath);
            pageViewModel.FileFolderLocation = "Bestand kan worden geopend van locatie: " + fileFolderPath;
            pageViewModel.FileFolderPath = fileFolderPath;
        }
        else 
        {
            pageViewModel.FileFolderLocation = "Bestandslocatie bestaat niet";
            pageViewModel.FileFolderPath = string.Empty;
        }
    }

    /// <summary>
    /// Prints every time a document finishes loading, without waiting for a button press.
    /// </summary>
    private void PdfViewer_DocumentLoaded(object? sender, EventArgs e)
    {
        // Document is fully rendered, safe to print
        PdfViewer.PrintDocument();
    }

    void ClosePDF()
    {
        PdfViewer.UnloadDocument();
    }

    public void Dispose()
    {
        PdfViewer.DocumentLoaded -= PdfViewer_DocumentLoaded;
        ClosePDF();
    }
    #endregion

    #region Events

    /// <summary>
    /// Listeners are notified only after the page has been popped, and the return button raises the
    /// same event.
    /// </summary>
    public async Task ClosePdfWindow()
    {
        ClosePDF();
        await Navigation.PopAsync();

        if (DocumentPrinted != null)
            DocumentPrinted(this, EventArgs.Empty);
    }
    #endregion

    async void buttonPrintPDF_Clicked(object? sender, EventArgs e)
    {
        string fileFolderPath = pageViewModel.FileFolderPath;
        // An empty path means no file was found, so the page stays open and nothing is printed.
        if (string.IsNullOrWhiteSpace(fileFolderPath))
            return;

        using var stream = File.Exists(fileFolderPath) ? File.Open(fileFolderPath, FileMode.Open) : null;
        var printHelper = new PrintHelper();

        // WinUI printing needs the native window as owner; other platforms skip printing but still
        // close the page.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            await printHelper.Print(stream, fileFolderPath, null);
        }
#if WINDOWS
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await printHelper.Print(stream, fileFolderPath, Window.Handler.PlatformView as Microsoft.UI.Xaml.Window);
        }
#endif

        stream.Flush();
        stream.Close();
        stream.Dispose();
        await ClosePdfWindow();
    }


    async void buttonReturn_Clicked(object? sendeer, EventArgs e)
    {
        await ClosePdfWindow();
    }


}
