using PrinoVex.ViewModels;

namespace PrinoVex.Views;

/// <summary>
/// The viewer as the canteen's end of day opens it: a text for the close button and a title, the
/// report folder loaded after, and a print notice when the page is closed.
/// </summary>
public partial class EoDViewerPage
{
    /// <summary>
    /// Raised with true when the page closes after the reports (printed or returned from).
    /// </summary>
    public event EventHandler<bool> OnDocumentPrinted;

    public EoDViewerPage(string closeFormText, string title)
    {
        InitializeComponent();
        this.pageViewModel = new EoDViewerPageVieweModel { CloseFormText = closeFormText, Title = title };
        BindingContext = pageViewModel;
        DocumentPrinted += (_, _) => OnDocumentPrinted?.Invoke(this, true);
    }

    public void LoadDocument(string fileFolderPath) => LoadPDF(fileFolderPath);
}
