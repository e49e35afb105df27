using SQLite;
using System.Linq.Expressions;
using System.Reflection;
using PrinoVex.Database.Models;

namespace PrinoVex.Database.Options;

/// <summary>
/// Optional filter for user tag type queries; when it is off, the query is returned unchanged.
/// </summary>
public class UserTagTypesFilterOptions
{
    private bool _deleted_items_filter;

    /// <summary>
    /// Passed by ref because Where gives back a new query and leaves the old one as it was.
    /// </summary>
    public void ApplyFilter(ref AsyncTableQuery<UserTagTypes> query)
    {
        if (FilterDeletedItems == true)
        {
            var parm = Expression.Parameter(typeof(UserTagTypes), "i");
            // Builds i => !i.IsDeleted from the DatabaseModelBase getter so that SQLite-net can
            // translate it into a WHERE clause.
            query = query.Where(Expression.Lambda<Func<UserTagTypes, bool>>(Expression.Not(Expression.Property(parm, typeof(DatabaseModelBase).GetMethod("get_IsDeleted", []))), parm));
        }
    }

    public bool FilterDeletedItems { get { return _deleted_items_filter; } set { _deleted_items_filter = value; } }
}
