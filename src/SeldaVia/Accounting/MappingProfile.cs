/*
 * Registers with AutoMapper every conversion the accounting controllers perform between mapped
 * database rows and transfer objects. The constructor runs when the mapper configuration loads
 * this profile. Maps are one-way unless ReverseMap is added, so a Map call in a direction with no
 * registered map fails at run time with a missing-map error. Entity-to-DTO maps serve reads, the
 * DTO-to-entity and reversed maps serve creates and updates, and the two same-type maps copy one
 * row onto another.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Coding;
using Dallerel.Models.Dto.Accounting.DetailLedger;
using Dallerel.Models.Dto.Accounting.DetailLedgerKind;
using Dallerel.Models.Dto.Accounting.FiscalYear;
using Dallerel.Models.Dto.Accounting.GeneralLedger;
using Dallerel.Models.Dto.Accounting.GroupLedger;
using Dallerel.Models.Dto.Accounting.JournalVoucher;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Dto.Accounting.Mapping.JournalVoucher;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Category;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Department;
using Dallerel.Models.Dto.Accounting.SubLedger;
using Dallerel.Models.Dto.Accounting.SubLedgerDetailLedgerKind;

namespace SeldaVia.Accounting
{
    /// <summary>
    /// The entity/DTO maps the controllers use. Same-named members are paired; a DTO member such as
    /// GroupLedgerTitle is flattened from GroupLedger.Title. Maps from a DTO to an entity with a
    /// flattened member are written out instead of ReverseMap, so a new row never gets a new parent.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Coding
            CreateMap<MSPOSL2S.JournalVoucherStateKind, JournalVoucherStateKindDto>();
            CreateMap<MSPOSL2S.JournalVoucherKind, JournalVoucherKindDto>();
            CreateMap<MSPOSL2S.JournalVoucherSystemKind, JournalVoucherSystemKindDto>();
            // Members of the coding tree view with a same-named DTO member are copied; DTO members
            // without a match are left at their defaults.
            CreateMap<MSPOSL2S.ViewAccountingCodingTree, ExportCodingDto>();

            // Chart of accounts
            CreateMap<MSPOSL2S.GroupLedger, GroupLedgerDto>().ReverseMap();
            CreateMap<MSPOSL2S.GroupLedgerWithLookup, GroupLedgerWithLookupDto>();
            CreateMap<MSPOSL2S.GeneralLedger, GeneralLedgerDto>();
            CreateMap<MSPOSL2S.GeneralLedgerFull, GeneralLedgerFullDto>();
            CreateMap<MSPOSL2S.SubLedger, SubLedgerDto>();
            CreateMap<MSPOSL2S.SubLedgerFull, SubLedgerFullDto>();
            CreateMap<MSPOSL2S.SubLedgerDetailLedgerKind, SubLedgerDetailLedgerKindDto>().ReverseMap();
            CreateMap<MSPOSL2S.DetailLedgerKind, DetailLedgerKindDto>();
            // With Map(dto, entity) onto a tracked row, entity members the DTO lacks keep their
            // current values; mapped into a new entity they stay at their defaults, Id included.
            CreateMap<CreateOrUpdateDetailLedgerKindDto, MSPOSL2S.DetailLedgerKind>();
            CreateMap<MSPOSL2S.DetailLedger, DetailLedgerDto>();
            CreateMap<DetailLedgerDto, MSPOSL2S.DetailLedger>();

            // Fiscal year
            CreateMap<MSPOSL2S.FiscalYear, FiscalYearDto>();
            CreateMap<CreateOrUpdateFiscalYearDto, MSPOSL2S.FiscalYear>();

            // Journal vouchers
            CreateMap<MSPOSL2S.JournalVoucherHeader, JournalVoucherDto>();
            CreateMap<MSPOSL2S.JournalVoucherDetail, JournalVoucherDetailDto>();
            CreateMap<MSPOSL2S.ViewAccountingJournalVoucherHeaderList, ViewAccountingJournalVoucherHeaderDto>();
            CreateMap<MSPOSL2S.ViewAccountingJournalVoucherDetailList, ViewAccountingJournalVoucherDetailDto>();

            // Voucher engine: detail ledger links
            CreateMap<MSPOSL2S.VoucherEngineItem, VoucherEngineItemDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineBanks, VoucherEngineBanksDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineEmployee, VoucherEngineEmployeeDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineCategory, VoucherEngineCategoryDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineCustomer, VoucherEngineCustomerDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineDepartment, VoucherEngineDepartmentDto>().ReverseMap();
            CreateMap<MSPOSL2S.VoucherEngineSupplier, VoucherEngineSupplierDto>().ReverseMap();

            // Voucher engine: sub ledger links
            CreateMap<MSPOSL2S.VoucherEngineTenders, VoucherEngineSubTenderDto>();
            CreateMap<MSPOSL2S.VoucherEngineAvailCategory, VoucherEngineSubAvailCatDto>();
            CreateMap<MSPOSL2S.VoucherEngineCostCategory, VoucherEngineSubCostCatDto>();
            CreateMap<MSPOSL2S.VoucherEngineDiscountCategory, VoucherEngineSubDiscCatDto>();
            CreateMap<MSPOSL2S.VoucherEngineReturnCategory, VoucherEngineSubReturnCatDto>();
            CreateMap<MSPOSL2S.VoucherEngineSaleCategory, VoucherEngineSubSaleCatDto>();
            CreateMap<MSPOSL2S.VoucherEngineAvailDepartment, VoucherEngineSubAvailDepDto>();
            CreateMap<MSPOSL2S.VoucherEngineCostDepartment, VoucherEngineSubCostDepDto>();
            CreateMap<MSPOSL2S.VoucherEngineDiscountDepartment, VoucherEngineSubDiscDepDto>();
            CreateMap<MSPOSL2S.VoucherEngineReturnDepartment, VoucherEngineSubReturnDepDto>();
            CreateMap<MSPOSL2S.VoucherEngineSaleDepartment, VoucherEngineSubSaleDepDto>();

            // Voucher engine: sync registers. The entity-to-entity maps copy an incoming row onto
            // the tracked one on update (_mapper.Map(entity, entityDb)).
            CreateMap<MSPOSL2S.VoucherEnginePOSync, VoucherEnginePOSyncDto>().ReverseMap();
            // Copies every same-named member, Id included, so the incoming row must carry the
            // tracked row's Id: LINQ to SQL refuses to submit a change to a primary key member.
            CreateMap<MSPOSL2S.VoucherEnginePOSync, MSPOSL2S.VoucherEnginePOSync>();
            CreateMap<MSPOSL2S.VoucherEngineVoucherSync, VoucherEngineVoucherSyncDto>().ReverseMap();
            // Same rule for the batch register: VocherFixNumber and the other members copy across
            // by name, Id included.
            CreateMap<MSPOSL2S.VoucherEngineVoucherSync, MSPOSL2S.VoucherEngineVoucherSync>();
        }
    }
}
