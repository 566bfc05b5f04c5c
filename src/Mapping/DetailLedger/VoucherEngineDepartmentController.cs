/*
 * Exposes HTTP endpoints under Api/Accounting/Mapping/DetailLedger/Department that read and write
 * the link row tying a department to a detail ledger. Reads join the link table to departments on
 * the department's Id and filter by department code. Writes either change the DetailLedgerId of
 * the first link already held for a department or insert a new link built from the request.
 * AutoMapper converts between the link entity and its DTO in both directions, and the injected
 * data context both queries and saves. Each routed action logs a caught exception only when the
 * client-request logging setting is on, then rethrows it unchanged.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Dallerel.Helper.Setting;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.DetailLedger
{
    /// <summary>
    /// Each Route below is relative to this prefix, so the lookup answers GET
    /// Api/Accounting/Mapping/DetailLedger/Department/GetByDepartmentCode/{depCode}.
    /// </summary>
    [RoutePrefix("Api/Accounting/Mapping/DetailLedger/Department")]
    public class VoucherEngineDepartmentController : ApiController, ApiBaseOperations<VoucherEngineDepartmentDto>
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineDepartmentController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Department" })]
        [Route("GetByDepartmentCode/{depCode}")]
        [DynamicFilter()]
        public VoucherEngineDepartmentDto GetByDepartmentCode(string depCode)
        {
            try
            {
                // The query is deferred and runs once for Any and again for First. When several
                // links join to departments with this code, only the first row the database
                // returns is mapped, since no ordering is applied.
                var links = from x in _dataContext.VoucherEngineDepartment
                        join y in _dataContext.Department
                            on x.DepartmentId equals y.Id
                        where y.Code == depCode
                        select x;

                if (links.Any())
                    return _mapper.Map<VoucherEngineDepartmentDto>(links.First());

                // This throw is caught by the handler below, so a missing link goes through the
                // same conditional logging as any other error before reaching the caller.
                throw new NotFoundException("DepartmentDetailLedger not found for DepartmentCode:" + depCode);
            }
            catch (Exception ex)
            {
                // Logging depends only on ShowClientRequestLogOnServer, and the bare throw keeps
                // the original exception and stack trace either way.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineDepartmentController").LogException("GetByDepartmentCode", ex);
                throw;
            }
        }

        [DynamicFilter()]
        public List<VoucherEngineDepartmentDto> GetListOfAll(bool justActive)
        {
            throw new NotImplementedException();
        }

        [DynamicFilter()]
        public VoucherEngineDepartmentDto GetById(int id)
        {
            throw new NotImplementedException();
        }

        [DynamicFilter()]
        public VoucherEngineDepartmentDto GetByTitle([FromBody] GetByTitleDto dto)
        {
            throw new NotImplementedException();
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Department" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter()]
        public VoucherEngineDepartmentDto CreateOrUpdate([FromBody] VoucherEngineDepartmentDto entity)
        {
            try
            {
                // IDs of zero or below are rejected before any database access, and this plain
                // Exception passes through the same catch, log and rethrow path.
                if (entity.DepartmentId <= 0)
                    throw new Exception("DepartmentId is required!");

                if (entity.DetailLedgerId <= 0)
                    throw new Exception("DetailLedgerId is required!");

                // An existing link is matched by department alone. A repeat request for department
                // 7 with ledger 12 sets DetailLedgerId to 12 on the first matching row instead of
                // adding a row.
                var links = _dataContext.VoucherEngineDepartment
                .Where(x => x.DepartmentId == entity.DepartmentId);
                if (links.Any())
                {
                    var link = links.First();
                    // Only DetailLedgerId is taken from the request on update, and any other DTO
                    // fields are ignored.
                    link.DetailLedgerId = entity.DetailLedgerId;
                    // With ContinueOnConflict, LINQ to SQL attempts every pending change and
                    // reports any concurrency conflicts together in one exception afterwards.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    return _mapper.Map<VoucherEngineDepartmentDto>(link);
                }
                else
                {
                    // On insert the whole DTO is mapped to a new entity, so every field the
                    // mapping covers is stored, not just the two IDs.
                    var newLink = _mapper.Map<VoucherEngineDepartment>(entity);
                    _dataContext.VoucherEngineDepartment.InsertOnSubmit(newLink);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // Mapping happens after SubmitChanges, so any values the data context writes
                    // back into the entity on submit appear in the response.
                    return _mapper.Map<VoucherEngineDepartmentDto>(newLink);
                }
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineDepartmentController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        [DynamicFilter()]
        public IHttpActionResult DeleteById(int id)
        {
            throw new NotImplementedException();
        }
    }
}
