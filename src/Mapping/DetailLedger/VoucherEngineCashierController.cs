/*
 * Serves HTTP endpoints that read and upsert the link between an employee acting as cashier and a
 * detail ledger, kept as VoucherEngineEmployee rows in a LINQ to SQL context. Lookups go by
 * employee Number through a join to Employee, or directly by EmployeeId; the first match is mapped
 * with AutoMapper to VoucherEngineEmployeeDto, and no match raises NotFoundException.
 * CreateOrUpdate keys on EmployeeId, changing only DetailLedgerId of an existing row or inserting
 * a newly mapped one. Every action shares one catch that passes the exception on under a fixed tag
 * and rethrows it.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Dallerel.Models.Extensions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.DetailLedger;

[RoutePrefix("Api/Accounting/Mapping/DetailLedger/Cashier")]
public class VoucherEngineCashierController
    : ApiController, ApiBaseOperations<VoucherEngineEmployeeDto>
{
    private readonly IMsPosDataClassesDataContext _dataContext;
    private readonly IMapper _mapper;

    public VoucherEngineCashierController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    [HttpGet]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Cashier" })]
    [Route("GetByEmployeeNumber/{employeeNumber}")]
    [DynamicFilter]
    public VoucherEngineEmployeeDto GetByCashierCode(string employeeNumber)
    {
        try
        {
            // Inner join: an employee number with no Employee row, or an employee with no
            // VoucherEngineEmployee row, both give an empty result.
            var links =
                (from engineCashier in _dataContext.VoucherEngineEmployee
                    join employee in _dataContext.Employee on engineCashier.EmployeeId equals employee.Id
                    where employee.Number == employeeNumber
                    select engineCashier);
            if (links.Any())
            {
                return _mapper.Map<VoucherEngineEmployeeDto>(links.First());
            }
            else
            {
                // Only this lookup writes an error through LogHelper before throwing, so a missing
                // number is recorded here and then passed on again by the catch below.
                LogHelper.Instance.GetSmartSession("VoucherEngineCashierController").LogError("CashierDetailLedger not found for EmployeeNumber:" + employeeNumber);
                throw new NotFoundException("CashierDetailLedger not found for EmployeeNumber:" + employeeNumber);
            }
        }
        catch (Exception exception)
        {
            // Uses the tag VoucherEngineEmployeeDto, the same one every action in this controller
            // uses, then rethrows with throw; to keep the stack trace.
            exception.ShowClientRequestLogOnServer("VoucherEngineEmployeeDto");
            throw;
        }
    }

    [HttpGet]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Cashier" })]
    [Route("GetByCashierId/{employeeId}")]
    [DynamicFilter]
    public VoucherEngineEmployeeDto GetByCashierId(int employeeId)
    {
        try
        {
            var links = _dataContext.VoucherEngineEmployee.Where(x => x.EmployeeId == employeeId);
            if (links.Any())
            {
                return _mapper.Map<VoucherEngineEmployeeDto>(links.First());
            }
            else
            {
                throw new NotFoundException("CashierDetailLedger not found for EmployeeId:" + employeeId);
            }
        }
        catch (Exception exception)
        {
            exception.ShowClientRequestLogOnServer("VoucherEngineEmployeeDto");
            throw;
        }
    }

    [HttpPost]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Cashier" })]
    [Route("CreateOrUpdate")]
    [DynamicFilter]
    public VoucherEngineEmployeeDto CreateOrUpdate([FromBody] VoucherEngineEmployeeDto entity)
    {
        try
        {
            // A non-positive id, e.g. EmployeeId 0 or -1, fails here with a plain Exception rather
            // than NotFoundException.
            if (entity.EmployeeId <= 0)
                throw new Exception("EmployeeId is required!");
            if (entity.DetailLedgerId <= 0)
                throw new Exception("DetailLedgerId is required!");
            var links = _dataContext.VoucherEngineEmployee.Where(x => x.EmployeeId == entity.EmployeeId);

            if (links.Any())
            {
                var link = links.First();
                link.DetailLedgerId = entity.DetailLedgerId;
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEngineEmployeeDto>(link);
            }
            else
            {
                // A new row takes every mapped DTO field, and the returned DTO is mapped from the
                // entity after SubmitChanges, so it reflects what the context holds once the
                // insert has run.
                var link = _mapper.Map<VoucherEngineEmployee>(entity);
                _dataContext.VoucherEngineEmployee.InsertOnSubmit(link);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEngineEmployeeDto>(link);
            }
        }
        catch (Exception exception)
        {
            exception.ShowClientRequestLogOnServer("VoucherEngineEmployeeDto");
            throw;
        }
    }
}
