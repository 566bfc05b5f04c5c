/*
 * Serves HTTP endpoints that read and upsert the link between a bank tender and a detail ledger,
 * stored as VoucherEngineBanks rows in a LINQ to SQL context. Reads find rows by the tender's Code
 * (through a join to Tender) or directly by BankTenderId, map the first match to
 * VoucherEngineBanksDto with AutoMapper, and throw NotFoundException when there is none.
 * CreateOrUpdate keys on BankTenderId: an existing row only gets its DetailLedgerId replaced,
 * otherwise the DTO becomes a new inserted row.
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
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Mapping.DetailLedger;

[RoutePrefix("Api/Accounting/Mapping/DetailLedger/Banks")]
public class VoucherEngineBanksController : ApiController, ApiBaseOperations<VoucherEngineBanksDto>
{
    /// <summary>
    /// Data context shared by all actions; the update branch of CreateOrUpdate relies on its change
    /// tracking, so the row read and SubmitChanges must go through this same instance.
    /// </summary>
    private readonly IMsPosDataClassesDataContext _dataContext;
    private readonly IMapper _mapper;

    public VoucherEngineBanksController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    [HttpGet]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Banks" })]
    [Route("GetByTenderCode/{tenderCode}")]
    [DynamicFilter]
    public VoucherEngineBanksDto GetByTenderCode(string tenderCode)
    {
        try
        {
            // The query is deferred, so Any and First below each send their own SQL, and a row
            // removed between them makes First throw instead of reaching NotFoundException.
            var links =
                (from engineBanks in _dataContext.VoucherEngineBanks
                    join tender in _dataContext.Tender on engineBanks.BankTenderId equals tender.Id
                    where tender.Code == tenderCode
                    select engineBanks);
            if (links.Any())
            {
                return _mapper.Map<VoucherEngineBanksDto>(links.First());
            }
            else
            {
                throw new NotFoundException("BankDetailLedger not found for TenderCode:" + tenderCode);
            }
        }
        catch (Exception exception)
        {
            exception.ShowClientRequestLogOnServer("VoucherEngineBanksController");
            throw;
        }
    }

    [HttpGet]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Banks" })]
    [Route("GetByTenderId/{tenderId}")]
    [DynamicFilter]
    public VoucherEngineBanksDto GetByTenderId(int tenderId)
    {
        try
        {
            var links = _dataContext.VoucherEngineBanks.Where(x => x.BankTenderId == tenderId);
            if (links.Any())
            {
                return _mapper.Map<VoucherEngineBanksDto>(links.First());
            }
            else
            {
                throw new NotFoundException("BankDetailLedger not found for TenderId:" + tenderId);
            }
        }
        catch (Exception exception)
        {
            exception.ShowClientRequestLogOnServer("VoucherEngineBanksController");
            throw;
        }
    }

    [HttpPost]
    [SwaggerOperation(null, Tags = new[] { "Accounting / Mapping / DetailLedger / Banks" })]
    [Route("CreateOrUpdate")]
    [DynamicFilter]
    public VoucherEngineBanksDto CreateOrUpdate([FromBody] VoucherEngineBanksDto entity)
    {
        try
        {
            // Ids of zero or below count as missing, e.g. BankTenderId 0 or -3 is rejected with a
            // plain Exception before any query runs.
            if (entity.BankTenderId <= 0)
                throw new Exception("BankTenderId is required!");
            if (entity.DetailLedgerId <= 0)
                throw new Exception("DetailLedgerId is required!");
            var links = _dataContext.VoucherEngineBanks.Where(x => x.BankTenderId == entity.BankTenderId);

            if (links.Any())
            {
                // Only DetailLedgerId is copied from the DTO, so other DTO fields are ignored for
                // an existing row, and if several rows share the tender id only the first one
                // changes.
                var link = links.First();
                link.DetailLedgerId = entity.DetailLedgerId;
                // ContinueOnConflict makes LINQ to SQL attempt every pending change and report
                // concurrency conflicts together at the end rather than stopping at the first.
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEngineBanksDto>(link);
            }
            else
            {
                var link = _mapper.Map<VoucherEngineBanks>(entity);
                _dataContext.VoucherEngineBanks.InsertOnSubmit(link);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<VoucherEngineBanksDto>(link);
            }
        }
        catch (Exception exception)
        {
            exception.ShowClientRequestLogOnServer("VoucherEngineBanksController");
            throw;
        }
    }
}
