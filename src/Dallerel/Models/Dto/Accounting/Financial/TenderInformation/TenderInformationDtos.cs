namespace Dallerel.Models.Dto.Accounting.Financial.TenderInformation
{
    /// <summary>
    /// One TenderTotals row of a batch with its tender and the tender's currency (both left joined).
    /// </summary>
    public class TenderInformationDto
    {
        public int TenderEntryId { get; set; }
        public int TenderId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int? AdditionalDetailType { get; set; }
        public int? CurrencyId { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencyDesc { get; set; }
        public double? ExchangeRate { get; set; }
        public decimal Open { get; set; }
        public decimal Close { get; set; }
        public decimal OpenForeign { get; set; }
        public decimal CloseForeign { get; set; }
    }

    /// <summary>
    /// Filled by ExecuteQuery from the columns AccountNumber, CustomerID, TenderCode, Amount, IsEmployee.
    /// </summary>
    public class OnAccountTenderInformationDto
    {
        public string AccountNumber { get; set; }
        public int CustomerID { get; set; }
        public string TenderCode { get; set; }
        public decimal Amount { get; set; }
        public bool IsEmployee { get; set; }
    }
}
