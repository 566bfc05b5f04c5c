using System.Web.Http.Filters;

namespace SeldaVia.Common.EltarelAttributes
{
    /// <summary>
    /// Marks the actions the product's dynamic filtering applies to; nothing in this code says what it
    /// filters, so it adds no behaviour here.
    /// </summary>
    public class DynamicFilterAttribute : ActionFilterAttribute
    {
    }

    /// <summary>
    /// Marks the accounting actions; it adds no behaviour here, for the same reason.
    /// </summary>
    public class AccountingFilterAttribute : ActionFilterAttribute
    {
    }
}
