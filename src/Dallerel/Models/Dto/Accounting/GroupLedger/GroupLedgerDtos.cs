namespace Dallerel.Models.Dto.Accounting.GroupLedger
{
    public class GroupLedgerDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int Kind { get; set; }
    }

    /// <summary>
    /// A row of the GroupLedgerWithLookup view: the group with the title of its kind.
    /// </summary>
    public class GroupLedgerWithLookupDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int Kind { get; set; }
        public string KindTitle { get; set; }
    }
}
