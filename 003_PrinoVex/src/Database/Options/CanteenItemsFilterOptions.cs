using SQLite;
using System.Linq.Expressions;
using System.Reflection;
using PrinoVex.Database.Models;

namespace PrinoVex.Database.Options;

/// <summary>
/// Optional filter for canteen item queries; when it is off, the query is left as it is.
/// </summary>
public class CanteenItemsFilterOptions
{
    private bool _deleted_items_filter;

    /// <summary>
    /// The query is passed by ref because Where returns a new query rather than changing the one it
    /// is given.
    /// </summary>
    public void ApplyFilter(ref AsyncTableQuery<CanteenItems> query)
    {
        if (FilterDeletedItems == true)
        {
            var parm = Expression.Parameter(typeof(CanteenItems), "i");
            // Builds i => !i.IsDeleted from the DatabaseModelBase getter so that SQLite-net can turn it
            // into a WHERE clause.
            query = query.Where(Expression.Lambda<Func<CanteenItems, bool>>(Expression.Not(Expression.Property(parm, typeof(DatabaseModelBase).GetMethod("get_IsDeleted", []))), parm));
        }
    }

    public bool FilterDeletedItems { get { return _deleted_items_filter; } set { _deleted_items_filter = value; } }
}
