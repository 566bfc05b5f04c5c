/*
 * Web API controller that reads and replaces the ledger-kind rows linked to one sub-ledger, using
 * an injected LINQ to SQL data context and an AutoMapper mapper. The GET action returns the rows
 * filtered by sub-ledger id as DTOs. The POST action deletes every row for that id and inserts the
 * posted list inside one transaction, so the stored set is replaced as a whole. Both actions log
 * exceptions only when a setting flag is on, then rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.SubLedgerDetailLedgerKind;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.SubLedgerDetailLedgerKind
{
    [ApiExplorerSettings(IgnoreApi = false)]
    [RoutePrefix("Api/Accounting/SubLedgerDetailLedgerKind")]
    public class SubLedgerDetailLedgerKindController : ApiController
    {
        
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;
        

        


        public SubLedgerDetailLedgerKindController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            
            _dataContext = dataContext;
            _mapper = mapper;
        }

        
        

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedgerDetailLedgerKind" })]
        [Route("GetBySubLedgerId/{subLedgerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerDetailLedgerKindDto> GetBySubLedgerId(int subLedgerId)
        {
            try
            {
                // The query is deferred and runs when the mapper enumerates it. An id with no rows
                // yields an empty list.
                var q = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.SubLedgerID == subLedgerId );
                return _mapper.Map<List<SubLedgerDetailLedgerKindDto>>(q);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("SubLedgerDetailLedgerKindController").LogException("GetBySubLedgerId", ex);
                // A bare throw rethrows the exception with its stack trace intact, so the caller
                // still sees the failure after logging.
                throw;
            }
        }

        
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedgerDetailLedgerKind" })]
        [Route("UpdateList/{subLedgerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public bool UpdateList(int subLedgerId, [FromBody] List<SubLedgerDetailLedgerKindDto> dto)
        {
            try
            {
                // Both submits share this scope. If the insert throws, Complete is never reached,
                // and disposing the scope rolls back the delete as well.
                using (var scope = new System.Transactions.TransactionScope())
                {
                    var q = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.SubLedgerID == subLedgerId );
                    _dataContext.SubLedgerDetailLedgerKind.DeleteAllOnSubmit(q);
                    // With ContinueOnConflict, LINQ to SQL attempts every change and reports all
                    // conflicts together instead of stopping at the first one.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    var subLedgerDetailLedgerKinds = _mapper.Map<List<MSPOSL2S.SubLedgerDetailLedgerKind>>(dto);
                    _dataContext.SubLedgerDetailLedgerKind.InsertAllOnSubmit(subLedgerDetailLedgerKinds);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // Complete must run before the scope is disposed, or the whole replacement is
                    // rolled back.
                    scope.Complete();
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("SubLedgerDetailLedgerKindController").LogException("GetBySubLedgerId", ex);
                throw;
            }
            
        }



        
    }
}
