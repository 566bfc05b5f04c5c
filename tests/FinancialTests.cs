/*
 * Runs the financial routes against rows written straight into the database: tender totals and
 * tender entries of a batch, paid-out drops, detail ledger balances taken from voucher lines, and
 * two maintenance jobs. Each reading test sets up rows in a neighbouring batch or ledger as well,
 * to show that only the asked one counts. The maintenance jobs are called with a manager login and
 * a one-time code from Otp. The last test checks that callers without the role, or with a wrong
 * code, are refused and that no data changes.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Accounting.Tests;

public class FinancialTests
{
    private const string Url = "Api/Accounting/Financial/";
    /// <summary>
    /// The login the maintenance jobs accept; a login with no credentials or the clerk login is
    /// refused with the role message.
    /// </summary>
    private const string Manager = "manager:manager-pass";

    /// <summary>The code the maintenance jobs expect now: RFC 6238 (HMAC-SHA1, 30 s, 6 digits) of the controller's secret.</summary>
    private static string Otp(int offset = 0)
    {
        // Near a step's end, for example at second 28 of 30, the code could change before the
        // server checks it. Waiting 4 s moves to second 2 of the next step, and the time is read
        // again after the wait.
        if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 30 > 26) Thread.Sleep(4000); // not across a step change
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        // The counter is an 8-byte value in big-endian order, so it is reversed on little-endian
        // machines.
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var hash = HMACSHA1.HashData(Encoding.UTF8.GetBytes("TOTP_SECRET_PLACEHOLDER"), counter);
        // The low 4 bits of the last byte give an offset of 0 to 15, so the 4 bytes read stay
        // inside the 20-byte hash.
        var at = hash[^1] & 0xf;
        // The top bit is masked so the 31-bit value is never negative before the modulo keeps 6
        // digits.
        var code = ((hash[at] & 0x7f) << 24 | hash[at + 1] << 16 | hash[at + 2] << 8 | hash[at + 3]) % 1000000;
        // A nonzero offset gives a wrong code for the refusal test, wrapping within 6 digits; D6
        // pads, so 42 becomes "000042".
        return ((code + offset) % 1000000).ToString("D6");
    }


    /// <summary>
    /// The foreign tender has a currency, while cash has CurrencyID 0 and comes back with null
    /// currency fields. The totals row for batch + 1 is left out, so 3 rows remain.
    /// </summary>
    [Fact]
    public void GetTenderInformationOfBatchId_lists_the_batch_totals_with_tender_and_currency()
    {
        var batch = Db.Unique();
        var currency = Db.Insert("INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('USD', 'Dollar', 42000)");
        var foreign = Db.Insert("INSERT INTO Tender (Code, Description, CurrencyID, AdditionalDetailType) VALUES (@p0, 'US cash', @p1, 2)", "F" + batch, currency);
        var cash = Db.Insert("INSERT INTO Tender (Code, Description, CurrencyID, AdditionalDetailType) VALUES (@p0, 'Cash', 0, 0)", "C" + batch);
        const string total = "INSERT INTO TenderTotals (BatchID, TenderID, [Open], [Close], OpenForeign, CloseForeign) VALUES (@p0, @p1, @p2, 20, @p3, 840000)";
        Db.Insert(total, batch, foreign, 10, 420000);
        Db.Insert(total, batch, cash, 100, 0);
        Db.Insert(total, batch, -1, 1, 0); // its tender is gone: still listed, tender fields null
        Db.Insert(total, batch + 1, cash, 5, 0);

        // Rows are keyed by TenderId so each can be checked whatever order the server returns them
        // in.
        var rows = Api.Get(Url + "GetTenderInformationOfBatchId/" + batch).ToDictionary(r => (long)r["TenderId"]);
        Assert.Equal(3, rows.Count);
        var f = rows[foreign];
        Assert.Equal(("F" + batch, "US cash", 2, currency, "USD", "Dollar", 42000.0, 10m, 20m, 420000m, 840000m),
            ((string)f["Code"], (string)f["Description"], (int)f["AdditionalDetailType"], (long)f["CurrencyId"], (string)f["CurrencyCode"],
             (string)f["CurrencyDesc"], (double)f["ExchangeRate"], (decimal)f["Open"], (decimal)f["Close"], (decimal)f["OpenForeign"], (decimal)f["CloseForeign"]));
        var c = rows[cash];
        Assert.Equal(("Cash", 100m), ((string)c["Description"], (decimal)c["Open"]));
        Assert.True(c["CurrencyCode"].Type == JTokenType.Null && c["ExchangeRate"].Type == JTokenType.Null);
        Assert.True(rows[-1]["Code"].Type == JTokenType.Null && rows[-1]["CurrencyId"].Type == JTokenType.Null);
    }

    /// <summary>
    /// Only entries with this tender code, in this batch, and with a customer are summed per
    /// customer: 100 + 30.25 = 130.25 for the customer and 7 for the employee. IsEmployee comes
    /// from the customer's Employee column, and an unknown tender code gives an empty list, not an
    /// error.
    /// </summary>
    [Fact]
    public void GetTenderInformationOfBatchId_with_tender_code_sums_on_account_amounts_per_customer()
    {
        var batch = Db.Unique();
        var code = "A" + batch;
        var onAccount = Db.Insert("INSERT INTO Tender (Code, Description) VALUES (@p0, 'On account')", code);
        var other = Db.Insert("INSERT INTO Tender (Code, Description) VALUES (@p0, 'Cash')", "X" + batch);
        var customer = Db.Insert("INSERT INTO Customer (AccountNumber, Employee) VALUES (@p0, 0)", "C" + batch);
        var employee = Db.Insert("INSERT INTO Customer (AccountNumber, Employee) VALUES (@p0, 1)", "E" + batch);
        void Entry(long customerId, long tender, int batchId, decimal amount)
        {
            var transaction = Db.Insert("INSERT INTO [Transaction] (CustomerID) VALUES (@p0)", customerId);
            Db.Insert("INSERT INTO TenderEntry (TransactionID, TenderID, BatchID, Amount) VALUES (@p0, @p1, @p2, @p3)", transaction, tender, batchId, amount);
        }
        Entry(customer, onAccount, batch, 100);
        Entry(customer, onAccount, batch, 30.25m);
        Entry(employee, onAccount, batch, 7);
        Entry(customer, other, batch, 99);       // another tender
        Entry(customer, onAccount, batch + 1, 5); // another batch
        Entry(0, onAccount, batch, 1000);        // no customer

        var rows = Api.Get($"{Url}GetTenderInformationOfBatchId/{batch}/{code}").OrderBy(r => (string)r["AccountNumber"])
            .Select(r => ((string)r["AccountNumber"], (long)r["CustomerID"], (string)r["TenderCode"], (decimal)r["Amount"], (bool)r["IsEmployee"]));
        Assert.Equal(new[] { ("C" + batch, customer, code, 130.25m, false), ("E" + batch, employee, code, 7m, true) }, rows);
        Assert.Empty(Api.Get($"{Url}GetTenderInformationOfBatchId/{batch}/none"));
    }

    /// <summary>
    /// Only recipients containing "@" count, so "drawer" is left out and the total is 12.5 + 7.5 =
    /// 20. The list returns Amount under the name Price, and a batch with no payouts gives 0 and an
    /// empty list.
    /// </summary>
    [Fact]
    public void ProPaidOut_total_and_list_take_only_recipients_with_an_at_sign()
    {
        var batch = Db.Unique();
        const string payout = "INSERT INTO DropPayout (BatchID, Recipient, Comment, Amount) VALUES (@p0, @p1, @p2, @p3)";
        Db.Insert(payout, batch, "ali@bank", "first", 12.5m);
        Db.Insert(payout, batch, "@x", "second", 7.5m);
        Db.Insert(payout, batch, "drawer", "no at sign", 1000m);
        Db.Insert(payout, batch + 1, "b@c", "other batch", 1m);

        Assert.Equal(20m, (decimal)Api.Get(Url + "GetTotalOfProPaidOut/" + batch));
        var list = Api.Get(Url + "GetListOfProPaidOut/" + batch).OrderBy(r => (string)r["Recipient"])
            .Select(r => ((string)r["Recipient"], (string)r["Comment"], (decimal)r["Price"]));
        Assert.Equal(new[] { ("@x", "second", 7.5m), ("ali@bank", "first", 12.5m) }, list);

        Assert.Equal(0m, (decimal)Api.Get(Url + "GetTotalOfProPaidOut/" + (batch + 2)));
        Assert.Empty(Api.Get(Url + "GetListOfProPaidOut/" + (batch + 2)));
    }

    [Fact]
    public void GetAccountBalanceByDetailLedgerId_sums_the_signed_prices_of_lines_carrying_the_ledger()
    {
        var ledger = Db.Unique();
        var header = -Db.Unique(); // no such voucher header; the lines are removed at the end
        const string line = "INSERT INTO Accounting.JournalVoucherDetail (JournalVoucherHeaderID, RowNo, SubLedgerID, DetailLedger1ID, DetailLedger2ID, DetailLedger15ID, Price) VALUES (@p0, 1, 0, @p1, @p2, @p3, @p4)";
        // The ledger appears once in each of DetailLedger1ID, DetailLedger2ID and
        // DetailLedger15ID, so its balance is 100 - 30.5 + 10 = 79.5. ledger + 1 appears only in
        // the fourth line, giving -5, and ledger + 2 appears in no line, giving 0.
        Db.Insert(line, header, ledger, 0, null, 100m);
        Db.Insert(line, header, 0, ledger, null, -30.5m);
        Db.Insert(line, header, 0, 0, ledger, 10m);
        Db.Insert(line, header, ledger + 1, 0, null, -5m);
        try
        {
            Assert.Equal(79.5m, (decimal)Api.Get(Url + "GetAccountBalanceByDetailLedgerId/" + ledger));
            Assert.Equal(-5m, (decimal)Api.Get(Url + "GetAccountBalanceByDetailLedgerId/" + (ledger + 1)));
            Assert.Equal(0m, (decimal)Api.Get(Url + "GetAccountBalanceByDetailLedgerId/" + (ledger + 2)));
        }
        finally
        {
            // The lines are removed even when an assertion fails, so the balance rows are not left
            // in the table.
            Db.Scalar("DELETE FROM Accounting.JournalVoucherDetail WHERE JournalVoucherHeaderID = @p0", header);
        }
    }

    [Fact]
    public void ClearAllTransactions_restores_quantities_empties_transactions_and_logs_opening_stock()
    {
        // The item starts at Quantity 10 with 3 committed and is stocked at two locations, holding
        // 4 and 6.
        var item = Db.Insert("INSERT INTO Item (ItemLookupCode, Quantity, QuantityCommitted, Cost) VALUES (@p0, 10, 3, 2.5)", "I" + Db.Unique());
        var at1 = Db.Insert("INSERT INTO LocationItem (ItemID, LocationID, Quantity) VALUES (@p0, 1, 4)", item);
        var at2 = Db.Insert("INSERT INTO LocationItem (ItemID, LocationID, Quantity) VALUES (@p0, 2, 6)", item);
        var customer = Db.Insert("INSERT INTO Customer (AccountNumber, LastClosingBalance, AccountBalance, TotalSales, TotalVisits, TotalSavings) VALUES ('c', 1, 2, 3, 4, 5)");
        var register = Db.Insert("INSERT INTO Register (CurrentBatchNumber, ZZBatchNumber) VALUES (70, 12)");
        var serial = Db.Insert("INSERT INTO Serial (TransactionEntryID) VALUES (55)");
        var transaction = Db.Insert("INSERT INTO [Transaction] (CustomerID) VALUES (@p0)", customer);
        Db.Insert("INSERT INTO TenderEntry (TransactionID, TenderID, BatchID, Amount) VALUES (@p0, 1, 1, 9)", transaction);
        Db.Insert("INSERT INTO DropPayout (BatchID, Recipient, Amount) VALUES (1, 'a@b', 1)");
        Db.Insert("INSERT INTO ItemReceipt (SyncGUID) VALUES (NULL)");
        Db.Insert("INSERT INTO stock.PurchaseOrderHeader () VALUES ()");
        Db.Insert("INSERT INTO InventoryTransferLog (ItemID, Quantity, DateTransferred, [Type]) VALUES (@p0, 1, NOW(), 1)", item);

        Assert.Equal((HttpStatusCode.OK, "true"), Api.Send(HttpMethod.Get, Url + "ClearAllTransactions/" + Otp(), null, Manager));

        // The expected 13 equals Quantity 10 plus QuantityCommitted 3, and the committed quantity
        // drops to 0.
        Assert.Equal("13/0", Db.Scalar("SELECT CONCAT(Quantity, '/', QuantityCommitted) FROM Item WHERE ID = @p0", item));
        // These tables are emptied whole, not only of the rows inserted here.
        Assert.Equal(0, Db.Count(@"SELECT (SELECT COUNT(*) FROM [Transaction]) + (SELECT COUNT(*) FROM TenderEntry) + (SELECT COUNT(*) FROM DropPayout)
            + (SELECT COUNT(*) FROM ItemReceipt) + (SELECT COUNT(*) FROM stock.PurchaseOrderHeader)"));
        Assert.Equal(0, Db.Count("SELECT LastClosingBalance + AccountBalance + TotalSales + TotalVisits + TotalSavings FROM Customer WHERE ID = @p0", customer));
        Assert.Equal(0, Db.Count("SELECT CurrentBatchNumber + ZZBatchNumber FROM Register WHERE ID = @p0", register));
        Assert.Equal(0, Db.Count("SELECT TransactionEntryID FROM Serial WHERE ID = @p0", serial));
        // Every log row is removed except the Type 12 rows the job writes.
        Assert.Equal(0, Db.Count("SELECT COUNT(*) FROM InventoryTransferLog WHERE [Type] <> 12"));
        // One Type 12 row is written per stock place at the item's cost 2.5. Location 0 carries
        // the item total 13 with the item id as ReferenceID, and locations 1 and 2 carry 4 and 6
        // with their LocationItem ids.
        Assert.Equal($"0:13:{item}:2.5000,1:4:{at1}:2.5000,2:6:{at2}:2.5000", Db.Scalar(
            "SELECT GROUP_CONCAT(CONCAT(LocationID, ':', Quantity, ':', ReferenceID, ':', Cost) ORDER BY LocationID) FROM InventoryTransferLog WHERE ItemID = @p0 AND [Type] = 12", item));
    }

    [Fact]
    public void CompressDb_shrinks_the_database()
    {
        Assert.Equal((HttpStatusCode.OK, "true"), Api.Send(HttpMethod.Get, Url + "CompressDb/" + Otp(), null, Manager));
    }

    [Fact]
    public void Maintenance_jobs_refuse_callers_without_the_role_or_with_a_wrong_code_and_change_nothing()
    {
        // A payout and an item are set up so the test can show afterwards that refused calls left
        // them unchanged.
        var batch = Db.Unique();
        var item = Db.Insert("INSERT INTO Item (ItemLookupCode, Quantity, QuantityCommitted) VALUES (@p0, 10, 3)", "I" + batch);
        Db.Insert("INSERT INTO DropPayout (BatchID, Recipient, Amount) VALUES (@p0, 'a@b', 1)", batch);
        const string role = "#Pos.General.AccessManagerView#\r\nاگر به تازگی تغییر داده اید مجددا وارد شوید";
        const string wrongCode = "رمز یکبار مصرف نادرست می باشد";
        foreach (var job in new[] { "ClearAllTransactions/", "CompressDb/" })
        {
            Assert.Equal(role, Api.Error(Api.Send(HttpMethod.Get, Url + job + Otp())));
            Assert.Equal(role, Api.Error(Api.Send(HttpMethod.Get, Url + job + Otp(), null, "clerk:clerk-pass")));
            // The manager login with a code shifted by one is refused with the wrong-code message.
            Assert.Equal(wrongCode, Api.Error(Api.Send(HttpMethod.Get, Url + job + Otp(1), null, Manager)));
        }
        Assert.Equal(1, Db.Count("SELECT COUNT(*) FROM DropPayout WHERE BatchID = @p0", batch));
        Assert.Equal("10/3", Db.Scalar("SELECT CONCAT(Quantity, '/', QuantityCommitted) FROM Item WHERE ID = @p0", item));
    }
}
