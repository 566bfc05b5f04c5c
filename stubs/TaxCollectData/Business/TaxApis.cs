// Stand-in for TaxCollectData.Library (the tax organisation's client library) together with the
// tax system's server it calls: the calls answer in process from the registry (registry.json)
// and from the invoices sent since the program started, which are kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Models;

namespace TaxCollectData.Library.Business
{
    public class TaxApis
    {
        private const int TokenLifetimeSeconds = 3600;

        /// <summary>How long a received invoice stays PENDING before its result is given.</summary>
        private static readonly TimeSpan ProcessingTime = TimeSpan.FromSeconds(2);

        private readonly TaxApiService _service;
        private readonly Lazy<TaxRegistry> _registry = new Lazy<TaxRegistry>(TaxRegistry.Load);
        private readonly ConcurrentDictionary<string, ReceivedInvoice> _received = new ConcurrentDictionary<string, ReceivedInvoice>();
        private readonly object _receiveLock = new object();

        internal TaxApis(TaxApiService service)
        {
            _service = service;
        }

        public ServerInformationModel GetServerInformation()
        {
            return new ServerInformationModel { ServerTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        /// <summary>A JWT (RS256) for the initialised memory id, signed with the signatory's key.</summary>
        public TokenModel RequestToken()
        {
            var session = _service.Session;
            if (session == null)
                throw new InvalidOperationException("TaxApiService.Instance.Init has not been called.");

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = new JObject { ["alg"] = "RS256", ["typ"] = "JWT" };
            var payload = new JObject
            {
                ["sub"] = session.MemoryId,
                ["clientType"] = session.Properties?.ClientType.ToString(),
                ["iat"] = now,
                ["exp"] = now + TokenLifetimeSeconds
            };
            var signingInput = Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "."
                               + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));

            var signer = SignerUtilities.GetSigner("SHA-256withRSA");
            signer.Init(true, session.PrivateKey);
            var input = Encoding.ASCII.GetBytes(signingInput);
            signer.BlockUpdate(input, 0, input.Length);

            return new TokenModel
            {
                Token = signingInput + "." + Base64Url(signer.GenerateSignature()),
                ExpiresIn = TokenLifetimeSeconds
            };
        }

        /// <summary>The registration of the memory id; throws if the registry does not hold it.</summary>
        public FiscalInformationModel GetFiscalInformation(string memoryId)
        {
            if (memoryId == null || !_registry.Value.FiscalMemories.TryGetValue(memoryId, out var fiscal))
                throw new InvalidOperationException($"The memory id '{memoryId}' is not registered with the tax system.");
            return fiscal;
        }

        /// <summary>The taxpayer with the economic code, or null if the registry does not hold it.</summary>
        public Task<EconomicCodeModel> GetEconomicCodeInformationAsync(string economicCode)
        {
            EconomicCodeModel taxpayer = null;
            if (economicCode != null)
                _registry.Value.Taxpayers.TryGetValue(economicCode, out taxpayer);
            return Task.FromResult(taxpayer);
        }

        /// <summary>
        /// Receives the invoices, one packet each, and checks them: the tax id must be valid, its
        /// memory id registered to the seller (Tins), and no accepted invoice may have the same tax id.
        /// </summary>
        public Task<AsyncResponseModel> SendInvoicesAsync(List<InvoiceDto> invoices)
        {
            var packets = new List<PacketResponse>();
            lock (_receiveLock)
            {
                foreach (var invoice in invoices)
                {
                    var received = new ReceivedInvoice
                    {
                        Uid = Guid.NewGuid().ToString(),
                        ReferenceNumber = Guid.NewGuid().ToString(),
                        ReceivedAt = DateTime.UtcNow,
                        Invoice = invoice,
                        Errors = Check(invoice)
                    };
                    _received[received.ReferenceNumber] = received;
                    packets.Add(new PacketResponse { Uid = received.Uid, ReferenceNumber = received.ReferenceNumber });
                }
            }

            return Task.FromResult(new AsyncResponseModel { Body = new AsyncResponseBody { Result = packets } });
        }

        /// <summary>One result per reference, in order: PENDING for a while after receipt, then SUCCESS or FAILED; NOT_FOUND if never received.</summary>
        public Task<List<InquiryResultModel>> InquiryByReferenceIdAsync(List<string> referenceIds)
        {
            var results = new List<InquiryResultModel>();
            foreach (var referenceId in referenceIds)
            {
                if (referenceId == null || !_received.TryGetValue(referenceId, out var received))
                {
                    results.Add(new InquiryResultModel { ReferenceNumber = referenceId, Status = "NOT_FOUND" });
                    continue;
                }

                var result = new InquiryResultModel { ReferenceNumber = received.ReferenceNumber, Uid = received.Uid };
                if (DateTime.UtcNow - received.ReceivedAt < ProcessingTime)
                {
                    result.Status = "PENDING";
                }
                else
                {
                    result.Status = received.Errors.Count == 0 ? "SUCCESS" : "FAILED";
                    result.Data = new JObject
                    {
                        ["success"] = received.Errors.Count == 0,
                        ["error"] = new JArray(received.Errors),
                        ["warning"] = new JArray()
                    };
                }

                results.Add(result);
            }

            return Task.FromResult(results);
        }

        private List<JObject> Check(InvoiceDto invoice)
        {
            var errors = new List<JObject>();
            var taxId = invoice.Header?.Taxid;

            if (!TaxIdGenerator.IsValid(taxId))
            {
                errors.Add(Error("TAXID_INVALID", $"The tax id '{taxId}' is not valid."));
                return errors;
            }

            var memoryId = taxId.Substring(0, 6);
            if (!_registry.Value.FiscalMemories.TryGetValue(memoryId, out var fiscal) || fiscal.EconomicCode != invoice.Header.Tins)
                errors.Add(Error("SELLER_MISMATCH", $"The memory id '{memoryId}' is not registered to the seller '{invoice.Header.Tins}'."));

            if (_received.Values.Any(r => r.Errors.Count == 0 && r.Invoice.Header.Taxid == taxId))
                errors.Add(Error("TAXID_DUPLICATE", $"An invoice with the tax id '{taxId}' has already been accepted."));

            return errors;
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message };
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private class ReceivedInvoice
        {
            public string Uid { get; set; }

            public string ReferenceNumber { get; set; }

            public DateTime ReceivedAt { get; set; }

            public InvoiceDto Invoice { get; set; }

            public List<JObject> Errors { get; set; }
        }
    }
}
