/*
 * Serves two HTTP GETs that return a tender's mapping row from VoucherEngineTenders as
 * VoucherEngineSubTenderDto, using the shared data context and AutoMapper instance injected
 * through the constructor. One looks the row up directly by tender id. The other first resolves a
 * tender code through a join with the Tender table. Both raise NotFoundException when nothing
 * matches. Only the code lookup wraps its work in a catch that logs when
 * ShowClientRequestLogOnServer is on and then rethrows.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger;
using Dallerel.Helper.Setting;
using Dallerel.EltarelLoggerCore;
using Dallerel.Models.Exceptions;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.SubLedger
{
    [RoutePrefix("Api/Accounting/Mapping/SubLedger/Tender")]
    public class VoucherEngineSubTenderController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSubTenderController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / SubLedger / Tender" })]
        [Route("GetByTenderId/{tenderId}")]
        [DynamicFilter]
        public VoucherEngineSubTenderDto GetByTenderId(int tenderId)
        {
            // This method has no try/catch, so a NotFoundException or a data error goes straight
            // to the caller without passing through the optional logging. Any and First each
            // evaluate this filter, and with duplicate tender ids the first row yielded is
            // returned.
            var query = _dataContext.VoucherEngineTenders.Where(x => x.TenderId == tenderId);
            if (query.Any())
                return _mapper.Map<VoucherEngineSubTenderDto>(query.First());
            else
                throw new NotFoundException("VoucherEngineTenders not found for TenderId:" + tenderId);
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / SubLedger / Tender" })]
        [Route("GetByTenderCode/{tenderCode}")]
        public VoucherEngineSubTenderDto GetByTenderCode(string tenderCode)
        {
            try
            {
                // The join keeps only mapping rows whose TenderId equals the Id of a Tender row
                // carrying the requested Code. An unknown code and a known tender with no mapping
                // row both end in the NotFoundException below. If several rows match, First takes
                // the first one yielded, because the query has no ordering.
                var query = from x in _dataContext.VoucherEngineTenders
                            join y in _dataContext.Tender
                            on x.TenderId equals y.Id
                            where y.Code == tenderCode
                            select x;

                if (query.Any())
                    return _mapper.Map<VoucherEngineSubTenderDto>(query.First());
                else
                    throw new NotFoundException("VoucherEngineTenders not found for TenderCode:" + tenderCode);
            }
            catch (Exception ex)
            {
                // The not-found case is caught here as well, so it is logged when the setting is
                // on before the bare throw rethrows it.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                {
                    LogHelper.Instance.GetSmartSession("VoucherEngineSubTenderController").LogException("GetByTenderCode", ex);
                }

                throw;
            }
        }
    }
}
