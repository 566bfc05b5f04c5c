/*
 * Shapes for the Moaddian calls: a key pair in GenerateCsrKeysDto, stuff and Uom lookups driven by
 * KeywordsRequestDto, economic code information, and a sale sent as one ModianSendSaleInputDto
 * (header, detail lines and payments) that is answered by a ModianSendSaleResultDto. The types
 * hold data only, and none of them checks that the header's Sum members agree with the lines.
 */
using System;
using System.Collections.Generic;

namespace Dallerel.Models.Dto.Accounting.Moaddian
{
    /// <summary>
    /// Both keys are held as strings, so their encoding is up to whoever fills them; PrivateKey is
    /// key material and travels in this object as it is.
    /// </summary>
    public class GenerateCsrKeysDto
    {
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
    }

    public class StuffDto
    {
        /// <summary>
        /// A long Id next to a string Code, the same pair that UomDto uses.
        /// </summary>
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class UomDto
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class KeywordsRequestDto
    {
        /// <summary>
        /// Carries several search words at once, together with a MaxResultCount.
        /// </summary>
        public List<string> Keywords { get; set; }
        public int MaxResultCount { get; set; }
    }

    public class AllStuffsResultDto
    {
        /// <summary>
        /// Results nest twice: the Items list holds AllStuffsItemDto entries, each wrapping its
        /// StuffDto under AllStuff, and UomResultDto and UomItemDto repeat the same shape with Uom.
        /// </summary>
        public List<AllStuffsItemDto> Items { get; set; }
    }

    public class AllStuffsItemDto
    {
        public StuffDto AllStuff { get; set; }
    }

    public class UomResultDto
    {
        public List<UomItemDto> Items { get; set; }
    }

    public class UomItemDto
    {
        public UomDto Uom { get; set; }
    }

    public class GetEconomicCodeInformationOutputDto
    {
        /// <summary>
        /// ErrorMessage sits beside the data fields, so a caller reads both the message and the
        /// details from the same object.
        /// </summary>
        public string ErrorMessage { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string NameTrade { get; set; }
        public string AddressTaxpayer { get; set; }
        public string NationalId { get; set; }
        public string PostalcodeTaxpayer { get; set; }
        public string TaxpayerStatus { get; set; }
        public string TaxpayerType { get; set; }
    }

    public class ModianSendSaleInputDto
    {
        public ModianSendSaleHeaderDto Header { get; set; }
        public List<ModianSendSaleDetailDto> Details { get; set; }
        public List<ModianSendSalePaymentDto> Payments { get; set; }
    }

    public class ModianSendSaleHeaderDto
    {
        /// <summary>
        /// SeqNo is a long, and TransactionLocalDateTime is a DateTime that carries no offset of
        /// its own.
        /// </summary>
        public long SeqNo { get; set; }
        public DateTime TransactionLocalDateTime { get; set; }
        /// <summary>
        /// Kind, Olgoo, Mozoo, KindCustomer and Tasvie are ints, while every Code member is a
        /// string.
        /// </summary>
        public int Kind { get; set; }
        public string Marja { get; set; }
        public int Olgoo { get; set; }
        public int Mozoo { get; set; }
        public string CodeEghtesadiCompany { get; set; }
        public int KindCustomer { get; set; }
        public string NationalCodeCustomer { get; set; }
        public string CodeEghtesadiCustomer { get; set; }
        public string CodeShobeCompany { get; set; }
        public string CodePostiCustomer { get; set; }
        public string CodeShobeCustomer { get; set; }
        public string CodeParvaneGomroki { get; set; }
        public string CodeGomrokEzharCompany { get; set; }
        public string SabtGharardadId { get; set; }
        /// <summary>
        /// All Sum members are decimal and non-nullable, so an unset one is zero rather than
        /// missing.
        /// </summary>
        public decimal SumMabGhablTakhfif { get; set; }
        public decimal SumTakhfif { get; set; }
        public decimal SumMabBaadTakhfif { get; set; }
        public decimal SumMaliat { get; set; }
        public decimal SumSaierMaliat { get; set; }
        public decimal SumInvoice { get; set; }
        public int Tasvie { get; set; }
        public decimal SumNaghd { get; set; }
        public decimal SumNesie { get; set; }
        public decimal SumMaliatAzPardakht { get; set; }
    }

    public class ModianSendSaleDetailDto
    {
        public string KalaIdTax { get; set; }
        public string KalaName { get; set; }
        public decimal Tedad { get; set; }
        public int VahedId { get; set; }
        public decimal Mablagh { get; set; }
        public decimal MabGhablTakhfif { get; set; }
        /// <summary>
        /// MabTakhfif and, further down, MabSaierVojooh are the only nullable amounts on a line;
        /// every other decimal defaults to zero.
        /// </summary>
        public decimal? MabTakhfif { get; set; }
        public decimal MabBaadTakhfif { get; set; }
        public decimal NerkhMaliat { get; set; }
        public decimal MabMaliat { get; set; }
        public string MozooSaierMaliat { get; set; }
        public decimal NerkhSaierMaliat { get; set; }
        public decimal MabSaierMaliat { get; set; }
        public string MozooSaierVojooh { get; set; }
        public decimal NerkhSaierVojooh { get; set; }
        public decimal? MabSaierVojooh { get; set; }
        public decimal Naghd { get; set; }
        public decimal SumMaliatAzPardakht { get; set; }
        public string HagholAmalId { get; set; }
        public decimal SumMablagh { get; set; }
    }

    public class ModianSendSalePaymentDto
    {
        /// <summary>
        /// All of a payment's identifiers are strings; only KindPardakht is an int and SumPay a
        /// decimal.
        /// </summary>
        public string NumSwich { get; set; }
        public string NumPazirande { get; set; }
        public string NumPayane { get; set; }
        public int KindPardakht { get; set; }
        public string NumPeygiri { get; set; }
        public string NumKart { get; set; }
        public string NationalCode { get; set; }
        public decimal SumPay { get; set; }
    }

    public class ModianSendSaleResultDto
    {
        /// <summary>
        /// Every result member is a string, including Message next to the three ids.
        /// </summary>
        public string TaxId { get; set; }
        public string RefrenceId { get; set; }
        public string UId { get; set; }
        public string Message { get; set; }
    }
}
