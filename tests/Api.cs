/*
 * Api sends requests to the running service over HTTP and turns replies into JSON. Each call
 * either asserts an OK status or pulls out the ExceptionMessage of a failure, and it can gzip and
 * base64 payloads for the zipped jobs. Db opens its own MariaDB connection per call to seed rows,
 * read scalars and hand out run-unique numbers. Test parallelization is turned off for the whole
 * assembly, so tests run one at a time against the one API and database.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Accounting.Tests;

/// <summary>Calls the running API (README start command) over HTTP.</summary>
public static class Api
{
    /// <summary>
    /// API_URL overrides the base address; the url given to Send is resolved against it.
    /// </summary>
    public static readonly HttpClient Client = new() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("API_URL") ?? "http://127.0.0.1:5080/") };

    public static (HttpStatusCode Status, string Body) Send(HttpMethod method, string url, object body = null, string basicAuth = null)
    {
        var request = new HttpRequestMessage(method, url);
        // An HttpContent body is sent as is; any other non-null object is serialised to JSON.
        if (body is HttpContent content) request.Content = content;
        else if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        // basicAuth is the raw user:password text that the Basic scheme expects; it is UTF-8
        // encoded and base64'd here.
        if (basicAuth != null) request.Headers.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(basicAuth)));
        var response = Client.Send(request);
        return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
    }

    public static JToken Get(string url) => Ok(Send(HttpMethod.Get, url));
    public static JToken Post(string url, object body) => Ok(Send(HttpMethod.Post, url, body));
    public static JToken Delete(string url) => Ok(Send(HttpMethod.Delete, url));

    private static JToken Ok((HttpStatusCode Status, string Body) r)
    {
        Assert.True(r.Status == HttpStatusCode.OK, $"{r.Status}: {r.Body}");
        // An empty body, as from an action that returns nothing, gives null instead of a parse
        // error.
        return r.Body.Length == 0 ? null : JToken.Parse(r.Body);
    }

    /// <summary>The exception message of a failed call (the API sends error details to the client).</summary>
    public static string Error((HttpStatusCode Status, string Body) r)
    {
        Assert.NotEqual(HttpStatusCode.OK, r.Status);
        // Reads the ExceptionMessage field that Web API writes into error replies; a body that is
        // not a JSON object throws.
        return (string)JObject.Parse(r.Body)["ExceptionMessage"];
    }

    public static string ErrorOfGet(string url) => Error(Send(HttpMethod.Get, url));
    public static string ErrorOfPost(string url, object body) => Error(Send(HttpMethod.Post, url, body));
    public static string ErrorOfDelete(string url) => Error(Send(HttpMethod.Delete, url));

    /// <summary>What the zipped jobs take: gzip-compressed UTF-8 JSON, as base64.</summary>
    public static string Zip(object value)
    {
        using var output = new MemoryStream();
        // The gzip stream is disposed before ToArray so that its last compressed block is written
        // to output.
        using (var gzip = new GZipStream(output, CompressionMode.Compress))
            gzip.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        return Convert.ToBase64String(output.ToArray());
    }

    /// <summary>The text of a zipped reply (base64 of gzip).</summary>
    public static string Unzip(string base64)
    {
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
        return new StreamReader(gzip).ReadToEnd();
    }
}

/// <summary>Puts rows that no endpoint writes straight into MariaDB, with parameters.</summary>
public static class Db
{
    private static readonly string ConnectionString = Environment.GetEnvironmentVariable("DB_URL") ?? "Server=127.0.0.1;Port=3316;User ID=pos;Password=pos;Database=dbo";

    /// <summary>
    /// Both statements run in one command on one connection, so LAST_INSERT_ID sees this insert's
    /// id.
    /// </summary>
    public static long Insert(string sql, params object[] values) => Count(sql + "; SELECT LAST_INSERT_ID();", values);

    public static long Count(string sql, params object[] values) => Convert.ToInt64(Scalar(sql, values));

    public static object Scalar(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        // Values bind in order as @p0, @p1 and so on, and the SQL must use those names.
        for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// TickCount % 100000 lies in -99999..99999 (negative once TickCount wraps), so numbers start
    /// between 1 and 199999. For example, TickCount 12345678 gives 145678 and a first Unique of
    /// 145679.
    /// </summary>
    private static int _next = Environment.TickCount % 100000 + 100000;

    /// <summary>A number no other test of this run uses, for codes that must not collide.</summary>
    public static int Unique() => Interlocked.Increment(ref _next);
}
