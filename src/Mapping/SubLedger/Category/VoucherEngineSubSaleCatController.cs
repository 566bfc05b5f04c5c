/*
 * Exposes one read endpoint that returns the VoucherEngineSaleCategory mapping for a category id
 * as a DTO, querying through the injected data context and converting with AutoMapper. Failures
 * are logged only when ShowClientRequestLogOnServer is set, then rethrown.
 */
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.EltarelLoggerCore;
using Dallerel.Models.Exceptions;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Category;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.SubLedger.Category
{
    [RoutePrefix("Api/Accounting/Mapping/SubLedger/Sale/Category")]
    public class VoucherEngineSubSaleCatController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSubSaleCatController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / SubLedger / Sale / Category" })]
        [Route("GetByCategoryId/{catid}")]
        [DynamicFilter]
        public VoucherEngineSubSaleCatDto GetByCategoryId(int catid)
        {
            try
            {
                // The query is not run here: Any and First each evaluate it, so the lookup runs
                // twice.
                var voucherEngineSaleCategories = _dataContext.VoucherEngineSaleCategory.Where(x => x.CategoryId == catid);
                if (!voucherEngineSaleCategories.Any())
                    throw new NotFoundException($@"VoucherEngineSaleCategory not found for CategoryId:{catid}");
                // If several rows exist for the category, the first one the query returns is
                // mapped.
                return _mapper.Map<VoucherEngineSubSaleCatDto>(voucherEngineSaleCategories.First());
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession("VoucherEngineSubSaleCatController").LogException("GetByCategoryId", ex);
                // The bare rethrow hands the NotFoundException to the caller unchanged.
                throw;
            }
        }
    }
}
