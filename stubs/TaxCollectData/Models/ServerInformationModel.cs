// Stand-in for TaxCollectData.Library (the tax organisation's client library): what the tax
// system says about itself.
namespace TaxCollectData.Library.Models
{
    public class ServerInformationModel
    {
        /// <summary>The server's clock, Unix milliseconds.</summary>
        public long ServerTime { get; set; }
    }
}
