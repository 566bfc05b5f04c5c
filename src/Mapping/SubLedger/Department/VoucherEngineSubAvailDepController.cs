/*
 * Serves one HTTP GET that looks up the stock mapping row for a department id in
 * VoucherEngineAvailDepartment and returns it mapped to VoucherEngineSubAvailDepDto by the
 * injected AutoMapper instance. A missing row becomes NotFoundException. Every exception,
 * including that one, is logged when the server setting allows and is then rethrown to the caller.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Department;
using Dallerel.Helper.Setting;
using Dallerel.EltarelLoggerCore;
using Dallerel.Models.Exceptions;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.SubLedger.Department
{
    [RoutePrefix("Api/Accounting/Mapping/SubLedger/Stock/Department")]
    public class VoucherEngineSubAvailDepController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineSubAvailDepController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / SubLedger / Stock / Deparment" })]
        [Route("GetByDepartmentId/{depid}")]
        [DynamicFilter]
        public VoucherEngineSubAvailDepDto GetByDepartmentId(int depid)
        {
            try
            {
                // Any and First each evaluate this filter. For a department id held by several
                // rows, First picks whichever the source yields first, since no order is applied.
                var query = _dataContext.VoucherEngineAvailDepartment.Where(x => x.DepartmentId == depid);
                if (query.Any())
                    return _mapper.Map<VoucherEngineSubAvailDepDto>(query.First());
                else
                    throw new NotFoundException("VoucherEngineAvailDepartment not found for DepartmentId:" + depid);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                {
                    LogHelper.Instance.GetSmartSession("VoucherEngineSubAvailDepController").LogException("GetByDepartmentId", ex);
                }

                // The bare throw rethrows the same exception with its stack trace, so logging does
                // not alter the response.
                throw;
            }
        }
    }
}
