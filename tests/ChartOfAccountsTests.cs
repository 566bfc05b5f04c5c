/*
 * Runs the chart-of-accounts web routes end to end: group ledgers, general ledgers under groups,
 * sub ledgers under general ledgers, detail ledger kinds, detail ledgers, the links between sub
 * ledgers and kinds, the coding export and delete, and the type lists. Each test builds its own
 * rows through the small helpers, which post to CreateOrUpdate and hand back the stored row as
 * JSON. It then checks the answers and the exact error texts of the lookup, list, filter, paging
 * and delete routes. Codes and titles are built from U, and routes that list whole tables are
 * narrowed to the test's own ids. A few tests write rows straight into tables these routes read
 * but do not create, such as voucher lines, supplier links and voucher headers.
 */
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class ChartOfAccountsTests
{
    /// <summary>
    /// Route prefix of the accounting controllers; the constants below add one controller each, and
    /// the tests append the action and route values.
    /// </summary>
    private const string A = "Api/Accounting/";
    private const string GL = A + "GroupLedger/", GE = A + "GeneralLedger/", SL = A + "SubLedger/";
    private const string DK = A + "DetailLedgerKind/", DL = A + "DetailLedger/", SK = A + "SubLedgerDetailLedgerKind/";

    /// <summary>
    /// The exact error text DeleteCoding answers while any journal voucher header exists; compared
    /// as a whole string.
    /// </summary>
    private const string Refused = "پيش از تغيير كدينگ كليه اسناد قبلی می بايست حذف شود";

    private static int U() => Db.Unique();
    private static int Id(JToken t) => (int)t["Id"];
    /// <summary>
    /// Sorting the ids lets list results be compared without depending on the order the server
    /// returns rows.
    /// </summary>
    private static int[] Ids(JToken list) => list.Select(Id).OrderBy(x => x).ToArray();

    /// <summary>
    /// The helpers derive each title from its code ("G", "E", "S", "K" plus the code), so later
    /// checks can predict titles such as GroupLedgerTitle "G" + code without reading them back.
    /// </summary>
    private static JToken Group(int code) => Api.Post(GL + "CreateOrUpdate", new { Code = code, Title = "G" + code, Kind = 1 });
    private static JToken General(int code, int group) => Api.Post(GE + "CreateOrUpdate", new { Code = code, Title = "E" + code, GroupLedgerID = group });
    private static JToken Sub(int code, int general, string title = null) =>
        Api.Post(SL + "CreateOrUpdate", new { Code = code, Title = title ?? "S" + code, GeneralLedgerID = general, BalanceKindID = 1 });
    private static JToken Kind(int code) => Api.Post(DK + "CreateOrUpdate", new { Code = code, Title = "K" + code });
    /// <summary>
    /// Takes a fresh code from U and leaves Active null unless given; the filter test shows a null
    /// Active counts as active.
    /// </summary>
    private static JToken Detail(int kind, bool? active = null) =>
        Api.Post(DL + "CreateOrUpdate", new { Code = (long)U(), Title = "D", DetailLedgerKindId = kind, Active = active });
    /// <summary>
    /// One entry of an UpdateList body, naming the sub ledger, the kind and the DetailLevelKind the
    /// kind is used at.
    /// </summary>
    private static object Link(int sub, int kind, int level) => new { SubLedgerID = sub, DetailLedgerKindID = kind, DetailLevelKind = level };

    /// <summary>A group with one general ledger: (general id, group code, general code).</summary>
    private static (int General, int GroupCode, int GeneralCode) Tree()
    {
        // The group is created first because the general ledger needs its id.
        int gc = U(), ec = U();
        return (Id(General(ec, Id(Group(gc)))), gc, ec);
    }

    /// <summary>
    /// The first group is created with every field set, then updated with only Id and Title, so the
    /// test shows that unsent fields are kept. The second group serves the code lookup and the
    /// delete. After the delete, get, delete and update all answer the same "Id not found" text,
    /// while the code lookup has its own text.
    /// </summary>
    [Fact]
    public void GroupLedger_insert_partial_update_lookups_and_delete()
    {
        int c1 = U(), c2 = U();
        var id = Id(Api.Post(GL + "CreateOrUpdate", new { Code = c1, Title = "G", LatinTitle = "L", Comment = "C", Kind = 2 }));
        var other = Id(Group(c2));
        // Only the title is sent: the stored row keeps the rest, and the answer is the stored row.
        var answer = Api.Post(GL + "CreateOrUpdate", new { Id = id, Title = "G2" });
        // The same tuple is checked against the update's answer and against a fresh read, so the
        // answer is shown to be the stored row.
        foreach (var row in new[] { answer, Api.Get(GL + "GetById/" + id) })
            Assert.Equal((c1, "G2", "L", "C", 2), ((int)row["Code"], (string)row["Title"], (string)row["LatinTitle"], (string)row["Comment"], (int)row["Kind"]));
        Assert.Equal(other, Id(Api.Get(GL + "GetByCode/" + c2)));
        Assert.Contains(Api.Get(GL + "GetListOfAll/true"), x => Id(x) == other);
        // The lookup list still carries Kind 2 from the first insert, since the update sent no
        // Kind.
        Assert.Equal(2, (int)Api.Get(GL + "GetListOfAllWithLookup").Single(x => Id(x) == id)["Kind"]);

        Api.Delete(GL + "DeleteById/" + other);
        Assert.Equal("GroupLedger Id not found:" + other, Api.ErrorOfDelete(GL + "DeleteById/" + other));
        Assert.Equal("GroupLedger Id not found:" + other, Api.ErrorOfGet(GL + "GetById/" + other));
        Assert.Equal("GroupLedger Id not found:" + other, Api.ErrorOfPost(GL + "CreateOrUpdate", new { Id = other, Title = "x" }));
        Assert.Equal("GroupLedger Code not found:" + c2, Api.ErrorOfGet(GL + "GetByCode/" + c2));
    }

    /// <summary>
    /// g1 starts in group a and is moved to b by an update that sends only GroupLedgerID. After the
    /// move a has no general ledgers, so both lookups for a answer errors, not empty lists, while b
    /// lists g1 and g2.
    /// </summary>
    [Fact]
    public void GeneralLedger_insert_move_to_other_group_lookups_and_delete()
    {
        int ga = U(), gb = U(), c1 = U(), c2 = U();
        int a = Id(Group(ga)), b = Id(Group(gb));
        var g1 = Id(Api.Post(GE + "CreateOrUpdate", new { Code = c1, Title = "E", LatinTitle = "L", Comment = "C", GroupLedgerID = a }));
        var g2 = Id(General(c2, b));
        // Only GroupLedgerID is sent: the ledger moves to group b and keeps its other fields, which the answer shows.
        var answer = Api.Post(GE + "CreateOrUpdate", new { Id = g1, GroupLedgerID = b });
        Assert.Equal((c1, "E", "L", "C", b), ((int)answer["Code"], (string)answer["Title"], (string)answer["LatinTitle"], (string)answer["Comment"], (int)answer["GroupLedgerID"]));
        var row = Api.Get(GE + "GetById/" + g1);
        // GetById adds GroupLedgerTitle from the new parent, "G" + gb by the Group helper's
        // naming.
        Assert.Equal((c1, "E", "L", "C", b, "G" + gb), ((int)row["Code"], (string)row["Title"], (string)row["LatinTitle"],
            (string)row["Comment"], (int)row["GroupLedgerID"], (string)row["GroupLedgerTitle"]));
        Assert.Equal(g2, Id(Api.Get(GE + "GetByCode/" + c2)));
        Assert.Equal(new[] { g1, g2 }, Ids(Api.Get(GE + "GetByGroupLedgerId/" + b)));
        Assert.Equal(new[] { g1, g2 }, Ids(Api.Get(GE + "GetByGroupLedgerCode/" + gb)));
        Assert.Equal($"GeneralLedgers By GroupLedgerId:{a} not found!", Api.ErrorOfGet(GE + "GetByGroupLedgerId/" + a));
        Assert.Equal($"GeneralLedgers By groupLedgerCode:{ga} not found!", Api.ErrorOfGet(GE + "GetByGroupLedgerCode/" + ga));
        Assert.Equal("G" + gb, (string)Api.Get(GE + "GetListOfAll/true").Single(x => Id(x) == g2)["GroupLedgerTitle"]);
        // The Full list adds the parent group's code and title to each row.
        var full = Api.Get(GE + "GetListOfAllFull").Single(x => Id(x) == g1);
        Assert.Equal((gb, "G" + gb), ((int)full["GroupLedgerCode"], (string)full["GroupLedgerTitle"]));

        Api.Delete(GE + "DeleteById/" + g2);
        Assert.Equal("GeneralLedger Id not found:" + g2, Api.ErrorOfGet(GE + "GetById/" + g2));
        Assert.Equal("GeneralLedger Id not found:" + g2, Api.ErrorOfDelete(GE + "DeleteById/" + g2));
        Assert.Equal("GeneralLedger Code not found:" + c2, Api.ErrorOfGet(GE + "GetByCode/" + c2));
    }

    /// <summary>
    /// s1 is created without Active or IsBudget, and its answer shows the defaults (Active true,
    /// IsBudget false) and the parent's GeneralLedgerTitle. After both rows are deleted, the
    /// lookups by id, by code and by parent codes each answer their own not-found text.
    /// </summary>
    [Fact]
    public void SubLedger_insert_partial_update_lookups_lists_and_delete()
    {
        var (general, gc, ec) = Tree();
        int c1 = U(), c2 = U();
        var s1 = Api.Post(SL + "CreateOrUpdate", new { Code = c1, Title = "S", Comment = "C", GeneralLedgerID = general, BalanceKindID = 2, HasTrackNo = true });
        Assert.Equal((true, true, false, "E" + ec), ((bool)s1["Active"], (bool)s1["HasTrackNo"], (bool)s1["IsBudget"], (string)s1["GeneralLedgerTitle"]));
        int id1 = Id(s1), id2 = Id(Sub(c2, general));
        // Only Active and IsBudget are sent: the rest is kept, and the stored row comes back.
        var updated = Api.Post(SL + "CreateOrUpdate", new { Id = id2, Active = false, IsBudget = true });
        Assert.Equal((c2, "S" + c2, 1, false, true, false), ((int)updated["Code"], (string)updated["Title"], (int)updated["BalanceKindID"],
            (bool)updated["Active"], (bool)updated["IsBudget"], (bool)updated["HasTrackNo"]));
        // Comparing the whole JSON text shows GetById answers the same fields and values as the
        // update did.
        Assert.Equal(updated.ToString(), Api.Get(SL + "GetById/" + id2).ToString());
        Assert.Equal(id1, Id(Api.Get(SL + "GetByCode/" + c1)));
        Assert.Equal(new[] { id1, id2 }, Ids(Api.Get(SL + "GetByGeneralLedgerCode/" + ec)));
        Assert.Equal(new[] { id1, id2 }, Ids(Api.Get(SL + "GetByGroupLedgerCode/" + gc)));
        // The list flag chooses active rows only: true leaves out the inactive id2, false includes
        // it.
        Assert.DoesNotContain(Api.Get(SL + "GetListOfAll/true"), x => Id(x) == id2);
        Assert.Contains(Api.Get(SL + "GetListOfAll/false"), x => Id(x) == id2);
        var full = Api.Get(SL + "GetListOfAllFull").Single(x => Id(x) == id1);
        Assert.Equal((ec, gc, "G" + gc), ((int)full["GeneralLedgerCode"], (int)full["GroupLedgerCode"], (string)full["GroupLedgerTitle"]));

        Api.Delete(SL + "DeleteById/" + id1);
        Api.Delete(SL + "DeleteById/" + id2);
        Assert.Equal("SubLedger Id not found:" + id1, Api.ErrorOfGet(SL + "GetById/" + id1));
        Assert.Equal("SubLedger Id not found:" + id1, Api.ErrorOfDelete(SL + "DeleteById/" + id1));
        Assert.Equal("SubLedger Code not found:" + c1, Api.ErrorOfGet(SL + "GetByCode/" + c1));
        Assert.Equal("SubLedger not found with GeneralLedger Code:" + ec, Api.ErrorOfGet(SL + "GetByGeneralLedgerCode/" + ec));
        Assert.Equal("SubLedger not found with GroupLedger Code:" + gc, Api.ErrorOfGet(SL + "GetByGroupLedgerCode/" + gc));
    }

    /// <summary>
    /// s1 and s2 share the exact title and s3 adds "x" to it. s2 is then made inactive, and the
    /// kind k is linked to s1 at level 1 and to s3 at level 2.
    /// </summary>
    [Fact]
    public void SubLedger_filter_by_exact_title_active_and_detail_ledger_kind_and_level()
    {
        var general = Tree().General;
        var title = "F" + U();
        int s1 = Id(Sub(U(), general, title)), s2 = Id(Sub(U(), general, title)), s3 = Id(Sub(U(), general, title + "x"));
        Api.Post(SL + "CreateOrUpdate", new { Id = s2, Active = false });
        var k = Id(Kind(U()));
        Api.Post(SK + "UpdateList/" + s1, new[] { Link(s1, k, 1) });
        Api.Post(SK + "UpdateList/" + s3, new[] { Link(s3, k, 2) });
        int[] Filter(object f) => Ids(Api.Post(SL + "GetByFilter", f));

        // s3 is left out, so Title matches the whole title and not a prefix.
        Assert.Equal(new[] { s1, s2 }, Filter(new { Title = title }));
        Assert.Equal(new[] { s1 }, Filter(new { Title = title, Active = true }));
        // Without DetailLevelKind the kind filter matches links at any level.
        Assert.Equal(new[] { s1, s3 }, Filter(new { DetailLedgerKindId = k }));
        Assert.Equal(new[] { s3 }, Filter(new { DetailLedgerKindId = k, DetailLevelKind = 2 }));
        // The conditions are combined: the title picks s1 and s2, kind k at level 2 picks only s3,
        // so nothing is left, and an empty result is answered as an error.
        Assert.Equal("No SubLedger Found with provided filter!",
            Api.ErrorOfPost(SL + "GetByFilter", new { Title = title, DetailLedgerKindId = k, DetailLevelKind = 2 }));
    }

    /// <summary>
    /// Filter is sent as a JSON string and ModelFilter as an object; both narrow the same result.
    /// </summary>
    [Fact]
    public void SubLedger_pages_count_every_filtered_row_and_sort()
    {
        var (general, gc, _) = Tree();
        var title = "P" + U();
        var s = Enumerable.Range(0, 5).Select(_ => Id(Sub(U(), general, title))).ToArray();
        Api.Post(SL + "CreateOrUpdate", new { Id = s[4], Active = false });
        var filter = JsonConvert.SerializeObject(new { Title = title });

        // Five rows with PageSize 2 make 3 pages (2, 2, 1), and page 3 holds only the fifth row,
        // s[4].
        var page = Api.Post(SL + "GetListOfAllPagination", new { Filter = filter, PageSize = 2, Page = 3 });
        Assert.Equal((5, 3, s[4]), ((int)page["TotalCount"], (int)page["TotalPages"], Id(page["Result"].Single())));
        // ModelFilter applies on top of Filter.
        page = Api.Post(SL + "GetListOfAllPagination", new { Filter = filter, ModelFilter = new { Active = true }, PageSize = 3, Page = 1, Sorting = "Code desc" });
        // s[4] is inactive, so 4 rows remain, and 3 per page gives 2 pages. Sorting by "Code desc"
        // yields s[3], s[2], s[1], which holds because later U values are larger.
        Assert.Equal((4, 2), ((int)page["TotalCount"], (int)page["TotalPages"]));
        Assert.Equal(new[] { s[3], s[2], s[1] }, page["Result"].Select(Id));

        var k = Id(Kind(U()));
        Api.Post(SK + "UpdateList/" + s[0], new[] { Link(s[0], k, 1) });
        Api.Post(SK + "UpdateList/" + s[1], new[] { Link(s[1], k, 1) });
        // The kind and level in Filter match s[0] and s[1], and the title in ModelFilter keeps
        // both. Sorted by Code, page 2 of size 1 is s[1], and Full rows also carry
        // GroupLedgerCode.
        var full = Api.Post(SL + "GetListOfAllPaginationFull", new
        {
            Filter = JsonConvert.SerializeObject(new { DetailLedgerKindId = k, DetailLevelKind = 1 }),
            ModelFilter = new { Title = title }, PageSize = 1, Page = 2, Sorting = "Code"
        });
        Assert.Equal((2, 2, s[1], gc), ((int)full["TotalCount"], (int)full["TotalPages"], Id(full["Result"][0]), (int)full["Result"][0]["GroupLedgerCode"]));
    }

    [Fact]
    public void SubLedgerDetailLedgerKind_update_list_replaces_the_set()
    {
        var general = Tree().General;
        int s1 = Id(Sub(U(), general)), s2 = Id(Sub(U(), general)), k1 = Id(Kind(U())), k2 = Id(Kind(U()));
        (int, int)[] Links(int sub) => Api.Get(SK + "GetBySubLedgerId/" + sub)
            .Select(x => ((int)x["DetailLedgerKindID"], (int)x["DetailLevelKind"])).OrderBy(x => x).ToArray();

        // UpdateList answers true on success.
        Assert.True((bool)Api.Post(SK + "UpdateList/" + s1, new[] { Link(s1, k1, 1), Link(s1, k2, 2) }));
        Assert.Equal(new[] { (k1, 1), (k2, 2) }, Links(s1));
        // The second call leaves only (k2, 1): the earlier pairs are dropped, so the list replaces
        // the set rather than merging into it.
        Api.Post(SK + "UpdateList/" + s1, new[] { Link(s1, k2, 1) });
        Assert.Equal(new[] { (k2, 1) }, Links(s1));
        // The route's id only picks the rows deleted; entries are stored under their own SubLedgerID.
        Api.Post(SK + "UpdateList/" + s1, new[] { Link(s2, k1, 2) });
        Assert.Empty(Links(s1));
        Assert.Equal(new[] { (k1, 2) }, Links(s2));
    }

    [Fact]
    public void DetailLedgerKind_insert_partial_update_list_and_delete()
    {
        var code = U();
        var id = Id(Api.Post(DK + "CreateOrUpdate", new { Code = code, Title = "K", LatinTitle = "L" }));
        // Only Title is sent, so Code and LatinTitle must come back unchanged.
        var updated = Api.Post(DK + "CreateOrUpdate", new { Id = id, Title = "K2" });
        Assert.Equal((code, "K2", "L"), ((int)updated["Code"], (string)updated["Title"], (string)updated["LatinTitle"]));
        Assert.Equal(updated.ToString(), Api.Get(DK + "GetById/" + id).ToString());
        Assert.Contains(Api.Get(DK + "GetListOfAll/true"), x => Id(x) == id);

        Api.Delete(DK + "DeleteById/" + id);
        // GetById answers null for an unknown id; delete and update say not found.
        Assert.Equal(JTokenType.Null, Api.Get(DK + "GetById/" + id).Type);
        Assert.Equal("DetailLedgerKind Id not found:" + id, Api.ErrorOfDelete(DK + "DeleteById/" + id));
        Assert.Equal("DetailLedgerKind Id not found:" + id, Api.ErrorOfPost(DK + "CreateOrUpdate", new { Id = id, Title = "x" }));
    }

    /// <summary>
    /// d1 has no Active value and d2 is inactive; both share kind k, and their titles start with
    /// the same word for the title lookups.
    /// </summary>
    [Fact]
    public void DetailLedger_insert_partial_update_lookups_filter_and_delete()
    {
        var kc = U();
        var k = Id(Kind(kc));
        long c1 = U(), c2 = U();
        var word = "W" + U();
        var d1 = Id(Api.Post(DL + "CreateOrUpdate", new { Code = c1, Title = "T", LatinTitle = "L", Comment = "C", DetailLedgerKindId = k }));
        var d2 = Id(Api.Post(DL + "CreateOrUpdate", new { Code = c2, Title = word + "2", DetailLedgerKindId = k, Active = false }));
        // Only the title is sent: the row keeps the rest, and the answer is the stored row.
        var answer = Api.Post(DL + "CreateOrUpdate", new { Id = d1, Title = word });
        // The update answer carries the kind id, while GetById below carries the kind's title
        // instead.
        Assert.Equal((c1, word, "L", "C", k), ((long)answer["Code"], (string)answer["Title"], (string)answer["LatinTitle"], (string)answer["Comment"], (int)answer["DetailLedgerKindId"]));
        var row = Api.Get(DL + "GetById/" + d1);
        Assert.Equal((c1, word, "L", "C", "K" + kc), ((long)row["Code"], (string)row["Title"], (string)row["LatinTitle"],
            (string)row["Comment"], (string)row["DetailLedgerKindTitle"]));
        Assert.Equal(d2, Id(Api.Get(DL + "GetByCode/" + c2)));

        int[] Filter(object f) => Ids(Api.Post(DL + "GetByFilter", f));
        Assert.Equal(new[] { d1, d2 }, Filter(new { DetailLedgerKindId = k }));
        // Active true keeps rows with no Active value (d1) and leaves out inactive ones.
        Assert.Equal(new[] { d1 }, Filter(new { DetailLedgerKindId = k, Active = true }));
        Assert.Equal(new[] { d2 }, Filter(new { Title = word + "2" }));
        // The title sent drops the word's first character yet finds d2, so GetByTitle matches part
        // of a title.
        Assert.Equal(d2, Id(Api.Post(DL + "GetByTitle", new { Title = word.Substring(1) + "2" })));
        // An empty title answers not found, with an empty tail, instead of matching every row.
        Assert.Equal("DetailLedger Title not found:", Api.ErrorOfPost(DL + "GetByTitle", new { Title = "" }));

        Api.Delete(DL + "DeleteById/" + d2);
        // Delete's not-found text uses a different format from the one GetById uses.
        Assert.Equal($"DetailLedger Id:{d2} not found!", Api.ErrorOfDelete(DL + "DeleteById/" + d2));
        Assert.Equal("DetailLedger Id not found:" + d2, Api.ErrorOfGet(DL + "GetById/" + d2));
        Assert.Equal("DetailLedger Code not found:" + c2, Api.ErrorOfGet(DL + "GetByCode/" + c2));
        Assert.Equal("DetailLedger Title not found:" + word + "2", Api.ErrorOfPost(DL + "GetByTitle", new { Title = word + "2" }));
    }

    [Fact]
    public void DetailLedger_code_zero_takes_the_next_code_of_its_kind()
    {
        var k = Id(Api.Post(DK + "CreateOrUpdate", new { Code = 12, Title = "K12" }));
        // Asks for the next code of a kind when a detail code has 6 digits and the kind code fills
        // the first 2.
        long Next(int kind) => (long)Api.Post(DL + "GetNextDetailLedgerCodeOfDetailLedgerKind",
            new { DetailLedgerKindId = kind, DetailLedgerLength = 6, DetailLedgerKindLength = 2 });
        JToken ByLength(long code) => Api.Post(DL + "CreateOrUpdateByLength",
            new { Code = code, Title = "N", Comment = "C", DetailLedgerKindId = k, DetailLedgerLength = 6, DetailLedgerKindLength = 2 });

        // 120001 is the kind code 12 in the first two digits, then a four-digit sequence starting
        // at 0001.
        Assert.Equal(120001, Next(k));
        // Code 0 makes CreateOrUpdateByLength take the next free code, 120001 and then 120002, and
        // Active defaults to true.
        var first = ByLength(0);
        Assert.Equal((120001L, true, (string)null), ((long)first["Code"], (bool)first["Active"], (string)first["Comment"]));
        Assert.Equal(120002, (long)ByLength(0)["Code"]);
        // A given code is stored as it is; the next code follows the highest of the kind.
        Assert.Equal(129998, (long)ByLength(129998)["Code"]);
        // After 129998 is stored, the next code is one more than the highest of the kind, 129999.
        Assert.Equal(129999, Next(k));
        // An update by Id through the same route changes only the title and keeps code 120001.
        Api.Post(DL + "CreateOrUpdateByLength", new { Id = Id(first), Title = "N2" });
        Assert.Equal((120001L, "N2"), ((long)Api.Get(DL + "GetById/" + Id(first))["Code"], (string)Api.Get(DL + "GetById/" + Id(first))["Title"]));
        // A negated id names no kind, and the route answers with this error text.
        Assert.Equal("Sequence contains no elements", Api.ErrorOfPost(DL + "GetNextDetailLedgerCodeOfDetailLedgerKind", new { DetailLedgerKindId = -k }));
    }

    [Fact]
    public void DetailLedger_by_sub_ledger_id_or_code_and_detail_level()
    {
        var general = Tree().General;
        var sc = U();
        int s = Id(Sub(sc, general)), k1 = Id(Kind(U())), k2 = Id(Kind(U()));
        int d1 = Id(Detail(k1)), d2 = Id(Detail(k1)), d3 = Id(Detail(k2));
        // s links k1 at level 1 and k2 at level 2, so level 1 gives k1's details d1 and d2, and
        // level 2, looked up by sub code, gives k2's d3. Level 3 has no link and answers an error.
        Api.Post(SK + "UpdateList/" + s, new[] { Link(s, k1, 1), Link(s, k2, 2) });

        Assert.Equal(new[] { d1, d2 }, Ids(Api.Get($"{DL}GetBySubLedgerId/{s}/1")));
        Assert.Equal(new[] { d3 }, Ids(Api.Get($"{DL}GetBySubLedgerCode/{sc}/2")));
        Assert.Equal($"no detailLedger found with SubLedgerId:{s} & DetailLevelKind:3", Api.ErrorOfGet($"{DL}GetBySubLedgerId/{s}/3"));
        Assert.Equal($"no detailLedger found with subLedgerCode:{sc} & DetailLevelKind:3", Api.ErrorOfGet($"{DL}GetBySubLedgerCode/{sc}/3"));
    }

    [Fact]
    public void DetailLedger_zipped_list_decodes_and_leaves_out_inactive_when_asked()
    {
        var kc = U();
        var k = Id(Kind(kc));
        int on = Id(Detail(k)), off = Id(Detail(k, false));
        JToken[] Unzip(bool justActive)
        {
            // The route answers a string that Api.Unzip turns back into JSON array text. The list
            // spans every detail ledger, so it is narrowed to kind k and sorted by id.
            return JArray.Parse(Api.Unzip((string)Api.Get(DL + "GetListOfAllZip64/" + justActive))).Where(x => (int)x["DetailLedgerKindId"] == k).OrderBy(Id).ToArray();
        }

        // The flag true leaves out the inactive ledger; false lists both, with the kind's title on
        // each entry.
        Assert.Equal(new[] { on }, Unzip(true).Select(Id));
        var all = Unzip(false);
        Assert.Equal(new[] { on, off }, all.Select(Id));
        Assert.Equal("K" + kc, (string)all[1]["DetailLedgerKindTitle"]);
    }

    [Fact]
    public void DetailLedger_merge_points_every_reference_at_the_main_ledger_and_removes_the_duplicate()
    {
        var k = Id(Kind(U()));
        int main = Id(Detail(k)), dup = Id(Detail(k));
        // @p1 puts dup into DetailLedger1ID and DetailLedger15ID and @p2 puts main into
        // DetailLedger2ID, and the supplier link below points at dup.
        var line = Db.Insert("INSERT INTO Accounting.JournalVoucherDetail (JournalVoucherHeaderID, RowNo, SubLedgerID, DetailLedger1ID, " +
            "DetailLedger2ID, DetailLedger15ID, Price) VALUES (@p0, 1, -1, @p1, @p2, @p1, 0)", -U(), dup, main);
        var link = Db.Insert("INSERT INTO Accounting.VoucherEngineSupplier (SupplierId, DetailLedgerId) VALUES (@p0, @p1)", -U(), dup);

        // The route takes main first; the routine takes the duplicate first.
        Assert.Equal(3, (int)Api.Get($"{DL}MergeDetailLedgers/{main}/{dup}"));
        // After the merge, all three ledger columns of the line read main.
        Assert.Equal($"{main},{main},{main}", Db.Scalar("SELECT CONCAT(DetailLedger1ID, ',', DetailLedger2ID, ',', DetailLedger15ID) " +
            "FROM Accounting.JournalVoucherDetail WHERE ID = @p0", line));
        Assert.Equal(main, Convert.ToInt32(Db.Scalar("SELECT DetailLedgerId FROM Accounting.VoucherEngineSupplier WHERE ID = @p0", link)));
        // dup is removed, and main is still found.
        Assert.Equal("DetailLedger Id not found:" + dup, Api.ErrorOfGet(DL + "GetById/" + dup));
        Assert.Equal(main, Id(Api.Get(DL + "GetById/" + main)));
    }

    [Fact]
    public void Coding_export_is_ordered_and_delete_is_refused_while_a_voucher_exists()
    {
        // Rows are created out of code order (group b before a, e2 before e1, s2 before s1), so
        // the expected list shows the export sorts by code and not by insertion; this relies on
        // later U values being larger.
        int ga = U(), gb = U(), e1 = U(), e2 = U(), s1 = U(), s2 = U();
        var b = Id(Group(gb));
        var a = Id(Group(ga));
        General(e2, a);
        var g1 = Id(General(e1, a));
        Sub(s2, g1);
        Sub(s1, g1);
        // The export spans the whole coding, so it is narrowed to this test's two groups.
        var tree = Api.Get(A + "Coding/ExportCoding").Where(x => (int)x["GroupCode"] == ga || (int)x["GroupCode"] == gb)
            .Select(x => ((int)x["GroupCode"], (int?)x["GeneralCode"], (int?)x["SubCode"], (string)x["SubTitle"]));
        // There is one row per sub ledger. A general ledger with no sub ledger gets null sub
        // fields, and a group with no general ledger gets nulls for both.
        Assert.Equal(new (int, int?, int?, string)[] { (ga, e1, s1, "S" + s1), (ga, e1, s2, "S" + s2), (ga, e2, null, null), (gb, null, null, null) }, tree);

        // Any header at all, whatever its fields, makes DeleteCoding refuse, and group b is still
        // found afterwards.
        Db.Insert("INSERT INTO Accounting.JournalVoucherHeader (BranchID, StateKind, SystemKind, JournalVoucherKindID, VoucherDate, CreationDate, " +
            "FiscalYear, FiscalMonth, VoucherNo, FixNo, DailyNo, TotalPrice, WriterID, EditorID) VALUES (1, 1, 1, 1, NOW(), NOW(), 1403, 1, 1, 1, 1, 0, 1, 1)");
        Assert.Equal(Refused, Api.ErrorOfDelete(A + "Coding/DeleteCoding"));
        Assert.Equal(b, Id(Api.Get(GL + "GetByCode/" + gb)));

        // Removes every voucher header in the table, not only the one inserted here.
        Db.Scalar("DELETE FROM Accounting.JournalVoucherHeader");
        // Once no header exists the delete succeeds and clears the coding of every test, so the
        // export is empty and the three tables count zero.
        Assert.True((bool)Api.Delete(A + "Coding/DeleteCoding"));
        Assert.Empty(Api.Get(A + "Coding/ExportCoding"));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT (SELECT COUNT(*) FROM Accounting.SubLedger) + (SELECT COUNT(*) FROM Accounting.GeneralLedger) " +
            "+ (SELECT COUNT(*) FROM Accounting.SubLedgerDetailLedgerKind)")));
    }


    /// <summary>
    /// A row inserted straight into each type table appears in that table's list with its title.
    /// </summary>
    [Theory]
    [InlineData("JournalVoucherKind", "GetListOfAllJournalVoucherKinds")]
    [InlineData("JournalVoucherStateKind", "GetListOfAllJournalVoucherStateKinds")]
    [InlineData("JournalVoucherSystemKind", "GetListOfAllJournalVoucherSystemKinds")]
    public void Type_list_holds_the_rows_put_in(string table, string action)
    {
        var title = "T" + U();
        var id = Db.Insert($"INSERT INTO Accounting.{table} (Title) VALUES (@p0)", title);
        Assert.Equal(title, (string)Api.Get(A + "Type/" + action).Single(x => Id(x) == id)["Title"]);
    }
}
