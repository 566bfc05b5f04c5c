using System.Security.Cryptography;

namespace Accounting.Tests;

public class MoaddianTests
{
    [Fact]
    public void GetMoadianCsr_returns_a_matching_pem_key_pair()
    {
        var keys = Api.Get("Api/Accounting/Moaddian/GetMoadianCsr");
        using var publicKey = RSA.Create();
        publicKey.ImportFromPem((string)keys["PublicKey"]);
        using var privateKey = RSA.Create();
        privateKey.ImportFromPem((string)keys["PrivateKey"]);
        Assert.Equal(2048, privateKey.KeySize);
        Assert.Equal(publicKey.ExportParameters(false).Modulus, privateKey.ExportParameters(false).Modulus);
    }
}
