// Stand-in for TaxCollectData.Library (the tax organisation's client library): the receipt for
// one sent invoice.
namespace TaxCollectData.Library.Models
{
    public class PacketResponse
    {
        /// <summary>Id given to the invoice's packet when it was sent.</summary>
        public string Uid { get; set; }

        /// <summary>Reference the tax system gives the invoice, for later inquiry.</summary>
        public string ReferenceNumber { get; set; }
    }
}
