/*
 * Tests the mapping endpoints, which link shop records to ledgers and track purchase orders and
 * sale batches already turned into vouchers. Employee, tender, department and similar rows are
 * inserted straight into the database, linked through the API, then looked up by code or by id.
 * Sync rows are sent gzip-compressed and checked through the lookup, ignore, list and delete
 * calls. Codes and ids come from Db.Unique, so runs do not collide, and the branch-register test
 * empties that table before and after it runs.
 */
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class MappingTests
{
    private const string Detail = "Api/Accounting/Mapping/DetailLedger/";
    private const string Sub = "Api/Accounting/Mapping/SubLedger/";
    private const string Po = "Api/Accounting/Mapping/JournalVoucher/PurchaseOrder/";
    private const string Sale = "Api/Accounting/Mapping/JournalVoucher/SaleReturn/";


    // Each detail-ledger link: insert, a second call for the same record only changes the ledger,
    // lookups by the record's code (through the join) and by id, unknown code, and both ids required
    // (CustomerId 0 included: it once passed and stored a link for no customer).
    [Theory]
    [InlineData("Cashier", "Employee", "Employee", "Number", "EmployeeId", "GetByEmployeeNumber", "GetByCashierId", "CashierDetailLedger not found for EmployeeNumber:")]
    [InlineData("Banks", "Banks", "Tender", "Code", "BankTenderId", "GetByTenderCode", "GetByTenderId", "BankDetailLedger not found for TenderCode:")]
    [InlineData("Department", "Department", "Department", "Code", "DepartmentId", "GetByDepartmentCode", null, "DepartmentDetailLedger not found for DepartmentCode:")]
    [InlineData("Category", "Category", "Category", "Code", "CategoryId", "GetByCategoryCode", "GetByCategoryId", "CategoryDetailLedger not found for CategoryCode:")]
    [InlineData("Customer", "Customer", "Customer", "AccountNumber", "CustomerId", "GetByAccountNumber", "GetByCustomerId", "CustomerDetailLedger not found for AccountNumber:")]
    [InlineData("Item", "Item", "Item", "ItemLookupCode", "ItemId", "GetByItemCode", "GetByItemId", "ItemDetailLedger not found for ItemLookupCode:")]
    [InlineData("Supplier", "Supplier", "Supplier", "Code", "SupplierId", "GetBySupplierCode", "GetBySupplierId", "SupplierDetailLedger not found for SupplierCode:")]
    public void DetailLedger_link_is_created_then_updated_and_found_by_code_and_id(
        string route, string link, string table, string codeColumn, string idField, string byCode, string byId, string notFound)
    {
        var url = Detail + route + "/";
        var code = route + Db.Unique();
        // Two records of the same kind: id is linked and then relinked, while other gets its own
        // link, so the lookups can be told apart.
        var id = Db.Insert($"INSERT INTO {table} ({codeColumn}) VALUES (@p0)", code);
        var other = Db.Insert($"INSERT INTO {table} ({codeColumn}) VALUES (@p0)", code + "b");
        // The id field's name depends on the record kind, so the body is built as a dictionary
        // keyed by idField.
        object Body(long recordId, int ledger) => new Dictionary<string, object> { [idField] = recordId, ["DetailLedgerId"] = ledger };

        var created = Api.Post(url + "CreateOrUpdate", Body(id, 900011));
        Api.Post(url + "CreateOrUpdate", Body(other, 900021));
        // A later call for the same record, without a link Id, updates the existing link: the Id
        // stays the same and the ledger changes.
        var updated = Api.Post(url + "CreateOrUpdate", Body(id, 900012));
        Assert.Equal(((long)created["Id"], id, 900012), ((long)updated["Id"], (long)updated[idField], (int)updated["DetailLedgerId"]));
        // The table is counted directly to prove that no second link row was inserted.
        Assert.Equal(1, Db.Count($"SELECT COUNT(*) FROM Accounting.VoucherEngine{link} WHERE {idField} = @p0", id));

        // The lookup by code finds the record through its code column, although the link itself
        // stores only the record's id.
        var found = Api.Get(url + byCode + "/" + code);
        Assert.Equal((id, 900012), ((long)found[idField], (int)found["DetailLedgerId"]));
        // Department has no lookup by id, so its case passes null and skips this check.
        if (byId != null)
            Assert.Equal(900021, (int)Api.Get(url + byId + "/" + other)["DetailLedgerId"]);
        // A code with x in front matches no record, and the message ends with the code that was
        // asked for.
        Assert.Equal(notFound + "x" + code, Api.ErrorOfGet(url + byCode + "/x" + code));

        // Both ids must be non-zero, and the lookup after the two refused calls shows the stored
        // ledger unchanged.
        Assert.Equal(idField + " is required!", Api.ErrorOfPost(url + "CreateOrUpdate", Body(0, 900013)));
        Assert.Equal("DetailLedgerId is required!", Api.ErrorOfPost(url + "CreateOrUpdate", Body(id, 0)));
        Assert.Equal(900012, (int)Api.Get(url + byCode + "/" + code)["DetailLedgerId"]);
    }

    [Fact]
    public void SubLedger_tender_mapping_is_found_by_id_and_by_code()
    {
        var code = "T" + Db.Unique();
        var tender = Db.Insert("INSERT INTO Tender (Code) VALUES (@p0)", code);
        var other = Db.Insert("INSERT INTO Tender (Code) VALUES (@p0)", code + "b");
        // The tender sub-ledger links are inserted by SQL; only the lookups go through the API.
        Db.Insert("INSERT INTO Accounting.VoucherEngineTenders (TenderId, SubLedgerId) VALUES (@p0, 101), (@p1, 102)", tender, other);

        var found = Api.Get(Sub + "Tender/GetByTenderCode/" + code);
        Assert.Equal((tender, 101), ((long)found["TenderId"], (int)found["SubLedgerId"]));
        Assert.Equal(102, (int)Api.Get(Sub + "Tender/GetByTenderId/" + other)["SubLedgerId"]);
        Assert.Equal("VoucherEngineTenders not found for TenderCode:x" + code, Api.ErrorOfGet(Sub + "Tender/GetByTenderCode/x" + code));
        // A negative id matches nothing, and the message repeats the id exactly as sent.
        Assert.Equal("VoucherEngineTenders not found for TenderId:-" + other, Api.ErrorOfGet(Sub + "Tender/GetByTenderId/-" + other));
    }

    [Theory]
    [InlineData("Sale", "SaleCategory", "Category")]
    [InlineData("Cost", "CostCategory", "Category")]
    [InlineData("Stock", "AvailCategory", "Category")]
    [InlineData("Discount", "DiscountCategory", "Category")]
    [InlineData("Return", "ReturnCategory", "Category")]
    [InlineData("Sale", "SaleDepartment", "Department")]
    [InlineData("Cost", "CostDepartment", "Department")]
    [InlineData("Stock", "AvailDepartment", "Department")]
    [InlineData("Discount", "DiscountDepartment", "Department")]
    [InlineData("Return", "ReturnDepartment", "Department")]
    public void SubLedger_mapping_is_found_by_category_or_department_id(string kind, string table, string by)
    {
        // The route is the kind, then Category or Department, then GetByCategoryId or
        // GetByDepartmentId.
        var url = $"{Sub}{kind}/{by}/GetBy{by}Id/";
        // Plain unique numbers serve as the category or department ids; no record rows are
        // inserted, so the lookup reads the link table alone.
        int first = Db.Unique(), second = Db.Unique();
        Db.Insert($"INSERT INTO Accounting.VoucherEngine{table} ({by}Id, SubLedgerId) VALUES (@p0, 201), (@p1, 202)", first, second);

        foreach (var (id, ledger) in new[] { (first, 201), (second, 202) })
        {
            var found = Api.Get(url + id);
            Assert.Equal((id, ledger), ((int)found[by + "Id"], (int)found["SubLedgerId"]));
        }
        Assert.Equal($"VoucherEngine{table} not found for {by}Id:-{first}", Api.ErrorOfGet(url + "-" + first));
    }

    [Fact]
    public void PurchaseOrder_sync_is_created_updated_found_ignored_listed_and_deleted()
    {
        int branch = Db.Unique(), po = Db.Unique(), voucher = Db.Unique();
        // A purchase-order sync row in the shape the endpoint takes, sent gzip-compressed.
        var row = new JObject { ["BranchNumber"] = branch, ["FiscalYear"] = 1403, ["POId"] = po, ["POFixNo"] = 7, ["VoucherId"] = voucher,
            ["VoucherNumber"] = 11, ["VoucherFixNumber"] = 12, ["UserId"] = 3, ["InsertDt"] = "2024-05-01T10:00:00" };
        var created = Api.Post(Po + "CreateOrUpdate", Api.Zip(row));
        // Copying the returned Id into the row makes the next post an update.
        row["Id"] = created["Id"];
        row["VoucherNumber"] = 21;
        Api.Post(Po + "CreateOrUpdate", Api.Zip(row));
        var found = Api.Get(Po + "GetByVoucherId/" + voucher);
        // The lookup by voucher shows the same row with VoucherNumber changed to 21 and everything
        // else kept.
        Assert.Equal(((long)created["Id"], po, 21, 12), ((long)found["Id"], (int)found["POId"], (int)found["VoucherNumber"], (int)found["VoucherFixNumber"]));
        // An Id that no row has is refused rather than inserted.
        Assert.Equal("PoSync not found for Id:" + int.MaxValue, Api.ErrorOfPost(Po + "CreateOrUpdate", Api.Zip(new { Id = int.MaxValue })));

        // IgnorePOId stores a row for a PO without a voucher: the voucher fields are -1, the user
        // is 0, and the fix number given is kept.
        var ignored = Api.Get($"{Po}IgnorePOId/{branch}/1403/8/{po + 1}");
        Assert.Equal((-1, -1, -1, 0, 8), ((int)ignored["VoucherId"], (int)ignored["VoucherNumber"], (int)ignored["VoucherFixNumber"], (int)ignored["UserId"], (int)ignored["POFixNo"]));
        // The duplicate check is on branch, year and POId: another fix number is refused too.
        Assert.Equal($"سند خرید/برگشت از خرید به شناسه {po + 1} و شماره ثابت 9 در سال مالی 1403 در شماره شعبه {branch} پیش ازین ارسال شده است",
            Api.ErrorOfGet($"{Po}IgnorePOId/{branch}/1403/9/{po + 1}"));

        // Ids not yet synced in this branch (ignored ones count as synced), in input order, duplicates kept.
        var fresh = Api.Post($"{Po}GetSyncPOList/{branch}", Api.Zip(new[] { po + 2, po, po + 1, po + 3, po + 2 }));
        // From po+2, po, po+1, po+3, po+2: po is synced and po+1 ignored in this branch, which
        // leaves po+2, po+3, po+2.
        Assert.Equal(new[] { po + 2, po + 3, po + 2 }, fresh.Select(t => (int)t));
        // In the next branch the same po counts as not yet synced, because the check is per
        // branch.
        Assert.Equal(new[] { po }, Api.Post($"{Po}GetSyncPOList/{branch + 1}", Api.Zip(new[] { po })).Select(t => (int)t));

        // Delete needs the row's fiscal year as well as the voucher id: with the wrong year
        // nothing is found and the row stays.
        Assert.Equal($"PoSync not found for VoucherId:{voucher} & FiscalYear:1402", Api.ErrorOfDelete($"{Po}DeleteByVoucherId/1402/{voucher}"));
        Api.Delete($"{Po}DeleteByVoucherId/1403/{voucher}");
        Assert.Equal("PoSync not found for VoucherId:" + voucher, Api.ErrorOfGet(Po + "GetByVoucherId/" + voucher));
    }

    [Fact]
    public void SaleReturn_sync_is_created_updated_found_ignored_listed_and_deleted()
    {
        int branch = Db.Unique(), batch = Db.Unique(), voucher = Db.Unique();
        var row = new JObject { ["BranchNumber"] = branch, ["FiscalYear"] = 1403, ["BatchId"] = batch, ["VoucherId"] = voucher,
            ["VoucherNumber"] = 31, ["VocherFixNumber"] = 32, ["UserId"] = 5, ["InsertDt"] = "2024-06-01T09:00:00" };
        var created = Api.Post(Sale + "CreateOrUpdate", Api.Zip(row));
        row["Id"] = created["Id"];
        row["VocherFixNumber"] = 42;
        Api.Post(Sale + "CreateOrUpdate", Api.Zip(row));
        var found = Api.Get(Sale + "GetByVoucherId/" + voucher);
        Assert.Equal(((long)created["Id"], batch, 31, 42), ((long)found["Id"], (int)found["BatchId"], (int)found["VoucherNumber"], (int)found["VocherFixNumber"]));
        Assert.Equal("SaleSync not found for Id:" + int.MaxValue, Api.ErrorOfPost(Sale + "CreateOrUpdate", Api.Zip(new { Id = int.MaxValue })));

        // IgnoreBatchId keeps the batch id, sets the voucher fields to -1 and the user to 0.
        var ignored = Api.Get($"{Sale}IgnoreBatchId/{branch}/1403/{batch + 1}");
        Assert.Equal((batch + 1, -1, -1, -1, 0), ((int)ignored["BatchId"], (int)ignored["VoucherId"], (int)ignored["VoucherNumber"], (int)ignored["VocherFixNumber"], (int)ignored["UserId"]));
        // Ignoring the same branch, year and batch a second time is refused.
        Assert.Equal($"سند فروش و برگشت از فروش به بچ{batch + 1} در سال مالی 1403 در شماره شعبه {branch} پیش ازین ارسال شده است",
            Api.ErrorOfGet($"{Sale}IgnoreBatchId/{branch}/1403/{batch + 1}"));

        // batch is synced and batch+1 ignored, so batch+2, batch+3, batch+2 remain in input order.
        var fresh = Api.Post($"{Sale}GetSyncBatchList/{branch}", Api.Zip(new[] { batch + 2, batch, batch + 1, batch + 3, batch + 2 }));
        Assert.Equal(new[] { batch + 2, batch + 3, batch + 2 }, fresh.Select(t => (int)t));

        Assert.Equal($"SaleSync not found for VoucherId:{voucher} & FiscalYear:1402", Api.ErrorOfDelete($"{Sale}DeleteByVoucherId/1402/{voucher}"));
        Api.Delete($"{Sale}DeleteByVoucherId/1403/{voucher}");
        Assert.Equal("SaleSync not found for VoucherId:" + voucher, Api.ErrorOfGet(Sale + "GetByVoucherId/" + voucher));
    }

    [Fact]
    public void GetSyncBatchList_counts_other_branches_only_once_a_branch_is_registered()
    {
        int branch = Db.Unique(), batch = Db.Unique();
        // Empties the register, so the first list call runs with no branch registered.
        Db.Scalar("DELETE FROM Accounting.VoucherEngineBranchRegister");
        // The batch is marked as ignored in branch + 1, not in the branch being queried.
        Api.Get($"{Sale}IgnoreBatchId/{branch + 1}/1403/{batch}");
        var ids = Api.Zip(new[] { batch, batch + 1 });

        // With the register empty only the queried branch counts, so both ids come back as not yet
        // synced.
        Assert.Equal(new[] { batch, batch + 1 }, Api.Post($"{Sale}GetSyncBatchList/{branch}", ids).Select(t => (int)t));
        // One register row with default values is enough to make the check cover other branches
        // too, so batch, marked in branch + 1, drops out.
        Db.Insert("INSERT INTO Accounting.VoucherEngineBranchRegister () VALUES ()");
        try
        {
            Assert.Equal(new[] { batch + 1 }, Api.Post($"{Sale}GetSyncBatchList/{branch}", ids).Select(t => (int)t));
        }
        finally
        {
            Db.Scalar("DELETE FROM Accounting.VoucherEngineBranchRegister");
        }
    }
}
