// Stand-in for the goods/units catalogue server (an ABP application) that MoaddianController
// calls over HTTPS: serves the two paths it uses from catalogue.json, in the ABP answer envelope,
// to callers with the right bearer key (CATALOGUE_API_KEY, else the data file's apiKey).
// Listens on the URL given by --urls, with the certificate given by --Kestrel:Certificates:Default:Path/KeyPath.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var data = JsonSerializer.Deserialize<CatalogueData>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
var apiKey = Environment.GetEnvironmentVariable("CATALOGUE_API_KEY");
if (string.IsNullOrEmpty(apiKey))
    apiKey = data.ApiKey;

app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization.ToString() != "Bearer " + apiKey)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsJsonAsync(new
        {
            result = (object?)null,
            success = false,
            error = new { code = 0, message = "Current user did not login to the application!", details = (string?)null },
            unAuthorizedRequest = true,
            __abp = true
        });
        return;
    }

    await next(context);
});

// Items whose name or code contains any of the keywords; totalCount counts them all, items holds at most MaxResultCount.
app.MapGet("/api/services/app/AllStuffs/GetAllByKeywords",
    ([FromQuery(Name = "Keywords")] string[]? keywords, [FromQuery(Name = "MaxResultCount")] int? maxResultCount) =>
    {
        var matches = data.Stuffs
            .Where(s => (keywords ?? Array.Empty<string>()).Any(k =>
                s.Name.Contains(k, StringComparison.OrdinalIgnoreCase) || s.Code.Contains(k, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        return Abp(matches.Count, matches.Take(maxResultCount ?? 10).Select(s => new { allStuff = s }));
    });

app.MapGet("/api/services/app/Uoms/GetAll",
    ([FromQuery(Name = "MaxResultCount")] int? maxResultCount) =>
        Abp(data.Uoms.Count, data.Uoms.Take(maxResultCount ?? 10).Select(u => new { uom = u })));

app.Run();

static IResult Abp(int totalCount, IEnumerable<object> items)
{
    return Results.Json(new
    {
        result = new { totalCount, items },
        success = true,
        error = (object?)null,
        unAuthorizedRequest = false,
        __abp = true
    });
}

record CatalogueData(string ApiKey, List<Stuff> Stuffs, List<Uom> Uoms);

record Stuff(long Id, string Code, string Name, long UomId);

record Uom(long Id, string Code, string Name);
