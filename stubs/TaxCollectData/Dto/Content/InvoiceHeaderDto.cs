// Stand-in for TaxCollectData.Library (the tax organisation's client library): the header of an
// invoice sent to the tax system. Times are Unix milliseconds, amounts in rials.
namespace TaxCollectData.Library.Dto.Content
{
    public class InvoiceHeaderDto
    {
        public string Taxid { get; set; }

        public long Indatim { get; set; }

        public long Indati2m { get; set; }

        public int Inty { get; set; }

        public string Inno { get; set; }

        public string Irtaxid { get; set; }

        public int Inp { get; set; }

        public int Ins { get; set; }

        public string Tins { get; set; }

        public int Tob { get; set; }

        public string Bid { get; set; }

        public string Tinb { get; set; }

        public string Sbc { get; set; }

        public string Bpc { get; set; }

        public string Bbc { get; set; }

        public string Scln { get; set; }

        public string Scc { get; set; }

        public string Crn { get; set; }

        public decimal Tprdis { get; set; }

        public decimal Tdis { get; set; }

        public decimal Tadis { get; set; }

        public decimal Tvam { get; set; }

        public decimal Todam { get; set; }

        public decimal Tbill { get; set; }

        public int Setm { get; set; }

        public decimal Cap { get; set; }

        public decimal Insp { get; set; }

        public decimal Tvop { get; set; }
    }
}
