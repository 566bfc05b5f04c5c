/*
 * Serves one HTTP GET that reads the discount mapping row for a category id from
 * VoucherEngineDiscountCategory and maps it to VoucherEngineSubDiscCatDto with the injected
 * mapper. A missing row raises NotFoundException. Every exception, including that one, is logged
 * under this controller's session name when the server setting is on, then rethrown.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Category;
using Dallerel.Helper.Setting;
using Dallerel.EltarelLoggerCore;
using Dallerel.Models.Exceptions;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.SubLedger.Category
{
    [RoutePrefix("Api/Accounting/Mapping/SubLedger/Discount/Category")]
    public class VoucherEngineSubDiscCatController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSubDiscCatController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / SubLedger / Discount / Category" })]
        [Route("GetByCategoryId/{catid}")]
        [DynamicFilter]
        public VoucherEngineSubDiscCatDto GetByCategoryId(int catid)
        {
            try
            {
                // The filter is evaluated twice, once by Any and once by First. If the id repeats,
                // the first row yielded wins, because no order is given.
                var query = _dataContext.VoucherEngineDiscountCategory.Where(x => x.CategoryId == catid);
                if (query.Any())
                    return _mapper.Map<VoucherEngineSubDiscCatDto>(query.First());
                else
                    throw new NotFoundException("VoucherEngineDiscountCategory not found for CategoryId:" + catid);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                {
                    LogHelper.Instance.GetSmartSession("VoucherEngineSubDiscCatController").LogException("GetByCategoryId", ex);
                }

                // Rethrowing with a bare throw leaves the exception type and stack trace intact.
                throw;
            }
        }
    }
}
