// Stand-in for TaxCollectData.Library (the tax organisation's client library): one invoice as
// sent to the tax system.
using System.Collections.Generic;

namespace TaxCollectData.Library.Dto.Content
{
    public class InvoiceDto
    {
        public InvoiceHeaderDto Header { get; set; }

        public List<InvoiceBodyDto> Body { get; set; }

        public List<PaymentDto> Payments { get; set; }
    }
}
