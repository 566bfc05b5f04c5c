namespace Dallerel.Models.Dto.Accounting.GeneralLedger
{
    public class GeneralLedgerDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int GroupLedgerID { get; set; }
        /// <summary>Flattened from GeneralLedger.GroupLedger.Title.</summary>
        public string GroupLedgerTitle { get; set; }
    }

    /// <summary>
    /// A row of the GeneralLedgerFull view: the general ledger with its group's code and title.
    /// </summary>
    public class GeneralLedgerFullDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int GroupLedgerID { get; set; }
        public int GroupLedgerCode { get; set; }
        public string GroupLedgerTitle { get; set; }
    }
}
