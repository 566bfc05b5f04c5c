/*
 * Manages the detail ledger kind table through four endpoints: create or update, delete by id, get
 * by id and list all. Each action works directly on the injected LINQ to SQL context and maps
 * between entity and DTO with AutoMapper. Writes go through SubmitChanges with ContinueOnConflict.
 * A missing row in update or delete raises NotFoundException, and any failure is logged when the
 * server setting allows and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.DetailLedgerKind;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Accounting.Controllers.Coding;
using SeldaVia.Common.EltarelAttributes;


namespace SeldaVia.Accounting.Controllers.DetailLedgerKind
{
    [RoutePrefix("Api/Accounting/DetailLedgerKind")]
    public class DetailLedgerKindController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public DetailLedgerKindController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpPost]
        //اضافه کردن و ویرایش 
        [SwaggerOperation(Tags = new[] { "Accounting / DetailLedgerKind" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        [AccountingFilter]
        public DetailLedgerKindDto CreateOrUpdate([FromBody] CreateOrUpdateDetailLedgerKindDto entity)
        {
            try
            {
                // A positive Id selects the update path. An Id of zero or below inserts a new row,
                // so a client cannot update by sending a non-positive Id.
                if (entity.Id > 0)
                {
                    var kind = _dataContext.DetailLedgerKind.FirstOrDefault(x => x.Id == entity.Id);

                    if (kind == null)
                    {
                        throw new NotFoundException("DetailLedgerKind Id not found:" + entity.Id);
                    }

                    // Only supplied fields change. A null Title or LatinTitle, or a Code of zero
                    // or less, leaves the stored value as it is. So a request with Id 5, Title
                    // null, LatinTitle set and Code 0 updates just the Latin title of row 5.
                    if (entity.Title != null)
                        kind.Title = entity.Title;
                    if (entity.LatinTitle != null)
                        kind.LatinTitle = entity.LatinTitle;
                    if (entity.Code > 0)
                        kind.Code = entity.Code;

                    // ContinueOnConflict makes LINQ to SQL attempt every pending change and report
                    // all concurrency conflicts together in one exception, instead of stopping at
                    // the first.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    return _mapper.Map<DetailLedgerKindDto>(kind);
                }

                // AutoMapper builds the new entity from the request DTO. The entity is mapped back
                // after SubmitChanges, so the response reflects the row as the context holds it
                // after the insert.
                var detailLedgerKind = _mapper.Map<MSPOSL2S.DetailLedgerKind>(entity);
                _dataContext.DetailLedgerKind.InsertOnSubmit(detailLedgerKind);

                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return _mapper.Map<DetailLedgerKindDto>(detailLedgerKind);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(DetailLedgerKindController)).LogException(nameof(CreateOrUpdate), ex);
                throw;
            }
        }

        [HttpDelete]
        //حذف گردش تفصیلی
        [SwaggerOperation(Tags = new[] { "Accounting / DetailLedgerKind" })]
        [Route("DeleteById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public IHttpActionResult DeleteById(int id)
        {
            try
            {
                var kind = _dataContext.DetailLedgerKind.FirstOrDefault(x => x.Id == id);

                if (kind == null)
                {
                    throw new NotFoundException("DetailLedgerKind Id not found:" + id);
                }

                // DeleteOnSubmit only marks the row; the delete reaches the database when
                // SubmitChanges runs.
                _dataContext.DetailLedgerKind.DeleteOnSubmit(kind);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(DetailLedgerKindController)).LogException(nameof(DeleteById), ex);
                throw;
            }
        }

        [HttpGet]
        //inctance یافتن گردش تفضیلی بر اساس شماره
        [SwaggerOperation(Tags = new[] { "Accounting / DetailLedgerKind" })]
        [Route("GetById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public DetailLedgerKindDto GetById(int id)
        {
            try
            {
                // Unlike DeleteById, there is no null check here, so an unknown id is passed to
                // the mapper as null rather than raising NotFoundException.
                var detailLedgerKind = _dataContext.DetailLedgerKind.FirstOrDefault(x => x.Id == id);
                return _mapper.Map<DetailLedgerKindDto>(detailLedgerKind);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(DetailLedgerKindController)).LogException(nameof(GetById), ex);
                throw;
            }
        }

        [HttpGet]
        //لیست کل گردش تفصیلی
        [SwaggerOperation(Tags = new[] { "Accounting / DetailLedgerKind" })]
        [Route("GetListOfAll/{justActive}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<DetailLedgerKindDto> GetListOfAll(bool justActive)
        {
            try
            {
                // The whole table is handed to the mapper, which enumerates it, so every stored
                // kind is returned.
                var detailLedgerKinds = _dataContext.DetailLedgerKind;
                return _mapper.Map<List<DetailLedgerKindDto>>(detailLedgerKinds);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(DetailLedgerKindController)).LogException(nameof(GetListOfAll), ex);
                throw;
            }
        }
    }
}
