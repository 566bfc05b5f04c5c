/*
 * Serves HTTP endpoints that look up and upsert the VoucherEngineCustomer link that assigns a
 * detail ledger to a customer. Lookups either join Customer on its AccountNumber or filter
 * straight on CustomerId, and AutoMapper maps the first match to VoucherEngineCustomerDto; an
 * empty result becomes a NotFoundException. CreateOrUpdate validates the customer and ledger ids,
 * then either updates DetailLedgerId on an existing link or inserts a mapped new one, and submits
 * through the shared data context. Exceptions from any action are logged only when
 * ShowClientRequestLogOnServer is on, and are always rethrown.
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
    [RoutePrefix("Api/Accounting/Mapping/DetailLedger/Customer")]
    public partial class VoucherEngineCustomerController : ApiController, ApiBaseOperations<VoucherEngineCustomerDto>
    {
        #region Fields

        /// <summary>
        /// Supplies both the link and Customer tables and tracks the rows it returns, which lets
        /// CreateOrUpdate edit a fetched link in place.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        /// <summary>
        /// Converts between the link entity and its DTO in both directions.
        /// </summary>
        private readonly IMapper _mapper;

        #endregion

        #region Constructor

        public VoucherEngineCustomerController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        #endregion

        #region Methods

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Customer" })]
        [Route("GetByAccountNumber/{accountNumber}")]
        [DynamicFilter]
        public VoucherEngineCustomerDto GetByAccountNumber(string accountNumber)
        {
            try
            {
                // The join lets callers identify a customer by AccountNumber; the result is still
                // the link row, not the customer.
                var links = from x in _dataContext.VoucherEngineCustomer
                         join y in _dataContext.Customer
                         on x.CustomerId equals y.Id
                         where y.AccountNumber == accountNumber
                         select x;

                // Any issues one query and First another; when several links match, one is
                // returned, and no order is given.
                if (links.Any())
                    return _mapper.Map<VoucherEngineCustomerDto>(links.First());

                // Thrown within the try, so the catch logs it when enabled before passing it on.
                throw new NotFoundException(
                    $"CustomerDetailLedger not found for AccountNumber:{accountNumber}");
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCustomerController").LogException("GetByAccountNumber", ex);
                // throw; rethrows the same exception with its stack trace intact.
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Customer" })]
        [Route("GetByCustomerId/{customerId}")]
        [DynamicFilter]
        public VoucherEngineCustomerDto GetByCustomerId(int customerId)
        {
            try
            {
                // Filters directly on the link's CustomerId, so no join is needed.
                var links = _dataContext.VoucherEngineCustomer.Where(x => x.CustomerId == customerId);

                if (links.Any())
                    return _mapper.Map<VoucherEngineCustomerDto>(links.First());

                throw new NotFoundException(
                    "CustomerDetailLedger not found for CustomerId:" + customerId);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCustomerController").LogException("GetByCustomerId", ex);
                throw;
            }
        }

        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / Mapping / DetailLedger / Customer" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        public VoucherEngineCustomerDto CreateOrUpdate([FromBody] VoucherEngineCustomerDto entity)
        {
            try
            {
                // Ids must be positive; CustomerId 0 or -3 stops here with a plain Exception
                // before the database is touched.
                if (entity.CustomerId <= 0)
                    throw new Exception("CustomerId is required!");

                if (entity.DetailLedgerId <= 0)
                    throw new Exception("DetailLedgerId is required!");

                // This lookup by CustomerId chooses between update and insert.
                var links = _dataContext.VoucherEngineCustomer.Where(x => x.CustomerId == entity.CustomerId);

                if (links.Any())
                {
                    var link = links.First();
                    // Only the ledger changes on an existing link. For example, customer 42 linked
                    // to ledger 3 and posted with ledger 9 ends up linked to 9, and the other
                    // posted fields are dropped.
                    link.DetailLedgerId = entity.DetailLedgerId;
                    // With ContinueOnConflict, LINQ to SQL attempts every pending change and
                    // raises any concurrency conflicts afterwards in one exception.
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    return _mapper.Map<VoucherEngineCustomerDto>(link);
                }

                // New rows take every mapped field from the DTO.
                var newLink = _mapper.Map<VoucherEngineCustomer>(entity);
                _dataContext.VoucherEngineCustomer.InsertOnSubmit(newLink);
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                // Mapped after the submit, so the response reflects the entity's state once saved.
                return _mapper.Map<VoucherEngineCustomerDto>(newLink);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("VoucherEngineCustomerController")
                        .LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        #endregion
    }
}
