// Stand-in for TaxCollectData.Library (the tax organisation's client library): the settings one
// TaxApiService.Init call gave, kept together so that readers see them from the same call.
using Org.BouncyCastle.Crypto.Parameters;
using TaxCollectData.Library.Dto.Properties;

namespace TaxCollectData.Library.Business
{
    internal class TaxApiSession
    {
        public TaxApiSession(string memoryId, RsaPrivateCrtKeyParameters privateKey, NormalProperties properties, string url)
        {
            MemoryId = memoryId;
            PrivateKey = privateKey;
            Properties = properties;
            Url = url;
        }

        public string MemoryId { get; }

        public RsaPrivateCrtKeyParameters PrivateKey { get; }

        public NormalProperties Properties { get; }

        public string Url { get; }
    }
}
