/*
 * Tests the tax-system endpoints: key-pair generation, the goods catalogue search and unit list,
 * taxpayer lookup by economic code, invoice inquiry, the status check and the send jobs. Most
 * tests call the running API and compare the results with fixed catalogue and taxpayer data. One
 * test starts a second copy of the API with broken settings and checks two things: the failures
 * come back as errors or error texts, and the process keeps running.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class MoaddianTests
{
    private const string M = "Api/Accounting/Moaddian/";

    [Fact]
    public void GetMoadianCsr_returns_a_matching_pem_key_pair()
    {
        // Each call generates a fresh key pair, returned as PEM text.
        var keys = Api.Get(M + "GetMoadianCsr");
        using var publicKey = RSA.Create();
        publicKey.ImportFromPem((string)keys["PublicKey"]);
        using var privateKey = RSA.Create();
        privateKey.ImportFromPem((string)keys["PrivateKey"]);
        Assert.Equal(2048, privateKey.KeySize);
        // The keys belong together because they share one modulus; ExportParameters(false) exports
        // only the public parts.
        Assert.Equal(publicKey.ExportParameters(false).Modulus, privateKey.ExportParameters(false).Modulus);
        // A second call returns a different private key, so each call generates a new pair rather
        // than returning a stored one.
        Assert.NotEqual((string)keys["PrivateKey"], (string)Api.Get(M + "GetMoadianCsr")["PrivateKey"]);
    }

    /// <summary>
    /// The request body holds the keywords to search for and the largest number of items wanted.
    /// </summary>
    private static object Keywords(int max, params string[] keywords) => new { Keywords = keywords, MaxResultCount = max };

    // Items whose name or code holds any keyword, at most MaxResultCount of them (the catalogue's data file).
    [Fact]
    public void GetAllByKeywords_finds_by_name_or_code_up_to_the_max()
    {
        var found = Api.Post(M + "GetAllByKeywords", Keywords(5, "tea", "2720000000011"));
        // A match on either name or code counts; the order of the two codes is not fixed, hence
        // the sort.
        Assert.Equal(new[] { "2720000000011", "2720000000073" }, found.Select(s => (string)s["Code"]).Order());
        Assert.Equal("Green Tea", (string)found.Single(s => (long)s["Id"] == 7)["Name"]);

        // The shared code prefix together with the word matches eight items, and a maximum of 3
        // cuts the result to three.
        Assert.Equal(8, Api.Post(M + "GetAllByKeywords", Keywords(100, "2720000000", "tea")).Count());
        Assert.Equal(3, Api.Post(M + "GetAllByKeywords", Keywords(3, "2720000000", "tea")).Count());
        Assert.Empty(Api.Post(M + "GetAllByKeywords", Keywords(5, "no-such-stuff", "zzz")));
    }

    [Fact]
    public void GetUoms_lists_the_catalogue_units()
    {
        var uoms = Api.Get(M + "GetUoms");
        Assert.Equal(5, uoms.Count());
        Assert.Equal("عدد", (string)uoms.Single(u => (string)u["Code"] == "1627")["Name"]);
    }

    // A second API instance (a copy of the running one's build and configuration) with a wrong
    // EzTspApiKey, which the catalogue refuses, and a memory id the tax system does not know,
    // so its initialisation fails: the jobs report both, and the API keeps running.
    [Fact]
    public async Task Wrong_catalogue_key_and_unregistered_memory_id_are_reported()
    {
        // Walks up from the test output folder until it reaches the folder holding the built API.
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "src/bin/Release/net48/SeldaVia.Accounting.exe"))) root = root.Parent!;
        // The copy lives in a fresh temporary folder, so editing its configuration leaves the
        // running API's settings unchanged.
        var bin = Path.Combine(Path.GetTempPath(), "moaddian-wrong-key-" + Guid.NewGuid());
        Directory.CreateDirectory(bin);
        foreach (var file in Directory.GetFiles(Path.Combine(root.FullName, "src/bin/Release/net48")))
            File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));

        // Port 0 lets the operating system pick a free port, and the listener stops at once so
        // that the second API can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        var configFile = Path.Combine(bin, "SeldaVia.Accounting.exe.config");
        var config = XDocument.Load(configFile);
        var settings = config.Descendants("appSettings").Elements("add").ToList();
        // The copy is set to listen on that port and is given the wrong catalogue key and the
        // unknown memory id.
        settings.Single(a => (string)a.Attribute("key") == "BaseAddress").SetAttributeValue("value", address);
        settings.Single(a => (string)a.Attribute("key") == "EzTspApiKey").SetAttributeValue("value", "wrong-key");
        settings.Single(a => (string)a.Attribute("key") == "MoadianMemoryId").SetAttributeValue("value", "ZZZZZZ");
        config.Save(configFile);

        // The copy runs under mono from the repository root, and its standard output is read to
        // learn when it has started.
        var start = new ProcessStartInfo("mono", Path.Combine(bin, "SeldaVia.Accounting.exe")) { WorkingDirectory = root.FullName, RedirectStandardOutput = true, RedirectStandardError = true };
        // MONO_IOMAP=all makes Mono tolerate differences in path case and separators.
        start.Environment["MONO_IOMAP"] = "all";
        using var api = Process.Start(start)!;
        // Standard error is drained with an empty handler, so a full pipe cannot block the
        // process.
        api.ErrorDataReceived += (_, _) => { };
        api.BeginErrorReadLine();
        try
        {
            // Reads output until a line starts with Listening or the stream ends, waiting at most
            // 60 seconds.
            var started = Task.Run(() => { while (api.StandardOutput.ReadLine() is string line && !line.StartsWith("Listening")) { } });
            await started.WaitAsync(TimeSpan.FromSeconds(60));
            // The wait also ends when the stream closes, so this check tells a crash apart from a
            // start.
            Assert.False(api.HasExited, "the second API did not start");
            using var client = new HttpClient { BaseAddress = new Uri(address) };
            // Failures come back as HTTP 500, with the message in the ExceptionMessage field of
            // the JSON body.
            async Task<string> Error(HttpResponseMessage r)
            {
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                return (string)JObject.Parse(await r.Content.ReadAsStringAsync())["ExceptionMessage"];
            }
            Assert.Equal("Failed to retrieve UOMs: Unauthorized", await Error(await client.GetAsync(M + "GetUoms")));
            var body = new StringContent("{\"Keywords\":[\"tea\"],\"MaxResultCount\":5}", System.Text.Encoding.UTF8, "application/json");
            Assert.Equal("Failed to retrieve items: Unauthorized", await Error(await client.PostAsync(M + "GetAllByKeywords", body)));
            Assert.Equal("The memory id 'ZZZZZZ' is not registered with the tax system.", await Error(await client.GetAsync(M + "GetEconomicCodeInformation/10320987654")));
            // The inquiry does not fail with HTTP 500. It returns its four-part,
            // semicolon-separated text, ending here in 0 rather than the 1 given for an unknown
            // reference on the working instance.
            Assert.Equal("\"خطا;ارتباط با سامانه مودیان برقرار نمی باشد لطفا بررسی نمایید;error;0\"", await client.GetStringAsync(M + "GetInquiryResultAsync/" + Guid.NewGuid()));
            // A second later the process must still be alive, so the failed initialisation did not
            // bring it down.
            await Task.Delay(1000);
            Assert.False(api.HasExited, "the second API stopped");
        }
        finally
        {
            // The process is stopped and waited for before its folder is deleted.
            api.Kill();
            api.WaitForExit();
            Directory.Delete(bin, true);
        }
    }

    // The run configuration holds a valid private key and the registered memory id A11A1B.
    [Fact]
    public void GetMoadianStatus_is_true_with_the_configured_key_and_memory_id()
    {
        Assert.True((bool)Api.Get(M + "GetMoadianStatus"));
    }

    [Fact]
    public void GetEconomicCodeInformation_gives_an_active_taxpayer()
    {
        var ec = Api.Get(M + "GetEconomicCodeInformation/10320987654");
        Assert.True((bool)ec["IsActive"]);
        // Success carries an empty message, not null.
        Assert.Equal("", (string)ec["ErrorMessage"]);
        Assert.Equal("بازرگانی پارس نمونه", (string)ec["Name"]);
        Assert.Equal("شیراز بلوار زند کوچه 4 پلاک 7", (string)ec["Address"]);
        Assert.Equal("7134851122", (string)ec["PostalCode"]);
        Assert.Equal("7134851111", (string)ec["PostalcodeTaxpayer"]);
        Assert.Equal("10320987654", (string)ec["NationalId"]);
        Assert.Equal("LEGAL", (string)ec["TaxpayerType"]);
    }

    [Fact]
    public void GetEconomicCodeInformation_refuses_inactive_and_unknown_codes()
    {
        var inactive = Api.Get(M + "GetEconomicCodeInformation/10101112223");
        Assert.False((bool)inactive["IsActive"]);
        Assert.Equal("کد اقتصادی غیر فعال است", (string)inactive["ErrorMessage"]);
        // An inactive code comes back without a name.
        Assert.Null((string)inactive["Name"]);

        // A number from Db.Unique serves as a code that the tax system does not know.
        var unknown = Api.Get(M + "GetEconomicCodeInformation/" + Db.Unique());
        Assert.False((bool)unknown["IsActive"]);
        Assert.StartsWith("کد اقتصادی وارد شده معتبر نمی باشد و موجود نیست", (string)unknown["ErrorMessage"]);
    }

    [Fact]
    public void GetInquiryResultAsync_reports_an_unknown_reference_as_not_found()
    {
        Assert.Equal("خطا;صورت حسابی با این مشخصات یافت نشد;error;1", (string)Api.Get(M + "GetInquiryResultAsync/" + Guid.NewGuid()));
    }

    // No licence can be had here: both send jobs stop at the licence check, whatever the invoice.
    [Fact]
    public void SendSale_jobs_are_refused_without_the_licence()
    {
        // A minimal invoice with one line; because the licence check comes first, its content does
        // not change the outcome.
        var sale = new
        {
            Header = new { SeqNo = Db.Unique(), TransactionLocalDateTime = DateTime.Now, Kind = 1, Olgoo = 1, Mozoo = 1, SumInvoice = 1000 },
            Details = new[] { new { KalaIdTax = "2720000000011", KalaName = "milk", Tedad = 1, Mablagh = 1000, SumMablagh = 1000 } },
            Payments = Array.Empty<object>()
        };
        foreach (var job in new[] { "SendSaleType1", "SendSaleType2" })
            Assert.Equal("مجوز مودیان برای شما صادر نشده است", Api.ErrorOfPost(M + job, sale));
    }
}
