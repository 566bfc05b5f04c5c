/*
 * Web API controller that reads and writes the link between a supplier and a detail ledger, stored
 * as rows of VoucherEngineSupplier. Two GET actions find a link either by supplier code, joining
 * Supplier to resolve the code, or by supplier id. Each maps the first matching row to a DTO and
 * throws NotFoundException when there is none. The POST action works by supplier id: it updates
 * the first existing row or inserts a new one, then submits. All three actions share the injected
 * data context and mapper, log exceptions only when ShowClientRequestLogOnServer is set, and
 * rethrow.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;
using System.Data.Linq;
using Dallerel.Models.Exceptions;
using Dallerel.Helper.Setting;

namespace SeldaVia.Accounting.Controllers.Mapping.DetailLedger
{
    [RoutePrefix("Api/Accounting/Mapping/DetailLedger/Supplier")]
    public class VoucherEngineSupplierController : ApiController
        , ApiBaseOperations<VoucherEngineSupplierDto>
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSupplierController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }


        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Supplier" })]
        [HttpGet]
        [DynamicFilter]
        [Route("GetBySupplierCode/{supCode}")]
        public VoucherEngineSupplierDto GetBySupplierCode(string supCode)
        {
            VoucherEngineSupplierDto result;
            try
            {
                // The link row holds only SupplierId, so the join to Supplier is what lets a code
                // be matched; if several rows match, only the first is returned.
                var links = from x in _dataContext.VoucherEngineSupplier
                            join y in _dataContext.Supplier on x.SupplierId equals y.Id
                            where y.Code == supCode
                            select x;

                // The query is deferred, so Any and First each run it against the database
                // separately.
                if (links.Any())
                {
                    result = _mapper.Map<VoucherEngineSupplierDto>(links.First());
                }
                else
                {
                    // This error is logged here unconditionally, and the exception then passes
                    // through the catch below, which may log it again.
                    LogHelper.Instance.GetSmartSession(nameof(VoucherEngineSupplierController)).LogError("SupplierDetailLedger not found for SupplierCode:" + supCode);
                    throw new NotFoundException("SupplierDetailLedger not found for SupplierCode:" + supCode);
                }
            }
            catch (Exception e)
            {
                // The bare throw keeps the original exception type and stack trace, so callers
                // still receive NotFoundException or the data-layer error.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(VoucherEngineSupplierController)).LogException(nameof(GetBySupplierCode), e);
                throw;
            }

            return result;
        }


        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Supplier" })]
        [HttpGet]
        [DynamicFilter]
        [Route("GetBySupplierId/{supid}")]
        public VoucherEngineSupplierDto GetBySupplierId(int supid)
        {
            VoucherEngineSupplierDto result;
            try
            {
                // Only the link table is queried here; unlike the code lookup, there is no join to
                // Supplier, so that table is not consulted.
                var links = from x in _dataContext.VoucherEngineSupplier
                            where x.SupplierId == supid
                            select x;
                
                if (links.Any())
                {
                    result = _mapper.Map<VoucherEngineSupplierDto>(links.First());
                }
                else
                {
                    LogHelper.Instance.GetSmartSession(nameof(VoucherEngineSupplierController)).LogError("SupplierDetailLedger not found for SupplierId:" + supid);
                    throw new NotFoundException("SupplierDetailLedger not found for SupplierId:" + supid);
                }
            }
            catch (Exception e)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(VoucherEngineSupplierController)).LogException(nameof(GetBySupplierId), e);
                throw;
            }

            return result;
        }


        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Supplier" })]
        [HttpPost]
        [DynamicFilter]
        [Route("CreateOrUpdate")]
        public VoucherEngineSupplierDto CreateOrUpdate([FromBody] VoucherEngineSupplierDto entity)
        {
            VoucherEngineSupplierDto voucherEngineSupplier;
            try
            {
                // Ids of zero or less are rejected with a plain Exception before any query runs;
                // for example, SupplierId 0 fails here.
                if (entity.SupplierId <= 0)
                    throw new Exception("SupplierId is required!");

                if (entity.DetailLedgerId <= 0)
                    throw new Exception("DetailLedgerId is required!");
                
                var links = from x in _dataContext.VoucherEngineSupplier
                                where x.SupplierId == entity.SupplierId
                                select x;

                // The upsert is keyed on SupplierId alone; when a row exists, DetailLedgerId is
                // the only value copied from the request.
                if (links.Any())
                {
                    var link = links.First();
                    link.DetailLedgerId = entity.DetailLedgerId;
                    // ContinueOnConflict tries every pending change and reports conflicts together
                    // afterwards, rather than stopping at the first one.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    voucherEngineSupplier = _mapper.Map<VoucherEngineSupplierDto>(link);
                }
                else
                {
                    // A new row is built entirely from the request DTO; it is mapped back only
                    // after SubmitChanges, so the response reflects the entity as it stands after
                    // the insert.
                    var newLink = _mapper.Map<VoucherEngineSupplier>(entity);
                    _dataContext.VoucherEngineSupplier.InsertOnSubmit(newLink);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    voucherEngineSupplier = _mapper.Map<VoucherEngineSupplierDto>(newLink);
                    
                }

            }
            catch (Exception e)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(VoucherEngineSupplierController)).LogException(nameof(CreateOrUpdate), e);
                throw;
            }

            return voucherEngineSupplier;
        }
    }
}
