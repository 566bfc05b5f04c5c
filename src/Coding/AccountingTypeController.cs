/*
 * Serves three read-only lookup lists for journal vouchers: state kinds, voucher kinds and system
 * kinds. Each GET action reads a whole table from the injected data context, maps the rows to DTOs
 * with AutoMapper and returns the list. The routes sit under Api/Accounting/Type, and each action
 * also carries the dynamic and accounting filter attributes. A failure is logged only when the
 * server setting asks for client request logging, and is then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.Coding;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Coding
{
    [RoutePrefix("Api/Accounting/Type")]
    public class AccountingTypeController : ApiController
    {
        private readonly IMsPosDataClassesDataContext _dataContext;
        private readonly IMapper _mapper;

        public AccountingTypeController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        [HttpGet]
        //StateKind لیست کل انواع وضعیت 
        [SwaggerOperation(Tags = new[] { "Accounting / Type" })]
        [Route("GetListOfAllJournalVoucherStateKinds")]
        [DynamicFilter]
        [AccountingFilter]
        public List<JournalVoucherStateKindDto> GetListOfAllJournalVoucherStateKinds()
        {
            try
            {
                // The identity Select only builds a query. The query runs when the mapper
                // enumerates it on the next line, which is why the database call sits inside the
                // try and its errors reach the logging below.
                var stateKinds = _dataContext.JournalVoucherStateKind.Select(x => x);
                return _mapper.Map<List<JournalVoucherStateKindDto>>(stateKinds);
            }
            catch (Exception ex)
            {
                // Logging depends on the global ShowClientRequestLogOnServer setting. The bare
                // throw keeps the original stack trace, so the caller sees the same exception
                // whether or not it was logged.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(AccountingTypeController)).LogException(nameof(GetListOfAllJournalVoucherStateKinds), ex);
                throw;
            }
        }

        [HttpGet]
        //لیست کل انواع اسناد
        [SwaggerOperation(Tags = new[] { "Accounting / Type" })]
        [Route("GetListOfAllJournalVoucherKinds")]
        [DynamicFilter]
        [AccountingFilter]
        public List<JournalVoucherKindDto> GetListOfAllJournalVoucherKinds()
        {
            try
            {
                // This follows the same deferred pattern as the state kinds: the
                // JournalVoucherKind table is read only when the mapper enumerates the query.
                var voucherKinds = _dataContext.JournalVoucherKind.Select(x => x);
                return _mapper.Map<List<JournalVoucherKindDto>>(voucherKinds);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(AccountingTypeController)).LogException(nameof(GetListOfAllJournalVoucherKinds), ex);
                throw;
            }
        }

        [HttpGet]
        //لیست کل انواع سیستم اسناد
        [SwaggerOperation(Tags = new[] { "Accounting / Type" })]
        [Route("GetListOfAllJournalVoucherSystemKinds")]
        [DynamicFilter]
        [AccountingFilter]
        public List<JournalVoucherSystemKindDto> GetListOfAllJournalVoucherSystemKinds()
        {
            try
            {
                var systemKinds = _dataContext.JournalVoucherSystemKind.Select(x => x);
                return _mapper.Map<List<JournalVoucherSystemKindDto>>(systemKinds);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer) LogHelper.Instance.GetSmartSession(nameof(AccountingTypeController)).LogException(nameof(GetListOfAllJournalVoucherSystemKinds), ex);
                throw;
            }
        }
    }
}
