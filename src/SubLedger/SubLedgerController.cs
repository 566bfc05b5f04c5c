/*
 * Exposes HTTP endpoints under Api/Accounting/SubLedger that create, update, delete and read
 * sub-ledger rows through an injected LINQ to SQL data context, and returns them as DTOs mapped
 * with AutoMapper. The routed actions share one pattern: build a query on SubLedger or
 * SubLedgerFull, throw NotFoundException when a single row is missing or when a lookup that must
 * return rows comes back empty, and then map the entities. Writes go through the context's change
 * tracking and are sent to the database with SubmitChanges. Each routed action body sits in a
 * try/catch that logs the exception only when a server setting turns logging on, and then rethrows
 * it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.SubLedger;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System.Net.Http;
using CodeSmith.Data.Linq;
using AutoMapper;
using Dallerel.EltarelLoggerCore;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;
using Newtonsoft.Json;
using System.Data.Linq;
using FarsiLibrary.Utils;
namespace SeldaVia.Accounting.Controllers.SubLedger
{
    /// <summary>
    /// Every routed action carries the DynamicFilter and AccountingFilter attributes, and its route
    /// is appended to the prefix; GetById, for example, is reached at
    /// Api/Accounting/SubLedger/GetById/{id}.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [RoutePrefix("Api/Accounting/SubLedger")]
    public class SubLedgerController : ApiController, ApiBaseOperations<SubLedgerDto>
    {
        /// <summary>
        /// Shared by all actions in one controller instance; it tracks entities that were loaded or
        /// inserted, so later SubmitChanges calls write every pending change it holds.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        /// <summary>
        /// Converts SubLedger and SubLedgerFull entities, and lists of them, into the DTO types
        /// returned to callers.
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// Both dependencies are supplied by whatever resolves the controller; nothing here creates
        /// or disposes them.
        /// </summary>
        public SubLedgerController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        /// <summary>
        /// Serves both create and update, choosing by the incoming Id; the returned DTO is mapped
        /// from the entity after the save.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        [AccountingFilter]
        public SubLedgerDto CreateOrUpdate([FromBody] SubLedgerDto entity)
        {
            try
            {
                // A positive Id means update an existing row; zero or a negative Id falls through
                // to insert a new one.
                if (entity.Id > 0)
                {
                    // Loads the tracked entity so the assignments below are picked up as changes
                    // by SubmitChanges.
                    var subLedger = _dataContext.SubLedger
                    .FirstOrDefault(x => x.Id == entity.Id);

                    if (subLedger == null)
                    {
                        // An unknown Id is reported as not found instead of being turned into an
                        // insert.
                        throw new NotFoundException("SubLedger Id not found:" + entity.Id);
                    }

                    // Partial update: a null string, a Code, BalanceKindID or GeneralLedgerID of
                    // zero or below, and a nullable left unset all mean keep the stored value. For
                    // example, {Id=5, Title="Cash", Code=0} changes only the title of row 5 and
                    // leaves its code as it was.
                    if (entity.Title != null) subLedger.Title = entity.Title;
                    if (entity.Comment != null) subLedger.Comment = entity.Comment;
                    if (entity.LatinTitle != null) subLedger.LatinTitle = entity.LatinTitle;
                    if (entity.Code > 0) subLedger.Code = entity.Code;
                    if (entity.BalanceKindID > 0) subLedger.BalanceKindID = entity.BalanceKindID;
                    // OppositeSubLedgerID can be set this way but not cleared, because a null in
                    // the DTO is read as no change.
                    if (entity.OppositeSubLedgerID.HasValue) subLedger.OppositeSubLedgerID = entity.OppositeSubLedgerID.Value;
                    if (entity.GeneralLedgerID > 0) subLedger.GeneralLedgerID = entity.GeneralLedgerID;
                    // Only a value that is present overwrites Active, so an update can deactivate
                    // or reactivate a row without touching its other fields.
                    if (entity.Active.HasValue) subLedger.Active = entity.Active.Value;
                    if (entity.HasTrackNo.HasValue) subLedger.HasTrackNo = entity.HasTrackNo.Value;
                    if (entity.IsBudget.HasValue) subLedger.IsBudget = entity.IsBudget.Value;
                    if (entity.RequireTrackNo.HasValue) subLedger.RequireTrackNo = entity.RequireTrackNo.Value;
                    // ContinueOnConflict makes LINQ to SQL attempt every pending change and report
                    // all concurrency conflicts together at the end, as a ChangeConflictException
                    // that reaches the catch below.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    // The mapped entity now holds the stored values plus any changes applied
                    // above, not just the fields the caller sent.
                    return _mapper.Map<SubLedgerDto>(subLedger);
                }
                else
                {
                    // New rows always start active, whatever entity.Active holds. The nullable
                    // flags default to false when missing, while OppositeSubLedgerID keeps its
                    // null.
                    var newSubLedger = new MSPOSL2S.SubLedger
                    {
                        GeneralLedgerID = entity.GeneralLedgerID,
                        Code = entity.Code,
                        Title = entity.Title,
                        LatinTitle = entity.LatinTitle,
                        Active = true,
                        Comment = entity.Comment,
                        BalanceKindID = entity.BalanceKindID,
                        OppositeSubLedgerID = entity.OppositeSubLedgerID,
                        IsBudget = entity.IsBudget.GetValueOrDefault(),
                        HasTrackNo = entity.HasTrackNo.GetValueOrDefault(),
                        RequireTrackNo = entity.RequireTrackNo.GetValueOrDefault()
                    };
                    // InsertOnSubmit only queues the row; nothing reaches the database until
                    // SubmitChanges on the next line.
                    _dataContext.SubLedger.InsertOnSubmit(newSubLedger);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    // Mapping happens after the submit, so any values the database generated on
                    // insert, such as the key, are expected to be on newSubLedger by now.
                    return _mapper.Map<SubLedgerDto>(newSubLedger);
                }
            }
            catch (Exception ex)
            {
                // Logging depends on a global setting, but the rethrow happens in every case;
                // plain throw keeps the original stack trace.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes by primary key and answers 200 with no body.
        /// </summary>
        [HttpDelete]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("DeleteById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public IHttpActionResult DeleteById(int id)
        {
            try
            {
                var subLedger = _dataContext.SubLedger
                    .FirstOrDefault(x => x.Id == id);

                if (subLedger == null)
                {
                    // A missing row raises NotFoundException before anything is queued, so no
                    // delete is attempted.
                    throw new NotFoundException("SubLedger Id not found:" + id);
                }
                // The row is first marked for deletion and then removed by the submit; a database
                // error, such as a constraint failure, comes out of SubmitChanges and is rethrown
                // by the catch.
                _dataContext.SubLedger.DeleteOnSubmit(subLedger);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("DeleteById", ex);
                throw;
            }
        }

        /// <summary>
        /// Looks up by the Code column instead of the key; if several rows share a code,
        /// FirstOrDefault returns just one of them.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetByCode/{code}")]
        [DynamicFilter]
        [AccountingFilter]
        public SubLedgerDto GetByCode(int code)
        {
            try
            {
                // Include names GeneralLedger as a related row to bring back with the sub-ledger,
                // so the mapper has it when building the DTO.
                var subLedger = _dataContext.SubLedger.Include(x => x.GeneralLedger)
                    .FirstOrDefault(x => x.Code == code);

                if (subLedger == null)
                {
                    throw new NotFoundException("SubLedger Code not found:" + code);
                }

                return _mapper.Map<SubLedgerDto>(subLedger);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetByCode", ex);
                throw;
            }
        }

        /// <summary>
        /// Same lookup as GetByCode, but by primary key.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public SubLedgerDto GetById(int id)
        {
            try
            {
                var subLedger = _dataContext.SubLedger.Include(x => x.GeneralLedger)
                    .FirstOrDefault(x => x.Id == id);

                if (subLedger == null)
                {
                    throw new NotFoundException("SubLedger Id not found:" + id);
                }
           
                return _mapper.Map<SubLedgerDto>(subLedger);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetById", ex);
                throw;
            }
        }

        /// <summary>
        /// A POST body carries the filter. Every condition that is supplied narrows the result
        /// further (they combine as AND), and leaving them all out returns every sub-ledger.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetByFilter")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerDto> GetByFilter([FromBody] SubLedgerGetByFilterDto dto)
        {
            try
            {
                var result = _dataContext.SubLedger.Include(x => x.GeneralLedger);
                // Title must match exactly; null and empty strings both mean no title filter.
                if (!string.IsNullOrEmpty(dto.Title))
                    result = result.Where(x => x.Title == dto.Title);
                if (dto.Active.HasValue)
                    result = result.Where(x => x.Active == dto.Active.Value);
                // The detail-ledger-kind filter goes through the SubLedgerDetailLedgerKind link
                // table: it keeps sub-ledgers whose Id appears there with that kind and, if
                // DetailLevelKind is given, also that level.
                if (dto.DetailLedgerKindId.HasValue)
                {
                    var dlQuery = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.DetailLedgerKindID == dto.DetailLedgerKindId.Value);
                    if (dto.DetailLevelKind.HasValue)
                    {
                        dlQuery = dlQuery.Where(x => x.DetailLevelKind == dto.DetailLevelKind.Value);
                    }
                    // ToList inside the predicate materialises the matching SubLedgerIDs from
                    // dlQuery into a list before the main query is evaluated.
                    result = result.Where(x => dlQuery.Select(s => s.SubLedgerID).ToList().Contains(x.Id));

                }
                // An empty result is reported as NotFoundException rather than an empty list; Any
                // runs one query and the Map call below runs the full query again.
                if (!result.Any())
                {
                    throw new NotFoundException("No SubLedger Found with provided filter!");
                }

                return _mapper.Map<List<SubLedgerDto>>(result);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetByFilter", ex);
                throw;
            }
        }

        /// <summary>
        /// Joins through the navigation property, so the match is on the parent general ledger's
        /// Code and not on the foreign key value.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetByGeneralLedgerCode/{generalLedgerCode}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerDto> GetByGeneralLedgerCode(int generalLedgerCode)
        {
            try
            {
                var result = _dataContext.SubLedger.Include(x => x.GeneralLedger)
                    .Where(x => x.GeneralLedger.Code == generalLedgerCode);

                // As with GetByFilter, an empty match throws instead of returning an empty list.
                if (!result.Any())
                {
                    throw new NotFoundException("SubLedger not found with GeneralLedger Code:" + generalLedgerCode);
                }

                return _mapper.Map<List<SubLedgerDto>>(result);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetByGeneralLedgerCode", ex);
                throw;
            }
        }

        /// <summary>
        /// Filters two levels up, through the general ledger's GroupLedger, on that group ledger's
        /// Code.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetByGroupLedgerCode/{groupLedgerCode}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerDto> GetByGroupLedgerCode(int groupLedgerCode)
        {
            try
            {
                var result = _dataContext.SubLedger.Include(x => x.GeneralLedger)
                    .Where(x => x.GeneralLedger.GroupLedger.Code == groupLedgerCode);

                if (!result.Any())
                {
                    throw new NotFoundException("SubLedger not found with GroupLedger Code:" + groupLedgerCode);
                }

                return _mapper.Map<List<SubLedgerDto>>(result);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetByGroupLedgerCode", ex);
                throw;
            }
        }

        public SubLedgerDto GetByTitle([FromBody] GetByTitleDto dto)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// justActive is part of the route, for example GetListOfAll/true. False returns active and
        /// inactive rows alike, and unlike the lookups above an empty table yields an empty list,
        /// not an exception.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetListOfAll/{justActive}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerDto> GetListOfAll(bool justActive)
        {
            try
            {
                var subLedgers = _dataContext.SubLedger.Include(x => x.GeneralLedger);

                if (justActive)
                    subLedgers = subLedgers.Where(x => x.Active);
                return _mapper.Map<List<SubLedgerDto>>(subLedgers);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetListOfAll", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every row of SubLedgerFull mapped to SubLedgerFullDto, with no filtering, paging
        /// or Include.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetListOfAllFull")]
        [DynamicFilter]
        [AccountingFilter]
        public List<SubLedgerFullDto> GetListOfAllFull()
        {
            try
            {
                var subLedgers = _dataContext.SubLedgerFull;
                return _mapper.Map<List<SubLedgerFullDto>>(subLedgers);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetListOfAllFull", ex);
                throw;
            }
        }

        /// <summary>
        /// Filtered, sorted and paged listing. The total count is taken over the whole filtered set
        /// before paging, so clients can draw pagers.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetListOfAllPagination")]
        [DynamicFilter]
        [AccountingFilter]
        public PagedAndFilteredOutputDto<SubLedgerDto> GetListOfAllPagination([FromBody] GetListOfAllSubLedgerInputDto dto)
        {
            try
            {
                // Declared as IQueryable so the Where calls below can be chained onto it.
                IQueryable<MSPOSL2S.SubLedger> result = _dataContext.SubLedger;
                if (!string.IsNullOrEmpty(dto.Filter))
                {
                    // Filter arrives as a JSON string in the same shape as
                    // SubLedgerGetByFilterDto. Malformed JSON throws here and goes through the
                    // catch, while the JSON literal null deserialises to null and is skipped.
                    var filter = JsonConvert.DeserializeObject<SubLedgerGetByFilterDto>(dto.Filter);
                    if(filter != null )
                    {
                        if (!string.IsNullOrEmpty(filter.Title))
                            result = result.Where(x => x.Title == filter.Title);
                        if (filter.Active.HasValue)
                            result = result.Where(x => x.Active == filter.Active.Value);
                        if (filter.DetailLedgerKindId.HasValue)
                        {
                            var dlQuery = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.DetailLedgerKindID == filter.DetailLedgerKindId.Value);
                            if (filter.DetailLevelKind.HasValue)
                            {
                                dlQuery = dlQuery.Where(x => x.DetailLevelKind == filter.DetailLevelKind.Value);
                            }
                            result = result.Where(x => dlQuery.Select(s => s.SubLedgerID).Contains(x.Id));
                        }
                    }
                }
                // ModelFilter is a second, already-typed filter. When both it and Filter are
                // supplied, their conditions are all applied, so a row has to satisfy both.
                if (dto.ModelFilter != null)
                {
                    if (!string.IsNullOrEmpty(dto.ModelFilter.Title))
                        result = result.Where(x => x.Title == dto.ModelFilter.Title);
                    if (dto.ModelFilter.Active.HasValue)
                        result = result.Where(x => x.Active == dto.ModelFilter.Active.Value);
                    if (dto.ModelFilter.DetailLedgerKindId.HasValue)
                    {
                        var dlQuery = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.DetailLedgerKindID == dto.ModelFilter.DetailLedgerKindId.Value);
                        if (dto.ModelFilter.DetailLevelKind.HasValue)
                        {
                            dlQuery = dlQuery.Where(x => x.DetailLevelKind == dto.ModelFilter.DetailLevelKind.Value);
                        }
                        result = result.Where(x => dlQuery.Select(s => s.SubLedgerID).Contains(x.Id));
                    }
                }
                // Counted after filtering but before paging, so TotalCount is the number of
                // matching rows, not the size of the returned page.
                var totalItems = result.Count();
                var pageSize = dto.PageSize;
                // totalPages rounds up a partly filled last page: 23 matching rows with PageSize
                // 10 give 23/10 = 2.3, which Math.Ceiling turns into 3.
                var totalPages = (int)Math.Ceiling((double)totalItems / pageSize);
                // ApplyPaginationAndSorting receives the whole input DTO and works on the filtered
                // query; the count above must come before it or the count would only cover one
                // page.
                result = result.ApplyPaginationAndSorting(dto);
                // Include is added after paging, so related general ledgers are requested only for
                // the rows on the returned page, and ToList runs the query once.
                var resultValue = result
                    .Include(x => x.GeneralLedger)
                    .ToList();
                return new PagedAndFilteredOutputDto<SubLedgerDto>
                {
                    Result = _mapper.Map<List<SubLedgerDto>>(resultValue),
                    TotalCount = totalItems,
                    TotalPages = totalPages
                };
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetListOfAllPagination", ex);
                throw;
            }
        }

        /// <summary>
        /// Same filtering, counting and paging as GetListOfAllPagination, but over SubLedgerFull,
        /// returning SubLedgerFullDto with no related rows included.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / SubLedger" })]
        [Route("GetListOfAllPaginationFull")]
        [DynamicFilter]
        [AccountingFilter]
        public PagedAndFilteredOutputDto<SubLedgerFullDto> GetListOfAllPaginationFull([FromBody] GetListOfAllSubLedgerInputDto dto)
        {
            try
            {
                // The filter conditions below need SubLedgerFull to expose Title, Active and Id
                // like SubLedger does; the detail-ledger-kind filter still matches Id against
                // SubLedgerDetailLedgerKind.SubLedgerID.
                IQueryable<SubLedgerFull> result = _dataContext.SubLedgerFull;
                if (!string.IsNullOrEmpty(dto.Filter))
                {
                    var filter = JsonConvert.DeserializeObject<SubLedgerGetByFilterDto>(dto.Filter);
                    if (filter != null)
                    {
                        if (!string.IsNullOrEmpty(filter.Title))
                            result = result.Where(x => x.Title == filter.Title);
                        if (filter.Active.HasValue)
                            result = result.Where(x => x.Active == filter.Active.Value);
                        if (filter.DetailLedgerKindId.HasValue)
                        {
                            var dlQuery = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.DetailLedgerKindID == filter.DetailLedgerKindId.Value);
                            if (filter.DetailLevelKind.HasValue)
                            {
                                dlQuery = dlQuery.Where(x => x.DetailLevelKind == filter.DetailLevelKind.Value);
                            }
                            result = result.Where(x => dlQuery.Select(s => s.SubLedgerID).Contains(x.Id));
                        }
                    }
                }
                if (dto.ModelFilter != null)
                {
                    if (!string.IsNullOrEmpty(dto.ModelFilter.Title))
                        result = result.Where(x => x.Title == dto.ModelFilter.Title);
                    if (dto.ModelFilter.Active.HasValue)
                        result = result.Where(x => x.Active == dto.ModelFilter.Active.Value);
                    if (dto.ModelFilter.DetailLedgerKindId.HasValue)
                    {
                        var dlQuery = _dataContext.SubLedgerDetailLedgerKind.Where(x => x.DetailLedgerKindID == dto.ModelFilter.DetailLedgerKindId.Value);
                        if (dto.ModelFilter.DetailLevelKind.HasValue)
                        {
                            dlQuery = dlQuery.Where(x => x.DetailLevelKind == dto.ModelFilter.DetailLevelKind.Value);
                        }
                        result = result.Where(x => dlQuery.Select(s => s.SubLedgerID).Contains(x.Id));
                    }
                }
                // As in the non-full version, the total is taken before ApplyPaginationAndSorting
                // cuts the query down to one page.
                var totalItems = result.Count();
                var pageSize = dto.PageSize;
                var totalPages = (int)Math.Ceiling((double)totalItems / pageSize);
                result = result.ApplyPaginationAndSorting(dto);
                var resultValue = result
                    .ToList();
                return new PagedAndFilteredOutputDto<SubLedgerFullDto>
                {
                    Result = _mapper.Map<List<SubLedgerFullDto>>(resultValue),
                    TotalCount = totalItems,
                    TotalPages = totalPages
                };
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(typeof(SubLedgerController).Name)
                        .LogException("GetListOfAllPaginationFull", ex);
                throw;
            }
        }
    }
}
