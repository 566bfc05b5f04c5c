/*
 * One paid-out line: who received it, a comment and a decimal price.
 */
namespace Dallerel.Models.Dto.Accounting.Financial.ProPaidOut
{
    public class PaidOutDetailDto
    {
        public string Recipient { get; set; }
        public string Comment { get; set; }
        public decimal Price { get; set; }
    }
}
