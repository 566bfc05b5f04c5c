/*
 * Shapes for fiscal years: reading and saving shapes whose Year and dates are nullable although
 * the FiscalYear entity's columns are not, a single optional year used to ask for its start and
 * end, and a paged list input that adds nothing to PagedAndFilteredInputDto.
 */
using System;
using Dallerel.Models.Dto.Common;

namespace Dallerel.Models.Dto.Accounting.FiscalYear
{
    public class FiscalYearDto
    {
        public int Id { get; set; }
        public short? Year { get; set; }
        public DateTime? StartYear { get; set; }
        public DateTime? EndYear { get; set; }
    }

    public class CreateOrUpdateFiscalYearDto
    {
        public int Id { get; set; }
        public short? Year { get; set; }
        public DateTime? StartYear { get; set; }
        public DateTime? EndYear { get; set; }
    }

    public class GetStartEndFiscalYearInputDto
    {
        public short? FiscalYear { get; set; }
    }

    public class GetListOfAllFiscalYearInputDto : PagedAndFilteredInputDto
    {
    }
}
