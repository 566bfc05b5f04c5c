/*
 * Sets up a Web API controller routed under Api/Accounting/AccountBrowse. Its constructor receives
 * a LINQ to SQL data context and an AutoMapper instance and keeps both in read-only fields, so
 * every action in the class queries through the one context given to that controller instance.
 */
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.Web.Http;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting;
using Dallerel.Models.Dto.Accounting.DetailLedgerKind;
using Dallerel.Models.Dto.Accounting.GeneralLedger;
using Dallerel.Models.Dto.Accounting.GroupLedger;
using Dallerel.Models.Dto.Accounting.SubLedger;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Swashbuckle.Swagger.Annotations;
using TaxCollectData.Library.Models;
using SeldaVia.Accounting.Controllers.Coding;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.AccountBrowse
{
    [RoutePrefix("Api/Accounting/AccountBrowse")]
    public class AccountBrowseController : ApiController
    {
        private readonly IMsPosDataClassesDataContext ctx;
        private readonly IMapper _mapper;

        public AccountBrowseController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            ctx = dataContext;
            _mapper = mapper;
        }
    }
}
