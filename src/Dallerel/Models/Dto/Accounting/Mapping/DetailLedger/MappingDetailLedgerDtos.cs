/*
 * Seven link shapes of the same form. Each has its own Id, the id of one source record (an item,
 * bank tender, employee, category, customer, department or supplier), and the DetailLedgerId that
 * record is mapped to.
 */
namespace Dallerel.Models.Dto.Accounting.Mapping.DetailLedger
{
    public class VoucherEngineItemDto
    {
        public int Id { get; set; }
        /// <summary>
        /// ItemId and DetailLedgerId are plain ints, so an unset value arrives as zero rather than
        /// null.
        /// </summary>
        public int ItemId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineBanksDto
    {
        public int Id { get; set; }
        public int BankTenderId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineEmployeeDto
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineCategoryDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineCustomerDto
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineDepartmentDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int DetailLedgerId { get; set; }
    }

    public class VoucherEngineSupplierDto
    {
        public int Id { get; set; }
        public int SupplierId { get; set; }
        public int DetailLedgerId { get; set; }
    }
}
