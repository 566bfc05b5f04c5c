-- Tables, views and routines of the point-of-sale back office that the accounting API uses,
-- with only the columns the code reads or writes. MariaDB dialect, loaded into a server started
-- with --sql-mode=MSSQL (strings in single quotes, [brackets] and "double quotes" are
-- identifiers). SQL Server schemas are MariaDB databases: dbo, Accounting, stock.
-- dbo is not dropped: the T-SQL built-ins (stubs/SqlServer/builtins.sql) live there.

DROP DATABASE IF EXISTS Accounting;
DROP DATABASE IF EXISTS stock;
CREATE DATABASE IF NOT EXISTS dbo CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE DATABASE Accounting CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE DATABASE stock CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- ---------------------------------------------------------------------------------------------
-- Accounting: chart of accounts
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Accounting.GroupLedger (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code INT NOT NULL,
    Title VARCHAR(200) NOT NULL,
    LatinTitle VARCHAR(200) NULL,
    Comment VARCHAR(500) NULL,
    Kind INT NOT NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.GeneralLedger (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    GroupLedgerID INT NOT NULL,
    Code INT NOT NULL,
    Title VARCHAR(200) NOT NULL,
    LatinTitle VARCHAR(200) NULL,
    Comment VARCHAR(500) NULL,
    KEY IX_GeneralLedger_GroupLedgerID (GroupLedgerID)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.SubLedger (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    GeneralLedgerID INT NOT NULL,
    Code INT NOT NULL,
    Title VARCHAR(200) NOT NULL,
    LatinTitle VARCHAR(200) NULL,
    Comment VARCHAR(500) NULL,
    BalanceKindID INT NOT NULL,
    OppositeSubLedgerID INT NULL,
    Active TINYINT(1) NOT NULL,
    HasTrackNo TINYINT(1) NOT NULL,
    IsBudget TINYINT(1) NOT NULL,
    RequireTrackNo TINYINT(1) NOT NULL,
    KEY IX_SubLedger_GeneralLedgerID (GeneralLedgerID)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.DetailLedgerKind (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code INT NOT NULL,
    Title VARCHAR(200) NOT NULL,
    LatinTitle VARCHAR(200) NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.DetailLedger (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DetailLedgerKindID INT NOT NULL,
    Code BIGINT NOT NULL,
    Title VARCHAR(200) NOT NULL,
    LatinTitle VARCHAR(200) NULL,
    Comment VARCHAR(500) NULL,
    Active TINYINT(1) NULL,
    KEY IX_DetailLedger_DetailLedgerKindID (DetailLedgerKindID),
    KEY IX_DetailLedger_Code (Code)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.SubLedgerDetailLedgerKind (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SubLedgerID INT NOT NULL,
    DetailLedgerKindID INT NOT NULL,
    DetailLevelKind INT NOT NULL,
    KEY IX_SubLedgerDetailLedgerKind_SubLedgerID (SubLedgerID)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.FiscalYear (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    [Year] SMALLINT NOT NULL,
    StartYear DATETIME(3) NOT NULL,
    EndYear DATETIME(3) NOT NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- ---------------------------------------------------------------------------------------------
-- Accounting: vouchers
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Accounting.JournalVoucherKind (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Title VARCHAR(200) NOT NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.JournalVoucherStateKind (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Title VARCHAR(200) NOT NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.JournalVoucherSystemKind (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Title VARCHAR(200) NOT NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE Accounting.JournalVoucherHeader (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BranchID INT NOT NULL,
    StateKind INT NOT NULL,
    SystemKind INT NOT NULL,
    JournalVoucherKindID INT NOT NULL,
    VoucherDate DATETIME(3) NOT NULL,
    CreationDate DATETIME(3) NOT NULL,
    FiscalYear SMALLINT NOT NULL,
    FiscalMonth INT NOT NULL,
    VoucherNo INT NOT NULL,
    FixNo INT NOT NULL,
    DailyNo INT NOT NULL,
    SlaveNo INT NULL,
    Comment VARCHAR(1000) NULL,
    TotalPrice DECIMAL(19,4) NOT NULL,
    WriterID INT NOT NULL,
    EditorID INT NOT NULL,
    InspectorID INT NULL,
    ConfirmerID INT NULL,
    ApproverID INT NULL,
    KEY IX_JournalVoucherHeader_Branch_Date (BranchID, VoucherDate),
    KEY IX_JournalVoucherHeader_FiscalYear (FiscalYear)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- Price is signed: debit positive, credit negative, so a balanced voucher sums to zero.
CREATE TABLE Accounting.JournalVoucherDetail (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    JournalVoucherHeaderID INT NOT NULL,
    RowNo INT NOT NULL,
    BranchID INT NULL,
    SubLedgerID INT NOT NULL,
    DetailLedger1ID INT NOT NULL,
    DetailLedger2ID INT NOT NULL,
    DetailLedger3ID INT NULL,
    DetailLedger4ID INT NULL,
    DetailLedger5ID INT NULL,
    DetailLedger6ID INT NULL,
    DetailLedger7ID INT NULL,
    DetailLedger8ID INT NULL,
    DetailLedger9ID INT NULL,
    DetailLedger10ID INT NULL,
    DetailLedger11ID INT NULL,
    DetailLedger12ID INT NULL,
    DetailLedger13ID INT NULL,
    DetailLedger14ID INT NULL,
    DetailLedger15ID INT NULL,
    Price DECIMAL(19,4) NOT NULL,
    CurrencyID INT NULL,
    CurrencyPrice DECIMAL(19,4) NULL,
    Comment VARCHAR(1000) NULL,
    LatinComment VARCHAR(1000) NULL,
    FixArticle VARCHAR(200) NULL,
    ReferenceVoucherKindID INT NULL,
    TrackNo VARCHAR(100) NULL,
    TrackDate DATETIME(3) NULL,
    TrackMonth INT NULL,
    TrackYear INT NULL,
    TreasuryMapID INT NULL,
    KEY IX_JournalVoucherDetail_HeaderID (JournalVoucherHeaderID)
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- ---------------------------------------------------------------------------------------------
-- Accounting: voucher engine (links from point-of-sale records to ledgers, sync registers)
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Accounting.VoucherEngineBanks (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BankTenderId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineCustomer (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CustomerId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineEmployee (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    EmployeeId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineItem (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ItemId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineSupplier (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SupplierId INT NOT NULL,
    DetailLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineTenders (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TenderId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineSaleCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineReturnCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineDiscountCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineCostCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineAvailCategory (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CategoryId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineSaleDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineReturnDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineDiscountDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineCostDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

CREATE TABLE Accounting.VoucherEngineAvailDepartment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DepartmentId INT NOT NULL,
    SubLedgerId INT NOT NULL
);

-- VoucherId, VoucherNumber and VoucherFixNumber of -1 mark a purchase order that was skipped.
CREATE TABLE Accounting.VoucherEnginePOSync (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BranchNumber INT NOT NULL,
    FiscalYear SMALLINT NOT NULL,
    POId INT NOT NULL,
    POFixNo INT NOT NULL,
    VoucherId INT NOT NULL,
    VoucherNumber INT NOT NULL,
    VoucherFixNumber INT NOT NULL,
    UserId INT NOT NULL,
    InsertDt DATETIME(3) NOT NULL
);

-- The same for sale/return batches (VocherFixNumber is spelt as the code spells it).
CREATE TABLE Accounting.VoucherEngineVoucherSync (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BranchNumber INT NOT NULL,
    FiscalYear SMALLINT NOT NULL,
    BatchId INT NOT NULL,
    VoucherId INT NOT NULL,
    VoucherNumber INT NOT NULL,
    VocherFixNumber INT NOT NULL,
    UserId INT NOT NULL,
    InsertDt DATETIME(3) NOT NULL
);

CREATE TABLE Accounting.VoucherEngineBranchRegister (
    ID INT AUTO_INCREMENT PRIMARY KEY
);

-- ---------------------------------------------------------------------------------------------
-- dbo: point-of-sale tables (columns the accounting code reads, joins or resets)
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE TABLE dbo.Employee (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Number VARCHAR(50) NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Currency (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL,
    Description VARCHAR(200) NULL,
    ExchangeRate DOUBLE NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Tender (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL,
    Description VARCHAR(200) NULL,
    CurrencyID INT NOT NULL DEFAULT 0,
    AdditionalDetailType INT NOT NULL DEFAULT 0
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Department (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Category (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Supplier (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Customer (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    AccountNumber VARCHAR(50) NULL,
    Employee TINYINT(1) NOT NULL DEFAULT 0,
    LastClosingBalance DECIMAL(19,4) NOT NULL DEFAULT 0,
    AccountBalance DECIMAL(19,4) NOT NULL DEFAULT 0,
    TotalSales DECIMAL(19,4) NOT NULL DEFAULT 0,
    TotalVisits INT NOT NULL DEFAULT 0,
    TotalSavings DECIMAL(19,4) NOT NULL DEFAULT 0
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.Item (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ItemLookupCode VARCHAR(50) NULL,
    Quantity DOUBLE NOT NULL DEFAULT 0,
    QuantityCommitted DOUBLE NOT NULL DEFAULT 0,
    Cost DECIMAL(19,4) NOT NULL DEFAULT 0
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.LocationItem (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ItemID INT NOT NULL,
    LocationID INT NOT NULL,
    Quantity DOUBLE NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.Register (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CurrentBatchNumber INT NOT NULL DEFAULT 0,
    ZZBatchNumber INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.Serial (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TransactionEntryID INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.TenderTotals (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BatchID INT NOT NULL,
    TenderID INT NOT NULL,
    [Open] DECIMAL(19,4) NOT NULL DEFAULT 0,
    [Close] DECIMAL(19,4) NOT NULL DEFAULT 0,
    OpenForeign DECIMAL(19,4) NOT NULL DEFAULT 0,
    CloseForeign DECIMAL(19,4) NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.DropPayout (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BatchID INT NOT NULL,
    Recipient VARCHAR(200) NULL,
    Comment VARCHAR(500) NULL,
    Amount DECIMAL(19,4) NOT NULL DEFAULT 0
) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE OR REPLACE TABLE dbo.[Transaction] (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CustomerID INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.TenderEntry (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TransactionID INT NOT NULL,
    TenderID INT NOT NULL,
    BatchID INT NOT NULL,
    Amount DECIMAL(19,4) NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.InventoryTransferLog (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ItemID INT NOT NULL,
    Quantity DOUBLE NOT NULL DEFAULT 0,
    DateTransferred DATETIME(3) NOT NULL,
    ReferenceID INT NOT NULL DEFAULT 0,
    [Type] INT NOT NULL DEFAULT 0,
    Cost DECIMAL(19,4) NOT NULL DEFAULT 0,
    LocationID INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE dbo.ItemReceipt (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SyncGUID CHAR(36) NULL
);

CREATE OR REPLACE TABLE dbo.ItemReceiptEntry (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    SyncGUID CHAR(36) NULL
);

-- The other dbo tables that FinancialController.ClearAllTransactions empties.
CREATE OR REPLACE TABLE dbo.Batch (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.CustomerAccountPayment (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.DailySales (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.ItemReceiptEntryDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.Journal (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.KitEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.NonTenderTransaction (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.OrderState (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.[Order] (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.OrderEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.OrderEntryDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.OrderHistory (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.OrderTaxAuthority (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.Payment (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PurchaseOrder (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PurchaseOrderEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PurchaseOrderEntryDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.Shipping (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TaxEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TaxTotals (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PaymentAuthorization (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PaymentBatch (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TimeCard (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TimeClock (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TransactionEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TransactionEntryDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TransactionHold (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.TransactionHoldEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.Voucher (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.VoucherEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PhysicalInventoryEntry (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.PhysicalInventory (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.AS_ReceiptDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE OR REPLACE TABLE dbo.AS_ReceiptMaster (ID INT AUTO_INCREMENT PRIMARY KEY);

-- ---------------------------------------------------------------------------------------------
-- stock: the tables ClearAllTransactions empties
-- ---------------------------------------------------------------------------------------------

CREATE TABLE stock.ItemManufactureDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.ItemManufactureList (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.ItemTransferDetailSerials (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.ItemTransferDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.ItemTransferList (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.PurchaseOrderDetailSerials (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.PurchaseOrderDetail (ID INT AUTO_INCREMENT PRIMARY KEY);
CREATE TABLE stock.PurchaseOrderHeader (ID INT AUTO_INCREMENT PRIMARY KEY);

-- ---------------------------------------------------------------------------------------------
-- Routines
-- ---------------------------------------------------------------------------------------------

DELIMITER //

-- A date in the Persian (Solar Hijri) calendar as 'yyyy/MM/dd', by the usual arithmetic
-- conversion: days counted from a fixed origin, split into 33-year cycles (12053 days), 4-year
-- cycles (1461 days) and years; the first six months have 31 days, the next five 30.
CREATE FUNCTION Accounting.UfnPersianDate(d DATETIME(3)) RETURNS CHAR(10)
    DETERMINISTIC NO SQL
BEGIN
    DECLARE gy, gm, gd, gy2, days, jy, jm, jd INT;
    IF d IS NULL THEN
        RETURN NULL;
    END IF;
    SET gy = YEAR(d), gm = MONTH(d), gd = DAYOFMONTH(d);
    SET gy2 = IF(gm > 2, gy + 1, gy);
    SET days = 355666 + 365 * gy + (gy2 + 3) DIV 4 - (gy2 + 99) DIV 100 + (gy2 + 399) DIV 400 + gd
        + ELT(gm, 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334);
    SET jy = -1595 + 33 * (days DIV 12053);
    SET days = days MOD 12053;
    SET jy = jy + 4 * (days DIV 1461);
    SET days = days MOD 1461;
    IF days > 365 THEN
        SET jy = jy + (days - 1) DIV 365;
        SET days = (days - 1) MOD 365;
    END IF;
    IF days < 186 THEN
        SET jm = 1 + days DIV 31, jd = 1 + days MOD 31;
    ELSE
        SET jm = 7 + (days - 186) DIV 30, jd = 1 + (days - 186) MOD 30;
    END IF;
    RETURN CONCAT(LPAD(jy, 4, '0'), '/', LPAD(jm, 2, '0'), '/', LPAD(jd, 2, '0'));
END//

-- The next daily number of a branch on the calendar day of d: one more than the highest, 1 on
-- an empty day.
CREATE FUNCTION Accounting.UfnJournalVoucherHeaderGetMaxDailyNo(d DATETIME(3), branch INT) RETURNS INT
    NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE result INT;
    SELECT COALESCE(MAX(DailyNo), 0) + 1 INTO result
    FROM Accounting.JournalVoucherHeader
    WHERE BranchID = branch
        AND VoucherDate >= CAST(d AS DATE)
        AND VoucherDate < CAST(d AS DATE) + INTERVAL 1 DAY;
    RETURN result;
END//

-- Renumbers the daily numbers of a branch's vouchers on the calendar day of d as 1..n, in their
-- current DailyNo order (ties by ID). Its result is the number of vouchers of that day.
CREATE PROCEDURE Accounting.SpFixDailyNo(IN d DATETIME(3), IN branch INT)
BEGIN
    DECLARE result INT;
    UPDATE Accounting.JournalVoucherHeader H
        INNER JOIN (
            SELECT ID, ROW_NUMBER() OVER (ORDER BY DailyNo, ID) AS RowNo
            FROM Accounting.JournalVoucherHeader
            WHERE BranchID = branch
                AND VoucherDate >= CAST(d AS DATE)
                AND VoucherDate < CAST(d AS DATE) + INTERVAL 1 DAY
        ) N ON N.ID = H.ID
    SET H.DailyNo = N.RowNo;
    SELECT COUNT(*) INTO result
    FROM Accounting.JournalVoucherHeader
    WHERE BranchID = branch
        AND VoucherDate >= CAST(d AS DATE)
        AND VoucherDate < CAST(d AS DATE) + INTERVAL 1 DAY;
    SELECT result;
END//

-- The next fixed number of a fiscal year (highest plus one, 1 when none).
CREATE FUNCTION Accounting.FnGetNewFixNo(fy SMALLINT) RETURNS INT
    NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE result INT;
    SELECT COALESCE(MAX(FixNo), 0) + 1 INTO result
    FROM Accounting.JournalVoucherHeader
    WHERE FiscalYear = fy;
    RETURN result;
END//

-- The next voucher number of a fiscal year (highest plus one, 1 when none).
CREATE FUNCTION Accounting.FnGetNewVoucherNo(fy SMALLINT) RETURNS INT
    NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE result INT;
    SELECT COALESCE(MAX(VoucherNo), 0) + 1 INTO result
    FROM Accounting.JournalVoucherHeader
    WHERE FiscalYear = fy;
    RETURN result;
END//

-- Merges the duplicate detail ledger into the main one: every voucher line and voucher engine
-- link that points at the duplicate is pointed at the main ledger, then the duplicate is
-- deleted. Its result is the number of references moved.
CREATE PROCEDURE Accounting.UspDetailLedgerMerging(IN dup INT, IN main INT)
BEGIN
    DECLARE result INT DEFAULT 0;
    IF dup <> main THEN
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger1ID = main WHERE DetailLedger1ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger2ID = main WHERE DetailLedger2ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger3ID = main WHERE DetailLedger3ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger4ID = main WHERE DetailLedger4ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger5ID = main WHERE DetailLedger5ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger6ID = main WHERE DetailLedger6ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger7ID = main WHERE DetailLedger7ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger8ID = main WHERE DetailLedger8ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger9ID = main WHERE DetailLedger9ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger10ID = main WHERE DetailLedger10ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger11ID = main WHERE DetailLedger11ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger12ID = main WHERE DetailLedger12ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger13ID = main WHERE DetailLedger13ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger14ID = main WHERE DetailLedger14ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.JournalVoucherDetail SET DetailLedger15ID = main WHERE DetailLedger15ID = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineBanks SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineCustomer SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineEmployee SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineItem SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineCategory SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineDepartment SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        UPDATE Accounting.VoucherEngineSupplier SET DetailLedgerId = main WHERE DetailLedgerId = dup;
        SET result = result + ROW_COUNT();
        DELETE FROM Accounting.DetailLedger WHERE ID = dup;
    END IF;
    SELECT result;
END//

-- Empties one table: YTRUNCATE 'dbo', 'Batch'. SQL Server's TRUNCATE TABLE takes part in the
-- caller's transaction; MariaDB's commits implicitly (and is refused inside an XA transaction,
-- which a TransactionScope may use), so the table is emptied with DELETE to keep the rollback.
CREATE OR REPLACE PROCEDURE dbo.YTRUNCATE(IN schemaName VARCHAR(128), IN tableName VARCHAR(128))
BEGIN
    DECLARE statement VARCHAR(300);
    SET statement = CONCAT('DELETE FROM `', REPLACE(schemaName, '`', '``'), '`.`',
        REPLACE(tableName, '`', '``'), '`');
    PREPARE truncateStatement FROM statement;
    EXECUTE truncateStatement;
    DEALLOCATE PREPARE truncateStatement;
END//

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Views
-- ---------------------------------------------------------------------------------------------

-- A group ledger with the title of its kind (no table names the kinds: the number as text).
CREATE VIEW Accounting.GroupLedgerWithLookup AS
SELECT gr.ID, gr.Code, gr.Title, gr.LatinTitle, gr.Comment, gr.Kind,
    CAST(gr.Kind AS CHAR(11)) AS KindTitle
FROM Accounting.GroupLedger gr;

CREATE VIEW Accounting.GeneralLedgerFull AS
SELECT ge.ID, ge.Code, ge.Title, ge.LatinTitle, ge.Comment, ge.GroupLedgerID,
    gr.Code AS GroupLedgerCode, gr.Title AS GroupLedgerTitle
FROM Accounting.GeneralLedger ge
    INNER JOIN Accounting.GroupLedger gr ON gr.ID = ge.GroupLedgerID;

CREATE VIEW Accounting.SubLedgerFull AS
SELECT s.ID, s.GeneralLedgerID, s.Code, s.Title, s.LatinTitle, s.Comment, s.BalanceKindID, s.Active,
    ge.Code AS GeneralLedgerCode, ge.Title AS GeneralLedgerTitle,
    gr.Code AS GroupLedgerCode, gr.Title AS GroupLedgerTitle
FROM Accounting.SubLedger s
    INNER JOIN Accounting.GeneralLedger ge ON ge.ID = s.GeneralLedgerID
    INNER JOIN Accounting.GroupLedger gr ON gr.ID = ge.GroupLedgerID;

-- The chart of accounts, one row per sub ledger with its parents; a group without general
-- ledgers, or a general ledger without sub ledgers, gives one row with the lower levels null.
CREATE VIEW Accounting.ViewAccountingCodingTree AS
SELECT gr.Code AS GroupCode, gr.Title AS GroupTitle,
    ge.Code AS GeneralCode, ge.Title AS GeneralTitle,
    s.Code AS SubCode, s.Title AS SubTitle
FROM Accounting.GroupLedger gr
    LEFT JOIN Accounting.GeneralLedger ge ON ge.GroupLedgerID = gr.ID
    LEFT JOIN Accounting.SubLedger s ON s.GeneralLedgerID = ge.ID;

-- Voucher headers for lists: kind, state and system by title, branch and people by number
-- (no table names them), dates in the Persian calendar, totals of the debit and credit lines.
CREATE VIEW Accounting.ViewAccountingJournalVoucherHeaderList AS
SELECT h.ID, h.VoucherNo, h.FixNo, h.SlaveNo, h.DailyNo, h.FiscalYear, h.VoucherDate,
    Accounting.UfnPersianDate(h.VoucherDate) AS VoucherShamsiDate,
    Accounting.UfnPersianDate(h.CreationDate) AS CreationShamsiDate,
    COALESCE(k.Title, CAST(h.JournalVoucherKindID AS CHAR(11))) AS VoucherKind,
    CAST(h.BranchID AS CHAR(11)) AS Branch,
    h.BranchID AS StoreNumber,
    COALESCE(st.Title, CAST(h.StateKind AS CHAR(11))) AS VoucherState,
    COALESCE(sy.Title, CAST(h.SystemKind AS CHAR(11))) AS VoucherSystem,
    h.TotalPrice AS Amount,
    CAST(h.WriterID AS CHAR(11)) AS VoucherWriter,
    CAST(h.InspectorID AS CHAR(11)) AS VoucherInspector,
    CAST(h.ConfirmerID AS CHAR(11)) AS VoucherConfirmer,
    CAST(h.ApproverID AS CHAR(11)) AS VoucherApprover,
    CAST(h.EditorID AS CHAR(11)) AS LatestEditor,
    h.Comment,
    (SELECT SUM(d.Price) FROM Accounting.JournalVoucherDetail d
        WHERE d.JournalVoucherHeaderID = h.ID AND d.Price > 0) AS TotalDebit,
    (SELECT -SUM(d.Price) FROM Accounting.JournalVoucherDetail d
        WHERE d.JournalVoucherHeaderID = h.ID AND d.Price < 0) AS TotalCredit
FROM Accounting.JournalVoucherHeader h
    LEFT JOIN Accounting.JournalVoucherKind k ON k.ID = h.JournalVoucherKindID
    LEFT JOIN Accounting.JournalVoucherStateKind st ON st.ID = h.StateKind
    LEFT JOIN Accounting.JournalVoucherSystemKind sy ON sy.ID = h.SystemKind;

-- Voucher lines with the code and title of their sub ledger and the titles of their first two
-- detail ledgers.
CREATE VIEW Accounting.ViewAccountingJournalVoucherDetailList AS
SELECT d.ID, d.JournalVoucherHeaderID, d.RowNo, d.SubLedgerID,
    s.Code AS SubLedgerCode, s.Title AS SubLedgerTitle,
    d.DetailLedger1ID, dl1.Title AS DetailLedger1Title,
    d.DetailLedger2ID, dl2.Title AS DetailLedger2Title,
    d.Comment, d.Price
FROM Accounting.JournalVoucherDetail d
    LEFT JOIN Accounting.SubLedger s ON s.ID = d.SubLedgerID
    LEFT JOIN Accounting.DetailLedger dl1 ON dl1.ID = d.DetailLedger1ID
    LEFT JOIN Accounting.DetailLedger dl2 ON dl2.ID = d.DetailLedger2ID;
