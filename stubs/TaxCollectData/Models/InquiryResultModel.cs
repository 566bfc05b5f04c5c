// Stand-in for TaxCollectData.Library (the tax organisation's client library): the processing
// state of one sent invoice.
using Newtonsoft.Json.Linq;

namespace TaxCollectData.Library.Models
{
    public class InquiryResultModel
    {
        public string ReferenceNumber { get; set; }

        public string Uid { get; set; }

        /// <summary>SUCCESS, PENDING, FAILED or NOT_FOUND.</summary>
        public string Status { get; set; }

        /// <summary>
        /// For SUCCESS and FAILED: {"success":bool,"error":[{"code","message"}],"warning":[]};
        /// otherwise null.
        /// </summary>
        public JObject Data { get; set; }
    }
}
