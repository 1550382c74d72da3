/*
 * Checks that the application, tenant and account SQLite databases, as their composition roots
 * build them, open new files at the newest schema version and carry old files up with their rows.
 * WriteOldFile writes an old file: a DataBaseSettings row holding the chosen version, then the
 * legacy tables as raw SQL. It has to run before a resolver opens that path, or the database would
 * be created fresh instead of migrated. Version reads the number back after the chain has run.
 * Tenant and account tests start from a signed-in program and build a second container whose file
 * name matches the file written beforehand.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Tests.Roots;
using Database.Mobile.Sqlite;
using Newtonsoft.Json.Linq;
using SQLite.Net;
using SQLite.Net.Platform.Win32;
using Xunit;
using TenantCategory = Cydevel.Core.Database.TenantDatabase.Entities.Category;
using AccountSale = Cydevel.Core.Database.AccountDatabase.Entities.Sale;
using AccountSaleItem = Cydevel.Core.Database.AccountDatabase.Entities.SaleItem;

namespace Cydevel.Core.Tests.Database
{
    /// <summary>
    /// The three databases as the composition roots build them: new files at the newest version of
    /// each chain, and files written at an old version (old layouts in plain SQL) migrated up.
    /// </summary>
    public class DatabaseMigrationTests
    {
        /// <summary>
        /// Reads the version the migration chain records in DataBaseSettings. Tests compare it with
        /// the newest version of each chain (69 application, 26 tenant, 58 account) to show every
        /// step up to the last one ran.
        /// </summary>
        private static int Version(ISqliteDatabase database)
        {
            return database.DatabaseConnection.ExecuteScalar<int>("select Version from DataBaseSettings");
        }

        /// <summary>
        /// Writes a database file as an old release would have left it: DataBaseSettings with one
        /// row (Id 1) holding the given version, then the legacy statements in order, so each
        /// create table must come before its inserts. The using block closes the connection before
        /// the composition root opens the same path.
        /// </summary>
        private static void WriteOldFile(string path, int version, params string[] statements)
        {
            using (var connection = new SQLiteConnection(new SQLitePlatformWin32(), path))
            {
                connection.Execute("create table DataBaseSettings(Id integer primary key, Version integer)");
                // The version is bound through the ? parameter, so a file written with 36 makes
                // the chain start its work from 36.
                connection.Execute("insert into DataBaseSettings values (1, ?)", version);
                foreach (var statement in statements)
                    connection.Execute(statement);
            }
        }

        /// <summary>
        /// Signing in builds all three containers on new files, so each must already sit at its
        /// chain's newest version. A row is then written and read back in the tenant and account
        /// databases to show that the final schema fits the entity mappings.
        /// </summary>
        [Fact]
        public async Task NewDatabasesAreCreatedAtTheNewestVersionAndKeepRows()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var application = program.Application.Resolve<IApplicationDatabase>();
                var tenant = program.TenantResolver.Resolve<ITenantDatabase>();
                var account = program.AccountResolver.Resolve<IAccountDatabase>();
                Assert.Equal(new[] { 69, 26, 58 }, new[] { Version(application), Version(tenant), Version(account) });

                // The sign-in stored its account and tenant rows in the application database.
                var signedIn = application.DatabaseConnection.Table<Account>().ToList().Single();
                // AccountId and DeserializedToken are read back from the stored row, so the
                // serialized forms written at sign-in round-trip.
                Assert.Equal(program.Email, signedIn.AccountId.Login);
                Assert.NotNull(signedIn.DeserializedToken);
                // The tenant named in the account id must have its own row in Tenant.
                Assert.Contains(application.DatabaseConnection.Table<Tenant>().ToList(), t => t.Name == signedIn.AccountId.Tenant);

                var category = new TenantCategory { Id = Guid.NewGuid(), Title = "Bakery", Position = 4 };
                // InsertOrReplace keys on Id, so storing the same Guid again would overwrite the
                // row rather than add a second one.
                tenant.DatabaseConnection.InsertOrReplace(category);
                Assert.Equal("Bakery", tenant.DatabaseConnection.Find<TenantCategory>(category.Id).Title);

                // The decimal amount makes a round trip through SQLite and must come back as
                // exactly 120.5.
                var sale = new AccountSale { Id = Guid.NewGuid(), CashPayment = 120.5m, SellTimeUtc = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc) };
                account.DatabaseConnection.Insert(sale);
                // SaleId ties the item to the sale just inserted; the later Where on SaleId relies
                // on it to find exactly one item.
                account.DatabaseConnection.Insert(new AccountSaleItem { Id = Guid.NewGuid(), SaleId = sale.Id, Amount = 2, SellPricePerUnit = 60.25m, Title = "Milk" });
                Assert.Equal(120.5m, account.DatabaseConnection.Find<AccountSale>(sale.Id).CashPayment);
                Assert.Equal("Milk", account.DatabaseConnection.Table<AccountSaleItem>().Where(i => i.SaleId == sale.Id).ToList().Single().Title);
            }
        }

        /// <summary>
        /// The oldest layout in these tests. Settings are split between ApplicationSettings and
        /// FiscalSettings, and an Account row carries user and partner data as JSON.
        /// </summary>
        [Fact]
        public void ApplicationDatabaseAtVersion36IsMigratedWithItsRows()
        {
            using (var folder = new TempFolder())
            {
                // The root is built before the file is written but resolves the database only
                // afterwards, so the migration finds version 36 and not a new file.
                var root = new TestApplicationCompositionRoot(folder.Path);
                // applicationBase.db in the folder from TestAppFileSystemService is the file the
                // application database opens. Writing it anywhere else would leave the root
                // creating a fresh database at 69.
                WriteOldFile(Path.Combine(new TestAppFileSystemService(folder.Path).DatabaseFolder.FullName, "applicationBase.db"), 36,
                    "create table ApplicationSettings(TaxNumber integer, KeepScreenOn integer, ScannerAlertOn integer, ItemAddedAlertOn integer, FastPhoneItemAdding integer, LastPriceWindowTabNumber integer, TabletMode integer, PhoneModePriceListView integer, TabletModePriceListView integer, AtolSettings varchar, ShtrihSettings varchar, PrintDocumentOnOpenSession integer, PrinterDriver integer, PrinterName varchar, ClicheSerialized varchar)",
                    "insert into ApplicationSettings values (2, 1, 0, 1, 0, 3, 1, 0, 1, null, null, 1, 1, 'Front desk', null)",
                    "create table FiscalSettings(Id integer primary key autoincrement, CheckPrintingEnabled integer, BarcodeScannerEnabled integer)",
                    "insert into FiscalSettings(CheckPrintingEnabled, BarcodeScannerEnabled) values (1, 0)",
                    "create table Account(LastUpdate bigint, AccountIdJson varchar primary key, UserJson varchar, PartnerJson varchar, Token varchar)",
                    "insert into Account values (636000000000000000, '{\"Tenant\":\"shop\",\"Login\":\"anna@shop.example\"}', "
                    + "'{\"UserServerId\":\"11111111-1111-1111-1111-111111111111\",\"UserName\":\"Anna\",\"Role\":2,\"PartnerServerId\":\"22222222-2222-2222-2222-222222222222\",\"UtcOffsetTicks\":108000000000,\"ChangePriceAbility\":true}', "
                    + "'{\"Id\":\"22222222-2222-2222-2222-222222222222\",\"ReferralEnabled\":true,\"Outlets\":[],\"Suppliers\":[]}', null)",
                    "create table Tenant(Name varchar primary key)",
                    "insert into Tenant values ('shop')");

                // Resolving the database opens the seeded file and runs every step from 36 up to
                // 69.
                var database = root.CreateAndConfigureResolver().Resolve<IApplicationDatabase>();

                Assert.Equal(69, Version(database));
                var settings = database.DatabaseConnection.Table<ApplicationSettings>().ToList().Single();
                // The two fiscal flags come from the separate FiscalSettings row (1, 0), so true
                // and false here show the migration moved them into ApplicationSettings. The
                // printer name and tab number 3 come from the old settings row.
                Assert.Equal(("Front desk", 3, true, false), (settings.PrinterName, settings.LastPriceWindowTabNumber, settings.CheckPrintingEnabled, settings.BarcodeScannerEnabled));
                // Steps 50 and 51 empty the saved accounts, so the cashier signs in again.
                Assert.Empty(database.DatabaseConnection.Table<Account>().ToList());
                var tenant = database.DatabaseConnection.Table<Tenant>().ToList().Single();
                // The old Tenant table had only Name, so a Currency value is filled in by the
                // migration.
                Assert.Equal(("shop", "RUB"), (tenant.Name, tenant.Currency));
            }
        }

        /// <summary>
        /// At version 57 the settings already sit in one wide table. The values set there must
        /// survive the later steps that reshape it.
        /// </summary>
        [Fact]
        public void ApplicationSettingsAtVersion57KeepTheChoicesAddedSinceVersion50()
        {
            using (var folder = new TempFolder())
            {
                var root = new TestApplicationCompositionRoot(folder.Path);
                WriteOldFile(Path.Combine(new TestAppFileSystemService(folder.Path).DatabaseFolder.FullName, "applicationBase.db"), 57,
                    "create table ApplicationSettings(CurrentTheme integer, ToggleTextSearchChecked integer, ShowSellerInfo integer, PhoneTabletModeOn integer, ShowExternalPaymentNotice integer, CheckCommentEnabled integer, PrintBarcodesOnCheck integer, StartOnStartup integer, StartWithFullscreen integer, AdditionalPaymentTypesJson varchar, ProductsViewMode integer, ShowHiddenPriceElementsOn integer, UcsPaymentOn integer, UcsSettingsSerialized varchar, FfdVersion integer, SoftKeyboardOn integer, ScaleOn integer, PriceListAreaWidth integer, SberbankPaymentOn integer, SberbankSettingsSerialized varchar, TaxNumber integer, KeepScreenOn integer, ScannerAlertOn integer, ItemAddedAlertOn integer, FastPhoneItemAdding integer, OfferReferralOn integer, LastPriceWindowTabNumber integer, TabletMode integer, PhoneModePriceListView integer, TabletModePriceListView integer, AtolSettings varchar, ShtrihSettings varchar, PrintDocumentOnOpenSession integer, PrinterDriver integer, PrinterName varchar, ClicheSerialized varchar, SigmaWasChecked integer, CheckPrintingEnabled integer, BarcodeScannerEnabled integer)",
                    "insert into ApplicationSettings values (2, 1, 1, 0, 1, 1, 0, 0, 1, '[1,100]', 1, 0, 0, '', 0, 0, 0, 1, 0, '', 2, 1, 0, 1, 0, 0, 3, 1, 0, 1, null, null, 1, 1, 'Front desk', null, 1, 1, 0)",
                    "create table Account(LastUpdate bigint, AccountIdJson varchar primary key, UserJson varchar, PartnerJson varchar, Token varchar)",
                    "create table Tenant(Name varchar primary key)");

                var database = root.CreateAndConfigureResolver().Resolve<IApplicationDatabase>();

                Assert.Equal(69, Version(database));
                var settings = database.DatabaseConnection.Table<ApplicationSettings>().ToList().Single();
                // Traced from the old row: CurrentTheme 2 must map to Green, and ShowSellerInfo
                // and StartWithFullscreen, both 1, to true.
                Assert.Equal((AppThemeEnum.Green, true, true, "Front desk"),
                    (settings.CurrentTheme, settings.ShowSellerInfo, settings.StartWithFullscreen, settings.PrinterName));
            }
        }

        /// <summary>
        /// At version 61 the device settings in AtolSettings are an XML document whose Port is the
        /// number 2. After migration Atol10Settings holds JSON that keeps that port and the network
        /// address and port.
        /// </summary>
        [Fact]
        public void AtolXmlSettingsWithANumericPortAtVersion61KeepThatPort()
        {
            using (var folder = new TempFolder())
            {
                var root = new TestApplicationCompositionRoot(folder.Path);
                // Port has a numeric value here, the case the test name covers. IPAddress and
                // IPPort must pass through unchanged as text.
                var xml = "<settings><value name=\"Model\">57</value><value name=\"Protocol\">0</value><value name=\"Port\">2</value><value name=\"AccessPassword\">0</value>"
                    + "<value name=\"UserPassword\">30</value><value name=\"OfdPort\">NONE</value><value name=\"Parity\">0</value><value name=\"StopBits\">0</value><value name=\"MACAddress\"></value>"
                    + "<value name=\"IPAddress\">127.0.0.1</value><value name=\"IPPort\">5555</value><value name=\"Bits\">8</value><value name=\"BaudRate\">115200</value><value name=\"DeviceName\">ATOL 30F</value></settings>";
                // The XML is spliced into the SQL text between single quotes, so it must contain
                // none. In the inserted row Atol10Settings starts empty and AtolSettings, the 35th
                // column, holds the XML.
                WriteOldFile(Path.Combine(new TestAppFileSystemService(folder.Path).DatabaseFolder.FullName, "applicationBase.db"), 61,
                    "create table ApplicationSettings(PrinterDriver integer, Atol10Settings varchar, ThumbnailItemsCount integer, CurrentTheme integer, ToggleTextSearchChecked integer, ShowSellerInfo integer, PhoneTabletModeOn integer, ShowExternalPaymentNotice integer, CheckCommentEnabled integer, PrintBarcodesOnCheck integer, StartOnStartup integer, StartWithFullscreen integer, AdditionalPaymentTypesJson varchar, ToggleTextSearchOn integer, ProductsViewMode integer, ShowHiddenPriceElementsOn integer, UcsPaymentOn integer, UcsSettingsSerialized varchar, FfdVersion integer, SoftKeyboardOn integer, ScaleOn integer, PriceListAreaWidth integer, SberbankPaymentOn integer, SberbankSettingsSerialized varchar, TaxNumber integer, KeepScreenOn integer, ScannerAlertOn integer, ItemAddedAlertOn integer, FastPhoneItemAdding integer, OfferReferralOn integer, LastPriceWindowTabNumber integer, TabletMode integer, PhoneModePriceListView integer, TabletModePriceListView integer, AtolSettings varchar, ShtrihSettings varchar, PrintDocumentOnOpenSession integer, PrinterName varchar, ClicheSerialized varchar, SigmaWasChecked integer, CheckPrintingEnabled integer, BarcodeScannerEnabled integer)",
                    "insert into ApplicationSettings values (0, '', 0, 0, 1, 1, 0, 1, 1, 0, 0, 0, '[]', 1, 0, 0, 0, '', 0, 0, 0, 0, 0, '', 2, 1, 0, 1, 0, 0, 0, 0, 0, 1, '" + xml + "', null, 1, 'Front desk', null, 1, 1, 1)",
                    "create table Account(LastUpdate bigint, AccountIdJson varchar primary key, UserJson varchar, PartnerJson varchar, Token varchar)",
                    "create table Tenant(Name varchar primary key)");

                var database = root.CreateAndConfigureResolver().Resolve<IApplicationDatabase>();

                Assert.Equal(69, Version(database));
                // Atol10Settings is JSON text, parsed here so single keys can be compared.
                var atol10 = JObject.Parse(database.DatabaseConnection.Table<ApplicationSettings>().ToList().Single().Atol10Settings);
                // Port is read as an int (2), while the address and the IP port stay strings.
                Assert.Equal((2, "127.0.0.1", "5555"), (atol10.Value<int>("Port"), atol10.Value<string>("IPAddress"), atol10.Value<string>("IPPort")));
            }
        }

        /// <summary>
        /// An account row written at either version with PartnerJson null must come through with
        /// Partner null and its login and user name intact. Version 68 is one step below the
        /// newest; 59 is several steps back.
        /// </summary>
        [Theory]
        [InlineData(59)]
        [InlineData(68)]
        public void AnAccountWithoutAPartnerSurvivesTheUpgradeWithoutOne(int version)
        {
            using (var folder = new TempFolder())
            {
                var root = new TestApplicationCompositionRoot(folder.Path);
                WriteOldFile(Path.Combine(new TestAppFileSystemService(folder.Path).DatabaseFolder.FullName, "applicationBase.db"), version,
                    "create table Account(LastUpdate bigint, AccountIdJson varchar primary key, UserJson varchar, PartnerJson varchar, Token varchar)",
                    "insert into Account values (637000000000000000, '{\"Tenant\":\"shop\",\"Login\":\"anna@shop.example\"}', "
                    + "'{\"Id\":\"11111111-1111-1111-1111-111111111111\",\"Name\":\"Anna\",\"Role\":2,\"PartnerId\":\"00000000-0000-0000-0000-000000000000\",\"ChangePriceAbility\":true,\"TimeDifference\":\"03:00:00\"}', null, null)",
                    "create table Tenant(Name varchar primary key)",
                    "insert into Tenant values ('shop')");

                var database = root.CreateAndConfigureResolver().Resolve<IApplicationDatabase>();

                Assert.Equal(69, Version(database));
                var account = database.DatabaseConnection.Table<Account>().ToList().Single();
                Assert.Equal(("anna@shop.example", "Anna"), (account.AccountId.Login, account.User.Name));
                Assert.Null(account.Partner);
                // The Tenant row, created with only a name, gains a Currency during migration.
                Assert.Equal("RUB", database.DatabaseConnection.Table<Tenant>().ToList().Single().Currency);
            }
        }

        /// <summary>
        /// Tenant databases are kept in one file per tenant. The test seeds a file for the tenant
        /// "oldshop" and builds a second tenant container for it beside the signed-in one.
        /// </summary>
        [Fact]
        public async Task TenantDatabaseAtVersion24IsMigratedWithItsRows()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // This path must be the one the tenant container computes for the tenant named
                // below. Otherwise a new file at version 26 would be created and the row checks
                // would fail.
                var path = Path.Combine(program.Application.Resolve<IAppFileSystemService>().DatabaseFolder.FullName, "accountBaseoldshop.service.example.db");
                WriteOldFile(path, 24,
                    "create table Sale(Id varchar(36) primary key, DepartmentServerId bigint, UserServerId bigint, IsCompleted integer, SellTimeUtc bigint, CashPayment float, CashlessPayment float, BonusPayment float, GoSwiffTransactionNumber varchar, GoSwiffTransactionRef varchar, ReferralDiscountEnabled integer, ReferralJson varchar, CustomerEmailOrPhone varchar)",
                    "insert into Sale values ('55555555-5555-5555-5555-555555555555', 3, 7, 1, 637000000000000000, 100, 0, 0, null, null, 0, null, 'a@b.c')",
                    "create table User(UserServerId bigint primary key, UserName varchar, Role integer, PartnerServerId bigint, UtcOffsetTicks bigint, AvatarURL varchar)",
                    "insert into User values (7, 'Anna', 2, 9, 0, 'a.png')",
                    "create table SaleItem(Id varchar(36) primary key, SaleId varchar(36), ProductServerId bigint, Discount float, DiscountType integer, SellPricePerUnit float, IsGift integer, Amount float)",
                    "insert into SaleItem values ('33333333-3333-3333-3333-333333333333', '44444444-4444-4444-4444-444444444444', 15, 0, 0, 42.5, 0, 3)");

                // Creating the container opens and migrates the file, so this must follow
                // WriteOldFile.
                var resolver = new TestTenantCompositionRoot().CreateAndConfigureContainer(program.Application, new Tenant { Name = "oldshop" });
                var database = resolver.Resolve<ITenantDatabase>();

                Assert.Equal(26, Version(database));
                // The version-24 User table had no ChangePriceAbility column. A count of 1 shows
                // the migration added it, with 1 for this row, and kept the id, name and partner
                // columns.
                Assert.Equal(1, database.DatabaseConnection.ExecuteScalar<int>("select count(*) from User where UserServerId = 7 and UserName = 'Anna' and PartnerServerId = 9 and ChangePriceAbility = 1"));
                // InitialPricePerUnit did not exist at version 24; it must now hold the item's old
                // SellPricePerUnit, 42.5.
                Assert.Equal(42.5, database.DatabaseConnection.ExecuteScalar<double>(
                    "select InitialPricePerUnit from SaleItem where Id = '33333333-3333-3333-3333-333333333333' and Amount = 3 and ProductServerId = 15"));
                Assert.Equal("a@b.c", database.DatabaseConnection.ExecuteScalar<string>("select CustomerEmailOrPhone from Sale where CashPayment = 100"));
            }
        }

        [Fact]
        public async Task AccountDatabaseAtVersion38IsMigratedWithItsRows()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var accountId = new AccountId("oldshop", "anna");
                // Account files are named "newAccountBase" plus AccountId.ToString() plus ".db".
                // The account container for this id must open exactly this file.
                var path = Path.Combine(program.Application.Resolve<IAppFileSystemService>().DatabaseFolder.FullName, "newAccountBase" + accountId.ToString() + ".db");
                WriteOldFile(path, 38,
                    "create table Sale(Id varchar(36) primary key, DepartmentServerId varchar(36), UserServerId varchar(36), IsCompleted integer, SellTimeUtc bigint, CashPayment float, CashlessPayment float, BonusPayment float, GoSwiffTransactionNumber varchar, GoSwiffTransactionRef varchar, DiscountType integer, Discount float, ReferralJson varchar, CustomerEmailOrPhone varchar, SendingError varchar)",
                    "insert into Sale values ('55555555-5555-5555-5555-555555555555', '66666666-6666-6666-6666-666666666666', '77777777-7777-7777-7777-777777777777', 1, 637000000000000000, 100, 50, 0, 'T-1', 'R-1', 1, 10, null, 'a@b.c', null)",
                    "create table SaleItem(Id varchar(36) primary key, SaleId varchar(36), ProductServerId varchar(36), UnitTitle varchar, BaseToUnitRatio float, Discount float, DiscountType integer, SellPricePerUnit float, InitialPricePerUnit float, IsGift integer, Amount float, ComponentsJson varchar)",
                    "insert into SaleItem values ('88888888-8888-8888-8888-888888888888', '55555555-5555-5555-5555-555555555555', '99999999-9999-9999-9999-999999999999', 'pcs', 1, 0, 0, 75, 80, 0, 2, "
                    + "'[{\"ProductId\":\"99999999-9999-9999-9999-999999999999\",\"Amount\":2,\"UnitTitle\":\"pcs\",\"BaseToUnitRatio\":1}]')");

                // Built on the signed-in tenant container, with an Account whose id matches the
                // file name, so it migrates the seeded file from 38 up to 58.
                var resolver = new TestAccountCompositionRoot().CreateAndConfigureContainer(program.TenantResolver, new Account { AccountId = accountId });
                var database = resolver.Resolve<IAccountDatabase>();

                Assert.Equal(58, Version(database));
                var sale = database.DatabaseConnection.Table<AccountSale>().ToList().Single();
                // The old transaction number and reference columns ("T-1", "R-1") come back as
                // TransactionNumber and TransactionRef. IsDeferred, absent at 38, reads false.
                Assert.Equal((new Guid("55555555-5555-5555-5555-555555555555"), 100m, 50m, "T-1", "R-1", false),
                    (sale.Id, sale.CashPayment, sale.CashlessPayment, sale.TransactionNumber, sale.TransactionRef, sale.IsDeferred));
                // SellTimeUtc was stored as a bigint of ticks and must read back as a DateTime
                // with the same ticks.
                Assert.Equal(new DateTime(637000000000000000), sale.SellTimeUtc);
                var item = database.DatabaseConnection.Table<AccountSaleItem>().ToList().Single();
                // The float columns 2, 75 and 80 must come back as the decimals 2, 75 and 80, with
                // the unit title kept.
                Assert.Equal((sale.Id, 2m, 75m, 80m, "pcs"), (item.SaleId, item.Amount, item.SellPricePerUnit, item.InitialPricePerUnit, item.UnitTitle));
                // Components are parsed from ComponentsJson, and the single element keeps its
                // product id.
                Assert.Equal(new Guid("99999999-9999-9999-9999-999999999999"), item.Components.Single().ProductId);
            }
        }
    }
}
