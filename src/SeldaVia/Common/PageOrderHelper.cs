/*
 * Sorts any IQueryable by a member named at run time and then cuts out one page. The OrderBy or
 * OrderByDescending call is built as an expression tree, so the sorting stays inside the
 * provider's query.
 */
using System.Linq;
using System.Linq.Expressions;
using Dallerel.Models.Dto.Common;

namespace SeldaVia.Common
{
    public static class PageOrderHelper
    {
        /// <summary>
        /// Orders by input.Sorting ("Member" or "Member desc"; Id when empty), then takes page
        /// input.Page (1-based) of input.PageSize rows.
        /// </summary>
        public static IQueryable<T> ApplyPaginationAndSorting<T>(this IQueryable<T> query, PagedAndFilteredInputDto input)
        {
            var sorting = string.IsNullOrWhiteSpace(input.Sorting) ? "Id" : input.Sorting.Trim();
            var parts = sorting.Split(' ');
            var parameter = Expression.Parameter(typeof(T), "x");
            // An unknown member name throws ArgumentException here, e.g. a Sorting of "Nmae desc".
            var member = Expression.PropertyOrField(parameter, parts[0]);
            // Only a second word equal to desc, in any case, sorts descending. "Name  desc" with
            // two spaces splits into Name, an empty word and desc, so it sorts ascending.
            var method = parts.Length > 1 && parts[1].ToLower() == "desc" ? "OrderByDescending" : "OrderBy";
            var ordered = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                new[] { typeof(T), member.Type }, query.Expression,
                Expression.Quote(Expression.Lambda(member, parameter))));
            var page = input.Page < 1 ? 1 : input.Page;
            // Page 3 with PageSize 20 skips 40 rows and takes 20; a PageSize of 0 gives an empty
            // page.
            return ordered.Skip((page - 1) * input.PageSize).Take(input.PageSize);
        }
    }
}
