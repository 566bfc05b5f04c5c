// Stand-in for TaxCollectData.Library (the tax organisation's client library): the entry point,
// initialised with the fiscal memory id, the signatory key, the client properties and the
// server's URL. Its TaxApis answer in process in place of the tax system's server.
using System;
using System.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using TaxCollectData.Library.Dto.Config;
using TaxCollectData.Library.Dto.Properties;

namespace TaxCollectData.Library.Business
{
    public class TaxApiService
    {
        private volatile TaxApiSession _session;

        private TaxApiService()
        {
            TaxApis = new TaxApis(this);
            TaxIdGenerator = new TaxIdGenerator();
        }

        public static TaxApiService Instance { get; } = new TaxApiService();

        public TaxApis TaxApis { get; }

        public TaxIdGenerator TaxIdGenerator { get; }

        /// <summary>The values of the last successful Init; null before it.</summary>
        internal TaxApiSession Session => _session;

        /// <summary>Keeps the client's settings; fails, keeping the earlier ones, if the key is no PKCS#8 RSA private key.</summary>
        public void Init(string memoryId, SignatoryConfig signatoryConfig, NormalProperties properties, string url)
        {
            var privateKey = ReadPrivateKey(signatoryConfig.PrivateKeyPem);
            _session = new TaxApiSession(memoryId, privateKey, properties, url);
        }

        private static RsaPrivateCrtKeyParameters ReadPrivateKey(string privateKeyPem)
        {
            object key;
            using (var reader = new StringReader(privateKeyPem ?? ""))
            {
                key = new PemReader(reader).ReadObject();
            }

            if (key is RsaPrivateCrtKeyParameters rsaKey)
                return rsaKey;
            throw new ArgumentException("The signatory key is not a PKCS#8 PEM RSA private key.", nameof(privateKeyPem));
        }
    }
}
