/*
 * Serves HTTP endpoints under Api/Accounting/GeneralLedger that create, update, delete and read
 * general ledger rows through a LINQ to SQL data context, converting rows to DTOs with an injected
 * AutoMapper instance. Writes find or build a row, queue the change on the context and persist it
 * with SubmitChanges in the same request, then map the row back for the reply. Reads query the
 * context and map what they find, raising NotFoundException when a lookup comes back empty. Every
 * action catches any exception, including its own NotFoundException, logs it under this
 * controller's session only when ShowClientRequestLogOnServer is set, and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using AutoMapper;
using CodeSmith.Data.Linq;
using Gurock.SmartInspect;
using MSPOSL2S;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.GeneralLedger;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.GeneralLedger
{
    /// <summary>
    /// Each action is reached at this prefix plus its Route value, for example GET
    /// Api/Accounting/GeneralLedger/GetById/5, and every action carries the DynamicFilter and
    /// AccountingFilter attributes.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [RoutePrefix("Api/Accounting/GeneralLedger")]
    public class GeneralLedgerController : ApiController, ApiBaseOperations<GeneralLedgerDto>
    {
        /// <summary>
        /// Every action queries and submits through this context; rows it loads are tracked, so
        /// edits made to them are written by the next SubmitChanges.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        /// <summary>
        /// Converts rows to GeneralLedgerDto or GeneralLedgerFullDto; which fields carry over is
        /// set by its configuration, not by this class.
        /// </summary>
        private readonly IMapper _mapper;

        public GeneralLedgerController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        [AccountingFilter]
        public GeneralLedgerDto CreateOrUpdate([FromBody] GeneralLedgerDto entity)
        {
            MSPOSL2S.GeneralLedger dbRow;
            try
            {
                // A positive Id means update an existing row; zero or a negative Id falls through
                // to insert, and the Id sent is not copied onto the new row.
                if (entity.Id > 0)
                {
                    dbRow = _dataContext.GeneralLedger.FirstOrDefault(x => x.Id == entity.Id);
                    if (dbRow == null)
                    {
                        throw new NotFoundException("GeneralLedger Id not found:" + entity.Id);
                    }

                    // Only supplied values overwrite: a null string, or a Code or GroupLedgerID of
                    // zero or less, leaves the stored value as it was, so an update cannot clear a
                    // text field or set a number to zero; sending Id 7 with only Title set changes
                    // only row 7's Title.
                    if (entity.Title != null) dbRow.Title = entity.Title;
                    if (entity.Comment != null) dbRow.Comment = entity.Comment;
                    if (entity.LatinTitle != null) dbRow.LatinTitle = entity.LatinTitle;
                    if (entity.Code > 0) dbRow.Code = entity.Code;
                    if (entity.GroupLedgerID > 0) dbRow.GroupLedgerID = entity.GroupLedgerID;

                    // ContinueOnConflict has LINQ to SQL attempt every pending change and report
                    // all concurrency conflicts together in one ChangeConflictException instead of
                    // stopping at the first.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // The tracked row is mapped after the save, so the reply shows the merged
                    // state, including fields the request left out.
                    return _mapper.Map<GeneralLedgerDto>(dbRow);
                }

                // New rows take each field from the request as sent, nulls and zeros included,
                // unlike the update path above.
                dbRow = new MSPOSL2S.GeneralLedger
                {
                    Code = entity.Code,
                    Comment = entity.Comment,
                    GroupLedgerID = entity.GroupLedgerID,
                    LatinTitle = entity.LatinTitle,
                    Title = entity.Title
                };
                _dataContext.GeneralLedger.InsertOnSubmit(dbRow);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                // Mapping after SubmitChanges means whatever the context writes back onto the row
                // during the insert is part of the reply.
                return _mapper.Map<GeneralLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                // Logging depends on a global setting; either way the bare throw rethrows the
                // original exception with its stack trace, so the caller gets the
                // NotFoundException or database error unchanged.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        [HttpDelete]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("DeleteById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public IHttpActionResult DeleteById(int id)
        {
            try
            {
                // A missing Id throws before anything is queued; otherwise the delete is only
                // queued by DeleteOnSubmit and reaches the database in SubmitChanges.
                var dbRow = _dataContext.GeneralLedger.FirstOrDefault(x => x.Id == id);
                if (dbRow == null)
                {
                    throw new NotFoundException("GeneralLedger Id not found:" + id);
                }

                _dataContext.GeneralLedger.DeleteOnSubmit(dbRow);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("DeleteById", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetByCode/{code}")]
        [DynamicFilter]
        [AccountingFilter]
        public GeneralLedgerDto GetByCode(int code)
        {
            try
            {
                // If several rows share a Code, FirstOrDefault returns whichever the database
                // yields first, since no order is given.
                var dbRow = _dataContext.GeneralLedger.FirstOrDefault(x => x.Code == code);
                if (dbRow == null)
                {
                    throw new NotFoundException("GeneralLedger Code not found:" + code);
                }

                return _mapper.Map<GeneralLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetByCode", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetByGroupLedgerId/{groupLedgerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GeneralLedgerDto> GetByGroupLedgerId(int groupLedgerId)
        {
            try
            {
                // The query is deferred: Any runs one database query to test for rows and ToList
                // runs a second to fetch them.
                var dbRows = _dataContext.GeneralLedger.Where(x => x.GroupLedgerID == groupLedgerId) ;
                // A group with no ledgers is reported as NotFoundException, not as an empty list.
                if (!dbRows.Any())
                {
                    throw new NotFoundException("GeneralLedgers By GroupLedgerId:" + groupLedgerId + " not found!");
                }

                return _mapper.Map<List<GeneralLedgerDto>>(dbRows.ToList());
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetByGroupLedgerId", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetByGroupLedgerCode/{groupLedgerCode}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GeneralLedgerDto> GetByGroupLedgerCode(int groupLedgerCode)
        {
            try
            {
                // Filtering through the GroupLedger association matches ledgers by their group's
                // Code, which LINQ to SQL turns into a join; a code with no group and a group with
                // no ledgers both give the same NotFoundException.
                var dbRows = _dataContext.GeneralLedger.Where(x => x.GroupLedger.Code == groupLedgerCode) ;
                if (!dbRows.Any())
                {
                    throw new NotFoundException("GeneralLedgers By groupLedgerCode:" + groupLedgerCode + " not found!");
                }

                return _mapper.Map<List<GeneralLedgerDto>>(dbRows.ToList());
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetByGroupLedgerCode", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public GeneralLedgerDto GetById(int id)
        {
            try
            {
                var dbRow = _dataContext.GeneralLedger.FirstOrDefault(x => x.Id == id);
                if (dbRow == null)
                {
                    throw new NotFoundException("GeneralLedger Id not found:" + id);
                }

                return _mapper.Map<GeneralLedgerDto>(dbRow);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetById", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetListOfAll/{justActive}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GeneralLedgerDto> GetListOfAll(bool justActive)
        {
            try
            {
                // Include asks for each row's GroupLedger to be loaded with it; the query itself
                // runs only when the mapper enumerates it.
                var dbList = _dataContext.GeneralLedger.Include(x => x.GroupLedger);
                return _mapper.Map<List<GeneralLedgerDto>>(dbList);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetListOfAll", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] {"Accounting / GeneralLedger"})]
        [Route("GetListOfAllFull")]
        [DynamicFilter]
        [AccountingFilter]
        public List<GeneralLedgerFullDto> GetListOfAllFull()
        {
            try
            {
                // Loads every row of GeneralLedgerFull into memory before mapping, with no filter
                // or paging.
                var dbList = _dataContext.GeneralLedgerFull.ToList();
                return _mapper.Map<List<GeneralLedgerFullDto>>(dbList);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("GeneralLedgerController").LogException("GetListOfAllFull", ex);
                throw;
            }
        }
    }
}
