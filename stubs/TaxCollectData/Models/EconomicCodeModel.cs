// Stand-in for TaxCollectData.Library (the tax organisation's client library): what the tax
// system knows about the taxpayer with a given economic code.
namespace TaxCollectData.Library.Models
{
    public class EconomicCodeModel
    {
        public string NameTrade { get; set; }

        /// <summary>ACTIVE or INACTIVE.</summary>
        public string TaxpayerStatus { get; set; }

        /// <summary>Postal code of the taxpayer's registered address.</summary>
        public string PostalcodeTaxpayer { get; set; }

        /// <summary>Postal code of the place of business.</summary>
        public string PostalCode { get; set; }

        public string NationalId { get; set; }

        public string AddressTaxpayer { get; set; }

        /// <summary>LEGAL or INDIVIDUAL.</summary>
        public string TaxpayerType { get; set; }

        /// <summary>
        /// The fields as "Key = value" in this order; callers split it on ',', '{' and '}', so values
        /// hold none of those characters (nor '=').
        /// </summary>
        public override string ToString()
        {
            return $"EconomicCodeModel {{ NameTrade = {NameTrade}, TaxpayerStatus = {TaxpayerStatus}, " +
                   $"PostalcodeTaxpayer = {PostalcodeTaxpayer}, PostalCode = {PostalCode}, NationalId = {NationalId}, " +
                   $"AddressTaxpayer = {AddressTaxpayer}, TaxpayerType = {TaxpayerType} }}";
        }
    }
}
