namespace Dallerel.Models.Dto.Accounting.Coding
{
    public class JournalVoucherStateKindDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    public class JournalVoucherKindDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    public class JournalVoucherSystemKindDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// One row of the chart of accounts tree (ViewAccountingCodingTree): a sub ledger with its parents.
    /// </summary>
    public class ExportCodingDto
    {
        public int GroupCode { get; set; }
        public string GroupTitle { get; set; }
        public int? GeneralCode { get; set; }
        public string GeneralTitle { get; set; }
        public int? SubCode { get; set; }
        public string SubTitle { get; set; }
    }
}
