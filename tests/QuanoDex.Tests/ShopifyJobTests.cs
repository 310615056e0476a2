/*
 * These tests drive the main form through Ui against a fresh set of servers from Servers, then
 * check both the message-box texts and what reached the servers. They cover the shop and
 * order-service connection tests, which save their settings only on success. They also cover the
 * manual export, which writes inv.txt and uploads it zipped over FTP, and the order import. The
 * last tests change the sample shop or order data to pin down how items are matched and how price
 * rules pick an item's price.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuanoDex.Tests
{
    public class ShopifyJobTests
    {
        /// <summary>
        /// The export writes here, next to the test binaries. Every test shares this one file,
        /// which works because Ui turns off parallel test runs for the assembly.
        /// </summary>
        static readonly string InvTxt = AppDomain.CurrentDomain.BaseDirectory + "inv.txt";

        [Fact]
        public void ShopifyTestConnectionSavesUrlAndToken()
        {
            using (var servers = new Servers())
            using (var form = Ui.Open())
            {
                // Clears the saved settings, so any values found after Reload must have been saved
                // by the click.
                Ui.ResetSettings();
                Ui.Get<TextBox>(form, "txtURL").Text = servers.ShopUrl;
                Ui.Get<TextBox>(form, "txtToken").Text = Servers.Token;

                // Returns as soon as the first message box has been recorded and closed.
                var messages = Ui.Run(form, "btnPOSTest_Click", m => m.Count > 0);

                Assert.Equal(new[] { "Connection Success!" }, messages);
                // Reload rereads the stored settings, so the asserts check what was saved rather
                // than in-memory values.
                Settings1.Default.Reload();
                Assert.Equal(servers.ShopUrl, Settings1.Default.URL);
                Assert.Equal(Servers.Token, Settings1.Default.Token);
            }
        }

        [Fact]
        public void FailedConnectionTestsSaveNothing()
        {
            using (var servers = new Servers())
            using (var form = Ui.Open())
            {
                Ui.ResetSettings();
                Ui.Get<TextBox>(form, "txtURL").Text = servers.ShopUrl;
                // The shop server rejects any token but Servers.Token, which is why the failure
                // text must contain 401.
                Ui.Get<TextBox>(form, "txtToken").Text = "wrong-token";
                var messages = Ui.Run(form, "btnPOSTest_Click", m => m.Count > 0);
                Assert.StartsWith("Connection Failed: ", Assert.Single(messages));
                Assert.Contains("401", messages[0]);

                // Nothing listens on loopback port 1, so the order connection test gets a refused
                // connection.
                Ui.Get<TextBox>(form, "txtAPIURL").Text = "http://127.0.0.1:1/orders";
                messages = Ui.Run(form, "button1_Click_1", m => m.Count > 0);
                Assert.Contains("Connection refused", Assert.Single(messages));

                Settings1.Default.Reload();
                // All three are still as ResetSettings left them, so neither failed test saved
                // anything.
                Assert.Equal("", Settings1.Default.URL);
                Assert.Equal("", Settings1.Default.Token);
                Assert.Equal("", Settings1.Default.APIURL);
            }
        }

        [Fact]
        public void ManualExportWritesInventoryZipsAndUploadsIt()
        {
            using (var servers = new Servers())
            {
                // Settings are saved before Open, so the form loads them as it starts.
                servers.SaveSettings();
                using (var form = Ui.Open())
                {
                    // Removing the old file ensures the lines read below come from this run.
                    File.Delete(InvTxt);
                    // The wait ends on the status label's final text rather than on a message
                    // count.
                    var messages = Ui.Run(form, "btnManual_Click", m => Ui.Get<Label>(form, "lblStatus").Text == "Synchronize data done.");

                    Assert.Equal(new[] { "Data has been manually-exported." }, messages);
                    Assert.True(Ui.Get<Button>(form, "btnManual").Enabled);
                }
                // Fields are tab-separated; index 6 is the price after any price rule, as the last
                // test here checks. A percentage keeps three decimals (89.99 × 0.8 = 71.992),
                // while a fixed amount keeps two (14.50 − 5 = 9.50). Locations are written as
                // name||quantity||| each; the last item has none, so its quantity is 0 and that
                // field is empty.
                string[] expected =
                {
                    "TRS-9\tAC-TR-9\tAcme Running\tTrail Runner Shoe\t\t89.99\t71.992\t2026-01-01\t2099-12-31\t\t\t7\tMain Store||5|||Warehouse||2|||\t\t\t\t1\t1\t012345678905\t111111111111\t",
                    "TRS-10\tAC-TR\tAcme Running\tTrail Runner Shoe\t\t89.99\t71.992\t2026-01-01\t2099-12-31\t\t\t4\tMain Store||4|||\t\t\t\t1\t1\t012345678912\t012345678929\t",
                    "WHS-1\t\tKnit Co\tWool Hiking Sock\t\t14.50\t9.50\t2026-01-01\t\t\t\t20\tMain Store||12|||Warehouse||8|||\t\t\t\t1\t1\t\t00012345000019\t",
                    "CL-200\t\t\tCamp Lantern\t\t40.00\t40.00\t\t\t\t\t3\tWarehouse||3|||\t\t\t\t0\t0\t098765432109\t00098765432109\t",
                    "WB-750\t\t\tWater Bottle\t\t25.00\t20.00\t2026-01-01\t\t\t\t0\t\t\t\t\t1\t1\t\t\t",
                };
                Assert.Equal(expected, File.ReadAllLines(InvTxt));
                // The zip in the FTP root proves the upload; it must hold exactly one inv.txt,
                // identical to the local file.
                using (var zip = ZipFile.OpenRead(Path.Combine(servers.FtpDir, "catsync.zip")))
                using (var reader = new StreamReader(Assert.Single(zip.Entries, e => e.FullName == "inv.txt").Open()))
                    Assert.Equal(File.ReadAllText(InvTxt), reader.ReadToEnd());
            }
        }

        [Fact]
        public void OrderTestConnectionSavesDownloadUrl()
        {
            using (var servers = new Servers())
            using (var form = Ui.Open())
            {
                Ui.ResetSettings();
                Ui.Get<TextBox>(form, "txtAPIURL").Text = servers.OrdersUrl;

                // button1_Click_1 is the order-service connection test, the same handler the
                // failure test uses.
                var messages = Ui.Run(form, "button1_Click_1", m => m.Count > 0);

                Assert.Equal(new[] { "Shopify Connected Successfully" }, messages);
                Settings1.Default.Reload();
                Assert.Equal(servers.OrdersUrl, Settings1.Default.APIURL);
            }
        }

        [Fact]
        public void ImportOrdersCreatesEachWebOrderOnceAndReportsIt()
        {
            using (var servers = new Servers())
            {
                servers.SaveSettings();
                using (var form = Ui.Open())
                {
                    // An import shows two message boxes, so the wait is for both.
                    var messages = Ui.Run(form, "btnImportSO_Click", m => m.Count == 2);

                    Assert.Equal(new[] { "Order Information Successfully Exported.", "Auto run feature has been activated. Click on OK button to continue." }, messages);
                    // The worker thread has finished, the progress form is disposed and the main
                    // form is enabled again.
                    Assert.False(Ui.Get<Thread>(form, "thr").IsAlive);
                    Assert.True(Constants.frmProgress.IsDisposed);
                    Assert.True(form.Enabled);

                    var orders = servers.Shop("orders");
                    Assert.Equal(3, orders.Count);
                    JToken ann = orders[0], cara1 = orders[1], cara2 = orders[2];
                    Assert.Equal(701, (long)ann["customer"]["id"]);
                    // The note holds the delivery note, email, payment method and shipping method
                    // in that order, separated by "\n\r".
                    Assert.Equal("Leave at the back door\n\rann.lee@example.com\n\rVisa\n\rUPS Ground", (string)ann["note"]);
                    Assert.Equal(new long[] { 101, 102 }, ann["line_items"].Select(i => (long)i["product_id"]));
                    Assert.Equal(new[] { 2, 3 }, ann["line_items"].Select(i => (int)i["quantity"]));
                    Assert.Equal(new[] { true, false }, ann["line_items"].Select(i => (bool)i["taxable"]));
                    Assert.Equal(9.95m, (decimal)ann["shipping_lines"][0]["price"]);
                    Assert.Equal("GND", (string)ann["shipping_lines"][0]["code"]);
                    Assert.Equal(15.00m, (decimal)ann["tax_lines"][0]["price_set"]["shop_money"]["amount"]);
                    Assert.Equal(187.48m, (decimal)ann["subtotal_price"]);
                    Assert.Equal("Cara Diaz", (string)cara1["billing_address"]["name"]);

                    // The second and third orders share a new customer, created once; the lantern is
                    // found by its Upc and the gift wrap, which matches nothing, is left out.
                    var created = servers.Shop("customers").Where(c => (string)c["email"] == "cara.diaz@example.com").ToList();
                    long caraId = (long)Assert.Single(created)["id"];
                    Assert.Equal(caraId, (long)cara1["customer"]["id"]);
                    Assert.Equal(caraId, (long)cara2["customer"]["id"]);
                    Assert.Equal(new long[] { 103 }, cara1["line_items"].Select(i => (long)i["product_id"]));
                    Assert.Equal(5.00m, (decimal)cara1["total_discounts"]);
                    Assert.Equal(1250.00m, (decimal)cara2["subtotal_price"]);

                    // A second import creates nothing and says so, and the shop still holds three
                    // orders, so each web order is created only once.
                    messages = Ui.Run(form, "btnImportSO_Click", m => m.Count == 2);
                    Assert.Equal("No Sales Orders Available to Import at this time.", messages[0]);
                    Assert.Equal(3, servers.Shop("orders").Count);
                }
            }
        }

        [Fact]
        public void ItemsMatchByUpcBeforeCodeAndNeverByAnEmptySkuOrBarcode()
        {
            // Starts from the sample orders and edits one item in place before the servers are
            // started.
            string order = File.ReadAllText(Path.Combine(Servers.Stubs, "weborders.xml"));
            // The sock's Code with the lantern's barcode as Upc: the Upc wins.
            order = order.Replace("<Code>WHS-1</Code><Mpn></Mpn>", "<Code>WHS-1</Code><Mpn></Mpn><Upc>098765432109</Upc>");
            // A variant with no SKU comes before the other products, and the sock's barcode is
            // empty: the water bottle, ordered without a Upc, is still found by its Code.
            var shop = JObject.Parse(File.ReadAllText(Path.Combine(Servers.Stubs, "shop.json")));
            // Clears the SKU of the second variant of the first product.
            shop["products"][0]["variants"][1]["sku"] = null;
            shop["products"][1]["variants"][0]["barcode"] = "";
            using (var servers = new Servers(shop.ToString(), order))
            {
                servers.SaveSettings();
                using (var form = Ui.Open())
                {
                    Ui.Run(form, "btnImportSO_Click", m => m.Count == 2);
                    var orders = servers.Shop("orders");
                    // The sock line resolves to the lantern, 103, instead of the sock, 102.
                    Assert.Equal(new long[] { 101, 103 }, orders[0]["line_items"].Select(i => (long)i["product_id"]));
                    Assert.Equal(new long[] { 104 }, orders[2]["line_items"].Select(i => (long)i["product_id"]));
                }
            }
        }

        [Fact]
        public void DiscountAppliesInsideItsDateWindowAndFixedBeforePercentage()
        {
            // Builds a JSON date string for today plus offset days, at noon UTC.
            string Day(int offset) => $"\"{DateTime.Today.AddDays(offset):yyyy-MM-dd}T12:00:00+00:00\"";
            // Each entry is a "start, end" pair for one percentage rule; entry i belongs to
            // product i + 1, and "null" leaves that end open.
            string[] windows = { Day(-1) + ", null", "null, " + Day(0), Day(-1) + ", " + Day(0), Day(-3) + ", " + Day(-1), Day(1) + ", null", "null, null" };
            // Six one-variant products, all priced 50.00, with ids i + 1, variant ids i + 11 and
            // SKUs S1 to S6.
            var products = string.Join(",", windows.Select((w, i) => $"{{\"id\": {i + 1}, \"title\": \"P{i + 1}\", \"status\": \"active\", \"variants\": [{{\"id\": {i + 11}, \"sku\": \"S{i + 1}\", \"price\": \"50.00\", \"inventory_item_id\": {i + 21}}}]}}"));
            // Each product gets a 20 percent rule whose starts_at and ends_at are the two halves
            // of its window.
            var rules = string.Join(",", windows.Select((w, i) => $"{{\"value_type\": \"percentage\", \"value\": \"-20.0\", \"entitled_product_ids\": [{i + 1}], \"starts_at\": {w.Split(',')[0]}, \"ends_at\": {w.Split(',')[1]}}}"));
            // Product 1 also has a fixed-amount rule, which comes before its percentage.
            rules += $", {{\"value_type\": \"fixed_amount\", \"value\": \"-5.0\", \"entitled_product_ids\": [1], \"starts_at\": {Day(-1)}}}";
            // The shop holds only products and price rules, which is all the item export reads
            // here.
            using (var servers = new Servers(shopJson: $"{{\"products\": [{products}], \"price_rules\": [{rules}]}}"))
            {
                servers.SaveSettings();
                using (var form = Ui.Open())
                {
                    // Runs the export task directly and waits until it completes. The expected
                    // prices are 50 − 5 = 45.00 for product 1, where only the fixed rule counts,
                    // and 50 × 0.8 = 40.000 for windows that include today. Windows that ended
                    // yesterday or start tomorrow leave 50.00, as does a rule with both dates
                    // open.
                    Ui.RunTask(form, "ExportItem");
                }
            }
            // start only, end only (last day), both (last day), ended, not started, both dates open
            Assert.Equal(new[] { "45.00", "40.000", "40.000", "50.00", "50.00", "50.00" }, File.ReadAllLines(InvTxt).Select(l => l.Split('\t')[6]));
        }
    }
}
