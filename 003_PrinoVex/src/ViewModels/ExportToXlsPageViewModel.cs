using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using System.Collections.ObjectModel;

namespace PrinoVex.ViewModels;

internal partial class ExportToXlsPageViewModel : ObservableObject
{
    public ObservableCollection<SearchType> SearchItems { get; set; } = [new SearchType { Name = "Pasautorisatie", ID = 0 }];

    /// <summary>
    /// Meant as an index into SearchItems; nothing here keeps it within the collection's range.
    /// Nothing is chosen when the page opens (a choice starts the export).
    /// </summary>
    [ObservableProperty]
    private int searchSelectedIndex = -1;
}
