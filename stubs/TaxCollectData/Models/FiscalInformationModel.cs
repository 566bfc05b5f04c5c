// Stand-in for TaxCollectData.Library (the tax organisation's client library): the registration
// of a fiscal memory (memory id) with the tax system.
namespace TaxCollectData.Library.Models
{
    public class FiscalInformationModel
    {
        public string NameTrade { get; set; }

        public string FiscalStatus { get; set; }

        /// <summary>Economic code of the taxpayer who owns the fiscal memory.</summary>
        public string EconomicCode { get; set; }
    }
}
