/*
 * A Windows Forms window that moves data between a Shopify store and other systems in both
 * directions. The export path reads locations, inventory levels, price rules and products through
 * ShopifySharp. It writes one tab-separated line per variant to inv.txt beside the executable,
 * zips that file and loc.txt into catsync.zip, and uploads the archive by FTP. The import path
 * downloads an XML order feed, matches its items and customers against tables built from Shopify
 * listings, and creates customers and orders. Settings1.Default holds the connection and schedule
 * values: Load copies them in, the test and Save buttons write them back, and the one-minute timer
 * rereads them on each tick to decide when to run ExportData followed by ImportSO.
 */
using RalriLio.Logs;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


namespace QuanoDex
{
    public class frmMain : Form
    {
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Button btnClose;
        private Button btnManual;
        private Button btnAutoRun;
        private TabPage tabPage3;
        private TextBox txtToken;
        private Label label1;
        private Button btnPOSTest;
        private RadioButton rdsFtp;
        private RadioButton rdFTP;
        private Button btnConnectFTP;
        private Label label10;
        private Label label8;
        private TextBox txtUserFTP;
        private TextBox txtPassFTP;
        private TextBox txtPortFTp;
        private Label label11;
        private TextBox txtFTPServer;
        private Label label9;
        private GroupBox groupBox3;
        private GroupBox groupBox1;
        /// <summary>
        /// Both time boxes use the mask 90:00, so Text includes the colon. The timer compares the
        /// saved text with the clock formatted HH:mm. The default 1000 reads as 10:00, which
        /// matches every tick between 10:00:00 and 10:00:59.
        /// </summary>
        private MaskedTextBox masTime2;
        private MaskedTextBox masTime1;
        private RadioButton rdSpecific;
        private ComboBox txtUnit;
        private NumericUpDown nmrNumber;
        private RadioButton rdEvery;
        private CheckBox chkStart;
        private System.Windows.Forms.Timer timer1;
        private Button btnImportSO;
        private Label lblStatus;
        private TextBox txtURL;
        private Label label2;
        private TabPage tabPage4;
        private ComboBox cboMiscItem;
        private Label label5;
        private Label label4;
        private TextBox txtStatusURL;
        private Button button1;
        private Label label3;
        private TextBox txtAPIURL;
        private System.ComponentModel.IContainer components = null;

        private Hashtable hashItem = new Hashtable();        
        /// <summary>
        /// Reference point for interval scheduling. A tick runs a sync once Now reaches StartedTime
        /// plus the saved duration. Save &amp;&amp; Auto Run and each finished scheduled run reset
        /// it to Now. It is static, so its first value is taken when the form class is first used.
        /// </summary>
        static DateTime StartedTime = DateTime.Now;
        static bool isSynced = false;
        private bool isFormLoad = true;
        static bool isAutoSynced = true;
        /// <summary>
        /// False for a manual export, so ExportData ends with a confirmation box. The timer and
        /// Save &amp;&amp; Auto Run set it to true, which leaves that box out.
        /// </summary>
        private bool isAuto = false;
        /// <summary>
        /// Rebuilt by WalkCompanyRet for each company. Key 0 gets the company name, then each Store
        /// child's name goes in at its position, so the first store's name replaces the company
        /// name at key 0.
        /// </summary>
        private Hashtable hashStoreInfo = new Hashtable();
        /// <summary>
        /// Thread that shows the progress dialog while ImportSO runs. It is started at the top of
        /// ImportSO, aborted when the import ends, and aborted again on form closing.
        /// </summary>
        Thread thr = null;

        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies saved settings into the controls. Schedule values are stored as strings and
        /// parsed only when non-empty. Text that bool.Parse or decimal.Parse cannot read throws,
        /// and the rest of Load does not run.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            this.Text = Constants.cAppName + " - Version v1.2.8";
            Settings1.Default.Reload();                        

            txtToken.Text = Settings1.Default.QBPOSServer;
            txtFTPServer.Text = Settings1.Default.FTPServer;
            txtUserFTP.Text = Settings1.Default.Username;
            txtPassFTP.Text = Settings1.Default.Password;
            txtPortFTp.Text = Settings1.Default.Port;
            rdFTP.Checked = Settings1.Default.isFTP;

            txtToken.Text = Settings1.Default.Token;
            txtURL.Text = Settings1.Default.URL;
            txtAPIURL.Text = Settings1.Default.APIURL;
            txtStatusURL.Text = Settings1.Default.OrderStatusURL;
            
            if (!string.IsNullOrEmpty(Settings1.Default.StartupSync)) chkStart.Checked = bool.Parse(Settings1.Default.StartupSync);
            // Setting Checked raises CheckedChanged only when the value actually changes. That
            // handler is what enables or disables the interval and specific-time controls.
            if (!string.IsNullOrEmpty(Settings1.Default.SyncEvery)) rdEvery.Checked = bool.Parse(Settings1.Default.SyncEvery);
            // An empty saved unit selects index 0, which is Hours in the designer's item list.
            if (!string.IsNullOrEmpty(Settings1.Default.EveryUnit)) txtUnit.Text = Settings1.Default.EveryUnit;
            else txtUnit.SelectedIndex = 0;
            // The parsed value must lie in the control's range of 1 to 1000, or setting Value
            // throws.
            if (!string.IsNullOrEmpty(Settings1.Default.EveryDuration)) nmrNumber.Value = decimal.Parse(Settings1.Default.EveryDuration);
            if (!string.IsNullOrEmpty(Settings1.Default.SyncSpecific)) rdSpecific.Checked = bool.Parse(Settings1.Default.SyncSpecific);
            if (!string.IsNullOrEmpty(Settings1.Default.SpecificTime1)) masTime1.Text = Settings1.Default.SpecificTime1;
            if (!string.IsNullOrEmpty(Settings1.Default.SpecificTime2)) masTime2.Text = Settings1.Default.SpecificTime2;
            
            isFormLoad = false;

            // Startup sync only starts the timer. The first check comes one 60-second tick later
            // and is measured against StartedTime.
            if (chkStart.Checked) timer1.Enabled = true;

            if (hashItem[Settings1.Default.MiscItem] != null) cboMiscItem.Text = Settings1.Default.MiscItem;            
        }

        /// <summary>
        /// Tests the Shopify credentials by listing one page of up to 100 products. A first product
        /// with a non-empty title counts as success. Only then are URL and Token saved; the other
        /// fields are not saved here.
        /// </summary>
        private async void btnPOSTest_Click(object sender, EventArgs e)
        {
            try
            {
                string tURL = txtURL.Text.Trim();
                // A base URL without a trailing slash gets "/api", and one with a slash gets
                // "api", so both forms end on the same path. ExportItem builds its URL the same
                // way, but ImportSO uses the URL as typed.
                if (!tURL.EndsWith("/")) tURL += "/";
                tURL += "api";

                var productService = new ShopifySharp.ProductService(tURL, txtToken.Text);
                var productListFilter = new ShopifySharp.Filters.ProductListFilter() { Limit = 100 };

                var listResult = await productService.ListAsync(productListFilter,false);
                var listProduct = listResult.Items.ToList();                
                // A store with no products throws here, because index 0 of an empty list does not
                // exist. The catch then reports a failed connection.
                var FirstItemName = listProduct[0].Title;

                if (!string.IsNullOrEmpty(FirstItemName))
                {
                    MessageBox.Show(this, "Connection Success!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Settings1.Default.URL = txtURL.Text;
                    Settings1.Default.Token = txtToken.Text;
                    Settings1.Default.Save();                  

                }
                else
                {
                    MessageBox.Show("Connection Failed", "Falied", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                MessageBox.Show("Connection Failed: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Tests the FTP fields by listing the server root. Success saves the server, user name,
        /// password, port text and the FTP radio state.
        /// </summary>
        private void btnConnectFTP_Click(object sender, EventArgs e)
        {            
            try
            {
                string[] files = this.GetFileList(txtFTPServer.Text, txtUserFTP.Text, txtPassFTP.Text, "");
                // Any listing that returns without an exception passes this check. Even an empty
                // directory gives one empty string from Split, so only a null from GetFileList,
                // which means an error, shows the failure message.
                if (files != null && files.Length > 0)
                {
                    MessageBox.Show(this, "FTP Site Connected Successfully", Constants.cAppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Settings1.Default.FTPServer = txtFTPServer.Text;
                    Settings1.Default.Username = txtUserFTP.Text;
                    Settings1.Default.Password = txtPassFTP.Text;
                    Settings1.Default.Port = txtPortFTp.Text;
                    Settings1.Default.isFTP = rdFTP.Checked;
                    Settings1.Default.Save();
                }
                else
                {
                    MessageBox.Show(this, "Cannot connect to Ftp site. Please check the info and try again.", Constants.cAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                MessageBox.Show(this, "Cannot connect to Ftp site. Please check the info and try again.", Constants.cAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Returns the names in a server directory using FTP ListDirectory, or null on any error,
        /// which is logged. Lines are joined with \n, the last \n is removed and the text is split
        /// again. A reply of a then b gives ["a","b"], and an empty reply gives [""].
        /// </summary>
        public string[] GetFileList(string ftpServerIP, string ftpUserID, string ftpPassword, string folderFile)
        {
            string[] downloadFiles;
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            try
            {
                FtpWebRequest ftp;
                if (!string.IsNullOrEmpty(folderFile)) { ftp = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + folderFile + "/")); }
                else { ftp = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/")); }
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                // GetResponse is synchronous. Called from a click handler, it holds the UI thread
                // until the server answers or the request times out.
                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                if (result.ToString().Length > 0)
                {
                    // Removes only the final separator, so Split does not add an empty last entry
                    // for a non-empty listing.
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                }
                reader.Close();
                response.Close();
                downloadFiles = result.ToString().Split('\n');
            }
            catch (WebException ex)
            {
                Log.Add(ex);
                downloadFiles = null;
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                downloadFiles = null;
            }
            return downloadFiles;
        }

        /// <summary>
        /// Runs one export in order: a store-information step, inventory into inv.txt, the zip,
        /// then the FTP upload. The status label is updated between steps. A failure in any step is
        /// logged and skips the remaining steps. The block after the catch always runs, so Manual
        /// Export is re-enabled and the status label reset even after an error.
        /// </summary>
        private async System.Threading.Tasks.Task ExportData()
        {
            isSynced = true;

            try
            {
                // Invoke runs the update on the form's thread. When ExportData is started from a
                // click or the timer it is already on that thread, so each Invoke finishes before
                // the next line.
                this.Invoke((MethodInvoker)(() =>
                {
                    btnManual.Enabled = false;
                }));

                this.Invoke((MethodInvoker)(() =>
                {
                    lblStatus.Text = $"Loading data from Shopify:";
                }));

                this.Invoke((MethodInvoker)(() =>
                {
                    lblStatus.Text = $"Loading data from Shopify: Load Store information ... ";
                }));
                ExportCompanyData();
                this.Invoke((MethodInvoker)(() =>
                {
                    lblStatus.Text = $"Loading data from Shopify: Load Store information ... Done.";
                }));

                // Blocks the calling thread for two seconds. On the UI thread the window does not
                // respond for that time.
                Thread.Sleep(2000);
                this.Invoke((MethodInvoker)(() =>
                {
                    lblStatus.Text = $"Loading data from Shopify: Load Inventory information ... ";
                }));
                // ExportItem catches and logs its own errors and still closes inv.txt where it
                // can, so the zip step below runs with whatever lines were written.
                await ExportItem();
                try
                {
                    // The old archive must go first, because ZipArchiveMode.Create fails when the
                    // file already exists. File.Delete does not throw for a missing file, and
                    // other delete errors are ignored here.
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "catsync.zip");
                }
                catch(Exception ex)
                {

                }
                // Each text file is added only if it exists. Without loc.txt the archive holds
                // inv.txt alone, and with neither file it is an empty archive.
                using (var zip = ZipFile.Open(AppDomain.CurrentDomain.BaseDirectory + "catsync.zip", ZipArchiveMode.Create))
                {
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "inv.txt"))
                        zip.CreateEntryFromFile(AppDomain.CurrentDomain.BaseDirectory + "inv.txt", "inv.txt");

                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "loc.txt"))
                        zip.CreateEntryFromFile(AppDomain.CurrentDomain.BaseDirectory + "loc.txt", "loc.txt");
                }

                // Reads the FTP server and credentials from the text boxes at the moment of the
                // call, not from saved settings.
                new Methods().UploadFileToFtpSite(txtFTPServer.Text, txtUserFTP.Text, txtPassFTP.Text, AppDomain.CurrentDomain.BaseDirectory + "catsync.zip", "");
                this.Invoke((MethodInvoker)(() =>
                {
                    lblStatus.Text = $"Loading data from Shopify: Load Inventory information ... Done";
                    // The box is modal. On a manual run the method does not finish, and the button
                    // stays disabled, until the user clicks OK.
                    if (!isAuto) MessageBox.Show(this, "Data has been manually-exported.");
                }));
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }

            // Runs after success or after a logged failure, so the button is re-enabled in both
            // cases.
            this.Invoke((MethodInvoker)(() =>
            {
                lblStatus.Text = $"Synchronize data done.";
                btnManual.Enabled = true;
            }));
            isSynced = false;
        }        

        /// <summary>
        /// Sets isAuto to false before awaiting, so the export ends with its confirmation box.
        /// ExportData catches errors from its steps, so this catch sees only failures from its
        /// final Invoke.
        /// </summary>
        private async void btnManual_Click(object sender, EventArgs e)
        {            
            try
            {
                isAuto = false;
                await ExportData();
                              
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                MessageBox.Show(this, "Error: " + ex.Message);
            }
        }       

        private void ExportCompanyData()
        {           
            try
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Log.Add(e);
            }
        }

        /// <summary>
        /// Parses a CompanyQueryRs XML reply and rewrites loc.txt with one block per CompanyRet
        /// node. Exactly one CompanyQueryRs element is expected; with zero or several, the file is
        /// left untouched.
        /// </summary>
        private void WalkCompanyQueryRs(string response)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);

            XmlNodeList CompanyQueryRs = doc.GetElementsByTagName("CompanyQueryRs");
            if (CompanyQueryRs.Count == 1)
            {
                XmlNode oCompanyQueryRs = CompanyQueryRs.Item(0);

                XmlAttributeCollection statusAttr = oCompanyQueryRs.Attributes;
                //gets the status statusCode
                String statusCode = statusAttr.GetNamedItem("statusCode").Value;
                //gets the status Sevirity
                String statusSeverity = statusAttr.GetNamedItem("statusSeverity").Value;
                //gets the status Message 
                String statusMessage = statusAttr.GetNamedItem("statusMessage").Value;
                // All three status attributes must exist, or reading Value throws. Only statusCode
                // is used, and a negative code returns with loc.txt unchanged.
                if (Convert.ToInt32(statusCode) < 0)
                {
                    return;
                }
                try
                {
                   System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "loc.txt");
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }
                System.IO.StreamWriter sw = new System.IO.StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "loc.txt");


                // "//CompanyRet" is an absolute XPath. It selects CompanyRet nodes anywhere in the
                // document, not just those below oCompanyQueryRs.
                System.Xml.XmlNodeList lst1 = oCompanyQueryRs.SelectNodes("//CompanyRet");
                for (int i = 0; i < lst1.Count; i++)
                {
                    XmlNode CompanyRet = lst1.Item(i);
                    sw.WriteLine(WalkCompanyRet(CompanyRet));
                }

                // The writer buffers its output; Close flushes the text into loc.txt.
                sw.Close();
            }
        }

        /// <summary>
        /// Runs on the thread that ImportSO starts. ShowDialog blocks that thread until the dialog
        /// closes or the thread is aborted. The instance is kept in Constants.frmProgress.
        /// </summary>
        private void ShowProgress()
        {
            Constants.frmProgress = new frmProgress();
            Constants.frmProgress.ShowDialog();
        }
        
        /// <summary>
        /// Builds the loc.txt text for one company. It writes a line with name, street and
        /// city/state/ZIP separated by tabs, then one such line per Store child after the first.
        /// With stores A, B and C, the text is the company line plus lines for B and C, and
        /// hashStoreInfo ends as {0:A, 1:B, 2:C}. A null node returns "".
        /// </summary>
        private string WalkCompanyRet(XmlNode CompanyRet)
        {
            string Items = "";
            // Replaced on each call, so after a walk over several companies the field holds only
            // the last company's stores.
            hashStoreInfo = new Hashtable();
            if (CompanyRet == null) return Items;
            // Each node marked required must exist, or InnerText on the null result throws.
            // QuickBooksCompanyFile is the only one checked first.
            string IsSampleCompany = CompanyRet.SelectSingleNode("./IsSampleCompany").InnerText;//required
            string CompanyName = CompanyRet.SelectSingleNode("./CompanyName").InnerText;//required
            Items = CompanyName;
            Items += "\t";
            string Street = CompanyRet.SelectSingleNode("./Address/Street").InnerText;//required
            Items += Street;
            Items += "\t";            
            string CityStateZIP = CompanyRet.SelectSingleNode("./Address/CityStateZIP").InnerText;//required
            Items += CityStateZIP;
            Items += "\r\n";
            string Store = CompanyRet.SelectSingleNode("./Address/Misc2").InnerText;//required
            string Location = CompanyRet.SelectSingleNode("./Address/Misc3").InnerText;//required
            hashStoreInfo[0] = CompanyName;
            if (CompanyRet.SelectSingleNode("./QuickBooksCompanyFile") != null)
            {
                string QuickBooksCompanyFile = CompanyRet.SelectSingleNode("./QuickBooksCompanyFile").InnerText;//required                
            }

            string StoreNumber = CompanyRet.SelectSingleNode("./StoreNumber").InnerText;//required
            string StoreCode = CompanyRet.SelectSingleNode("./StoreCode").InnerText;//required
            int nIndex = 0;
            foreach (XmlNode storeNode in CompanyRet.ChildNodes)
            {
                if (storeNode.Name == "Store")
                {
                    // Only stores at index 1 and above add a text line. Store names go into
                    // hashStoreInfo for every index, with "" where StoreName is missing.
                    if (nIndex > 0)
                    {
                        string StoreName = storeNode.SelectSingleNode("StoreName").InnerText;//required
                        Items += StoreName;
                        Items += "\t";
                        Street = storeNode.SelectSingleNode("Address/Street").InnerText;//required
                        Items += Street;
                        Items += "\t";                        
                        CityStateZIP = storeNode.SelectSingleNode("Address/CityStateZIP").InnerText;//required
                        Items += CityStateZIP;
                        Items += "\r\n";
                    }

                    string StoreName1 = storeNode != null && storeNode.SelectSingleNode("StoreName") != null ? storeNode.SelectSingleNode("StoreName").InnerText : "";//required
                    hashStoreInfo[nIndex] = StoreName1;
                    nIndex++;
                }
            }

            return Items;
        }

        /// <summary>
        /// Writes inv.txt with one line per product variant, in three passes over the Shopify API.
        /// The first pass collects quantities per location, keyed by inventory item id. The second
        /// collects price rules into per-product start, end, fixed and percentage tables. The third
        /// pages through products and, for each variant, applies any current discount, reads
        /// metafields and writes the line. One-second sleeps space out the requests, and they block
        /// the thread the method runs on.
        /// </summary>
        private async System.Threading.Tasks.Task ExportItem()
        {
            // Counts products, not variants, and feeds only the status label.
            int count = 0;
            


            try
            {
                try { System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "inv.txt"); }
                catch (Exception ex) { Log.Add(ex); }

                var sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "inv.txt");
               
                // Keyed by product id. A later price rule that touches the same product overwrites
                // earlier values. A product hit by rules of both value types ends up in both the
                // fixed and percentage tables.
                Hashtable hashFixedPrice = new Hashtable();
                Hashtable hashPercentage = new Hashtable();
                Hashtable hashStartDate = new Hashtable();
                Hashtable hashEndDate = new Hashtable();

                try
                {
                    // Maps inventory item id to a string of per-location quantities, shared by all
                    // variants with that inventory item.
                    Hashtable hashQuantityPerLocation = new Hashtable();
                    bool bfirstBatch = true;
                    bool b_continue = true;

                    string tURL = txtURL.Text.Trim();                    
                    if (!tURL.EndsWith("/")) tURL += "/";
                    tURL += "api";
                    var locationService = new ShopifySharp.LocationService(tURL, txtToken.Text);
                    var listLocation = await locationService.ListAsync();
                    var totalLocation = listLocation.Items.ToList();
                    // One paging loop per location. The location's name goes into each quantity
                    // entry it produces.
                    for(int j = 0; j < totalLocation.Count; j++)
                    {

                        var locationID = totalLocation[j].Id.Value;
                        string LocationName = totalLocation[j].Name;
                        var inventoryLevelListFilter = new ShopifySharp.Filters.InventoryLevelListFilter() { LocationIds = new System.Collections.Generic.List<long>() { locationID }, Limit = 50 };
                        var inventoryLevelService = new ShopifySharp.InventoryLevelService(tURL, txtToken.Text);

                        ShopifySharp.Lists.ListResult<ShopifySharp.InventoryLevel> listLevel = null;
                        // The paging flags are reset so each location starts from its own first
                        // page.
                        bfirstBatch = true;
                        b_continue = true;
                        while (b_continue)
                        {
                            if (bfirstBatch)
                            {                                
                                listLevel = await inventoryLevelService.ListAsync(inventoryLevelListFilter);
                                bfirstBatch = false;
                            }
                            else
                            {
                                // The next-page filter carries the cursor from the previous
                                // result, with 50 levels per page.
                                var nextPage = listLevel.GetNextPageFilter(50);
                                try
                                {
                                    listLevel = await inventoryLevelService.ListAsync(nextPage);
                                }
                                catch (Exception exp)
                                {
                                    // One retry after a one-second pause. A second failure is
                                    // rethrown, and the middle catch logs it and ends the whole
                                    // export pass.
                                    try
                                    {
                                        Thread.Sleep(1000);
                                        listLevel = await inventoryLevelService.ListAsync(nextPage);
                                    }
                                    catch(Exception eex)
                                    {
                                        Log.Add(eex);
                                        // A page that fails twice ends the export as a failed
                                        // first page does, rather than reading the last page again.
                                        throw;
                                    }
                                    // Reached only when the retry succeeded. The first error is
                                    // logged at this point.
                                    Log.Add(exp);
                                }
                                
                            }
                            try
                            {
                                var inventoryLevels = listLevel.Items.ToList();
                                for (int k = 0; k < inventoryLevels.Count; k++)
                                {
                                    var InventoryID = inventoryLevels[k].InventoryItemId.Value;
                                    // An untracked item has no available quantity and adds
                                    // nothing, like a location with no level.
                                    if (inventoryLevels[k].Available == null) continue;
                                    var quantity = inventoryLevels[k].Available.Value;
                                    string qtyString = "";
                                    if (hashQuantityPerLocation[InventoryID] != null)
                                    {
                                        qtyString = hashQuantityPerLocation[InventoryID].ToString();
                                    }

                                    // Appends "Name||qty|||" for each location, in the order the
                                    // locations were listed. An item with 5 at Main and 2 at Back
                                    // ends as "Main||5|||Back||2|||".
                                    qtyString = qtyString + LocationName + "||" + quantity.ToString() + "|||";
                                    hashQuantityPerLocation[InventoryID] = qtyString;
                                }

                                // The loop continues while the page reports a following page. The
                                // pause after each page spaces out the level requests.
                                b_continue = listLevel.HasNextPage;
                                Thread.Sleep(1000);
                            }
                            catch (Exception ex)
                            {
                                Log.Add(ex);
                            }
                        }

                        listLevel = null;
                    }

                    // b_continue is reused here as the product loop's flag. Price rules are read
                    // in a single call, without paging.
                    b_continue = true;
                    bfirstBatch = true;
                    var priceRuleService = new ShopifySharp.PriceRuleService(tURL, txtToken.Text);
                    var listPriceRules = await priceRuleService.ListAsync();
                    if (listPriceRules.Items != null && listPriceRules.Items.Count() > 0)
                    {
                        for (int i = 0; i < listPriceRules.Items.Count(); i++)
                        {
                            var PriceRule = listPriceRules.Items.ElementAt(i);
                            string prType = PriceRule.ValueType;
                            decimal prValue = PriceRule.Value;
                            // Only the date part is kept, in yyyy-MM-dd form. A rule with no start
                            // or end stores an empty string, and the date checks further down
                            // treat that bound as open.
                            string sStartDate = PriceRule.StartsAt.HasValue ? PriceRule.StartsAt.Value.ToString("yyyy-MM-dd") : "";
                            string sEndDate = PriceRule.EndsAt.HasValue ? PriceRule.EndsAt.Value.ToString("yyyy-MM-dd") : "";

                            // A collection rule applies to every product returned for each
                            // entitled collection. Each collection makes one product-list call.
                            if (PriceRule.EntitledCollectionIds != null && PriceRule.EntitledCollectionIds.Count() > 0)
                            {
                                for (int j = 0; j < PriceRule.EntitledCollectionIds.Count(); j++)
                                {
                                    var CollectionID = PriceRule.EntitledCollectionIds.ElementAt(j);
                                    var collectionService = new ShopifySharp.CollectionService(tURL, txtToken.Text);
                                    var listCollectionProducts = await collectionService.ListProductsAsync(CollectionID);
                                    if (listCollectionProducts.Items.Count() > 0)
                                    {
                                        var tlistProduct = listCollectionProducts.Items.ToList();
                                        for (int zz = 0; zz < tlistProduct.Count; zz++)
                                        {
                                            var ProductID = tlistProduct[zz].Id.Value;
                                            hashStartDate[ProductID] = sStartDate;
                                            hashEndDate[ProductID] = sEndDate;
                                            // Any value type other than "percentage" is treated as
                                            // a fixed amount.
                                            if (prType == "percentage")
                                            {
                                                hashPercentage[ProductID] = prValue;
                                            }
                                            else
                                            {
                                                hashFixedPrice[ProductID] = prValue;
                                            }
                                        }
                                    }
                                }
                            }

                            if (PriceRule.EntitledProductIds != null && PriceRule.EntitledProductIds.Count() > 0)
                            {
                                for (int j = 0; j < PriceRule.EntitledProductIds.Count(); j++)
                                {
                                    var ProductID = PriceRule.EntitledProductIds.ElementAt(j);
                                    hashStartDate[ProductID] = sStartDate;
                                    hashEndDate[ProductID] = sEndDate;
                                    if (prType == "percentage")
                                    {
                                        hashPercentage[ProductID] = prValue;
                                    }
                                    else
                                    {
                                        hashFixedPrice[ProductID] = prValue;
                                    }
                                }
                            }
                        }                        
                    }

                    var productService = new ShopifySharp.ProductService(tURL, txtToken.Text);
                    bfirstBatch = true;
                    count = 0;
                    ShopifySharp.Lists.ListResult<ShopifySharp.Product> listResult = null;
                    var listProduct = new System.Collections.Generic.List<ShopifySharp.Product> { };
                    // Pages through products 50 at a time until a page reports no next page. An
                    // exception is caught by the middle catch, which logs it and then lets
                    // sw.Close run.
                    while (b_continue)
                    {
                        var productListFilter = new ShopifySharp.Filters.ProductListFilter() { Limit = 50 };
                        if (bfirstBatch)
                        {
                            listResult = await productService.ListAsync(productListFilter, false);
                            listProduct = listResult.Items.ToList();
                            bfirstBatch = false;
                        }
                        else
                        {
                            var nextPage = listResult.GetNextPageFilter(50);
                            listResult = await productService.ListAsync(nextPage, false);
                            listProduct = listResult.Items.ToList();
                        }

                        // StartDate and EndDate are reset for each product, so dates from one
                        // product never carry into another.
                        for (int i = 0; i < listProduct.Count; i++)
                        {
                            string SKU = "";
                            long totalQuantity = 0;
                            string MPN = "";
                            string Brand = "";
                            string GTIN = "";
                            string GTIN1 = "";
                            string LastModified = "";
                            string LocationQuantity = "";
                            string ItemName = "";
                            string isActive = "0";
                            string StartDate = "";
                            string EndDate = "";
                            string Location = "";

                            // A product with no variants writes no line but is still counted.
                            if (listProduct[i].Variants.Count() > 0)
                            {
                                // Each variant writes its own line. Title, status and price-rule
                                // dates come from the product, so they repeat on each of its
                                // lines.
                                for (int ii = 0; ii < listProduct[i].Variants.Count(); ii++)
                                {
                                    SKU = listProduct[i].Variants.Count() > 0 ? listProduct[i].Variants.ElementAt(ii).SKU : "";

                                    // Regular and selling price both start from the variant's
                                    // price, or 0 when it has none. Only dPrice is discounted
                                    // below.
                                    decimal dRegularPrice = listProduct[i].Variants.Count() > 0 && listProduct[i].Variants.ElementAt(ii).Price.HasValue ? listProduct[i].Variants.ElementAt(ii).Price.Value : 0;
                                    decimal dPrice = listProduct[i].Variants.Count() > 0 && listProduct[i].Variants.ElementAt(ii).Price.HasValue ? listProduct[i].Variants.ElementAt(ii).Price.Value : 0;
                                    // A missing inventory quantity is written as 0.
                                    totalQuantity = listProduct[i].Variants.Count() > 0 ? listProduct[i].Variants.ElementAt(ii).InventoryQuantity ?? 0 : 0;

                                    ItemName = listProduct[i].Title;                                    
                                    GTIN = listProduct[i].Variants.Count() > 0 && listProduct[i].Variants.ElementAt(ii).Barcode != null ? listProduct[i].Variants.ElementAt(ii).Barcode : "";
                                    // "1" only when the status, lower-cased and trimmed, is
                                    // "active"; any other status gives "0".
                                    isActive = listProduct[i].Status.ToLower().Trim() == "active" ? "1" : "0";
                                    Location = listProduct[i].Vendor;
                                    var ProductID = listProduct[i].Id.Value;
                                    var inventoryID = listProduct[i].Variants.ElementAt(ii).InventoryItemId.Value;
                                    var variantsID = listProduct[i].Variants.ElementAt(ii).Id.Value;
                                    
                                    // Empty when no location reported a quantity for this
                                    // variant's inventory item.
                                    string QuantityPerLocation = hashQuantityPerLocation[inventoryID] != null ? hashQuantityPerLocation[inventoryID].ToString() : "";
                                    bool needAppliedDiscount = false;

                                    if (hashStartDate[ProductID] != null)
                                        StartDate = hashStartDate[ProductID].ToString();

                                    if (hashEndDate[ProductID] != null)
                                        EndDate = hashEndDate[ProductID].ToString();

                                    // Both bounds are inclusive. The dates were cut to yyyy-MM-dd,
                                    // so they parse as local midnight, and the end is compared
                                    // with today's date: a discount runs from the start of its
                                    // start day to the end of its end day. With neither date set,
                                    // no discount is applied.
                                    if (!string.IsNullOrEmpty(EndDate) && !string.IsNullOrEmpty(StartDate))
                                    {
                                        if (DateTime.Parse(StartDate) <= DateTime.Now && DateTime.Now.Date <= DateTime.Parse(EndDate))
                                        {
                                            needAppliedDiscount = true;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(StartDate))
                                    {
                                        if (DateTime.Parse(StartDate) <= DateTime.Now)
                                        {
                                            needAppliedDiscount = true;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(EndDate))
                                    {
                                        if (DateTime.Now.Date <= DateTime.Parse(EndDate))
                                        {
                                            needAppliedDiscount = true;
                                        }
                                    }

                                    // With a fixed rule value of -10 on a price of 50, dDiscount
                                    // becomes 10 and dPrice becomes 40. A percentage value of -20
                                    // gives 20 × 50 / 100 = 10, so dPrice is also 40. When both
                                    // tables hold the product, the fixed amount is used.
                                    if (needAppliedDiscount)
                                    {
                                        decimal dDiscount = 0;
                                        if (hashFixedPrice[ProductID] != null)
                                        {
                                            dDiscount = decimal.Parse(hashFixedPrice[ProductID].ToString());
                                            dDiscount *= decimal.MinusOne;
                                        }
                                        else if (hashPercentage[ProductID] != null)
                                        {
                                            dDiscount = decimal.Parse(hashPercentage[ProductID].ToString());
                                            dDiscount *= decimal.MinusOne;
                                            dDiscount = dPrice * dDiscount;
                                            dDiscount /= 100;
                                        }
                                        dPrice -= dDiscount;
                                    }


                                    // The pause comes before each variant's metafield calls. A
                                    // second pause follows only when the variant call returned
                                    // metafields.
                                    Thread.Sleep(1000);
                                    var metaFieldService = new ShopifySharp.MetaFieldService(tURL, txtToken.Text);
                                    // Variant metafields are read first. A product metafield fills
                                    // only a field that the variant left unset. Keys upc and gtin2
                                    // both fill GTIN1, so the one later in the list wins.
                                    bool hasMPN = false, hasBrand = false, hasGTIN1 = false;
                                    bool needSleep = false;

                                    try
                                    {
                                        // Errors on the variant call are dropped without logging,
                                        // and the product call is still made.
                                        var listMeta = await metaFieldService.ListAsync(variantsID, "variants");
                                        if (listMeta.Items.Count() > 0)
                                        {
                                            needSleep = true;
                                            for (int j = 0; j < listMeta.Items.Count(); j++)
                                            {
                                                if (listMeta.Items.ElementAt(j).Key.ToLower() == "mpn")
                                                {
                                                    MPN = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasMPN = true;
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "brand")
                                                {
                                                    Brand = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasBrand = true;
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "upc")
                                                {
                                                    GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasGTIN1 = true;
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "gtin2")
                                                {
                                                    GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasGTIN1 = true;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    try
                                    {
                                        if (needSleep)
                                            Thread.Sleep(1000);
                                        var listMeta = await metaFieldService.ListAsync(listProduct[i].Id.Value, "products");
                                        if (listMeta.Items.Count() > 0)
                                        {
                                            for (int j = 0; j < listMeta.Items.Count(); j++)
                                            {
                                                if (listMeta.Items.ElementAt(j).Key.ToLower() == "mpn")
                                                {
                                                    if (!hasMPN)
                                                        MPN = listMeta.Items.ElementAt(j).Value.ToString();
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "brand")
                                                {
                                                    if (!hasBrand)
                                                        Brand = listMeta.Items.ElementAt(j).Value.ToString();
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "upc")
                                                {
                                                    if (!hasGTIN1)
                                                        GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "gtin2")
                                                {
                                                    if (!hasGTIN1)
                                                        GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Add(ex);
                                    }

                                    // Columns in order: SKU, MPN, brand, title, empty, regular
                                    // price, selling price, start date, end date, two empties,
                                    // total quantity, per-location quantities, three empties, the
                                    // active flag twice, barcode and metafield GTIN. Each column
                                    // is followed by a tab, 20 in all.
                                    string retLine = "";
                                    retLine = SKU;
                                    retLine += "\t";
                                    retLine += MPN;
                                    retLine += "\t";
                                    retLine += Brand;
                                    retLine += "\t";
                                    retLine += ItemName;
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    // Decimals are formatted with the current culture, so the
                                    // decimal separator depends on the machine's settings.
                                    retLine += dRegularPrice.ToString();
                                    retLine += "\t";
                                    retLine += dPrice.ToString();
                                    retLine += "\t";
                                    retLine += StartDate;
                                    retLine += "\t";
                                    retLine += EndDate;
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    retLine += totalQuantity.ToString();
                                    retLine += "\t";
                                    retLine += QuantityPerLocation;
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += "\t";
                                    retLine += "";
                                    retLine += isActive;
                                    retLine += "\t";
                                    retLine += isActive;
                                    retLine += "\t";
                                    retLine += GTIN;
                                    retLine += "\t";
                                    retLine += GTIN1;
                                    retLine += "\t";

                                    sw.WriteLine(retLine);
                                }
                                // Counted once per product, after all its variants are written.
                                count++;

                            }
                            // The label shows how many products are done so far on the current and
                            // earlier pages.
                            this.Invoke((MethodInvoker)(() =>
                            {
                                lblStatus.Text = $"Loading data from Shopify: Load Inventory information ... " + count.ToString();
                            }));
                        }

                        b_continue = listResult.HasNextPage;
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }

                // Closing flushes the buffered lines into inv.txt. This runs after the middle
                // catch, so any lines written before an error are kept.
                sw.Close();

            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
        }        
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Specific-time mode enables the time boxes and their group. rdEvery_CheckedChanged sets
        /// the opposite state when its own box changes.
        /// </summary>
        private void rdSpecific_CheckedChanged(object sender, EventArgs e)
        {
            groupBox1.Enabled = rdSpecific.Checked;
            masTime1.Enabled = rdSpecific.Checked;
            masTime2.Enabled = rdSpecific.Checked;
        }

        /// <summary>
        /// Interval mode enables the count and unit and disables the specific-time boxes. Both
        /// handlers run when the selection moves between the two radio buttons.
        /// </summary>
        private void rdEvery_CheckedChanged(object sender, EventArgs e)
        {
            groupBox1.Enabled = !rdEvery.Checked;
            masTime1.Enabled = !rdEvery.Checked;
            masTime2.Enabled = !rdEvery.Checked;
            nmrNumber.Enabled = rdEvery.Checked;
            txtUnit.Enabled = rdEvery.Checked;
        }

        /// <summary>
        /// Saves the scheduler and order-import settings, then starts the timer with StartedTime
        /// set to now. FTP fields are not saved here; the FTP test saves them. With a 2-hour
        /// interval clicked at 10:00:30, ticks fall about a minute apart, and the first run comes
        /// on the tick near 12:00:30.
        /// </summary>
        private void btnAutoRun_Click(object sender, EventArgs e)
        {
            Settings1.Default.URL = txtURL.Text.Trim();
            Settings1.Default.Token = txtToken.Text;
            Settings1.Default.StartupSync = chkStart.Checked.ToString();
            Settings1.Default.SyncEvery = rdEvery.Checked.ToString();
            Settings1.Default.SyncSpecific = rdSpecific.Checked.ToString();
            Settings1.Default.EveryDuration = nmrNumber.Value.ToString();
            Settings1.Default.EveryUnit = txtUnit.Text;
            Settings1.Default.SpecificTime1 = masTime1.Text;
            Settings1.Default.SpecificTime2 = masTime2.Text;
            Settings1.Default.OrderStatusURL = txtStatusURL.Text;
            Settings1.Default.APIURL = txtAPIURL.Text;
            Settings1.Default.MiscItem = cboMiscItem.Text;
            Settings1.Default.Save();
            // The box is modal, so the timer starts only after the user clicks OK.
            MessageBox.Show(this, "Auto run feature has been activated. Click on OK button to continue.");
            isAuto = true;
            StartedTime = DateTime.Now;
            timer1.Enabled = true;
        }

        /// <summary>
        /// Fires every 60 s (timer Interval 60000). Settings are reloaded each tick, so saved
        /// changes apply on the next tick. A missing setting throws on ToLower; the exception is
        /// logged and that tick does nothing. The timer stops while a tick runs, so a run longer
        /// than the interval is not started again over itself.
        /// </summary>
        private async void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            try
            {
                Settings1.Default.Reload();
                // StartupSync is also the on/off switch for scheduled runs. When it is not "true",
                // each tick does nothing.
                if (Settings1.Default.StartupSync.ToLower() == "true")
                {
                    if (Settings1.Default.SyncEvery.ToLower() == "true")
                    {
                        // Any unit other than "hours", in any case, is treated as minutes.
                        if (Settings1.Default.EveryUnit.ToLower() == "hours")
                        {
                            int duration = int.Parse(Settings1.Default.EveryDuration);
                            if (DateTime.Now >= StartedTime.AddHours(duration))
                            {
                                isAuto = true;
                                await ExportData();
                                await ImportSO();
                                // Reset after both steps finish, so the next interval is measured
                                // from the end of this run. If a step throws, the reset is skipped
                                // and the next tick runs again.
                                StartedTime = DateTime.Now;
                            }
                        }
                        else
                        {
                            int duration = int.Parse(Settings1.Default.EveryDuration);
                            if (DateTime.Now >= StartedTime.AddMinutes(duration))
                            {
                                isAuto = true;
                                await ExportData();
                                await ImportSO();
                                StartedTime = DateTime.Now;
                            }
                        }
                    }
                    else if (Settings1.Default.SyncSpecific.ToLower() == "true")
                    {
                        // Only interval mode or this mode is checked, with interval mode first. A
                        // saved time of 10:00 matches any tick between 10:00:00 and 10:00:59.
                        if (DateTime.Now.ToString("HH:mm") == Settings1.Default.SpecificTime1 || DateTime.Now.ToString("HH:mm") == Settings1.Default.SpecificTime2)
                        {
                            isAuto = true;
                            await ExportData();
                            await ImportSO();
                            StartedTime = DateTime.Now;
                        }
                    }
                }

            }
            catch (Exception ex)
            {                
                Log.Add(ex);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Counts orders created in the current ImportSO run. It is reset at the start of the run
        /// and chooses the closing message.
        /// </summary>
        int totalImport = 0;
        private void button1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs an import, then calls the Save &amp;&amp; Auto Run handler. That handler saves the
        /// settings, shows its message and starts the timer.
        /// </summary>
        private async void btnImportSO_Click(object sender, EventArgs e)
        {
            await ImportSO();
            btnAutoRun_Click(sender, e);
        }        

        /// <summary>
        /// Imports web orders into Shopify. Products are indexed by title, SKU and barcode or
        /// upc/gtin2 metafield, and customers by lower-cased email. Then the order XML is
        /// downloaded from APIURL and one Shopify order is created per WebOrder, with the customer
        /// created first when the billing email is unknown. After each created order,
        /// OrderStatusURL is requested with the feed's order id appended. The progress dialog runs
        /// on its own thread throughout.
        /// </summary>
        private async System.Threading.Tasks.Task ImportSO()
        {
            totalImport = 0;
            thr = new Thread(ShowProgress);
            thr.Start();
            try
            {
                // A local table separate from the field of the same name. Titles, SKUs and
                // barcodes share one key space, so an SKU equal to another product's title maps to
                // whichever was stored last.
                Hashtable hashItem = new Hashtable();
                // The store URL is used as typed, without the "api" suffix that the export and the
                // connection test add.
                string URL = txtURL.Text.Trim();
                string tToken = txtToken.Text.Trim();
                try
                {
                    //----------------Get All productis from Shopify
                    var productService = new ShopifySharp.ProductService(URL, tToken);
                    var productListFilter = new ShopifySharp.Filters.ProductListFilter() { Limit = 100 };

                    ShopifySharp.Lists.ListResult<ShopifySharp.Product> listResult = null;
                    var listProduct = new System.Collections.Generic.List<ShopifySharp.Product> { };


                    bool bfirstBatch = true;
                    bool b_continue = true;
                    // Each page sets b_continue from HasNextPage as soon as it arrives, and the
                    // loop stops after the page that reports none.
                    while (b_continue)
                    {
                        if (bfirstBatch)
                        {
                            bfirstBatch = false;
                            listResult = await productService.ListAsync(productListFilter, false);
                            listProduct = listResult.Items.ToList();
                            b_continue = listResult.HasNextPage;
                        }
                        else
                        {
                            var nextPage = listResult.GetNextPageFilter(100);
                            listResult = await productService.ListAsync(nextPage, false);

                            listProduct = listResult.Items.ToList();
                            b_continue = listResult.HasNextPage;
                        }

                        for (int i = 0; i < listProduct.Count; i++)
                        {
                            string ItemName = listProduct[i].Title;
                            long ID = listProduct[i].Id.Value;
                            // Titles map to the product id, so two products with the same title
                            // keep only the later id.
                            hashItem[ItemName] = ID;
                            Thread.Sleep(1000);
                            if (listProduct[i].Variants != null && listProduct[i].Variants.Count() > 0)
                            {
                                for (int ii = 0; ii < listProduct[i].Variants.Count(); ii++)
                                {
                                    var variantsID = listProduct[i].Variants.ElementAt(ii).Id.Value;
                                    bool hasGTIN1 = false;
                                    string GTIN1 = listProduct[i].Variants.ElementAt(ii).Barcode;
                                    string Sku = listProduct[i].Variants.ElementAt(ii).SKU;
                                    if (!string.IsNullOrEmpty(Sku)) hashItem[Sku] = ID;
                                    var metaFieldService = new ShopifySharp.MetaFieldService(URL, tToken);
                                    try
                                    {
                                        var listMeta = await metaFieldService.ListAsync(variantsID, "variants");
                                        if (listMeta.Items.Count() > 0)
                                        {
                                            for (int j = 0; j < listMeta.Items.Count(); j++)
                                            {
                                                if (listMeta.Items.ElementAt(j).Key.ToLower() == "upc")
                                                {
                                                    GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasGTIN1 = true;
                                                }
                                                else if (listMeta.Items.ElementAt(j).Key.ToLower() == "gtin2")
                                                {
                                                    GTIN1 = listMeta.Items.ElementAt(j).Value.ToString();
                                                    hasGTIN1 = true;
                                                }
                                            }
                                        }
                                        // The barcode is replaced by a upc or gtin2 metafield when
                                        // one exists. An empty SKU or barcode is not indexed, so
                                        // an order item without a Upc or Code matches nothing.
                                        if (!string.IsNullOrEmpty(GTIN1)) hashItem[GTIN1] = ID;
                                    }
                                    catch
                                    {

                                    }

                                }
                            }
                        }                        
                    }
                }
                catch
                {
                    // A failed product listing ends the import before any order is created, so no
                    // order goes in without its items. The outer catch logs it.
                    throw;
                }

                // Maps trimmed, lower-cased email to customer id. Customers without an email are
                // skipped, and a repeated email keeps the later id.
                Hashtable hashCustomer = new Hashtable();
                try
                {
                    var customerService = new ShopifySharp.CustomerService(URL, tToken);
                    var customerListFilter = new ShopifySharp.Filters.CustomerListFilter() { Limit = 100 };

                    ShopifySharp.Lists.ListResult<ShopifySharp.Customer> listResult = null;
                    var listCustomer = new System.Collections.Generic.List<ShopifySharp.Customer> { };

                    bool bfirstBatch = true;
                    bool b_continue = true;
                    while(b_continue)
                    {
                        if (bfirstBatch)
                        {
                            bfirstBatch = false;
                            listResult = await customerService.ListAsync(customerListFilter);
                            listCustomer = listResult.Items.ToList();
                            b_continue = listResult.HasNextPage;
                        }
                        else
                        {
                            var nextPage = listResult.GetNextPageFilter(100);
                            listResult = await customerService.ListAsync(nextPage);
                            listCustomer = listResult.Items.ToList();
                            b_continue = listResult.HasNextPage;
                        }
                        for (int i = 0; i < listCustomer.Count; i++)
                        {
                            if (listCustomer[i].Email != null)
                            {
                                string Email = listCustomer[i].Email.ToLower().Trim();
                                long ID = listCustomer[i].Id.Value;
                                hashCustomer[Email] = ID;
                            }
                        }
                    }
                }
                catch
                {
                    // Likewise for customers, so none is created a second time.
                    throw;
                }

                Settings1.Default.Save();

                try
                {
                    string result = "";
                    // A failed download is logged and leaves the result empty. No orders are
                    // processed, and the run ends with the "No Sales Orders" message.
                    using (WebClient wc = new WebClient())
                    {
                        try
                        {
                            string URI = Settings1.Default.APIURL;
                            // The whole feed text is logged before it is parsed.
                            result = wc.DownloadString(URI);
                            Log.Add(result);
                        }
                        catch (Exception ex)
                        {
                            Log.Add(ex);
                            result = "";
                        }                        
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(result);
                        // The root must be named WebOrders. Any other root gives null, and the
                        // foreach throws into the catch below, which logs it; no orders are
                        // created.
                        XmlNode WebOrders = doc.SelectSingleNode("WebOrders");
                        foreach (XmlNode WebOrder in WebOrders.ChildNodes)
                        {
                            if (WebOrder.Name == "WebOrder")
                            {
                                var orderService = new ShopifySharp.OrderService(URL, tToken);
                                var order = new ShopifySharp.Order();
                                // Order details come from WebOrder's first child node, whatever
                                // its name. WebComment is looked up by name and must exist.
                                XmlNode Order = WebOrder.ChildNodes[0];
                                XmlNode WebComment = WebOrder.SelectSingleNode("WebComment");
                                string WorkStandOrder = WebComment.InnerText;
                                string OrderID = Order.SelectSingleNode("OrderId").InnerText;
                                string CustomerID = Order.SelectSingleNode("CustomerId").InnerText;
                                string TxnDate = Order.SelectSingleNode("Time").InnerText;
                                string PaymentMethod = Order.SelectSingleNode("PaymentInfo").SelectSingleNode("PaymentMethod").InnerText;
                                string ShippingMethod = Order.SelectSingleNode("Shipping").SelectSingleNode("Method").InnerText;
                                string ShippingCode = Order.SelectSingleNode("Shipping").SelectSingleNode("Classification").InnerText;
                                XmlNode OrderTotal = Order.SelectSingleNode("OrderTotal");
                                string ShippingAmount = "";
                                string TaxAmount = "";
                                string DiscountAmount = "";
                                string SubTotal = "";
                                // Each OrderTotal child must carry a name attribute. Values are
                                // matched by exact name, and other names are ignored.
                                foreach (XmlNode node in OrderTotal.ChildNodes)
                                {
                                    if (node.Attributes["name"].Value == "Shipping")
                                    {
                                        ShippingAmount = node.InnerText;
                                    }

                                    if (node.Attributes["name"].Value == "Discount")
                                    {
                                        DiscountAmount = node.InnerText;
                                    }

                                    if (node.Attributes["name"].Value == "Tax")
                                    {
                                        TaxAmount = node.InnerText;
                                    }

                                    if (node.Attributes["name"].Value == "Subtotal")
                                    {
                                        SubTotal = node.InnerText;
                                    }
                                }

                                XmlNode AddressShipTo = Order.SelectSingleNode("AddressShipTo");
                                string ShipAdd1 = AddressShipTo.SelectSingleNode("Address1") != null ? AddressShipTo.SelectSingleNode("Address1").InnerText : "";
                                string ShipAdd2 = AddressShipTo.SelectSingleNode("Address2") != null ? AddressShipTo.SelectSingleNode("Address2").InnerText : "";
                                string ShipCity = AddressShipTo.SelectSingleNode("City") != null ? AddressShipTo.SelectSingleNode("City").InnerText : "";
                                string ShipState = AddressShipTo.SelectSingleNode("State") != null ? AddressShipTo.SelectSingleNode("State").InnerText : "";
                                string ShipCountry = AddressShipTo.SelectSingleNode("Country") != null ? AddressShipTo.SelectSingleNode("Country").InnerText : "";
                                string ShipZip = AddressShipTo.SelectSingleNode("Zip") != null ? AddressShipTo.SelectSingleNode("Zip").InnerText : "";
                                string ShipEmail = AddressShipTo.SelectSingleNode("Email") != null ? AddressShipTo.SelectSingleNode("Email").InnerText.Trim().ToLower() : "";
                                string ShipPhone = AddressShipTo.SelectSingleNode("Phone") != null ? AddressShipTo.SelectSingleNode("Phone").InnerText : "";
                                // The Name element must exist under both address nodes; only its
                                // Full, First and Last children are optional.
                                string ShipCustomerName = AddressShipTo.SelectSingleNode("Name").SelectSingleNode("Full") != null ? AddressShipTo.SelectSingleNode("Name").SelectSingleNode("Full").InnerText : "";
                                string ShipCustomerFirstName = AddressShipTo.SelectSingleNode("Name").SelectSingleNode("First") != null ? AddressShipTo.SelectSingleNode("Name").SelectSingleNode("First").InnerText : "";
                                string ShipCustomerLastName = AddressShipTo.SelectSingleNode("Name").SelectSingleNode("Last") != null ? AddressShipTo.SelectSingleNode("Name").SelectSingleNode("Last").InnerText : "";

                                XmlNode AddressBillTo = Order.SelectSingleNode("AddressBillTo");
                                string BillAdd1 = AddressBillTo.SelectSingleNode("Address1") != null ? AddressBillTo.SelectSingleNode("Address1").InnerText : "";
                                string BillAdd2 = AddressBillTo.SelectSingleNode("Address2") != null ? AddressBillTo.SelectSingleNode("Address2").InnerText : "";
                                string BillCity = AddressBillTo.SelectSingleNode("City") != null ? AddressBillTo.SelectSingleNode("City").InnerText : "";
                                string BillState = AddressBillTo.SelectSingleNode("State") != null ? AddressBillTo.SelectSingleNode("State").InnerText : "";
                                string BillCountry = AddressBillTo.SelectSingleNode("Country") != null ? AddressBillTo.SelectSingleNode("Country").InnerText : "";
                                string BillZip = AddressBillTo.SelectSingleNode("Zip") != null ? AddressBillTo.SelectSingleNode("Zip").InnerText : "";
                                string BillEmail = AddressBillTo.SelectSingleNode("Email") != null ? AddressBillTo.SelectSingleNode("Email").InnerText.Trim().ToLower() : "";
                                string BillPhone = AddressBillTo.SelectSingleNode("Phone") != null ? AddressBillTo.SelectSingleNode("Phone").InnerText : "";
                                string CustomerName = AddressBillTo.SelectSingleNode("Name").SelectSingleNode("Full") != null ? AddressBillTo.SelectSingleNode("Name").SelectSingleNode("Full").InnerText : "";
                                string CustomerFirstName = AddressBillTo.SelectSingleNode("Name").SelectSingleNode("First") != null ? AddressBillTo.SelectSingleNode("Name").SelectSingleNode("First").InnerText : "";
                                string CustomerLastName = AddressBillTo.SelectSingleNode("Name").SelectSingleNode("Last") != null ? AddressBillTo.SelectSingleNode("Name").SelectSingleNode("Last").InnerText : "";
                                // Replaces each non-overlapping pair of spaces with one, so two
                                // spaces become one and three spaces become two.
                                CustomerName = CustomerName.Replace("  ", " ");

                                order.BillingAddress = new ShopifySharp.Address();
                                order.BillingAddress.Address1 = BillAdd1;
                                order.BillingAddress.Address2 = BillAdd2;
                                order.BillingAddress.City = BillCity;
                                order.BillingAddress.Zip = BillZip;
                                order.BillingAddress.Name = CustomerName;
                                order.BillingAddress.FirstName = CustomerFirstName;
                                order.BillingAddress.LastName = CustomerLastName;
                                order.BillingAddress.Province = BillState;
                                order.BillingAddress.Country = BillCountry;

                                order.ShippingAddress = new ShopifySharp.Address();
                                order.ShippingAddress.Address1 = ShipAdd1;
                                order.ShippingAddress.Address2 = ShipAdd2;
                                order.ShippingAddress.City = ShipCity;
                                order.ShippingAddress.Zip = ShipZip;
                                // The shipping name falls back to the billing full name when the
                                // ship-to name is empty.
                                order.ShippingAddress.Name = !string.IsNullOrEmpty(ShipCustomerName) ? ShipCustomerName : CustomerName;
                                order.ShippingAddress.FirstName = ShipCustomerFirstName;
                                order.ShippingAddress.LastName = ShipCustomerLastName;
                                order.ShippingAddress.Province = ShipState;
                                order.ShippingAddress.Country = ShipCountry;

                                order.Note = WorkStandOrder + "\n\r" + BillEmail + "\n\r" + PaymentMethod + "\n\r" + ShippingMethod;
                                // The lookup uses the lower-cased billing email. A customer
                                // created here is added to the table, so a later order in the same
                                // feed with that email reuses the new id.
                                string ShopifyCustomerID = hashCustomer[BillEmail] != null ? hashCustomer[BillEmail].ToString() : "";
                                if (string.IsNullOrEmpty(ShopifyCustomerID))
                                {
                                    var custService = new ShopifySharp.CustomerService(URL, tToken);
                                    var customer = new ShopifySharp.Customer();
                                    customer.FirstName = CustomerFirstName;
                                    customer.LastName = CustomerLastName;
                                    customer.Email = BillEmail;
                                    customer.DefaultAddress = new ShopifySharp.Address();
                                    customer.DefaultAddress.Address1 = BillAdd1;
                                    customer.DefaultAddress.Address2 = BillAdd2;
                                    customer.DefaultAddress.City = BillCity;
                                    customer.DefaultAddress.Country = BillCountry;
                                    customer.DefaultAddress.Zip = BillZip;
                                    customer.DefaultAddress.Province = BillState;
                                    // A failed create throws into the catch below, which ends the
                                    // loop, so later orders in the feed are not tried in this run.
                                    var resultCust = await custService.CreateAsync(customer);
                                    if (resultCust != null)
                                    {
                                        ShopifyCustomerID = resultCust.Id.ToString();
                                        hashCustomer[BillEmail] = ShopifyCustomerID;
                                    }
                                }

                                // Without a customer id the order is not created, and the case is
                                // logged by name.
                                if (!string.IsNullOrEmpty(ShopifyCustomerID))
                                {
                                    order.Customer = new ShopifySharp.Customer();
                                    order.Customer.Id = long.Parse(ShopifyCustomerID);
                                    order.Email = "";
                                    var ShipMethod = Order.SelectSingleNode("Shipping").SelectSingleNode("Method") != null ? Order.SelectSingleNode("Shipping").SelectSingleNode("Method").InnerText : "";                                    
                                    XmlNode Items = Order.SelectSingleNode("Items");
                                    System.Collections.Generic.List<Item> listItem = new System.Collections.Generic.List<Item>();
                                    System.Collections.Generic.List<ShopifySharp.LineItem> lineItems = new System.Collections.Generic.List<ShopifySharp.LineItem>();
                                    
                                    foreach (XmlNode ItemNode in Items.ChildNodes)
                                    {
                                        if (ItemNode.Name == "Item")
                                        {
                                            Item item = new Item();

                                            item.ItemName = ItemNode.SelectSingleNode("Code") != null ? ItemNode.SelectSingleNode("Code").InnerText : "";
                                            item.MPN = ItemNode.SelectSingleNode("Mpn") != null ? ItemNode.SelectSingleNode("Mpn").InnerText : "";
                                            item.Upc = ItemNode.SelectSingleNode("Upc") != null ? ItemNode.SelectSingleNode("Upc").InnerText : "";
                                            item.GTIN = ItemNode.SelectSingleNode("Gtin1") != null ? ItemNode.SelectSingleNode("Gtin1").InnerText : "";
                                            item.Quantity = ItemNode.SelectSingleNode("Quantity") != null ? ItemNode.SelectSingleNode("Quantity").InnerText : "";
                                            item.Price = ItemNode.SelectSingleNode("Unit-Price") != null ? ItemNode.SelectSingleNode("Unit-Price").InnerText : "";
                                            item.Description = ItemNode.SelectSingleNode("Description") != null ? ItemNode.SelectSingleNode("Description").InnerText : "";
                                            item.Taxable = ItemNode.SelectSingleNode("Taxable") != null ? ItemNode.SelectSingleNode("Taxable").InnerText : "";
                                            listItem.Add(item);
                                        }
                                    }

                                    for (int ii = 0; ii < listItem.Count; ii++)
                                    {
                                        // Upc is tried first, then Code. An item that matches
                                        // neither is left out of the order without a log entry.
                                        var shopifyID = hashItem[listItem[ii].Upc] != null ? hashItem[listItem[ii].Upc].ToString() : "";
                                        if (string.IsNullOrEmpty(shopifyID)) shopifyID = hashItem[listItem[ii].ItemName] != null ? hashItem[listItem[ii].ItemName].ToString() : "";
                                        if (!string.IsNullOrEmpty(shopifyID))
                                        {
                                            var item = new ShopifySharp.LineItem();
                                            item.ProductId = long.Parse(shopifyID);
                                            // Unit-Price and Quantity must parse, in the current
                                            // culture for the price. Text that does not parse
                                            // throws into the catch below and ends the run over
                                            // the remaining orders.
                                            item.Price = decimal.Parse(listItem[ii].Price);
                                            item.Quantity = int.Parse(listItem[ii].Quantity);
                                            item.Title = listItem[ii].Description;
                                            item.Name = "Anything";
                                            // "YES" in any case marks the line as taxable; any
                                            // other value, including empty, does not.
                                            item.Taxable = listItem[ii].Taxable.ToUpper() == "YES" ? true : false;
                                            lineItems.Add(item);
                                        }
                                        
                                    }

                                    order.LineItems = lineItems;

                                    // Shipping and tax lines are added only when the feed gave an
                                    // amount. Tax, subtotal and discount have commas removed
                                    // first, so "1,234.50" parses as 1234.50. The shipping amount
                                    // is parsed as given.
                                    if (!string.IsNullOrEmpty(ShippingAmount))
                                    {
                                        ShopifySharp.ShippingLine[] shippingLines = new ShopifySharp.ShippingLine[1];
                                        shippingLines[0] = new ShopifySharp.ShippingLine();
                                        shippingLines[0].PriceSet = new ShopifySharp.PriceSet();
                                        shippingLines[0].PriceSet.ShopMoney = new ShopifySharp.Price();
                                        shippingLines[0].PriceSet.ShopMoney.Amount = decimal.Parse(ShippingAmount);
                                        shippingLines[0].Price = decimal.Parse(ShippingAmount);
                                        shippingLines[0].Title = ShippingMethod;
                                        shippingLines[0].Code = ShippingCode;
                                        order.ShippingLines = shippingLines;
                                    }

                                    if (!string.IsNullOrEmpty(TaxAmount))
                                    {
                                        ShopifySharp.TaxLine[] taxLines = new ShopifySharp.TaxLine[1];
                                        taxLines[0] = new ShopifySharp.TaxLine();
                                        taxLines[0].PriceSet = new ShopifySharp.PriceSet();
                                        taxLines[0].PriceSet.ShopMoney = new ShopifySharp.Price();
                                        taxLines[0].PriceSet.ShopMoney.Amount = decimal.Parse(TaxAmount.Replace(",",""));
                                        taxLines[0].Price = decimal.Parse(TaxAmount.Replace(",", ""));
                                        taxLines[0].Title = "Taxes";
                                        order.TaxLines = taxLines;
                                    }

                                    if (!string.IsNullOrEmpty(SubTotal))
                                    {
                                        order.SubtotalPriceSet = new ShopifySharp.PriceSet();
                                        order.SubtotalPriceSet.ShopMoney = new ShopifySharp.Price();
                                        order.SubtotalPriceSet.ShopMoney.Amount = decimal.Parse(SubTotal.Replace(",",""));
                                        order.SubtotalPrice = decimal.Parse(SubTotal.Replace(",",""));
                                    }

                                    if (!string.IsNullOrEmpty(DiscountAmount))
                                    {
                                        order.TotalDiscountsSet = new ShopifySharp.PriceSet();
                                        order.TotalDiscountsSet.ShopMoney = new ShopifySharp.Price();
                                        order.TotalDiscountsSet.ShopMoney.Amount = decimal.Parse(DiscountAmount.Replace(",", ""));
                                        order.TotalDiscounts = decimal.Parse(DiscountAmount.Replace(",", ""));
                                    }

                                    // A non-null result counts as one imported order and triggers
                                    // the status call.
                                    var resultOrder = await orderService.CreateAsync(order);
                                    if (resultOrder != null)
                                    {
                                        totalImport++;
                                        using (WebClient wc = new WebClient())
                                        {
                                            try
                                            {
                                                // The feed's OrderId is appended directly to the
                                                // saved URL, so the setting must end where the id
                                                // belongs. Failures are logged and do not undo the
                                                // created order.
                                                string URI = Settings1.Default.OrderStatusURL + $"{OrderID}";
                                                result = wc.DownloadString(URI);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Add(ex);
                                                result = "";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Log.Add("Customer " + CustomerName + " cannot be found or created on Shopify");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }

                // Ends the progress thread before the summary message is shown.
                thr.Abort();
                    
                // The summary shows on scheduled runs as well. It is modal, so a timer tick waits
                // here, with the timer stopped, until the user clicks OK.
                if (totalImport > 0)
				{
                    MessageBox.Show(this, "Order Information Successfully Exported.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
				{
                    MessageBox.Show(this, "No Sales Orders Available to Import at this time.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                // A failed listing comes here, past the Abort above.
                thr.Abort();
            }
        }

        /// <summary>
        /// Tests the order-feed URL. The download counts as success when the text contains
        /// "NumberOfOrders", and only then is APIURL saved. The download runs on the UI thread.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            string result = "";
            using (WebClient wc = new WebClient())
            {
                try
                {
                    string URI = txtAPIURL.Text;
                    result = wc.DownloadString(URI);
                    // A plain substring check: any reply containing that word passes, whatever its
                    // structure.
                    if (result.Contains("NumberOfOrders"))
                    {
                        MessageBox.Show("Shopify Connected Successfully");
                        Settings1.Default.APIURL = txtAPIURL.Text;
                        Settings1.Default.Save();
                    }
                    else
                    {
                        MessageBox.Show("Connection failed, please double check your URL");
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                    result = ex.Message;
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // thr is null until the first import; the empty catch absorbs the exception from
            // calling Abort on it then.
            try { thr.Abort(); } catch { }
            // Application.Exit raises FormClosing again on this form; unhooking first keeps that
            // from recursing.
            this.FormClosing -= this.frmMain_FormClosing;
            try { Application.Exit(); } catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four settings tabs (Shopify, FTP, scheduler, order import) above the action
        /// buttons and status label, and wires the event handlers. timer1 is created with a 60000
        /// ms interval and is not enabled here. The port box, the FTP/sFTP choice and the
        /// miscellaneous-item controls are created hidden. The form's minimum and maximum sizes are
        /// equal, so the window cannot be resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.txtURL = new TextBox();
            this.label2 = new Label();
            this.btnPOSTest = new Button();
            this.txtToken = new TextBox();
            this.label1 = new Label();
            this.tabPage2 = new TabPage();
            this.rdsFtp = new RadioButton();
            this.rdFTP = new RadioButton();
            this.btnConnectFTP = new Button();
            this.label10 = new Label();
            this.label8 = new Label();
            this.txtUserFTP = new TextBox();
            this.txtPassFTP = new TextBox();
            this.txtPortFTp = new TextBox();
            this.label11 = new Label();
            this.txtFTPServer = new TextBox();
            this.label9 = new Label();
            this.tabPage3 = new TabPage();
            this.groupBox3 = new GroupBox();
            this.groupBox1 = new GroupBox();
            this.masTime2 = new MaskedTextBox();
            this.masTime1 = new MaskedTextBox();
            this.rdSpecific = new RadioButton();
            this.txtUnit = new ComboBox();
            this.nmrNumber = new NumericUpDown();
            this.rdEvery = new RadioButton();
            this.chkStart = new CheckBox();
            this.tabPage4 = new TabPage();
            this.cboMiscItem = new ComboBox();
            this.label5 = new Label();
            this.label4 = new Label();
            this.txtStatusURL = new TextBox();
            this.button1 = new Button();
            this.label3 = new Label();
            this.txtAPIURL = new TextBox();
            this.btnClose = new Button();
            this.btnManual = new Button();
            this.btnAutoRun = new Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.btnImportSO = new Button();
            this.lblStatus = new Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nmrNumber)).BeginInit();
            this.tabPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new Point(9, 10);
            this.tabControl1.Margin = new Padding(2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(582, 310);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.txtURL);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.btnPOSTest);
            this.tabPage1.Controls.Add(this.txtToken);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Margin = new Padding(2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(2);
            this.tabPage1.Size = new Size(574, 284);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Shopify Settings";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // txtURL
            // 
            this.txtURL.Location = new Point(149, 19);
            this.txtURL.Margin = new Padding(2);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new Size(303, 20);
            this.txtURL.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(18, 24);
            this.label2.Margin = new Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "URL";
            // 
            // btnPOSTest
            // 
            this.btnPOSTest.Location = new Point(341, 96);
            this.btnPOSTest.Margin = new Padding(2);
            this.btnPOSTest.Name = "btnPOSTest";
            this.btnPOSTest.Size = new Size(111, 31);
            this.btnPOSTest.TabIndex = 8;
            this.btnPOSTest.Text = "Test Connection";
            this.btnPOSTest.UseVisualStyleBackColor = true;
            this.btnPOSTest.Click += new EventHandler(this.btnPOSTest_Click);
            // 
            // txtToken
            // 
            this.txtToken.Location = new Point(149, 53);
            this.txtToken.Margin = new Padding(2);
            this.txtToken.Name = "txtToken";
            this.txtToken.PasswordChar = '*';
            this.txtToken.Size = new Size(303, 20);
            this.txtToken.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(18, 58);
            this.label1.Margin = new Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(59, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Token Key";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.rdsFtp);
            this.tabPage2.Controls.Add(this.rdFTP);
            this.tabPage2.Controls.Add(this.btnConnectFTP);
            this.tabPage2.Controls.Add(this.label10);
            this.tabPage2.Controls.Add(this.label8);
            this.tabPage2.Controls.Add(this.txtUserFTP);
            this.tabPage2.Controls.Add(this.txtPassFTP);
            this.tabPage2.Controls.Add(this.txtPortFTp);
            this.tabPage2.Controls.Add(this.label11);
            this.tabPage2.Controls.Add(this.txtFTPServer);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Margin = new Padding(2);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(2);
            this.tabPage2.Size = new Size(574, 284);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "FTP Settings";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // rdsFtp
            // 
            this.rdsFtp.AutoSize = true;
            this.rdsFtp.Location = new Point(92, 137);
            this.rdsFtp.Name = "rdsFtp";
            this.rdsFtp.Size = new Size(50, 17);
            this.rdsFtp.TabIndex = 84;
            this.rdsFtp.Text = "sFTP";
            this.rdsFtp.UseVisualStyleBackColor = true;
            this.rdsFtp.Visible = false;
            // 
            // rdFTP
            // 
            this.rdFTP.AutoSize = true;
            this.rdFTP.Checked = true;
            this.rdFTP.Location = new Point(23, 137);
            this.rdFTP.Name = "rdFTP";
            this.rdFTP.Size = new Size(45, 17);
            this.rdFTP.TabIndex = 83;
            this.rdFTP.TabStop = true;
            this.rdFTP.Text = "FTP";
            this.rdFTP.UseVisualStyleBackColor = true;
            this.rdFTP.Visible = false;
            // 
            // btnConnectFTP
            // 
            this.btnConnectFTP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.btnConnectFTP.Location = new Point(224, 130);
            this.btnConnectFTP.Name = "btnConnectFTP";
            this.btnConnectFTP.Size = new Size(143, 24);
            this.btnConnectFTP.TabIndex = 78;
            this.btnConnectFTP.Text = "Test Connection";
            this.btnConnectFTP.UseVisualStyleBackColor = true;
            this.btnConnectFTP.Click += new EventHandler(this.btnConnectFTP_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label10.Location = new Point(22, 77);
            this.label10.Name = "label10";
            this.label10.Size = new Size(65, 15);
            this.label10.TabIndex = 80;
            this.label10.Text = "Username";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label8.Location = new Point(320, 26);
            this.label8.Name = "label8";
            this.label8.Size = new Size(29, 15);
            this.label8.TabIndex = 82;
            this.label8.Text = "Port";
            this.label8.Visible = false;
            // 
            // txtUserFTP
            // 
            this.txtUserFTP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtUserFTP.Location = new Point(22, 97);
            this.txtUserFTP.Name = "txtUserFTP";
            this.txtUserFTP.Size = new Size(162, 21);
            this.txtUserFTP.TabIndex = 76;
            // 
            // txtPassFTP
            // 
            this.txtPassFTP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtPassFTP.Location = new Point(206, 97);
            this.txtPassFTP.Name = "txtPassFTP";
            this.txtPassFTP.Size = new Size(162, 21);
            this.txtPassFTP.TabIndex = 77;
            this.txtPassFTP.UseSystemPasswordChar = true;
            // 
            // txtPortFTp
            // 
            this.txtPortFTp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtPortFTp.Location = new Point(313, 46);
            this.txtPortFTp.Name = "txtPortFTp";
            this.txtPortFTp.Size = new Size(56, 21);
            this.txtPortFTp.TabIndex = 75;
            this.txtPortFTp.Text = "21";
            this.txtPortFTp.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label11.Location = new Point(22, 26);
            this.label11.Name = "label11";
            this.label11.Size = new Size(42, 15);
            this.label11.TabIndex = 79;
            this.label11.Text = "Server";
            // 
            // txtFTPServer
            // 
            this.txtFTPServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtFTPServer.Location = new Point(22, 46);
            this.txtFTPServer.Name = "txtFTPServer";
            this.txtFTPServer.Size = new Size(285, 21);
            this.txtFTPServer.TabIndex = 74;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label9.Location = new Point(202, 77);
            this.label9.Name = "label9";
            this.label9.Size = new Size(61, 15);
            this.label9.TabIndex = 81;
            this.label9.Text = "Password";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox3);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Margin = new Padding(2);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(574, 284);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Scheduler Settings";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBox1);
            this.groupBox3.Controls.Add(this.rdSpecific);
            this.groupBox3.Controls.Add(this.txtUnit);
            this.groupBox3.Controls.Add(this.nmrNumber);
            this.groupBox3.Controls.Add(this.rdEvery);
            this.groupBox3.Controls.Add(this.chkStart);
            this.groupBox3.Location = new Point(15, 14);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(538, 253);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Scheduler";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.masTime2);
            this.groupBox1.Controls.Add(this.masTime1);
            this.groupBox1.Location = new Point(34, 119);
            this.groupBox1.Margin = new Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(2);
            this.groupBox1.Size = new Size(247, 99);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Specific Hour";
            // 
            // masTime2
            // 
            this.masTime2.Enabled = false;
            this.masTime2.Location = new Point(54, 61);
            this.masTime2.Mask = "90:00";
            this.masTime2.Name = "masTime2";
            this.masTime2.Size = new Size(121, 20);
            this.masTime2.TabIndex = 6;
            this.masTime2.Text = "1000";
            // 
            // masTime1
            // 
            this.masTime1.Enabled = false;
            this.masTime1.Location = new Point(54, 27);
            this.masTime1.Mask = "90:00";
            this.masTime1.Name = "masTime1";
            this.masTime1.Size = new Size(121, 20);
            this.masTime1.TabIndex = 5;
            this.masTime1.Text = "1000";
            // 
            // rdSpecific
            // 
            this.rdSpecific.AutoSize = true;
            this.rdSpecific.Location = new Point(15, 96);
            this.rdSpecific.Name = "rdSpecific";
            this.rdSpecific.Size = new Size(244, 17);
            this.rdSpecific.TabIndex = 4;
            this.rdSpecific.Text = "Sync at a specific time in day (24 hours format)";
            this.rdSpecific.UseVisualStyleBackColor = true;
            this.rdSpecific.CheckedChanged += new EventHandler(this.rdSpecific_CheckedChanged);
            // 
            // txtUnit
            // 
            this.txtUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.txtUnit.Enabled = false;
            this.txtUnit.FormattingEnabled = true;
            this.txtUnit.Items.AddRange(new object[] {
            "Hours",
            "Minutes"});
            this.txtUnit.Location = new Point(88, 69);
            this.txtUnit.Name = "txtUnit";
            this.txtUnit.Size = new Size(121, 21);
            this.txtUnit.TabIndex = 3;
            // 
            // nmrNumber
            // 
            this.nmrNumber.Enabled = false;
            this.nmrNumber.Location = new Point(34, 70);
            this.nmrNumber.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nmrNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nmrNumber.Name = "nmrNumber";
            this.nmrNumber.Size = new Size(48, 20);
            this.nmrNumber.TabIndex = 2;
            this.nmrNumber.TextAlign = HorizontalAlignment.Right;
            this.nmrNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // rdEvery
            // 
            this.rdEvery.AutoSize = true;
            this.rdEvery.Checked = true;
            this.rdEvery.Location = new Point(15, 47);
            this.rdEvery.Name = "rdEvery";
            this.rdEvery.Size = new Size(81, 17);
            this.rdEvery.TabIndex = 1;
            this.rdEvery.TabStop = true;
            this.rdEvery.Text = "Sync every:";
            this.rdEvery.UseVisualStyleBackColor = true;
            this.rdEvery.CheckedChanged += new EventHandler(this.rdEvery_CheckedChanged);
            // 
            // chkStart
            // 
            this.chkStart.AutoSize = true;
            this.chkStart.Location = new Point(15, 24);
            this.chkStart.Name = "chkStart";
            this.chkStart.Size = new Size(57, 17);
            this.chkStart.TabIndex = 0;
            this.chkStart.Text = "On/off";
            this.chkStart.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.cboMiscItem);
            this.tabPage4.Controls.Add(this.label5);
            this.tabPage4.Controls.Add(this.label4);
            this.tabPage4.Controls.Add(this.txtStatusURL);
            this.tabPage4.Controls.Add(this.button1);
            this.tabPage4.Controls.Add(this.label3);
            this.tabPage4.Controls.Add(this.txtAPIURL);
            this.tabPage4.Location = new Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new Size(574, 284);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Order Import Settings";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // cboMiscItem
            // 
            this.cboMiscItem.FormattingEnabled = true;
            this.cboMiscItem.Location = new Point(18, 176);
            this.cboMiscItem.Margin = new Padding(2);
            this.cboMiscItem.Name = "cboMiscItem";
            this.cboMiscItem.Size = new Size(204, 21);
            this.cboMiscItem.TabIndex = 93;
            this.cboMiscItem.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(18, 160);
            this.label5.Margin = new Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(97, 13);
            this.label5.TabIndex = 92;
            this.label5.Text = "Miscellaneous Item";
            this.label5.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label4.Location = new Point(18, 101);
            this.label4.Name = "label4";
            this.label4.Size = new Size(146, 15);
            this.label4.TabIndex = 91;
            this.label4.Text = "Update Order Status URL";
            // 
            // txtStatusURL
            // 
            this.txtStatusURL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtStatusURL.Location = new Point(18, 120);
            this.txtStatusURL.Name = "txtStatusURL";
            this.txtStatusURL.Size = new Size(506, 21);
            this.txtStatusURL.TabIndex = 90;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.button1.Location = new Point(21, 62);
            this.button1.Name = "button1";
            this.button1.Size = new Size(143, 24);
            this.button1.TabIndex = 88;
            this.button1.Text = "Test Connection";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click_1);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.label3.Location = new Point(18, 16);
            this.label3.Name = "label3";
            this.label3.Size = new Size(125, 15);
            this.label3.TabIndex = 89;
            this.label3.Text = "Download Order URL";
            // 
            // txtAPIURL
            // 
            this.txtAPIURL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(163)));
            this.txtAPIURL.Location = new Point(18, 36);
            this.txtAPIURL.Name = "txtAPIURL";
            this.txtAPIURL.Size = new Size(506, 21);
            this.txtAPIURL.TabIndex = 87;
            // 
            // btnClose
            // 
            this.btnClose.Location = new Point(479, 324);
            this.btnClose.Margin = new Padding(2);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(109, 32);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // btnManual
            // 
            this.btnManual.Location = new Point(12, 324);
            this.btnManual.Margin = new Padding(2);
            this.btnManual.Name = "btnManual";
            this.btnManual.Size = new Size(109, 32);
            this.btnManual.TabIndex = 2;
            this.btnManual.Text = "Manual Export";
            this.btnManual.UseVisualStyleBackColor = true;
            this.btnManual.Click += new EventHandler(this.btnManual_Click);
            // 
            // btnAutoRun
            // 
            this.btnAutoRun.Location = new Point(356, 324);
            this.btnAutoRun.Margin = new Padding(2);
            this.btnAutoRun.Name = "btnAutoRun";
            this.btnAutoRun.Size = new Size(109, 32);
            this.btnAutoRun.TabIndex = 3;
            this.btnAutoRun.Text = "Save && Auto Run";
            this.btnAutoRun.UseVisualStyleBackColor = true;
            this.btnAutoRun.Click += new EventHandler(this.btnAutoRun_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 60000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // btnImportSO
            // 
            this.btnImportSO.Location = new Point(135, 324);
            this.btnImportSO.Margin = new Padding(2);
            this.btnImportSO.Name = "btnImportSO";
            this.btnImportSO.Size = new Size(133, 32);
            this.btnImportSO.TabIndex = 4;
            this.btnImportSO.Text = "Import Orders to Shopify";
            this.btnImportSO.UseVisualStyleBackColor = true;
            this.btnImportSO.Click += new EventHandler(this.btnImportSO_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(159, 370);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(0, 13);
            this.lblStatus.TabIndex = 5;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(600, 402);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnImportSO);
            this.Controls.Add(this.btnAutoRun);
            this.Controls.Add(this.btnManual);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(2);
            this.MaximumSize = new Size(616, 441);
            this.MinimumSize = new Size(616, 441);
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmMain";
            this.FormClosing += new FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new EventHandler(this.frmMain_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nmrNumber)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
