/*
 * Tests the journal voucher endpoints. Vouchers are built by V as drafts with balanced or
 * unbalanced lines, saved through plain or gzip-compressed calls, and read back through the
 * detail, header and list views. The tests cover line renumbering, daily numbers per branch and
 * day, fix and voucher numbers per fiscal year, and state changes that depend on balance and
 * confirmation. They also cover single and batch deletion and each GetByFilter criterion. Every
 * test takes fresh branch numbers from Db.Unique, so vouchers from other tests and earlier runs
 * fall outside its counts and filters.
 */
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class JournalVoucherTests
{
    private const string J = "Api/Accounting/JournalVoucher/";
    /// <summary>
    /// Two consecutive days written as date prefixes; each test appends a time of day to place
    /// vouchers within a day.
    /// </summary>
    private const string Day1 = "2025-12-01T", Day2 = "2025-12-02T";

    private static int U() => Db.Unique();
    /// <summary>
    /// A fiscal year far from the 1404 that V uses by default, so the numbering endpoints see only
    /// the vouchers a test creates for it.
    /// </summary>
    private static short Year() => (short)(20000 + U() % 10000);
    /// <summary>
    /// The expected server messages, each a fixed text with the voucher number or id appended
    /// directly, with no space before it.
    /// </summary>
    private static string Confirmed(int no) => "سند حسابداری به شماره" + no + " تأیید شده است.";
    private static string Unbalanced(int no) => "سند حسابداری به شماره" + no + " تراز نمی باشد.";
    private static string Missing(int id) => "سند حسابداری با این شناسه یافت نشد" + id;

    /// <summary>A draft voucher of a branch, one line per price with RowNo counting down from 10, changed by extra.
    /// Ledger ids are negative: no real ledger (another test merges them) is referenced.</summary>
    private static JObject V(int branch, string date, object extra = null, params decimal[] prices)
    {
        // Lines go in with RowNo 10, 9, 8 and so on, so the tests can tell whether the server
        // keeps or replaces the row numbers. For example, prices 100 and -100 become the lines
        // (10, 100) and (9, -100).
        var v = JObject.FromObject(new
        {
            BranchID = branch, StateKind = 1011, VoucherDate = date, SystemKind = 1, JournalVoucherKindID = 1, FiscalYear = 1404,
            FiscalMonth = 9, WriterID = 1, VoucherNo = 0, FixNo = 0, Comment = "C" + U(), TotalPrice = 0,
            JournalVoucherDetailList = prices.Select((p, i) => new { RowNo = 10 - i, SubLedgerID = -1, DetailLedger1ID = -1, DetailLedger2ID = -2, Price = p })
        });
        // With Replace, a detail list given in extra takes the place of the generated list instead
        // of being merged with it item by item; other fields in extra overwrite the defaults.
        if (extra != null) v.Merge(JObject.FromObject(extra), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        return v;
    }

    private static int Create(JObject v) => (int)Api.Post(J + "CreateOrUpdate", v)["Id"];
    private static JToken Header(int id) => Api.Get(J + "GetHeaderViewByHeaderId/" + id).Single();
    /// <summary>
    /// Reads one header field for each id in the order given, making one request per id.
    /// </summary>
    private static int[] Of(string member, params int[] ids) => ids.Select(id => (int)Header(id)[member]).ToArray();
    private static int State(int id) => (int)Api.Get(J + "GetById/" + id)["StateKind"];
    /// <summary>
    /// Pairs each line's RowNo with its Price and sorts by RowNo, so the comparison does not depend
    /// on the order in which the server returns lines.
    /// </summary>
    private static (int, decimal)[] Lines(JToken lines) => lines.Select(l => ((int)l["RowNo"], (decimal)l["Price"])).OrderBy(l => l.Item1).ToArray();

    /// <summary>Posts body zipped as the raw request text; the reply is the zipped dictionary of refused ids.</summary>
    private static Dictionary<int, string> Zipped(string action, object body)
    {
        // The gzip text is the raw request body instead of JSON. The reply is also a compressed
        // string and must be unzipped before it can be read as a dictionary.
        var reply = (string)Api.Post(J + action, new StringContent(Api.Zip(body)));
        return JsonConvert.DeserializeObject<Dictionary<int, string>>(Api.Unzip(reply));
    }

    [Fact]
    public void CreateOrUpdate_renumbers_lines_replaces_them_and_shows_in_views_and_list()
    {
        int branch = U();
        var v = V(branch, Day1 + "10:00:00", null, 100, -100);
        var id = Create(v);
        // The lines sent as (10, 100) and (9, -100) come back renumbered from 1: the line that had
        // RowNo 9 becomes 1 and the one with RowNo 10 becomes 2.
        Assert.Equal(new[] { (1, -100m), (2, 100m) }, Lines(Api.Get(J + "GetById/" + id)["JournalVoucherDetailList"]));

        // The first voucher's unique comment is reused below, so the list filter matches exactly
        // this voucher and the next one.
        var comment = (string)v["Comment"];
        // Posting the existing Id with three new lines replaces the two old lines rather than
        // adding to them.
        Api.Post(J + "CreateOrUpdate", V(branch, Day1 + "10:00:00", new { Id = id, Comment = comment }, 30, 20, -50));
        Assert.Equal(new[] { (1, -50m), (2, 20m), (3, 30m) }, Lines(Api.Get(J + "GetDetailViewByHeaderId/" + id)));
        var h = Header(id);
        // The header view turns VoucherDate into a Shamsi date string and reports the branch as
        // StoreNumber. It also totals each side: 30 + 20 = 50 debit against 50 credit.
        Assert.Equal(("1404/09/10", branch, 50m, 50m), ((string)h["VoucherShamsiDate"], (int)h["StoreNumber"], (decimal)h["TotalDebit"], (decimal)h["TotalCredit"]));

        var other = Create(V(branch, Day1 + "11:00:00", new { Comment = comment }, 1, -1));
        var filter = JsonConvert.SerializeObject(new { Comment = comment });
        // The filter is passed as a JSON string inside the body, not as a nested object. Page 2 of
        // size 1 holds the voucher created later.
        var page = Api.Post(J + "GetListOfAllPagination", new { PageSize = 1, Page = 2, Filter = filter });
        Assert.Equal((2, 2, other), ((int)page["TotalCount"], (int)page["TotalPages"], (int)page["Result"].Single()["Id"]));
        // The list carries each voucher's lines, and the updated voucher has three of them.
        Assert.Equal(3, Api.Post(J + "GetListOfAllPagination", new { PageSize = 5, Page = 1, Filter = filter })["Result"]
            .Single(x => (int)x["Id"] == id)["JournalVoucherDetailList"].Count());

        // A voucher without a detail list is saved and updated with no lines.
        var bare = V(branch, Day1 + "12:00:00");
        // The detail list is set to null rather than to an empty array.
        bare["JournalVoucherDetailList"] = null;
        bare["Id"] = Create(bare);
        // Posting again with its own Id updates the voucher in place and returns the same Id.
        Assert.Equal((int)bare["Id"], Create(bare));
        Assert.Empty(Api.Get(J + "GetById/" + bare["Id"])["JournalVoucherDetailList"]);

        // No voucher has id 0, so each view's not-found message can be checked.
        Assert.Equal("No JournalVoucher found with id:0", Api.ErrorOfGet(J + "GetById/0"));
        Assert.Equal("No JournalVoucherDetail found with header id:0", Api.ErrorOfGet(J + "GetDetailViewByHeaderId/0"));
        Assert.Equal("No JournalVoucherHeader found with id:0", Api.ErrorOfGet(J + "GetHeaderViewByHeaderId/0"));
    }

    [Fact]
    public void CreateOrUpdateZipped_inserts_and_updates_from_a_gzip_body()
    {
        var v = V(U(), Day1 + "10:00:00", null, 7, -7);
        var id = (int)Api.Post(J + "CreateOrUpdateZipped", Api.Zip(v))["Id"];
        // Unlike CreateOrUpdate, the zipped endpoint keeps the row numbers 9 and 10 exactly as
        // sent.
        Assert.Equal(new[] { (9, -7m), (10, 7m) }, Lines(Api.Get(J + "GetById/" + id)["JournalVoucherDetailList"]));
        v["Id"] = id;
        // Swapping the signs keeps the voucher balanced, and the detail view then shows the new
        // prices under the same row numbers.
        v["JournalVoucherDetailList"][0]["Price"] = 8;
        v["JournalVoucherDetailList"][1]["Price"] = -8;
        Api.Post(J + "CreateOrUpdateZipped", Api.Zip(v));
        Assert.Equal(new[] { (9, -8m), (10, 8m) }, Lines(Api.Get(J + "GetDetailViewByHeaderId/" + id)));
        // With the detail list null, an update still returns the same Id.
        v["JournalVoucherDetailList"] = null;
        Assert.Equal(id, (int)Api.Post(J + "CreateOrUpdateZipped", Api.Zip(v))["Id"]);
        // Id 0 sends the same body as a new voucher; the test only requires this call to complete.
        v["Id"] = 0;
        Api.Post(J + "CreateOrUpdateZipped", Api.Zip(v));
    }

    [Fact]
    public void Daily_numbers_count_per_branch_and_day_and_a_moved_voucher_renumbers_both_days()
    {
        // A fresh branch number gives daily numbers starting at 1, whatever data older runs left
        // behind.
        int b = U();
        var a = V(b, Day1 + "09:00:00");
        int ia = Create(a), ib = Create(V(b, Day1 + "10:00:00")), ic = Create(V(b, Day1 + "11:00:00")), id = Create(V(b, Day2 + "09:00:00"));
        int b2 = U(), io = Create(V(b2, Day1 + "09:00:00"));
        // DailyNo counts from 1 for each branch and day; io is in branch b2 and has its own count
        // there.
        Assert.Equal(new[] { 1, 2, 3, 1 }, Of("DailyNo", ia, ib, ic, id));
        int Max(string date, int branch) => (int)Api.Post(J + "GetMaxDailyNumber", new { VoucherDateTime = date, StoreNumber = branch });
        // GetMaxDailyNumber gives one more than the highest daily number of the branch on that
        // day. That is 4 after three vouchers on Day1, 2 after one on Day2 and 1 on a day with
        // none, whatever the time of day.
        Assert.Equal((4, 2, 1), (Max(Day1 + "23:59:00", b), Max(Day2 + "00:00:00", b), Max("2025-12-03T00:00:00", b)));

        // Moving a to Day2 places it after id, which gets it 2, and closes up Day1, where ib and
        // ic move down to 1 and 2.
        a["Id"] = ia;
        a["VoucherDate"] = Day2 + "12:00:00";
        Api.Post(J + "CreateOrUpdate", a);
        Assert.Equal(new[] { 2, 1, 2, 1 }, Of("DailyNo", ia, ib, ic, id));

        // The same day in another branch: numbered after that branch's voucher, and branch b's day closes up.
        Api.Post(J + "CreateOrUpdate", V(b2, Day1 + "10:00:00", new { Id = ib }));
        // io keeps 1 and ib follows it as 2 in branch b2, while ic, now alone on Day1 in branch b,
        // becomes 1.
        Assert.Equal(new[] { 1, 2, 1 }, Of("DailyNo", io, ib, ic));
    }

    [Fact]
    public void A_line_without_detail_ledger_1_or_2_is_refused_and_nothing_is_saved()
    {
        int b = U();
        var bad = V(b, Day1 + "09:00:00", null, 1, -1);
        // Only the second line lacks detail ledger 2, yet the whole voucher is refused.
        bad["JournalVoucherDetailList"][1]["DetailLedger2ID"] = 0;
        Assert.Equal("DetailLedger2 Should be set!", Api.ErrorOfPost(J + "CreateOrUpdate", bad));
        // No voucher exists for the fresh branch afterwards, so the header was not saved either.
        Assert.Empty(Api.Post(J + "GetByFilter", new { BranchList = new[] { b } }));

        var v = V(b, Day1 + "09:00:00", null, 5, -5);
        // next holds the second daily number on Day1, so a date change that was wrongly kept would
        // show up as renumbering.
        int id = Create(v), next = Create(V(b, Day1 + "10:00:00"));
        // Date, comment and lines change, then the first line is refused: the header, its lines and the day stay.
        Assert.Equal("DetailLedger1 Should be set!", Api.ErrorOfPost(J + "CreateOrUpdate",
            V(b, Day2 + "09:00:00", new { Id = id, JournalVoucherDetailList = new[] { new { DetailLedger2ID = -2, Price = 1 } } })));
        var h = Header(id);
        // VoucherDate is still Day1 at 09:00 and the comment is still the original one.
        Assert.Equal((new DateTime(2025, 12, 1, 9, 0, 0), (string)v["Comment"]), ((DateTime)h["VoucherDate"], (string)h["Comment"]));
        Assert.Equal(new[] { 1, 2 }, Of("DailyNo", id, next));
        Assert.Equal(new[] { (1, -5m), (2, 5m) }, Lines(Api.Get(J + "GetDetailViewByHeaderId/" + id)));
    }

    [Fact]
    public void State_changes_need_a_balanced_voucher_and_a_confirmed_one_cannot_go_back()
    {
        int b = U(), no = U();
        // Both vouchers share one VoucherNo, so one message text fits either of them. bal's lines
        // sum to zero and unbal's to 1.
        int bal = Create(V(b, Day1 + "09:00:00", new { VoucherNo = no }, 10, -10)), unbal = Create(V(b, Day1 + "09:00:00", new { VoucherNo = no }, 10, -9));
        // Moving the unbalanced voucher to 1012 is refused, but setting it to 1011, the state V
        // starts from, is allowed.
        Assert.Equal(Unbalanced(no), Api.ErrorOfGet(J + $"SetStateKindById/{unbal}/1012"));
        Assert.True((bool)Api.Get(J + $"SetStateKindById/{unbal}/1011"));
        Assert.True((bool)Api.Get(J + $"SetStateKindById/{bal}/1013"));
        // After 1013 the voucher counts as confirmed, and both 1011 and 1012 are refused.
        Assert.Equal(Confirmed(no), Api.ErrorOfGet(J + $"SetStateKindById/{bal}/1011"));
        Assert.Equal(Confirmed(no), Api.ErrorOfGet(J + $"SetStateKindById/{bal}/1012"));
        // Setting 1015 on the confirmed voucher succeeds, yet StateKind reads 1012 afterwards.
        Assert.True((bool)Api.Get(J + $"SetStateKindById/{bal}/1015"));
        Assert.Equal(1012, State(bal));
        Assert.Equal("No JournalVoucher found with id:0", Api.ErrorOfGet(J + "SetStateKindById/0/1013"));

        // The batch version continues past failures: bal is set to 1014, unbal is refused as
        // unbalanced and id 0 as missing, each reported under its own id.
        var refused = Zipped("SetStateKindByIds", new { HeaderIds = new[] { bal, unbal, 0 }, StateId = 1014 });
        Assert.Equal(new Dictionary<int, string> { [unbal] = Unbalanced(no), [0] = Missing(0) }, refused);
        Assert.Equal((1014, 1011), (State(bal), State(unbal)));
        // 1014 counts as confirmed as well, so going back to 1012 is refused.
        Assert.Equal(Confirmed(no), Zipped("SetStateKindByIds", new { HeaderIds = new[] { bal }, StateId = 1012 })[bal]);
        // An empty dictionary means every id was accepted; as with the single call, 1015 leaves
        // the state at 1012.
        Assert.Empty(Zipped("SetStateKindByIds", new { HeaderIds = new[] { bal }, StateId = 1015 }));
        Assert.Equal(1012, State(bal));
    }

    [Fact]
    public void Delete_removes_drafts_with_their_lines_and_refuses_confirmed_vouchers()
    {
        int b = U(), no = U();
        // confirmed is created directly in state 1013, which deletion refuses.
        int confirmed = Create(V(b, Day1 + "09:00:00", new { VoucherNo = no, StateKind = 1013 }, 3, -3)), draft = Create(V(b, Day1 + "10:00:00", null, 4, -4));
        // The confirmed voucher is refused with the same message that the state changes use.
        Assert.Equal(Confirmed(no), Api.Error(Api.Send(HttpMethod.Delete, J + "DeleteById/" + confirmed)));
        Api.Delete(J + "DeleteById/" + draft);
        // A second delete of the same id finds nothing to delete.
        Assert.Equal("No JournalVoucher found with id:" + draft, Api.Error(Api.Send(HttpMethod.Delete, J + "DeleteById/" + draft)));
        // The lines are counted in the database to prove they were deleted along with the header.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM Accounting.JournalVoucherDetail WHERE JournalVoucherHeaderID = @p0", draft)));

        draft = Create(V(b, Day1 + "10:00:00", null, 4, -4));
        // DeleteByIds deletes the draft and reports each refused id, as SetStateKindByIds does;
        // its body is a bare array of ids.
        Assert.Equal(new Dictionary<int, string> { [confirmed] = Confirmed(no), [0] = Missing(0) }, Zipped("DeleteByIds", new[] { confirmed, draft, 0 }));
        Assert.Equal("No JournalVoucher found with id:" + draft, Api.ErrorOfGet(J + "GetById/" + draft));
        // The refused voucher keeps both of its lines.
        Assert.Equal(2, Api.Get(J + "GetDetailViewByHeaderId/" + confirmed).Count());
    }

    [Fact]
    public void Numbering_gives_next_fix_and_voucher_numbers_and_DoNumbering_orders_by_day_and_daily_number()
    {
        int b = U();
        short fy = Year();
        // The next fix or voucher number for the test's own fiscal year: 1 when none are stored,
        // otherwise one more than the highest.
        int Next(string what) => (int)Api.Get(J + $"GetNew{what}Number/{fy}");
        Assert.Equal((1, 1), (Next("Fix"), Next("Voucher")));
        // A single voucher with FixNo 7 and VoucherNo 40 lifts the next numbers to 8 and 41.
        var late = Create(V(b, "2025-12-03T09:00:00", new { FiscalYear = fy, FixNo = 7, VoucherNo = 40 }));
        Assert.Equal((8, 41), (Next("Fix"), Next("Voucher")));

        var day2 = Create(V(b, Day2 + "09:00:00", new { FiscalYear = fy }));
        // first is created before second although it is later on Day1, so numbering by day and
        // daily number puts first ahead of second.
        int first = Create(V(b, Day1 + "10:00:00", new { FiscalYear = fy })), second = Create(V(b, Day1 + "09:00:00", new { FiscalYear = fy }));
        int otherBranch = Create(V(U(), Day1 + "09:00:00", new { FiscalYear = fy, VoucherNo = 5 }));
        int otherYear = Create(V(b, Day1 + "09:00:00", new { FiscalYear = Year(), VoucherNo = 5 }));
        // Called with a single voucher id, DoNumbering renumbers that branch's vouchers in the
        // same fiscal year.
        Assert.True((bool)Api.Get(J + "DoNumbering/" + day2));
        // first, second and day2 get 1, 2 and 3; late keeps 40, and the vouchers in another branch
        // or another fiscal year keep 5.
        Assert.Equal(new[] { 1, 2, 3, 40, 5, 5 }, Of("VoucherNo", first, second, day2, late, otherBranch, otherYear));
    }

    [Fact]
    public void GetByFilter_applies_each_filter()
    {
        int b = U(), k = U();
        short fy = Year();
        // one carries k in every kind field, so each list filter below can match only it; two
        // differs from one in date, number and fiscal year.
        var one = Create(V(b, Day1 + "09:00:00", new { VoucherNo = 10, SystemKind = k, StateKind = k, WriterID = k, JournalVoucherKindID = k }));
        var two = Create(V(b, "2025-12-05T09:00:00", new { VoucherNo = 20, FiscalYear = fy }));
        int[] F(object filter)
        {
            var f = JObject.FromObject(filter);
            // Each query is limited to the test's branch, and ??= leaves a BranchList that the
            // filter sets itself untouched.
            f["BranchList"] ??= new JArray(b);
            return Api.Post(J + "GetByFilter", f).Select(x => (int)x["Id"]).OrderBy(x => x).ToArray();
        }
        var s = k.ToString();
        // An empty filter returns both vouchers of the branch.
        Assert.Equal(new[] { one, two }, F(new { }));
        Assert.Empty(F(new { BranchList = new[] { U() } }));
        // Midnight of Day2 falls between the two vouchers' dates, so FromDate and ToDate each keep
        // exactly one of them.
        Assert.Equal(new[] { two }, F(new { FromDate = Day2 + "00:00:00" }));
        Assert.Equal(new[] { one }, F(new { ToDate = Day2 + "00:00:00" }));
        // 15 lies between VoucherNo 10 and 20, so FromNo and ToNumber each keep one voucher.
        Assert.Equal(new[] { two }, F(new { FromNo = 15 }));
        Assert.Equal(new[] { one }, F(new { ToNumber = 15 }));
        Assert.Equal(new[] { two }, F(new { FiscalYears = new[] { fy } }));
        // These list filters take the values as strings, although the fields were set as numbers.
        Assert.Equal(new[] { one }, F(new { SystemList = new[] { s } }));
        Assert.Equal(new[] { one }, F(new { TypeList = new[] { s } }));
        Assert.Equal(new[] { one }, F(new { OwnList = new[] { s } }));
        Assert.Equal(new[] { one }, F(new { KindList = new[] { s } }));
        // two's Shamsi date string is derived from its VoucherDate.
        Assert.Equal("1404/09/14", (string)Api.Post(J + "GetByFilter", new { BranchList = new[] { b }, FiscalYears = new[] { fy } })[0]["VoucherShamsiDate"]);
    }
}
