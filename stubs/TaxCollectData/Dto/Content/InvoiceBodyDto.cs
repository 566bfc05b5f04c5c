// Stand-in for TaxCollectData.Library (the tax organisation's client library): one line of an
// invoice sent to the tax system. Amounts in rials, rates in percent.
namespace TaxCollectData.Library.Dto.Content
{
    public class InvoiceBodyDto
    {
        public string Sstid { get; set; }

        public string Sstt { get; set; }

        public decimal Am { get; set; }

        public string Mu { get; set; }

        public decimal Fee { get; set; }

        public decimal Prdis { get; set; }

        public decimal Dis { get; set; }

        public decimal Adis { get; set; }

        public decimal Vra { get; set; }

        public decimal Vam { get; set; }

        public string Odt { get; set; }

        public decimal Odr { get; set; }

        public decimal Odam { get; set; }

        public string Olt { get; set; }

        public decimal Olr { get; set; }

        public decimal Olam { get; set; }

        public decimal Cop { get; set; }

        public decimal Vop { get; set; }

        public string Bsrn { get; set; }

        public decimal Tsstam { get; set; }
    }
}
