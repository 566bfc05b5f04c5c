// Stand-in for TaxCollectData.Library (the tax organisation's client library): the body of the
// tax system's answer to a batch of sent invoices, one packet response per invoice.
using System.Collections.Generic;

namespace TaxCollectData.Library.Models
{
    public class AsyncResponseBody
    {
        public List<PacketResponse> Result { get; set; }
    }
}
