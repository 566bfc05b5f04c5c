/*
 * Exposes HTTP endpoints over the VoucherEngineVoucherSync table, which ties a sale batch (by
 * branch, fiscal year and BatchId) to a voucher. Actions read, delete and write rows through the
 * injected data context, and AutoMapper converts between entity and DTO in both directions. POST
 * bodies arrive as compressed UTF-8 JSON and are decompressed first. IgnoreBatchId writes a
 * placeholder row so that GetSyncBatchList stops returning that batch, and GetSyncBatchList widens
 * its check to all branches once any VoucherEngineBranchRegister row exists. Failures are logged
 * only when ShowClientRequestLogOnServer is set, then rethrown.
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
    [RoutePrefix("Api/Accounting/Mapping/JournalVoucher/SaleReturn")]
    public class VoucherEngineSaleReturnController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSaleReturnController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / SaleReturn" })]
        [Route("GetByVoucherId/{voucherId}")]
        [DynamicFilter]
        public VoucherEngineVoucherSyncDto GetByVoucherId(int voucherId)
        {
            try
            {
                // Looks up by voucher id only; if several rows match, whichever the query yields
                // first is mapped.
                var sync = _dataContext.VoucherEngineVoucherSync.Where(x => x.VoucherId == voucherId).FirstOrDefault();
                if (sync == null)
                {
                    LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogError("SaleSync not found for VoucherId:" + voucherId);
                    throw new NotFoundException($@"SaleSync not found for VoucherId:{voucherId}");
                }
                return _mapper.Map<VoucherEngineVoucherSyncDto>(sync);
            }
            catch (Exception ex)
            {
                // The setting gates only this catch-block log; the not-found log above is written
                // regardless.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogException("GetByVoucherId", ex);
                throw;
            }
        }

        [HttpDelete]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / SaleReturn" })]
        [Route("DeleteByVoucherId/{fiscalYear}/{voucherId}")]
        [DynamicFilter]
        public IHttpActionResult DeleteByVoucherId(short fiscalYear, int voucherId)
        {
            try
            {
                // Both voucher id and fiscal year must match, and only one row is deleted even if
                // more match.
                var sync = _dataContext.VoucherEngineVoucherSync.Where(x => x.VoucherId == voucherId && x.FiscalYear == fiscalYear).FirstOrDefault();
                if (sync == null)
                {
                    throw new NotFoundException($@"SaleSync not found for VoucherId:{voucherId} & FiscalYear:{fiscalYear}");
                }
                _dataContext.VoucherEngineVoucherSync.DeleteOnSubmit(sync);
                // The deletion is written here; with ContinueOnConflict, conflicts are reported
                // after all pending changes have been tried.
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogException("DeleteByVoucherId", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / SaleReturn" })]
        [Route("IgnoreBatchId/{branchId}/{fiscalYear}/{batchId}")]
        [DynamicFilter]
        public VoucherEngineVoucherSyncDto IgnoreBatchId(int branchId, short fiscalYear, int batchId)
        {
            try
            {
                // Existence is checked by branch, fiscal year and batch id; a match throws
                // AlreadyExistException instead of inserting.
                var sync = _dataContext.VoucherEngineVoucherSync.Where(x => x.BranchNumber == branchId && x.FiscalYear == fiscalYear && x.BatchId == batchId)
                                   .FirstOrDefault();

                if (sync != null)
                    throw new AlreadyExistException($@"سند فروش و برگشت از فروش به بچ{batchId} در سال مالی {fiscalYear} در شماره شعبه {branchId} پیش ازین ارسال شده است");


                // The placeholder row has -1 voucher fields and UserId 0, marking the batch as
                // handled with no real voucher; its BatchId and branch make GetSyncBatchList skip
                // the batch.
                var voucherEngineSaleSync = new VoucherEngineVoucherSync() { BatchId=batchId, VocherFixNumber = -1, VoucherId = -1, VoucherNumber = -1, InsertDt=DateTime.Now, BranchNumber= branchId, UserId = 0, FiscalYear = fiscalYear };
                _dataContext.VoucherEngineVoucherSync.InsertOnSubmit(voucherEngineSaleSync);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEngineVoucherSyncDto>(voucherEngineSaleSync);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogException("IgnoreBatchId", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / SaleReturn" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        public VoucherEngineVoucherSyncDto CreateOrUpdate([FromBody] byte[] body)
        {
            try
            {
                var request = Encoding.UTF8.GetString(CompressionManager.Decompress(body));
                var model = JsonConvert.DeserializeObject<VoucherEngineVoucherSyncDto>(request);
                var entity = _mapper.Map<VoucherEngineVoucherSync>(model);
                // A positive Id updates the stored row; otherwise the mapped entity is inserted as
                // a new row.
                if (entity.Id > 0)
                {
                    var entities = _dataContext.VoucherEngineVoucherSync.Where(x => x.Id == entity.Id);
                    if (entities.Any())
                    {
                        var entityDb = entities.Single();
                        // Mapping onto the row loaded by this context is what marks it as changed
                        // for SubmitChanges.
                        _mapper.Map(entity, entityDb);
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    }
                    else
                    {
                        // No separate error log is written here; only the catch block logs, and
                        // only under the setting.
                        throw new NotFoundException($@"SaleSync not found for Id:{entity.Id}");
                    }
                }
                else
                {
                    _dataContext.VoucherEngineVoucherSync.InsertOnSubmit(entity);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                // In the update branch this returns the request entity mapped back, not the
                // database row.
                return _mapper.Map<VoucherEngineVoucherSyncDto>(entity);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / JournalVoucher / SaleReturn" })]
        [Route("GetSyncBatchList/{branchId}")]
        [DynamicFilter]
        public List<int> GetSyncBatchList(int branchId, [FromBody] byte[] body)
        {
            try
            {
                var request = Encoding.UTF8.GetString(CompressionManager.Decompress(body));
                var ids = JsonConvert.DeserializeObject<List<int>>(request);
                // While VoucherEngineBranchRegister is empty, synced batches are counted per
                // branch; once it has any row, a batch synced under any branch is excluded and
                // branchId is ignored.
                if (!_dataContext.VoucherEngineBranchRegister.Any())
                {
                    var syncList = _dataContext.VoucherEngineVoucherSync.Where(x => x.BranchNumber == branchId).Select(x => x.BatchId).ToList();
                    // Example: request [10, 11, 12] with this branch's rows holding BatchId [11]
                    // yields [10, 12].
                    return ids.Where(row => !syncList.Contains(row)).ToList();
                }
                else
                {
                    // Example: for request [10, 11, 12] with batch 12 synced only under another
                    // branch, this path yields [10, 11], while the per-branch path would yield
                    // [10, 11, 12].
                    var syncList = _dataContext.VoucherEngineVoucherSync.Select(x => x.BatchId).ToList();
                    return ids.Where(row => !syncList.Contains(row)).ToList();
                }
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSaleReturnController").LogException("GetSyncBatchList", ex);
                throw;
            }
        }
    }
}
