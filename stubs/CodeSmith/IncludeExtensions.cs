// Stand-in for CodeSmith.Data.Linq's Include (eager loading of an association). The query is returned
// as it is: LINQ to SQL loads the association on first access while the data context is open, which
// gives the same data.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace CodeSmith.Data.Linq
{
    public static class IncludeExtensions
    {
        public static IQueryable<T> Include<T, TProperty>(this IQueryable<T> source, Expression<Func<T, TProperty>> path)
        {
            return source;
        }
    }
}
