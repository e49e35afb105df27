/*
 * Holds bindable state for a viewer page: a document stream, its folder details, a back-navigation
 * flag and caption texts.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels;

internal partial class EoDViewerPageVieweModel : ObservableObject
{
    [ObservableProperty]
    private Stream pdfDocumentStream;

    [ObservableProperty]
    private string fileFolderLocation;

    [ObservableProperty]
    private string fileFolderPath;

    /// <summary>
    /// Back navigation starts disabled.
    /// </summary>
    [ObservableProperty]
    private bool canGoBack = false;

    [ObservableProperty]
    private string buttonBackText;

    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private string closeFormText;
}
