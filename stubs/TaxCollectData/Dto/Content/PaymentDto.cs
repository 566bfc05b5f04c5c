// Stand-in for TaxCollectData.Library (the tax organisation's client library): one payment of an
// invoice sent to the tax system.
namespace TaxCollectData.Library.Dto.Content
{
    public class PaymentDto
    {
        public string Iinn { get; set; }

        public string Acn { get; set; }

        public string Trmn { get; set; }

        public int Pmt { get; set; }

        public string Trn { get; set; }

        public string Pcn { get; set; }

        public string Pid { get; set; }

        public decimal Pv { get; set; }
    }
}
