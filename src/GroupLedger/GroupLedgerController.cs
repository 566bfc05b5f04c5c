/*
 * Serves HTTP endpoints under Api/Accounting/GroupLedger that create, update, delete and read
 * group ledger rows through a LINQ to SQL data context, mapping rows to and from DTOs with
 * AutoMapper. Writes load or build a row, queue the change and persist it with SubmitChanges
 * before mapping the row back for the reply; reads query the context and map what they find. Each
 * action catches any exception, including the NotFoundException it raises for a missing row, logs
 * it under this controller's session only when ShowClientRequestLogOnServer is set, and rethrows
 * it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using AutoMapper;
using Gurock.SmartInspect;
using MSPOSL2S;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.GroupLedger;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.GroupLedger
{
    /// <summary>
    /// Actions are reached at this prefix plus their Route value, for example DELETE
    /// Api/Accounting/GroupLedger/DeleteById/3, and each one carries the DynamicFilter and
    /// AccountingFilter attributes.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [RoutePrefix("Api/Accounting/GroupLedger")]
    public class GroupLedgerController : ApiController, ApiBaseOperations<GroupLedgerDto>
    {
        /// <summary>
        /// Rows loaded through this context are tracked, which is what lets the update path change
        /// properties and then just call SubmitChanges.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        /// <summary>
        /// Used in both directions here: DTO to row when inserting, row to DTO for every reply.
        /// </summary>
        private readonly IMapper _mapper;

        public GroupLedgerController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        [AccountingFilter]
        public GroupLedgerDto CreateOrUpdate([FromBody] GroupLedgerDto entity)
        {
            MSPOSL2S.GroupLedger dbRow;
            try
            {
                // A positive Id selects update; zero or below creates a new row.
                if (entity.Id > 0)
                {
                    dbRow = _dataContext.GroupLedger.FirstOrDefault(x => x.Id == entity.Id);
                    if (dbRow == null)
                    {
                        throw new NotFoundException("GroupLedger Id not found:" + entity.Id);
                    }

                    // Only supplied values overwrite: null strings and a Code or Kind of zero or
                    // less keep the stored value, so sending Id 4 with Kind 2 and nothing else
                    // changes only Kind, and no update can clear a text field or set Code or Kind
                    // to zero.
                    if (entity.Title != null) dbRow.Title = entity.Title;
                    if (entity.Comment != null) dbRow.Comment = entity.Comment;
                    if (entity.LatinTitle != null) dbRow.LatinTitle = entity.LatinTitle;
                    if (entity.Code > 0) dbRow.Code = entity.Code;

                    if (entity.Kind > 0) dbRow.Kind = entity.Kind;
                    
                    // With ContinueOnConflict, LINQ to SQL tries every pending change and raises
                    // one ChangeConflictException listing all conflicts rather than stopping at
                    // the first.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    return _mapper.Map<GroupLedgerDto>(dbRow);
                }
                // The new row is built by the mapper from the whole request, so which DTO fields
                // reach the database, and whether the incoming Id is copied, depends on the
                // GroupLedgerDto to GroupLedger mapping rather than on this method.
                dbRow = _mapper.Map<MSPOSL2S.GroupLedger>(entity);
                _dataContext.GroupLedger.InsertOnSubmit(dbRow);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                // Mapping after SubmitChanges puts whatever the context writes back onto the row
                // during the insert into the reply.
                return _mapper.Map<GroupLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original exception and stack trace whether or not the
                // setting allows logging.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        [HttpDelete]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("DeleteById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public IHttpActionResult DeleteById(int id)
        {
            try
            {
                // A missing Id throws before DeleteOnSubmit, so nothing is queued; the delete
                // itself runs in SubmitChanges.
                var dbRow = _dataContext.GroupLedger.FirstOrDefault(x => x.Id == id);
                if (dbRow == null)
                {
                    throw new NotFoundException("GroupLedger Id not found:" + id);
                }

                _dataContext.GroupLedger.DeleteOnSubmit(dbRow);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("DeleteById", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("GetByCode/{code}")]
        [DynamicFilter]
        [AccountingFilter]
        public GroupLedgerDto GetByCode(int code)
        {
            try
            {
                // With several rows sharing a Code, the one returned is whichever the database
                // yields first, as no order is given.
                var dbRow = _dataContext.GroupLedger.FirstOrDefault(x => x.Code == code);
                if (dbRow == null)
                {
                    throw new NotFoundException("GroupLedger Code not found:" + code);
                }

                return _mapper.Map<GroupLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("GetByCode", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("GetById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public GroupLedgerDto GetById(int id)
        {
            try
            {
                var dbRow = _dataContext.GroupLedger.FirstOrDefault(x => x.Id == id);
                if (dbRow == null)
                {
                    throw new NotFoundException("GroupLedger Id not found:" + id);
                }

                return _mapper.Map<GroupLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("GetById", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("GetListOfAll/{justActive}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GroupLedgerDto> GetListOfAll(bool justActive)
        {
            try
            {
                // Reads every GroupLedger row into memory with no filter or paging.
                var dbList = _dataContext.GroupLedger.ToList();
                return _mapper.Map<List<GroupLedgerDto>>(dbList);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("GetListOfAll", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GroupLedger"})]
        [Route("GetListOfAllWithLookup")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GroupLedgerWithLookupDto> GetListOfAllWithLookup()
        {
            try
            {
                // Reads the whole GroupLedgerWithLookup set and maps it to
                // GroupLedgerWithLookupDto, kept apart from the plain GroupLedger list above.
                var dbList = _dataContext.GroupLedgerWithLookup.ToList();
                return _mapper.Map<List<GroupLedgerWithLookupDto>>(dbList);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GroupLedgerController").LogException("GetListOfAllWithLookup", ex);
                throw;
            }
        }
    }
}
