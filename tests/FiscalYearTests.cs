/*
 * Tests the fiscal-year endpoints over HTTP. Each test creates rows through CreateOrUpdate, reads
 * them back by year, by date and as the current year, and checks the start and end dates the
 * service reports. Without a stored row the service falls back to the Persian calendar, and one
 * test checks that path. Tests choose years in ranges far apart, so their rows stay out of each
 * other's lookups. Each test removes its own rows directly in the database in a finally block, so
 * a failed assertion leaves nothing behind.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class FiscalYearTests
{
    private const string F = "Api/Accounting/FiscalYear/";

    /// <summary>
    /// Create sends no Id, so every call inserts a new row and returns its Id. The first test
    /// relies on this to store two rows with the same year.
    /// </summary>
    private static int Create(short year, DateTime start, DateTime end) =>
        (int)Api.Post(F + "CreateOrUpdate", new { Year = year, StartYear = start, EndYear = end })["Id"];
    /// <summary>
    /// Start and End take a nullable year; null asks the service for the current fiscal year
    /// instead of a given one.
    /// </summary>
    private static DateTime Start(short? year) => (DateTime)Api.Post(F + "GetStartOfFiscalYear", new { FiscalYear = year });
    private static DateTime End(short? year) => (DateTime)Api.Post(F + "GetEndOfFiscalYear", new { FiscalYear = year });

    [Fact]
    public void CreateOrUpdate_get_current_start_end_list_and_delete()
    {
        // Above every other test's years, so it is the current year until it is deleted.
        var year = (short)(30000 + Db.Unique() % 2000);
        DateTime start = new(2090, 3, 21), end = new(2091, 3, 20);
        try
        {
            var id = Create(year, start, end);
            // Only EndYear is sent: the stored year and start stay, and the answer is the stored row.
            var answer = Api.Post(F + "CreateOrUpdate", new { Id = id, EndYear = end.AddDays(-1) });
            Assert.Equal((year, start), ((short)answer["Year"], (DateTime)answer["StartYear"]));
            var row = Api.Get(F + "GetFiscalYearByYear/" + year);
            Assert.Equal((id, start, end.AddDays(-1)), ((int)row["Id"], (DateTime)row["StartYear"], (DateTime)row["EndYear"]));
            Assert.Equal(id, (int)Api.Get(F + "GetCurrentFiscalYear")["Id"]);
            Assert.Equal((start, end.AddDays(-1)), (Start(year), End(year)));
            Assert.Equal((start, end.AddDays(-1)), (Start(null), End(null)));
            // An Id that no row has is refused rather than inserted, and the message ends with
            // that Id.
            Assert.Equal("FiscalYear Id not found:" + int.MaxValue, Api.ErrorOfPost(F + "CreateOrUpdate", new { Id = int.MaxValue }));

            // A second row with an existing year is accepted, so the year is not unique; the
            // pagination check below needs these two matching rows.
            var second = Create(year, start, end);
            // With PageSize 1 the two rows matching the year filter fill two pages, and page 2
            // holds the row created second.
            var page = Api.Post(F + "GetListOfAllPagination", new { Filter = year.ToString(), PageSize = 1, Page = 2 });
            Assert.Equal((2, 2, second), ((int)page["TotalCount"], (int)page["TotalPages"], (int)page["Result"].Single()["Id"]));

            // One delete by exact year removes both rows, as the zero count on the next line
            // shows.
            Api.Delete(F + "DeleteFiscalYearByExactYear/" + year);
            Assert.Equal(0, (int)Api.Post(F + "GetListOfAllPagination", new { Filter = year.ToString(), PageSize = 1, Page = 1 })["TotalCount"]);
            Assert.Equal($"fiscal year not found!:{year}", Api.ErrorOfGet(F + "GetFiscalYearByYear/" + year));
            Assert.Equal($"Fiscal Year:{year} not found!", Api.ErrorOfDelete(F + "DeleteFiscalYearByExactYear/" + year));
        }
        finally
        {
            // Runs even after a failed assertion and removes every row with this year, whether or
            // not the delete endpoint was reached.
            Db.Scalar("DELETE FROM Accounting.FiscalYear WHERE Year = @p0", year);
        }
    }

    [Fact]
    public void GetFiscalYearFromDate_includes_both_boundaries()
    {
        // This range does not overlap the first test's range of 30000 and above, so the two tests
        // never see each other's rows.
        var year = (short)(28000 + Db.Unique() % 2000);
        DateTime start = new(2700, 3, 21), end = new(2701, 3, 20);
        try
        {
            var id = Create(year, start, end);
            // The first day, a middle day and the last day must all map to the row, so both ends
            // of the range count as inside it.
            foreach (var day in new[] { start, start.AddMonths(6), end })
            {
                var found = Api.Get(F + "GetFiscalYearFromDate/" + day.ToString("yyyy-MM-dd"));
                Assert.Equal((id, year), ((int)found["Id"], (short)found["Year"]));
            }
            // The day after the end is not covered by any row, so the lookup fails.
            Assert.StartsWith("No Fiscal Year defined for Date:", Api.ErrorOfGet(F + "GetFiscalYearFromDate/" + end.AddDays(1).ToString("yyyy-MM-dd")));
        }
        finally
        {
            Db.Scalar("DELETE FROM Accounting.FiscalYear WHERE Year = @p0", year);
        }
    }

    [Fact]
    public void Start_and_end_without_a_stored_row_follow_the_Persian_calendar()
    {
        // Empties the whole table, so no stored row overrides the calendar calculation. xUnit runs
        // the tests of one class one after another, so this does not remove rows the other tests
        // here are still using.
        Db.Scalar("DELETE FROM Accounting.FiscalYear");
        // 1370 is a leap year (Esfand has 30 days), 1371 is not.
        Assert.Equal((new DateTime(1991, 3, 21), new DateTime(1992, 3, 20)), (Start(1370), End(1370)));
        Assert.Equal((new DateTime(1992, 3, 21), new DateTime(1993, 3, 20)), (Start(1371), End(1371)));
        // No year given and no year stored: the current Persian year.
        var calendar = new PersianCalendar();
        // The expected range runs from the first day of month 1 to the last day of month 12 of the
        // current Persian year. GetDaysInMonth supplies 29 or 30 for month 12, depending on
        // whether the year is a leap year.
        var now = calendar.GetYear(DateTime.Now);
        Assert.Equal((calendar.ToDateTime(now, 1, 1, 0, 0, 0, 0), calendar.ToDateTime(now, 12, calendar.GetDaysInMonth(now, 12), 0, 0, 0, 0)),
            (Start(null), End(null)));
        // With the table empty there is no current fiscal year, and this endpoint reports an error
        // instead of falling back to the calendar.
        Assert.Equal("No Fiscal Year defined!", Api.ErrorOfGet(F + "GetCurrentFiscalYear"));
    }
}
