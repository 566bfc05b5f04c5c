// Stand-in for TaxCollectData.Library (the tax organisation's client library): the token the
// tax system issues to a signed-in client.
namespace TaxCollectData.Library.Dto.Content
{
    public class TokenModel
    {
        /// <summary>header.payload.signature, signed RS256 with the signatory's key.</summary>
        public string Token { get; set; }

        /// <summary>Seconds the token stays valid.</summary>
        public int ExpiresIn { get; set; }
    }
}
