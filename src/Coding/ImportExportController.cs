/*
 * Exports and wipes the accounting coding. ExportCoding reads the flattened coding tree view and
 * returns it sorted as DTOs. DeleteCoding refuses to run while any journal voucher header exists,
 * and otherwise clears the ledger tables with raw SQL commands. Both log failures when the server
 * setting allows and then rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.Coding;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Coding
{
    [RoutePrefix("Api/Accounting/Coding")]
    public class ImportExportController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public ImportExportController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        //export کردن کل کدینگ جهت گزارش
        [SwaggerOperation(Tags = new[] { "Accounting / Coding" })]
        [Route("ExportCoding")]
        [DynamicFilter]
        [AccountingFilter]
        public List<ExportCodingDto> ExportCoding()
        {
            try
            {
                // Sorting by group, then general, then sub code keeps rows of one group and
                // general ledger together. For example, group 1 general 2 sub 5 comes before group
                // 1 general 3 sub 1. ToList runs the query here, inside the try.
                var viewTreeList = _dataContext.ViewAccountingCodingTree
                    .OrderBy(x => x.GroupCode)
                    .ThenBy(x => x.GeneralCode)
                    .ThenBy(x => x.SubCode).ToList();

                return _mapper.Map<List<ExportCodingDto>>(viewTreeList);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(ImportExportController)).LogException(nameof(ExportCoding), ex);
                throw;
            }
        }

        // حذف کل جداول مربوط به حسابداری
        [HttpDelete]
        [SwaggerOperation(Tags = new[] { "Accounting / Coding" })]
        [Route("DeleteCoding")]
        [DynamicFilter]
        [AccountingFilter]
        public bool DeleteCoding()
        {
            try
            {
                var voucherHeaders = _dataContext.JournalVoucherHeader.Select(x => x);
                // Any existing voucher header blocks the whole delete. The exception is thrown
                // before any table is touched, and its message says that earlier vouchers must be
                // deleted before the coding changes.
                if (voucherHeaders.Any())
                {
                    throw new Exception("پيش از تغيير كدينگ كليه اسناد قبلی می بايست حذف شود");
                }
                // Tables are cleared from the sub-ledger to detail-kind link table, through sub
                // and general ledgers, up to group ledgers. If these tables reference each other,
                // changing this order could make a delete fail.
                _dataContext.ExecuteCommand("Delete From Accounting.SubLedgerDetailLedgerKind");
                _dataContext.ExecuteCommand("Delete From Accounting.SubLedger");
                _dataContext.ExecuteCommand("Delete From Accounting.GeneralLedger");
                _dataContext.ExecuteCommand("Delete From Accounting.GroupLedger");
                return true;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(ImportExportController)).LogException(nameof(DeleteCoding), ex);
                throw;
            }
        }

    }
}
