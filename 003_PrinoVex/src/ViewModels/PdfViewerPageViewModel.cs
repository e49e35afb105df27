/*
 * Holds bindable PDF viewer page state; the toolkit generates a change-notifying property from
 * each underscore-prefixed field, such as PdfDocumentStream from _PdfDocumentStream.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;

namespace PrinoVex.ViewModels
{
    internal partial class PdfViewerPageViewModel : ObservableObject
    {
        [ObservableProperty]
        private Stream _PdfDocumentStream;
        [ObservableProperty]
        private string _ButtonBackText;
        [ObservableProperty]
        private string _FileFolderLocation;
        [ObservableProperty]
        private string _FileFolderPath;
        [ObservableProperty]
        private bool _CanGoBack;
    }
}
