using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using System.Collections.ObjectModel;

namespace PrinoVex.ViewModels;

internal partial class ExportToXlsPageViewModel : ObservableObject
{
    public ObservableCollection<SearchType> SearchItems { get; set; }

    /// <summary>
    /// Meant as an index into SearchItems; nothing here keeps it within the collection's range.
    /// </summary>
    [ObservableProperty]
    private int searchSelectedIndex;
}
