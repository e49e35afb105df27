using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Controls.Models;

public partial class UserTagModel : ObservableObject
{
    /// <summary>
    /// The collection is created here, so binding to Tags never sees null until a caller replaces
    /// it through the setter.
    /// </summary>
    public ObservableCollection<TagModel> Tags { get; set; }
        = new ObservableCollection<TagModel>();

    [ObservableProperty]
    private int _orderByNumberIndex;

    [ObservableProperty]
    private int _orderByAlphabetIndex;

    /// <summary>
    /// The width and the number of columns the tag list takes (UserTagsControl).
    /// </summary>
    [ObservableProperty]
    private int _maxWidth;

    [ObservableProperty]
    private int _span;
}
