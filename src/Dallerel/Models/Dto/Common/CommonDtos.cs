using System.Collections.Generic;

namespace Dallerel.Models.Dto.Common
{
    /// <summary>
    /// Base of every paged list request. Page is 1-based; Sorting is e.g. "Code desc".
    /// </summary>
    public class PagedAndFilteredInputDto
    {
        public string Filter { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
        public string Sorting { get; set; }
    }

    public class PagedAndFilteredOutputDto<T>
    {
        public List<T> Result { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
    }

    public class GetByTitleDto
    {
        public string Title { get; set; }
    }
}
