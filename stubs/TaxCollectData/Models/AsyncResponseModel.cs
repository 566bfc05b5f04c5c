// Stand-in for TaxCollectData.Library (the tax organisation's client library): the tax system's
// answer to a batch of sent invoices.
namespace TaxCollectData.Library.Models
{
    public class AsyncResponseModel
    {
        public AsyncResponseBody Body { get; set; }
    }
}
