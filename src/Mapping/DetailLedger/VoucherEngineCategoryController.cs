/*
 * Exposes HTTP endpoints that read and upsert the VoucherEngineCategory link tying a category to a
 * detail ledger. Lookups either join Category to match its Code or filter on CategoryId directly,
 * and AutoMapper maps the first hit to a VoucherEngineCategoryDto; an empty result raises
 * NotFoundException. CreateOrUpdate checks both ids, then either rewrites DetailLedgerId on the
 * existing link or inserts a new one, and saves through the injected data context. Every action
 * logs an exception only when ShowClientRequestLogOnServer is set, then rethrows it unchanged.
 */
#region Using

using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.Mapping.DetailLedger;
using Dallerel.Models.Exceptions;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Data.Linq;
using System.Linq;
using System.Web.Http;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

#endregion

namespace SeldaVia.Accounting.Controllers.Mapping.DetailLedger
{
    [RoutePrefix("Api/Accounting/Mapping/DetailLedger/Category")]
    public partial class VoucherEngineCategoryController : ApiController, ApiBaseOperations<VoucherEngineCategoryDto>
    {
        #region Fields

        /// <summary>
        /// Source for both tables; it tracks the rows it returns, so a fetched link can be edited
        /// and saved with SubmitChanges.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores both dependencies as given; neither is checked for null.
        /// </summary>
        public VoucherEngineCategoryController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        #endregion

        #region Methods

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Category" })]
        [Route("GetByCategoryCode/{catcode}")]
        [DynamicFilter]
        public VoucherEngineCategoryDto GetByCategoryCode(string catcode)
        {
            try
            {
                // Joins each link to its Category row so the link can be found by the category's
                // Code rather than its numeric id; the result is still the link row.
                var links = from x in _dataContext.VoucherEngineCategory
                         join y in _dataContext.Category
                         on x.CategoryId equals y.Id
                         where y.Code == catcode
                         select x;
                // Any and First each run the query against the database; when several links match,
                // First takes one, and the query sets no order.
                if (links.Any())
                    return _mapper.Map<VoucherEngineCategoryDto>(links.First());

                // Thrown inside the try, so it also passes through the catch below, is logged when
                // enabled, and then reaches the caller.
                throw new NotFoundException(
                    $"CategoryDetailLedger not found for CategoryCode:{catcode}");
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCategoryController").LogException("GetByCategoryCode", ex);
                // A bare throw keeps the original exception and its stack trace, so callers see
                // NotFoundException or database errors as they were raised.
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Category" })]
        [Route("GetByCategoryId/{catid}")]
        [DynamicFilter]
        public VoucherEngineCategoryDto GetByCategoryId(int catid)
        {
            try
            {
                var links = _dataContext.VoucherEngineCategory.Where(x => x.CategoryId == catid);
                if (links.Any())
                    return _mapper.Map<VoucherEngineCategoryDto>(links.First());

                throw new NotFoundException(
                    "CategoryDetailLedger not found for CategoryId:" + catid);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCategoryController").LogException("GetByCategoryId", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Category" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        public VoucherEngineCategoryDto CreateOrUpdate([FromBody] VoucherEngineCategoryDto entity)
        {
            try
            {
                // Zero or negative ids are rejected before any query; for example, CategoryId 0
                // fails here with a plain Exception, not NotFoundException.
                if (entity.CategoryId <= 0)
                    throw new Exception("CategoryId is required!");

                if (entity.DetailLedgerId <= 0)
                    throw new Exception("DetailLedgerId is required!");

                // Links are keyed by CategoryId, so this lookup decides between updating and
                // inserting.
                var links = _dataContext.VoucherEngineCategory.Where(x => x.CategoryId == entity.CategoryId);
                if (links.Any())
                {
                    var link = links.First();
                    // Only DetailLedgerId is copied onto the tracked row, and other DTO fields are
                    // ignored. For example, an existing link for category 5 pointing to ledger 7,
                    // posted with ledger 12, now points to 12.
                    link.DetailLedgerId = entity.DetailLedgerId;
                    // ContinueOnConflict makes LINQ to SQL attempt all pending changes and report
                    // concurrency conflicts together afterwards, rather than stopping at the
                    // first.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    return _mapper.Map<VoucherEngineCategoryDto>(link);
                }


                // A new link is built from the whole DTO through AutoMapper, unlike the update
                // path.
                var newLink = _mapper.Map<VoucherEngineCategory>(entity);
                _dataContext.VoucherEngineCategory.InsertOnSubmit(newLink);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                return _mapper.Map<VoucherEngineCategoryDto>(newLink);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCategoryController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        #endregion
    }
}
