/*
 * Two sync records, each tying a source to a voucher's id, number and fix number. The source is
 * either a PO, given by POId and POFixNo, or a batch, given by BatchId, and each record also holds
 * the branch, a short fiscal year, the user and the insert time.
 */
using System;

namespace Dallerel.Models.Dto.Accounting.Mapping.JournalVoucher
{
    public class VoucherEnginePOSyncDto
    {
        public int Id { get; set; }
        public int BranchNumber { get; set; }
        public short FiscalYear { get; set; }
        public int POId { get; set; }
        public int POFixNo { get; set; }
        public int VoucherId { get; set; }
        public int VoucherNumber { get; set; }
        public int VoucherFixNumber { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// InsertDt is a non-nullable DateTime, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime InsertDt { get; set; }
    }

    /// <summary>
    /// VocherFixNumber is spelled as the entity's member (VoucherEngineVoucherSync) so AutoMapper pairs them.
    /// </summary>
    public class VoucherEngineVoucherSyncDto
    {
        public int Id { get; set; }
        public int BranchNumber { get; set; }
        public short FiscalYear { get; set; }
        public int BatchId { get; set; }
        public int VoucherId { get; set; }
        public int VoucherNumber { get; set; }
        public int VocherFixNumber { get; set; }
        public int UserId { get; set; }
        public DateTime InsertDt { get; set; }
    }
}
