/*
 * Exposes HTTP endpoints over the VoucherEnginePOSync table, which links a purchase order (by
 * branch, fiscal year and POId) to a voucher. Reads, deletes and writes go through the injected
 * data context, and AutoMapper converts between entity and DTO in both directions. POST endpoints
 * take a compressed UTF-8 JSON body that is decompressed before it is deserialized. A row carrying
 * a POId, whether written by CreateOrUpdate or as a placeholder by IgnorePOId, makes GetSyncPOList
 * leave that POId out of its result. Each action logs failures only when
 * ShowClientRequestLogOnServer is set, then rethrows.
 */
using AutoMapper;
using Dallerel.Helper.HelperClasses;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.Mapping.JournalVoucher;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Newtonsoft.Json;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Web.Http;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.JournalVoucher
{
    [RoutePrefix("Api/Accounting/Mapping/JournalVoucher/PurchaseOrder")]
    public class VoucherEnginePoController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEnginePoController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / PurchaseOrder" })]
        [Route("GetByVoucherId/{voucherId}")]
        [DynamicFilter]
        public VoucherEnginePOSyncDto GetByVoucherId(int voucherId)
        {
            try
            {
                // Matches on voucher id alone, with no fiscal year or branch filter, so if several
                // rows share the id, whichever the query yields first is returned.
                var sync = _dataContext.VoucherEnginePOSync.Where(x => x.VoucherId == voucherId).FirstOrDefault();
                if (sync == null)
                {
                    // This not-found case is logged regardless of the setting, before the catch
                    // block may log it again.
                    LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogError("PoSync not found for VoucherId:" + voucherId);
                    throw new NotFoundException($@"PoSync not found for VoucherId:{voucherId}");
                }
                return _mapper.Map<VoucherEnginePOSyncDto>(sync);
            }
            catch (Exception ex)
            {
                // The bare throw rethrows with the original stack trace, so NotFoundException and
                // data errors reach the caller unchanged.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogException("GetByVoucherId", ex);
                throw;
            }
        }
        
        [HttpDelete]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / PurchaseOrder" })]
        [Route("DeleteByVoucherId/{fiscalYear}/{voucherId}")]
        [DynamicFilter]
        public IHttpActionResult DeleteByVoucherId(short fiscalYear, int voucherId)
        {
            try
            {
                // Unlike GetByVoucherId, the row must match both voucher id and fiscal year, and
                // only the first match is removed.
                var sync = _dataContext.VoucherEnginePOSync.Where(x => x.VoucherId == voucherId && x.FiscalYear == fiscalYear).FirstOrDefault();
                if (sync == null)
                {
                    throw new NotFoundException($@"PoSync not found for VoucherId:{voucherId} & FiscalYear:{fiscalYear}");
                }
                _dataContext.VoucherEnginePOSync.DeleteOnSubmit(sync);
                // ContinueOnConflict makes LINQ to SQL try every pending change and report any
                // conflicts together afterwards.
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogException("DeleteByVoucherId", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / PurchaseOrder" })]
        [Route("IgnorePOId/{branchId}/{fiscalYear}/{poFixNo}/{poId}")]
        [DynamicFilter]
        public VoucherEnginePOSyncDto IgnorePOId(int branchId, short fiscalYear, int poFixNo, int poId)
        {
            try
            {
                // The duplicate check uses branch, fiscal year and POId; poFixNo is not part of
                // it, so the same POId with a different fix number still counts as existing.
                var sync = _dataContext.VoucherEnginePOSync.Where(x => x.BranchNumber == branchId && x.FiscalYear == fiscalYear && x.POId == poId)
                                   .FirstOrDefault();

                if (sync != null)
                    throw new AlreadyExistException($@"سند خرید/برگشت از خرید به شناسه {poId} و شماره ثابت {poFixNo} در سال مالی {fiscalYear} در شماره شعبه {branchId} پیش ازین ارسال شده است");
                
                // Voucher fields are set to -1 and UserId to 0, so the row marks the purchase
                // order as handled without tying it to a voucher; GetSyncPOList then excludes this
                // POId for the branch.
                var voucherEnginePoSync = new VoucherEnginePOSync() { VoucherFixNumber=-1, VoucherId=-1, VoucherNumber=-1, InsertDt=DateTime.Now, BranchNumber= branchId, UserId = 0, POFixNo = poFixNo, POId = poId, FiscalYear = fiscalYear };
                _dataContext.VoucherEnginePOSync.InsertOnSubmit(voucherEnginePoSync);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEnginePOSyncDto>(voucherEnginePoSync);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogException("IgnorePOId", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / PurchaseOrder" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        public VoucherEnginePOSyncDto CreateOrUpdate([FromBody] byte[] body)
        {
            try
            {
                // The body is compressed bytes of UTF-8 JSON and must be decompressed before it
                // can be deserialized.
                var request = Encoding.UTF8.GetString(CompressionManager.Decompress(body));
                var model = JsonConvert.DeserializeObject<VoucherEnginePOSyncDto>(request);
                var entity = _mapper.Map<VoucherEnginePOSync>(model);
                // An Id above zero means update an existing row; zero or negative means insert a
                // new one.
                if (entity.Id > 0)
                {
                    var entities = _dataContext.VoucherEnginePOSync.Where(x => x.Id == entity.Id);
                    if (entities.Any())
                    {
                        var entityDb = entities.Single();
                        // Copying onto the tracked row loaded from the context is what lets
                        // SubmitChanges write the update; the mapped request entity is never
                        // attached in this branch.
                        _mapper.Map(entity, entityDb);
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    }
                    else
                    {
                        LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogError("PoSync not found for Id:" + entity.Id);
                        throw new NotFoundException($@"PoSync not found for Id:{entity.Id}");
                    }
                }
                else
                {
                    _dataContext.VoucherEnginePOSync.InsertOnSubmit(entity);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                // In the update branch this returns the mapped request entity, not the row read
                // from the database.
                return _mapper.Map<VoucherEnginePOSyncDto>(entity);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / PurchaseOrder" })]
        [Route("GetSyncPOList/{branchId}")]
        [DynamicFilter]
        public List<int> GetSyncPOList(int branchId, [FromBody] byte[] body)
        {
            try
            {
                var request = Encoding.UTF8.GetString(CompressionManager.Decompress(body));
                var ids = JsonConvert.DeserializeObject<List<int>>(request);
                // Loads every POId synced for the branch, across all fiscal years, into memory and
                // filters the request in process.
                var syncList = _dataContext.VoucherEnginePOSync.Where(x => x.BranchNumber == branchId).Select(x => x.POId).ToList();
                // Keeps request ids that have no sync row, in request order and with duplicates:
                // request [5, 7, 9, 5] with synced [7] yields [5, 9, 5].
                return ids.Where(row => !syncList.Contains(row)).ToList();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEnginePoController").LogException("GetSyncPOList", ex);
                throw;
            }
        }
    }
}
