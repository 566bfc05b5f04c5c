/*
 * Exposes HTTP endpoints under Api/Accounting/Mapping/DetailLedger/Item that read and write the
 * link row tying an item to a detail ledger. A link can be found by the item's ItemLookupCode,
 * through a join with the item table, or directly by ItemId. A miss is always written to the error
 * log and then raised as a NotFoundException. CreateOrUpdate checks both IDs, then either changes
 * the DetailLedgerId of the first link held for the item or inserts a new link mapped from the
 * request, saving through the injected data context. AutoMapper converts between entity and DTO,
 * and caught exceptions are logged only when the client-request logging setting is on before being
 * rethrown.
 */
using AutoMapper;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using Dallerel.Helper.Setting;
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
    /// Each Route below is relative to this prefix; for example, item lookup by id answers GET
    /// Api/Accounting/Mapping/DetailLedger/Item/GetByItemId/42.
    /// </summary>
    [RoutePrefix("Api/Accounting/Mapping/DetailLedger/Item")]
    public class VoucherEngineItemController : ApiController, ApiBaseOperations<VoucherEngineItemDto>
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public VoucherEngineItemController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Item" })]
        [Route("GetByItemCode/{itemLookupCode}")]
        [DynamicFilter()]
        public VoucherEngineItemDto GetByItemCode(string itemLookupCode)
        {
            try
            {
                // Links are joined to items on ItemId and filtered by lookup code. When several
                // links match, only the first row the database returns is mapped, since no
                // ordering is applied.
                var links = from x in _dataContext.VoucherEngineItem
                        join y in _dataContext.Item
                            on x.ItemId equals y.Id
                        where y.ItemLookupCode == itemLookupCode
                        select x;

                if (links.Any())
                    return _mapper.Map<VoucherEngineItemDto>(links.First());

                // This error is logged whatever the setting. If ShowClientRequestLogOnServer is
                // on, the catch below also logs the NotFoundException, so a miss is recorded
                // twice.
                LogHelper.Instance.GetSmartSession("VoucherEngineItemController")
                    .LogError("ItemDetailLedger not found for ItemLookupCode:" + itemLookupCode);

                throw new NotFoundException("ItemDetailLedger not found for ItemLookupCode:" + itemLookupCode);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineItemController").LogException("GetByItemCode", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Item" })]
        [Route("GetByItemId/{itemid}")]
        [DynamicFilter()]
        public VoucherEngineItemDto GetByItemId(int itemid)
        {
            try
            {
                // The filter uses the link table's own ItemId and makes no join with the item
                // table. A request for 42 maps the first link whose ItemId is 42.
                var links = _dataContext.VoucherEngineItem
                    .Where(x => x.ItemId == itemid);
                    

                if (links.Any())
                    return _mapper.Map<VoucherEngineItemDto>(links.First());

                // As in the lookup by code, a miss is always logged here, and the catch may log it
                // a second time.
                LogHelper.Instance.GetSmartSession("VoucherEngineItemController")
                    .LogError("ItemDetailLedger not found for ItemId:" + itemid.ToString());

                throw new NotFoundException("ItemDetailLedger not found for ItemId:" + itemid.ToString());
            }
            catch (Exception ex)
            {
                // The exception is logged only when ShowClientRequestLogOnServer is set, and the
                // bare throw passes it on with its stack trace intact.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineItemController").LogException("GetByItemId", ex);
                throw;
            }
        }

        [DynamicFilter()]
        public List<VoucherEngineItemDto> GetListOfAll(bool justActive)
        {
            throw new NotImplementedException();
        }

        [DynamicFilter()]
        public VoucherEngineItemDto GetById(int id)
        {
            throw new NotImplementedException();
        }

        [DynamicFilter()]
        public VoucherEngineItemDto GetByTitle([FromBody] GetByTitleDto dto)
        {
            throw new NotImplementedException();
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Item" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter()]
        public VoucherEngineItemDto CreateOrUpdate([FromBody] VoucherEngineItemDto entity)
        {
            try
            {
                // IDs of zero or below are rejected before the database is touched, and these
                // exceptions take the same catch, log and rethrow path.
                if (entity.ItemId <= 0)
                    throw new Exception("ItemId is required!");

                if (entity.DetailLedgerId <= 0)
                    throw new Exception("DetailLedgerId is required!");

                // An existing link is matched by item alone. A repeat request for item 42 with
                // ledger 9 sets DetailLedgerId to 9 on the first matching row rather than adding
                // another row.
                var links = _dataContext.VoucherEngineItem
                .Where(x => x.ItemId == entity.ItemId);
                if (links.Any())
                {
                    var link = links.First();
                    // On update only DetailLedgerId is copied from the request, and other DTO
                    // fields are left as stored.
                    link.DetailLedgerId = entity.DetailLedgerId;
                    // ContinueOnConflict makes LINQ to SQL try every pending change and then
                    // report all concurrency conflicts together in one exception.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    return _mapper.Map<VoucherEngineItemDto>(link);
                }
                else
                {
                    // On insert the full DTO is mapped into a new entity, so each field covered by
                    // the mapping is saved.
                    var newLink = _mapper.Map<VoucherEngineItem>(entity);
                    _dataContext.VoucherEngineItem.InsertOnSubmit(newLink);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // The response is mapped after submitting, so values the data context writes
                    // back into the entity during submit are returned to the caller.
                    return _mapper.Map<VoucherEngineItemDto>(newLink);
                }
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineItemController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }
        public IHttpActionResult DeleteById(int id)
        {
            throw new NotImplementedException();
        }
    }
}
