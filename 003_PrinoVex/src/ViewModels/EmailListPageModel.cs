using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using System.Collections.ObjectModel;

namespace PrinoVex.ViewModels;

internal partial class EmailListPageModel : ObservableObject
{
    /// <summary>
    /// The groups the page builds a list for; the IDs are the ones the page's selection handler
    /// switches on.
    /// </summary>
    public ObservableCollection<SearchType> SearchItems { get; set; } =
    [
        new SearchType { ID = 1, Name = "Leden" },
        new SearchType { ID = 2, Name = "Wapenbeheerders" },
        new SearchType { ID = 3, Name = "Aspirant leden" },
        new SearchType { ID = 4, Name = "Kantinebeheerders" },
        new SearchType { ID = 5, Name = "Gastleden" },
        new SearchType { ID = 6, Name = "Inschrijvingen" },
        new SearchType { ID = 7, Name = "Alle leden" },
    ];

    /// <summary>
    /// Meant as an index into SearchItems; nothing here keeps it within the collection's range.
    /// </summary>
    [ObservableProperty]
    private int searchSelectedIndex;
}
