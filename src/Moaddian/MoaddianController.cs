/*
 * Exposes Web API endpoints that work with the tax system through the shared TaxApiService
 * singleton, and with a separate HTTP service at the configured EzTspBaseUrl. The economic-code
 * lookup, status check, inquiry and both send endpoints first run InitTaxSystem. InitTaxSystem
 * re-initialises TaxApiService from settings, reads server information, gets a token through
 * RequestTheToken and then reads fiscal information. The send endpoints map an incoming sale DTO
 * onto a single InvoiceDto made of a header, body rows and payments, and return the identifiers
 * from the first packet response. Other endpoints create an RSA key pair and proxy item and
 * unit-of-measure lists; every endpoint logs exceptions only when ShowClientRequestLogOnServer is
 * set, then rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using AutoMapper;
using Dallerel.Helper.Setting;
using Dallerel.Helper.ZAbility;
using Dallerel.Models;
using Dallerel.Models.Dto.Accounting.Moaddian;
using Dallerel.EltarelLoggerCore;
using MSPOSL2S;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Swashbuckle.Swagger.Annotations;
using TaxCollectData.Library.Business;
using TaxCollectData.Library.Dto.Config;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Dto.Properties;
using TaxCollectData.Library.Enums;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.Moaddian;

[ApiExplorerSettings(IgnoreApi = false)]
[RoutePrefix("Api/Accounting/Moaddian")]
public class MoaddianController : ApiController
{
    private readonly IMsPosDataClassesDataContext _dataContext;
    private readonly IMapper _mapper;

    /// <summary>
    /// Runs once per AppDomain, before the first controller instance is built.
    /// ServicePointManager.SecurityProtocol is process-wide, so forcing TLS 1.2 here also affects
    /// every other outgoing connection in the application, including the HttpClient calls below.
    /// </summary>
    static MoaddianController()
    {
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
    }

    /// <summary>
    /// Cached token checked and refilled by RequestTheToken. Web API creates one ApiController
    /// instance per request, so this instance property holds the token only for the lifetime of a
    /// single request; a fresh controller always starts with null and asks for a new token.
    /// </summary>
    public TokenModel TokenTax { get; set; }

    public static bool IsAlreadyInit { get; set; }

    public MoaddianController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    /// <summary>
    /// Despite its route name, builds no certificate request: it creates a fresh 2048-bit RSA key
    /// pair on every call and returns both halves as PEM text. Nothing is stored on the server, so
    /// the caller must keep the private key.
    /// </summary>
    [HttpGet]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("GetMoadianCsr")]
    [DynamicFilter]
    [AccountingFilter]
    public GenerateCsrKeysDto GetMoadianCsr()
    {
        try
        {
            var generator = new RsaKeyPairGenerator();
            // SecureRandom supplies the entropy and 2048 is the modulus size in bits; the public
            // exponent is left to the generator's default.
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));

            var keys = generator.GenerateKeyPair();

            // RsaKeyPairGenerator produces CRT private parameters, so this cast holds;
            // Pkcs8Generator needs the private key in this form.
            var privateKey = (RsaPrivateCrtKeyParameters)keys.Private;
            var publicKey = (RsaKeyParameters)keys.Public;

            string privateKeyPem;

            using (var stringWriter = new StringWriter())
            {
                var pemWriter = new PemWriter(stringWriter);
                // No encryption algorithm is given to Pkcs8Generator, so the PEM written is an
                // unencrypted PKCS#8 private key block. The writer is flushed before ToString so
                // that no buffered text is lost.
                pemWriter.WriteObject(new Pkcs8Generator(privateKey).Generate());
                pemWriter.Writer.Flush();
                privateKeyPem = stringWriter.ToString();
            }

            // The public key is DER-encoded as a SubjectPublicKeyInfo structure and then
            // base64-encoded as one unbroken line.
            var publicKeyBase64 = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(publicKey).GetEncoded());

            // The PEM armour is added by hand with "\n" separators, and the base64 body is not
            // wrapped at a fixed width, unlike the private key output from PemWriter.
            var publicKeyPem = "-----BEGIN PUBLIC KEY-----\n" + publicKeyBase64 + "\n-----END PUBLIC KEY-----";

            return new GenerateCsrKeysDto
            {
                PublicKey = publicKeyPem,
                PrivateKey = privateKeyPem,
            };
        }
        catch (Exception e)
        {
            // Every action uses this same pattern: the exception is logged under a session and
            // method name only when the setting is on, and it always propagates whatever the
            // setting is.
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("GenerateKeys", e);
            // A bare throw keeps the original stack trace, so Web API still sees the original
            // exception type and turns it into an error response.
            throw;
        }
    }

    /// <summary>
    /// Proxies a keyword search to the EzTsp AllStuffs service with the configured API key and
    /// returns only each item's AllStuff part. It blocks on the HTTP call instead of awaiting it.
    /// </summary>
    [HttpPost]
    [SwaggerOperation(Tags = new[] { "All Stuffs" })]
    [Route("GetAllByKeywords")]
    [DynamicFilter]
    [AccountingFilter]
    public List<StuffDto> GetAllByKeywords([FromBody] KeywordsRequestDto request)
    {
        try
        {
            // Each keyword becomes its own escaped Keywords parameter, for example ["tea", "green
            // tea"] gives "Keywords=tea&Keywords=green%20tea". A null Keywords list throws
            // NullReferenceException here, which the catch below logs and rethrows.
            var keywordsQuery = string.Join("&", request.Keywords.Select(keyword => $"Keywords={Uri.EscapeDataString(keyword)}"));
            // With an empty keyword list, keywordsQuery is empty and the URL becomes
            // "...GetAllByKeywords?&MaxResultCount=N"; MaxResultCount is passed through unchecked.
            string url = $"{SettingHelper.SettingModel.EzTspBaseUrl}/api/services/app/AllStuffs/GetAllByKeywords?{keywordsQuery}&MaxResultCount={request.MaxResultCount}";
            var apiKey = SettingHelper.SettingModel.EzTspApiKey;
            // A new HttpClient is created and disposed on each call, so no headers or connections
            // are shared between requests through this object.
            using (var client = new HttpClient())
            {
                // The service is asked for text/plain and authorised with the configured key as a
                // Bearer token; the body is still parsed as JSON below.
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

                // .Result blocks the request thread until the response arrives; any transport
                // failure surfaces as an AggregateException caught below.
                var response = client.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    string content = response.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<AbpResult<AllStuffsResultDto>>(content);
                    // The response is wrapped as AbpResult with Result.Items. If any level is null
                    // the action returns null rather than an empty list.
                    return result?.Result?.Items?.Select(i => i.AllStuff).ToList();
                }
                else
                {
                    // A non-success status becomes a plain Exception carrying only the reason
                    // phrase; the outer catch logs it under "AllStuffsController" and rethrows it.
                    throw new Exception($"Failed to retrieve items: {response.ReasonPhrase}");
                }
            }
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("AllStuffsController").LogException("GetAllByKeywords", e);
            throw;
        }
    }

    /// <summary>
    /// Fetches the unit-of-measure list from the same EzTsp service, with the same headers,
    /// blocking pattern and null propagation as GetAllByKeywords, and projects each item to its
    /// Uom.
    /// </summary>
    [HttpGet]
    [SwaggerOperation(Tags = new[] { "UOM Management" })]
    [Route("GetUoms")]
    [DynamicFilter]
    [AccountingFilter]
    public List<UomDto> GetUoms()
    {
        try
        {
            // The page size is fixed at 200 and no paging parameters are sent, so at most one page
            // of results is requested.
            string url = $"{SettingHelper.SettingModel.EzTspBaseUrl}/api/services/app/Uoms/GetAll?MaxResultCount=200"; 
            var apiKey = SettingHelper.SettingModel.EzTspApiKey;

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

                var response = client.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    string content = response.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<AbpResult<UomResultDto>>(content);
                    return result?.Result?.Items?.Select(i => i.Uom).ToList();
                }
                else
                {
                    throw new Exception($"Failed to retrieve UOMs: {response.ReasonPhrase}");
                }
            }
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("UomController").LogException("GetUoms", e);
            throw;
        }
    }


    /// <summary>
    /// Reports whether the tax system could be initialised: true when InitTaxSystem completes with
    /// a token, false when no token could be obtained. Any other failure during initialisation
    /// propagates as an exception.
    /// </summary>
    [HttpGet]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("GetMoadianStatus")]
    [DynamicFilter]
    [AccountingFilter]
    public async Task<bool> GetMoadianStatus()
    {
        try
        {
            // InitTaxSystem is synchronous and makes blocking network calls, so it runs on a
            // thread-pool thread and the request thread is released while it works.
            return await Task.Run(InitTaxSystem);
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("GetMoadianStatus", e);
            throw;
        }
    }


    /// <summary>
    /// Inserts Environment.NewLine after every full run of lineLength characters. The interpolated
    /// pattern for 3 is "(.{3})", and a trailing shorter remainder is left as is.
    /// </summary>
    public static string SpliceText(string text, int lineLength)
    {
        // Example with lineLength 3: "abcdefg" becomes "abc" + NewLine + "def" + NewLine + "g".
        // Because '.' does not match '\n', counting restarts after any newline already in the
        // text.
        return Regex.Replace(text, $"(.{{{lineLength}}})", "$1" + Environment.NewLine);
    }

    /// <summary>
    /// Re-initialises the shared TaxApiService on every call from the stored private key and memory
    /// id, then runs the handshake in a fixed order. It returns false only when RequestTheToken
    /// fails; every other exception is logged and rethrown.
    /// </summary>
    private bool InitTaxSystem()
    {
        try
        {
            var privateKeyPem = SettingHelper.SettingModel.MoadianPrivateKey;
            var memoryId = SettingHelper.SettingModel.MoadianMemoryId;

            // The PEM private key from settings goes into SignatoryConfig, which the service is
            // given for signing.
            var signatoryConfig = new SignatoryConfig(privateKeyPem);


            // Init runs on the singleton on every call, so any concurrent request sees it switch
            // to the current settings; the client type is always Hardware.
            TaxApiService.Instance.Init(
                memoryId: memoryId,
                signatoryConfig: signatoryConfig,
                properties: new NormalProperties(ClientType.Hardware),
                url: $"https://tp.tax.gov.ir/req/api/");

            // Server information is requested before the token; its return value is not kept.
            TaxApiService.Instance.TaxApis.GetServerInformation();

            // Fiscal information is reached only when a token is held or newly obtained; otherwise
            // initialisation stops here with false.
            if (!RequestTheToken())
                return false;

            // Reads fiscal information for the same memory id; the result is discarded, so only an
            // exception from this call changes the outcome.
            TaxApiService.Instance.TaxApis.GetFiscalInformation(memoryId);

            return true;
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("InitTaxSystem", e);
            throw;
        }
    }

    /// <summary>
    /// Looks up an economic code in the tax system and returns an active DTO only when the status
    /// reads ENABLED or ACTIVE; otherwise it returns an inactive DTO with a fixed Persian message.
    /// </summary>
    [HttpGet]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("GetEconomicCodeInformation/{codeEghtesadi}")]
    [DynamicFilter]
    [AccountingFilter]
    public async Task<GetEconomicCodeInformationOutputDto> GetEconomicCodeInformation(string codeEghtesadi)
    {
        try
        {
            // Initialises the service and token first; an exception from initialisation reaches
            // the catch below and is rethrown.
            await CheckInit();
            var ec = await TaxApiService.Instance.TaxApis.GetEconomicCodeInformationAsync(codeEghtesadi);

            // A null lookup result is not an error: it returns IsActive false with a fixed Persian
            // message and no other fields.
            if (ec == null)
                return new GetEconomicCodeInformationOutputDto
                {
                    ErrorMessage = "کد اقتصادی وارد شده معتبر نمی باشد و موجود نیست \r\nhttps://tax.gov.ir/action/do/InquiryNationalID",
                    IsActive = false
                };

            // Name, status, postal codes, national id and address are read by position from the
            // object's ToString text, split on ',', '{' and '}'. Field 0 is whatever comes before
            // the first brace.
            var fields = ec.ToString().Split(',', '{', '}');


            // Each field is taken as "key=value" and the part after the first '=' is trimmed; for
            // "T{k1=v1,k2=v2}" field 1 is "k1=v1" and gives "v1". A value that contains a comma
            // shifts every later index, and a field without '=' throws IndexOutOfRangeException.
            var name = fields[1].Split(new[] { '=' })[1].Trim();
            var status = fields[2].Split(new[] { '=' })[1].Trim();
            var postalCodeTaxpayer = fields[3].Split(new[] { '=' })[1].Trim();
            var postalCode = fields[4].Split(new[] { '=' })[1].Trim();
            var nationalId = fields[5].Split(new[] { '=' })[1].Trim();
            var addressTaxpayer = fields[6].Split(new[] { '=' })[1].Trim();


            // Only the status parsed from text decides activity; the comparison is exact and
            // case-sensitive.
            if (status == "ENABLED" || status == "ACTIVE")
            {
                // Name, Address and PostalCode come from the parsed text, while the remaining
                // fields are copied from the returned object's typed properties.
                return new GetEconomicCodeInformationOutputDto
                {
                    ErrorMessage = "",
                    IsActive = true,
                    Name = name,
                    Address = addressTaxpayer,
                    PostalCode = postalCode,

                    NameTrade = ec.NameTrade,
                    AddressTaxpayer = ec.AddressTaxpayer,
                    NationalId = ec.NationalId,
                    PostalcodeTaxpayer = ec.PostalcodeTaxpayer,
                    TaxpayerStatus = ec.TaxpayerStatus,
                    TaxpayerType = ec.TaxpayerType
                };
            }
            else
            {
                return new GetEconomicCodeInformationOutputDto
                {
                    ErrorMessage = "کد اقتصادی غیر فعال است",
                    IsActive = false
                };
            }
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("GetEconomicCodeInformation", e);
            throw;
        }
    }

    /// <summary>
    /// Awaits InitTaxSystem on a thread-pool thread; its boolean result is discarded, so only an
    /// exception stops the caller.
    /// </summary>
    private async Task CheckInit()
    {
        await Task.Run(InitTaxSystem);
    }

    /// <summary>
    /// Turns the tax system's status for one reference id into a string of the form
    /// "title;message;severity;code". Severity is error, success or warning, and the code is 0, 1
    /// or 2 as set in each branch. Failures inside the lookup are returned as such a string instead
    /// of being thrown.
    /// </summary>
    [HttpGet]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("GetInquiryResultAsync/{referenceId}")]
    [DynamicFilter]
    [AccountingFilter]

    public async Task<string> GetInquiryResultAsync(string referenceId)
    {
        try
        {
            // Each branch below sets the completion source exactly once. Because the result is
            // already set before the await, awaiting it returns at once.
            var tcs = new TaskCompletionSource<string>();
            try
            {
                await CheckInit();

                // Only one reference id is sent, so only the first entry of the results is
                // examined below.
                var inquiryResults =
                       await TaxApiService.Instance.TaxApis.InquiryByReferenceIdAsync(new List<string> { referenceId });

                if (inquiryResults != null )
                {
                    // An empty result list throws ArgumentOutOfRangeException here; the inner
                    // catch turns it into the connection-error string with code 0.
                    var status = inquiryResults[0].Status;


                    switch (status)
                    {
                        case "FAILED":
                        {
                            // The Data payload is parsed as a JObject and its "error" member is
                            // cast to JArray. A missing "error" member yields null, so errorstr
                            // stays empty and the FAILED string has an empty message part.
                            var errors = ((JArray)JObject.Parse(inquiryResults[0].Data.ToString())["error"])?.ToObject<List<JObject>>();
                            string errorstr = "";
                            if (errors != null)
                                errorstr = errors.Aggregate(errorstr, (current, jobject) => current + (string)jobject["code"] + ":" + (string)jobject["message"] + Environment.NewLine);

                            // Error codes are joined into the message part. A message that
                            // contains ';' adds extra segments, which shifts the positions a
                            // consumer would split on.
                            tcs.SetResult("خطاهای صورت حساب;" + errorstr + ";error;1");
                            break;
                        }
                        case "SUCCESS":
                            tcs.SetResult("عملیات موفق;صورت حساب با موفقیت در سامانه ثبت شده است;success;2");
                            break;
                        case "PENDING":
                            tcs.SetResult("وضعیت نامشخص;صورت حساب به سامانه ارسال شده و عملیات توسط سامانه درحال پردازش است;warning;0");
                            break;
                        case "NOT_FOUND":
                            tcs.SetResult("خطا;صورت حسابی با این مشخصات یافت نشد;error;1");
                            break;
                        default:
                            // Any unknown status is returned as a warning with code 0, and the raw
                            // status text is appended to the message.
                            tcs.SetResult("وضعیت نامشخص;وضعیت صورت حساب در سامانه نامشخص است: " + status + ";warning;0");
                            break;
                    }
                }
                else
                    tcs.SetResult("خطا;صورت حسابی با این مشخصات یافت نشد;error;1");
            }
            catch (Exception)
            {
                // This catch takes in failures from CheckInit, from the inquiry call and from JSON
                // parsing, so callers get the connection-error string with code 0 and the outer
                // catch is not reached for them.
                tcs.SetResult("خطا;ارتباط با سامانه مودیان برقرار نمی باشد لطفا بررسی نمایید;error;0");
            }
            
            return await tcs.Task; 
        }
        catch (Exception e) 
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("GetInquiryResultAsync", e);
            throw;
        } 
    }
      
    /// <summary>
    /// Sends one sale invoice with the full header (buyer, customs, settlement and payment totals)
    /// and full body rows. A license feature is checked first, then the service is initialised, the
    /// DTOs are mapped, and the first response's Uid and ReferenceNumber are returned with the
    /// generated tax id.
    /// </summary>
    [HttpPost]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("SendSaleType1")]
    [DynamicFilter]
    [AccountingFilter]
    public async Task<ModianSendSaleResultDto> SendSaleType1([FromBody] ModianSendSaleInputDto input)
    {
        try
        {
            var abilityState = AbilityHelper.GetCurrentState();
            // Feature 81 must be present in the current ability state; otherwise a plain Exception
            // with a fixed Persian message is thrown before any tax call.
            var hasFeature = abilityState.HasFeature(81);
            if (!hasFeature)
            {
                throw new Exception("مجوز مودیان برای شما صادر نشده است");
            }

            await CheckInit();

            try
            {
                // This first GenerateTaxId result is thrown away, and the action then waits one
                // second whether it succeeded or threw. Its exceptions are swallowed, and the tax
                // id actually used is generated again in the header below.
                TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(SettingHelper.SettingModel.MoadianMemoryId,
                    input.Header.SeqNo, input.Header.TransactionLocalDateTime);
                await Task.Delay(1000);
            }
            catch (Exception)
            {
                await Task.Delay(1000);
            }

            // An empty or null company economic code in the request falls back to
            // MoadianCodeEghtesadi from settings.
            var codeEghtesadiCompany = input.Header.CodeEghtesadiCompany;
            if (string.IsNullOrEmpty(codeEghtesadiCompany))
                codeEghtesadiCompany = SettingHelper.SettingModel.MoadianCodeEghtesadi;

            var result = new ModianSendSaleResultDto();
            var bodyDto = new List<InvoiceBodyDto>();
            var paymentsDto = new List<PaymentDto>();

            // Taxid is regenerated with the same memory id, SeqNo and date. Indatim converts
            // TransactionLocalDateTime to Unix milliseconds: a Local or Unspecified Kind is taken
            // at the machine's local offset. Indati2m is the current time. Inno pads SeqNo to ten
            // digits, so 42 becomes "0000000042". Optional text fields turn "" into null, while
            // null stays null.
            var headerDto = new InvoiceHeaderDto
            {
                Taxid = TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(SettingHelper.SettingModel.MoadianMemoryId, input.Header.SeqNo, input.Header.TransactionLocalDateTime),
                Indatim = new DateTimeOffset(input.Header.TransactionLocalDateTime).ToUnixTimeMilliseconds(),
                Indati2m = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds(),
                Inty = input.Header.Kind,
                Inno = input.Header.SeqNo.ToString("D10"),
                Irtaxid = input.Header.Marja,
                Inp = input.Header.Olgoo,
                Ins = input.Header.Mozoo,
                Tins = codeEghtesadiCompany,
                Tob = input.Header.KindCustomer,
                Bid = input.Header.NationalCodeCustomer == "" ? null : input.Header.NationalCodeCustomer,
                Tinb = input.Header.CodeEghtesadiCustomer == "" ? null : input.Header.CodeEghtesadiCustomer,
                Sbc = input.Header.CodeShobeCompany == "" ? null : input.Header.CodeShobeCompany,
                Bpc = input.Header.CodePostiCustomer == "" ? null : input.Header.CodePostiCustomer,
                Bbc = input.Header.CodeShobeCustomer == "" ? null : input.Header.CodeShobeCustomer,
                Scln = input.Header.CodeParvaneGomroki == "" ? null : input.Header.CodeParvaneGomroki,
                Scc = input.Header.CodeGomrokEzharCompany == "" ? null : input.Header.CodeGomrokEzharCompany,
                Crn = input.Header.SabtGharardadId == "" ? null : input.Header.SabtGharardadId,
                Tprdis = input.Header.SumMabGhablTakhfif,
                Tdis = input.Header.SumTakhfif,
                Tadis = input.Header.SumMabBaadTakhfif,
                Tvam = input.Header.SumMaliat,
                Todam = input.Header.SumSaierMaliat,
                Tbill = input.Header.SumInvoice,
                Setm = input.Header.Tasvie, 
                Cap = input.Header.SumNaghd,
                Insp = input.Header.SumNesie,
                Tvop = input.Header.SumMaliatAzPardakht
            };


            // Every detail row becomes one body row; a null Details list throws
            // NullReferenceException, which is logged and rethrown.
            foreach (var detailRow in input.Details)
            {
                InvoiceBodyDto invoiceBodyDto;
                // Bsrn is set only when HagholAmalId has visible characters; otherwise that
                // property is left at its default. MabTakhfif and MabSaierVojooh fall back to 0
                // when null, and VahedId is sent as its string form.
                if (!string.IsNullOrWhiteSpace(detailRow.HagholAmalId))
                    invoiceBodyDto = new InvoiceBodyDto
                    {
                        Sstid = detailRow.KalaIdTax,
                        Sstt = detailRow.KalaName,
                        Am = detailRow.Tedad,
                        Mu = detailRow.VahedId.ToString(),
                        Fee = detailRow.Mablagh,
                        Prdis = detailRow.MabGhablTakhfif,
                        Dis = detailRow.MabTakhfif ?? 0,
                        Adis = detailRow.MabBaadTakhfif,

                        Vra = detailRow.NerkhMaliat,
                        Vam = detailRow.MabMaliat,
                        Odt = detailRow.MozooSaierMaliat,
                        Odr = detailRow.NerkhSaierMaliat,
                        Odam = detailRow.MabSaierMaliat,
                        Olt = detailRow.MozooSaierVojooh,
                        Olr = detailRow.NerkhSaierVojooh,
                        Olam = detailRow.MabSaierVojooh ?? 0,

                        Cop = detailRow.Naghd,
                        Vop = detailRow.SumMaliatAzPardakht,

                        Bsrn = detailRow.HagholAmalId,
                        Tsstam = detailRow.SumMablagh

                    };
                else
                    invoiceBodyDto = new InvoiceBodyDto
                    {
                        Sstid = detailRow.KalaIdTax,
                        Sstt = detailRow.KalaName,
                        Am = detailRow.Tedad,
                        Mu = detailRow.VahedId.ToString(),
                        Fee = detailRow.Mablagh,
                        Prdis = detailRow.MabGhablTakhfif,
                        Dis = detailRow.MabTakhfif ?? 0,
                        Adis = detailRow.MabBaadTakhfif,

                        Vra = detailRow.NerkhMaliat,
                        Vam = detailRow.MabMaliat,
                        Odt = detailRow.MozooSaierMaliat,
                        Odr = detailRow.NerkhSaierMaliat,
                        Odam = detailRow.MabSaierMaliat,
                        Olt = detailRow.MozooSaierVojooh,
                        Olr = detailRow.NerkhSaierVojooh,
                        Olam = detailRow.MabSaierVojooh ?? 0,


                        Cop = detailRow.Naghd,
                        Vop = detailRow.SumMaliatAzPardakht,

                        Tsstam = detailRow.SumMablagh

                    };

                bodyDto.Add(invoiceBodyDto);
            }

                // Each payment row is mapped with "" turned into null for its text fields;
                // KindPardakht and SumPay are copied unchanged.
                foreach (var paymentRow in input.Payments)
                {
                    var paymentDto = new PaymentDto
                    {
                        Iinn = paymentRow.NumSwich == "" ? null : paymentRow.NumSwich,
                        Acn = paymentRow.NumPazirande == "" ? null : paymentRow.NumPazirande,
                        Trmn = paymentRow.NumPayane == "" ? null : paymentRow.NumPayane,
                        Pmt = paymentRow.KindPardakht,
                        Trn = paymentRow.NumPeygiri == "" ? null : paymentRow.NumPeygiri,
                        Pcn = paymentRow.NumKart == "" ? null : paymentRow.NumKart,
                        Pid = paymentRow.NationalCode == "" ? null : paymentRow.NationalCode,
                        Pv = paymentRow.SumPay

                    };
                    paymentsDto.Add(paymentDto);
                }

                // All rows and payments go into a single invoice, so one call always submits
                // exactly one invoice.
                var invoices = new List<InvoiceDto>
                {
                    new InvoiceDto
                    {
                        Body = bodyDto,
                        Header = headerDto,
                        Payments = paymentsDto

                    }
                };


                // The invoice list is handed to the service asynchronously; a failure here is
                // logged and rethrown like every other step.
                var requestResult = await TaxApiService.Instance.TaxApis.SendInvoicesAsync(invoices);

                // Only the first packet response is read; an empty result list makes First throw
                // InvalidOperationException.
                var packetResponse = requestResult.Body.Result.First();
                var uid = packetResponse.Uid;
                var referenceNumber = packetResponse.ReferenceNumber;
                // The returned tax id is the one placed in the header, not the discarded one from
                // the earlier call.
                result.TaxId = headerDto.Taxid;
                result.RefrenceId = referenceNumber;
                result.UId = uid;
                // The success message is fixed text; it does not depend on the content of the
                // packet response.
                result.Message =
                    $@"صورت حساب با موفقیت در سامانه مودیان ثبت گردید{Environment.NewLine}لطفا کارپوشه خود را بررسی و از صحت اطلاعات اطمینان حاصل نمایید";
                return result;
        }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("SendSaleType1", e);
            throw;
        }
    }
    /// <summary>
    /// Same flow as SendSaleType1, with a reduced invoice. The header leaves out the buyer,
    /// customs, contract, settlement, cash, credit and paid-tax fields, and body rows leave out Cop
    /// and Vop. Payments are still mapped and sent in the same way.
    /// </summary>
    [HttpPost]
    [SwaggerOperation(Tags = new[] { "Accounting / Moaddian" })]
    [Route("SendSaleType2")]
    [DynamicFilter]
    [AccountingFilter]
    public async Task<ModianSendSaleResultDto> SendSaleType2([FromBody] ModianSendSaleInputDto input)
    {
        try
        {
            var abilityState = AbilityHelper.GetCurrentState();
            var hasFeature = abilityState.HasFeature(81);
            if (!hasFeature)
            {
                throw new Exception("مجوز مودیان برای شما صادر نشده است");
            }

            // Initialisation must complete before tax id generation, because GenerateTaxId is
            // called on the same TaxApiService singleton that InitTaxSystem just set up.
            await CheckInit();

            try
            {
                // As in SendSaleType1, this result is discarded and the one-second wait happens
                // whether the call succeeds or fails.
                TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(SettingHelper.SettingModel.MoadianMemoryId,
                    input.Header.SeqNo, input.Header.TransactionLocalDateTime);
                await Task.Delay(1000);
            }
            catch (Exception)
            {
                await Task.Delay(1000);
            }

            var codeEghtesadiCompany = input.Header.CodeEghtesadiCompany;
            if (string.IsNullOrEmpty(codeEghtesadiCompany))
                codeEghtesadiCompany = SettingHelper.SettingModel.MoadianCodeEghtesadi;

            var result = new ModianSendSaleResultDto();
            var bodyDto = new List<InvoiceBodyDto>();
            var paymentsDto = new List<PaymentDto>();

            // Only seller-side identifiers and the amount totals are set; Tins uses the fallback
            // economic code worked out above.
            var headerDto = new InvoiceHeaderDto
            {
                Taxid = TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(SettingHelper.SettingModel.MoadianMemoryId, input.Header.SeqNo, input.Header.TransactionLocalDateTime),
                Indatim = new DateTimeOffset(input.Header.TransactionLocalDateTime).ToUnixTimeMilliseconds(),
                Indati2m = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds(),
                Inty = input.Header.Kind,
                Inno = input.Header.SeqNo.ToString("D10"),
                Irtaxid = input.Header.Marja,
                Inp = input.Header.Olgoo,
                Ins = input.Header.Mozoo,
                Tins = codeEghtesadiCompany,
                Sbc = input.Header.CodeShobeCompany == "" ? null : input.Header.CodeShobeCompany,
                Tprdis = input.Header.SumMabGhablTakhfif,
                Tdis = input.Header.SumTakhfif,
                Tadis = input.Header.SumMabBaadTakhfif,
                Tvam = input.Header.SumMaliat,
                Todam = input.Header.SumSaierMaliat,
                Tbill = input.Header.SumInvoice 
            };


            // Row mapping matches SendSaleType1 apart from the omitted Cop and Vop, including the
            // Bsrn condition and the null-to-0 fallbacks.
            foreach (var invoiceDetailViewModel in input.Details)
            {
                InvoiceBodyDto invoiceBodyDto;
                if (!string.IsNullOrWhiteSpace(invoiceDetailViewModel.HagholAmalId))
                    invoiceBodyDto = new InvoiceBodyDto
                    {
                        Sstid = invoiceDetailViewModel.KalaIdTax,
                        Sstt = invoiceDetailViewModel.KalaName,
                        Am = invoiceDetailViewModel.Tedad,
                        Mu = invoiceDetailViewModel.VahedId.ToString(),
                        Fee = invoiceDetailViewModel.Mablagh,
                        Prdis = invoiceDetailViewModel.MabGhablTakhfif,
                        Dis = invoiceDetailViewModel.MabTakhfif ?? 0,
                        Adis = invoiceDetailViewModel.MabBaadTakhfif,

                        Vra = invoiceDetailViewModel.NerkhMaliat,
                        Vam = invoiceDetailViewModel.MabMaliat,
                        Odt = invoiceDetailViewModel.MozooSaierMaliat,
                        Odr = invoiceDetailViewModel.NerkhSaierMaliat,
                        Odam = invoiceDetailViewModel.MabSaierMaliat,
                        Olt = invoiceDetailViewModel.MozooSaierVojooh,
                        Olr = invoiceDetailViewModel.NerkhSaierVojooh,
                        Olam = invoiceDetailViewModel.MabSaierVojooh ?? 0,

                        Bsrn = invoiceDetailViewModel.HagholAmalId,
                        Tsstam = invoiceDetailViewModel.SumMablagh

                    };
                else
                    invoiceBodyDto = new InvoiceBodyDto
                    {
                        Sstid = invoiceDetailViewModel.KalaIdTax,
                        Sstt = invoiceDetailViewModel.KalaName,
                        Am = invoiceDetailViewModel.Tedad,
                        Mu = invoiceDetailViewModel.VahedId.ToString(),
                        Fee = invoiceDetailViewModel.Mablagh,
                        Prdis = invoiceDetailViewModel.MabGhablTakhfif,
                        Dis = invoiceDetailViewModel.MabTakhfif ?? 0,
                        Adis = invoiceDetailViewModel.MabBaadTakhfif,

                        Vra = invoiceDetailViewModel.NerkhMaliat,
                        Vam = invoiceDetailViewModel.MabMaliat,
                        Odt = invoiceDetailViewModel.MozooSaierMaliat,
                        Odr = invoiceDetailViewModel.NerkhSaierMaliat,
                        Odam = invoiceDetailViewModel.MabSaierMaliat,
                        Olt = invoiceDetailViewModel.MozooSaierVojooh,
                        Olr = invoiceDetailViewModel.NerkhSaierVojooh,
                        Olam = invoiceDetailViewModel.MabSaierVojooh ?? 0,

                        Tsstam = invoiceDetailViewModel.SumMablagh

                    };

                bodyDto.Add(invoiceBodyDto);
            }

            foreach (var paymentRow in input.Payments)
            {
                var paymentDto = new PaymentDto
                {
                    Iinn = paymentRow.NumSwich == "" ? null : paymentRow.NumSwich,
                    Acn = paymentRow.NumPazirande == "" ? null : paymentRow.NumPazirande,
                    Trmn = paymentRow.NumPayane == "" ? null : paymentRow.NumPayane,
                    Pmt = paymentRow.KindPardakht,
                    Trn = paymentRow.NumPeygiri == "" ? null : paymentRow.NumPeygiri,
                    Pcn = paymentRow.NumKart == "" ? null : paymentRow.NumKart,
                    Pid = paymentRow.NationalCode == "" ? null : paymentRow.NationalCode,
                    Pv = paymentRow.SumPay
                };
                paymentsDto.Add(paymentDto);
            }

            var invoices = new List<InvoiceDto>
            {
                new InvoiceDto
                {
                    Body = bodyDto,
                    Header = headerDto,
                    Payments = paymentsDto
                }
            };


            // The invoice is sent as a one-element list; the response is read in the same way as
            // in SendSaleType1.
            var requestResult = await TaxApiService.Instance.TaxApis.SendInvoicesAsync(invoices);

            var packetResponse = requestResult.Body.Result.First();
            var uid = packetResponse.Uid;
            var referenceNumber = packetResponse.ReferenceNumber;
            result.TaxId = headerDto.Taxid;
            result.RefrenceId = referenceNumber;
            result.UId = uid;
            result.Message =
                $@"صورت حساب با موفقیت در سامانه مودیان ثبت گردید{Environment.NewLine}لطفا کارپوشه خود را بررسی و از صحت اطلاعات اطمینان حاصل نمایید";
            return result;
            }
        catch (Exception e)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession("MoaddianController").LogException("SendSaleType2", e);
            throw;
        }
    }


    /// <summary>
    /// Returns true when a usable token is already cached or a new one is obtained, and false when
    /// the request throws. Because TokenTax lives on this controller instance, a new token is
    /// normally requested on every request.
    /// </summary>
    public bool RequestTheToken()
    {
        if (TokenTax != null)
        {
            // A cached token whose ExpiresIn is below 300 is dropped, so ExpiresIn 120 forces a
            // new request while 600 reuses the cached one. ExpiresIn is compared as stored and is
            // not counted down by this code.
            if (TokenTax.ExpiresIn < 300)
                TokenTax = null; 
        } 

        if (TokenTax != null)
        {
            return true;
        }

        try
        { 
            // The service's RequestToken result replaces the cache; a null return would still give
            // true here.
            TokenTax = TaxApiService.Instance.TaxApis.RequestToken();
                     
            return true;
        }
        catch (Exception)
        {
            // The exception is discarded without logging, so callers only see false.
            return false;

        } 
          
    }
}
