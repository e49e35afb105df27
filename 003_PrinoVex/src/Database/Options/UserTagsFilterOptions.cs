/*
 * Narrows a SQLite-net query over UserTags to rows not marked deleted. It does this only when
 * FilterDeletedItems is true; otherwise the caller's query is left unchanged.
 */
using SQLite;
using System.Linq.Expressions;
using System.Reflection;
using PrinoVex.Database.Models;

namespace PrinoVex.Database.Options;

public class UserTagsFilterOptions
{
    private bool _deleted_items_filter;

    public void ApplyFilter(ref AsyncTableQuery<UserTags> query)
    {
        if (FilterDeletedItems == true)
        {
            var parm = Expression.Parameter(typeof(UserTags), "i");
            // The lambda is an expression tree, not a delegate, so SQLite-net can turn it into
            // SQL.
            query = query.Where(Expression.Lambda<Func<UserTags, bool>>(Expression.Not(Expression.Property(parm, typeof(DatabaseModelBase).GetMethod("get_IsDeleted", []))), parm));
        }
    }

    public bool FilterDeletedItems { get { return _deleted_items_filter; } set { _deleted_items_filter = value; } }
}
