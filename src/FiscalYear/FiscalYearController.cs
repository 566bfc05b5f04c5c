/*
 * Exposes the accounting fiscal-year table as Web API endpoints: start and end dates, the year
 * that contains a date, the latest year, lookup by year number, create or update, delete, and a
 * paged list. Every action queries or changes the injected data context's FiscalYear table and
 * maps rows to DTOs with the injected mapper. When no row exists for the requested year, the start
 * and end endpoints compute the date from the Persian calendar (month 1 day 1, or the last day of
 * month 12) and convert it to Gregorian. Every action catches any exception, logs it only when the
 * ShowClientRequestLogOnServer setting is on, and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using FarsiLibrary.Utils;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.FiscalYear;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Newtonsoft.Json;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.FiscalYear
{
    [RoutePrefix("Api/Accounting/FiscalYear")]
    public class FiscalYearController : ApiController
    {
        /// <summary>
        /// LINQ to SQL context shared by all actions; entities it returns are change-tracked, so
        /// edits to them are written only when SubmitChanges is called.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;
        #region Ctor

        public FiscalYearController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }
        #endregion Ctor

        /// <summary>
        /// /Accounting/FiscalYear/GetStartOfFiscalYear
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetStartOfFiscalYear")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpPost]
        public DateTime GetStartOfFiscalYear([FromBody]GetStartEndFiscalYearInputDto input)
        {
            DateTime res;
            try
            {
                // With no year given, the "latest" year is the row with the highest Year value,
                // not the row whose range contains today; only an empty table falls back to a
                // computed date.
                if (input.FiscalYear == null)
                {
                    var query = _dataContext.FiscalYear.OrderByDescending(x=>x.Year);
                    var item = query.FirstOrDefault();
                    if (item != null) return item.StartYear;
                    // Fallback is day 1 of month 1 of the current Persian year, e.g. 1402/1/1
                    // converts to 21 March 2023.
                    var persianDate = new PersianDate(PersianDate.Now.Year,1,1);
                    res = persianDate.ToGregorianDateTime();
                    return res;
                }
                // If several rows share the same Year, the first row the query returns is used.
                var years = _dataContext.FiscalYear.Where(x => x.Year == input.FiscalYear.Value);
                var fiscalYear = years.FirstOrDefault();
                if (fiscalYear != null)
                {
                    res = fiscalYear.StartYear;
                    return res;
                }
                // The computed date is only returned, never saved, so a year missing from the
                // table keeps yielding the calendar default.
                var firstDay = new PersianDate(input.FiscalYear.Value,1,1);
                res = firstDay.ToGregorianDateTime();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetStartOfFiscalYear),ex);
                // A bare throw keeps the original exception and stack trace, so callers see the
                // same failure whether or not it was logged.
                throw;
            }

            // Reached only when a year was supplied but no stored row matched it; every other
            // successful path returns earlier.
            return res;    
        }
        

        /// <summary>
        /// /Accounting/FiscalYear/GetEndOfFiscalYear
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetEndOfFiscalYear")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpPost]
        public DateTime GetEndOfFiscalYear([FromBody]GetStartEndFiscalYearInputDto input)
        {
            DateTime res;
            try
            {
                if (input.FiscalYear == null)
                {
                    var query = _dataContext.FiscalYear.OrderByDescending(x => x.Year);
                    var item = query.FirstOrDefault();
                    if (item != null) return item.EndYear;
                    // Month 12 has 29 days in a common Persian year and 30 in a leap year, so day
                    // 29 is the default and is replaced by day 30 when the leap check passes.
                    var persianDate = new PersianDate(PersianDate.Now.Year, 12, 29);
                    var calendar = new System.Globalization.PersianCalendar();
                    // The leap check uses the same year, PersianDate.Now.Year, that built the date
                    // above, so the day chosen matches that year.
                    if (calendar.IsLeapYear(PersianDate.Now.Year))
                    {
                        persianDate = new PersianDate(PersianDate.Now.Year, 12, 30);
                    }
                    res = persianDate.ToGregorianDateTime();
                    return res;
                }
                var years = _dataContext.FiscalYear.Where(x => x.Year == input.FiscalYear.Value);
                var fiscalYear = years.FirstOrDefault();
                // A stored EndYear is returned exactly as saved, with no calendar adjustment.
                if (fiscalYear != null) return fiscalYear.EndYear;

                // Same last-day rule as the no-input branch, but applied to the requested year,
                // which need not be the current one.
                var lastDay = new PersianDate(input.FiscalYear.Value, 12, 29);
                var persianCalendar = new System.Globalization.PersianCalendar();
                if (persianCalendar.IsLeapYear(input.FiscalYear.Value))
                {
                    lastDay = new PersianDate(input.FiscalYear.Value, 12, 30);
                }
                res = lastDay.ToGregorianDateTime();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetEndOfFiscalYear), ex);
                throw;
            }
            return res;            
        }
        /// <summary>
        /// /Accounting/FiscalYear/GetFiscalYearFromDate
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetFiscalYearFromDate/{dt}")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpGet]
        public FiscalYearDto GetFiscalYearFromDate(DateTime dt)
        {
            try
            {
                // ExecuteQuery turns {0} into a SQL parameter holding dt; BETWEEN is inclusive, so
                // a date equal to StartYear or EndYear also matches.
                var result = _dataContext.ExecuteQuery(typeof(FiscalYearDto),
                       @"SELECT [Id],[Year] FROM [Accounting].[FiscalYear]
                WHERE {0} BETWEEN StartYear AND EndYear", dt);
                // Only Id and Year are selected, so other FiscalYearDto properties keep their
                // default values; if ranges overlap, the first row returned wins since there is no
                // ORDER BY.
                var list = result.Cast<FiscalYearDto>().ToList();
                if (list.Any()) return list.First();
                // This exception is also caught below, so it is logged and rethrown like any other
                // error.
                throw new NotFoundException("No Fiscal Year defined for Date:" + dt);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetFiscalYearFromDate), ex);
                throw;
            }
        }



        /// <summary>
        /// /Accounting/FiscalYear/GetCurrentFiscalYear
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetCurrentFiscalYear")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpGet]
        public FiscalYearDto GetCurrentFiscalYear()
        {
            try
            {
                // Current means the highest Year number; unlike the start and end endpoints, an
                // empty table has no computed fallback and ends in NotFoundException.
                var query = _dataContext.FiscalYear.OrderByDescending(x => x.Year);
                var item = query.FirstOrDefault();
                if (item == null)
                {
                    throw new NotFoundException("No Fiscal Year defined!");
                }
                var fiscalyearDto = _mapper.Map<FiscalYearDto>(item);
                return fiscalyearDto;
                
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetCurrentFiscalYear), ex);
                throw;
            }
        }
        

        /// <summary>
        /// /Accounting/FiscalYear/GetFiscalYearByYear
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetFiscalYearByYear/{year}")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [HttpGet]
        [DynamicFilter]
        public FiscalYearDto GetFiscalYearByYear(short year)
        {
            try
            {
                // The year comes from the route segment and is bound as a short, so values outside
                // the short range do not reach this query.
                var fiscalYear= _dataContext.FiscalYear.FirstOrDefault(x => x.Year == year);
                if(fiscalYear==null) throw new NotFoundException($"fiscal year not found!:{year}");
                return _mapper.Map<FiscalYearDto>(fiscalYear);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetFiscalYearByYear), ex);
                throw;
            }
        }


        /// <summary>
        /// /Accounting/FiscalYear/CreateOrUpdate
        /// </summary>
        /// <returns>Result</returns>
        [Route("CreateOrUpdate")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpPost]
        public FiscalYearDto CreateOrUpdate([FromBody] CreateOrUpdateFiscalYearDto entity)
        {
            try
            {
                // An Id above zero selects the update path; zero or a negative Id always inserts a
                // new row.
                if (entity.Id > 0)
                {
                    var item = _dataContext.FiscalYear.FirstOrDefault(x => x.Id == entity.Id);
                    if (item == null) throw new NotFoundException("FiscalYear Id not found:" + entity.Id);
                    // Each field is copied only when supplied, so a request such as {Id: 5,
                    // EndYear: null} updates StartYear and Year but keeps the stored EndYear.
                    if (entity.StartYear != null) item.StartYear = entity.StartYear.Value;
                    if (entity.EndYear != null) item.EndYear = entity.EndYear.Value;
                    if (entity.Year != null) item.Year = entity.Year.Value;
                    // With ContinueOnConflict, LINQ to SQL attempts every pending change, then
                    // throws if any conflict was found; that exception reaches the shared catch.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // The response is mapped from the saved row, so fields left null in the
                    // request come back with their stored values.
                    return _mapper.Map<FiscalYearDto>(item);
                }

                // The whole DTO is mapped into a new entity, so unmapped or null values are
                // whatever the mapping produces for them.
                var fiscalYear = _mapper.Map<MSPOSL2S.FiscalYear>(entity);
                _dataContext.FiscalYear.InsertOnSubmit(fiscalYear);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                // The response is mapped from the same entity object after SubmitChanges, so any
                // values the context writes back to it on submit are included.
                return _mapper.Map<FiscalYearDto>(fiscalYear);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(CreateOrUpdate), ex);
                throw;
            }
        }


        /// <summary>
        /// /Accounting/FiscalYear/DeleteFiscalYearByExactYear
        /// </summary>
        /// <returns>Result</returns>
        [Route("DeleteFiscalYearByExactYear/{year}")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpDelete]
        public IHttpActionResult DeleteFiscalYearByExactYear(short year)
        {
            try
            {
                // Every row with this Year is deleted, so duplicates are all removed in one
                // submit.
                var fiscalYears = _dataContext.FiscalYear.Where(x => x.Year == year);
                // Any() runs its own query before the rows are loaded for deletion; no match ends
                // in NotFoundException instead of an empty success.
                if (fiscalYears.Any())
                {
                    _dataContext.FiscalYear.DeleteAllOnSubmit(fiscalYears);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                }
                else
                {
                    throw new NotFoundException($"Fiscal Year:{year} not found!");
                }

                return Ok();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(DeleteFiscalYearByExactYear), ex);
                throw;
            }

        }

        /// <summary>
        /// /Accounting/FiscalYear/GetListOfAllPagination
        /// </summary>
        /// <returns>Result</returns>
        [Route("GetListOfAllPagination")]
        [SwaggerOperation(Tags = new[] { "Accounting / FiscalYear" })]
        [DynamicFilter]
        [HttpPost]
        public PagedAndFilteredOutputDto<FiscalYearDto> GetListOfAllPagination([FromBody] GetListOfAllFiscalYearInputDto input)
        {
            try
            {
                IQueryable<MSPOSL2S.FiscalYear> fiscalYearList = _dataContext.FiscalYear;
                if (!string.IsNullOrEmpty(input.Filter))
                {
                    // Filter is parsed as JSON into a short, e.g. "1402" becomes 1402; text that
                    // is not a number throws and goes to the catch.
                    var year = JsonConvert.DeserializeObject<short>(input.Filter);
                    // Zero or a negative year leaves the query unfiltered, so the full table is
                    // listed.
                    if (year > 0)
                    {
                        fiscalYearList = fiscalYearList.Where(x => x.Year == year);
                    }
                }

                // The count runs before paging, so TotalCount covers every matching row, not just
                // the returned page.
                var totalCount = fiscalYearList.Count();
                var pageSize = input.PageSize;
                // Partial pages round up: 25 rows with PageSize 10 gives 2.5, which becomes 3
                // pages.
                var totalPages = (int)Math.Ceiling(totalCount / (double)pageSize);

                // Sorting and paging are added to the query by the helper; nothing is read for the
                // list until ToList runs it.
                fiscalYearList = PageOrderHelper.ApplyPaginationAndSorting(fiscalYearList, input);
                var list = fiscalYearList.ToList();

                return new PagedAndFilteredOutputDto<FiscalYearDto>
                {
                    Result = _mapper.Map<List<FiscalYearDto>>(list),
                    TotalCount = totalCount,
                    TotalPages = totalPages
                };
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession(nameof(FiscalYearController)).LogException(nameof(GetListOfAllPagination), ex);
                throw;
            }
        }
    }
}
