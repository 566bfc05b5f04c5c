// Stand-in for TaxCollectData.Library (the tax organisation's client library): the signatory,
// i.e. the PKCS#8 PEM private key the client signs with. TaxApiService.Init parses it.
namespace TaxCollectData.Library.Dto.Config
{
    public class SignatoryConfig
    {
        public SignatoryConfig(string privateKeyPem)
        {
            PrivateKeyPem = privateKeyPem;
        }

        public string PrivateKeyPem { get; }
    }
}
