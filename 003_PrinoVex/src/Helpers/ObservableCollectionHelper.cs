using System.Collections.ObjectModel;

namespace PrinoVex.Helpers;

/// <summary>
/// Fills an observable collection that the screens bind to (the weapons list, a member's user tags).
/// </summary>
public static class ObservableCollectionHelper
{
    public static void AddRange<T>(ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (T item in items)
            collection.Add(item);
    }
}
