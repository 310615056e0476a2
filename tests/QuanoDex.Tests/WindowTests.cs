/*
 * Opening the main form must fill its fields from settings saved beforehand. The test checks the
 * window title, the four tab captions, the text boxes, the scheduler choice, and that timer1 is
 * off. No servers are started, since opening the form does not contact the saved addresses.
 */
using System.Windows.Forms;
using Xunit;

namespace QuanoDex.Tests
{
    public class WindowTests
    {
        [Fact]
        public void OpensWithTitleTabsAndSavedSettings()
        {
            // Resets first, so only the values set below are stored when the form opens.
            Ui.ResetSettings();
            Settings1.Default.URL = "http://shop.test";
            Settings1.Default.Token = "tok";
            Settings1.Default.FTPServer = "127.0.0.1:2121";
            Settings1.Default.Username = "partner";
            Settings1.Default.APIURL = "http://orders.test/orders";
            Settings1.Default.OrderStatusURL = "http://orders.test/status?order=";
            // The scheduler choices are stored as the strings "True" and "False"; with only
            // SyncSpecific true, rdSpecific must be checked.
            Settings1.Default.StartupSync = "False";
            Settings1.Default.SyncEvery = "False";
            Settings1.Default.SyncSpecific = "True";
            Settings1.Default.EveryUnit = "Minutes";
            // Stored as the string "15" and expected in nmrNumber as the number 15.
            Settings1.Default.EveryDuration = "15";
            Settings1.Default.SpecificTime1 = "09:30";
            Settings1.Default.Save();

            using (var form = Ui.Open())
            {
                Assert.Equal("QuanoDex - Version v1.2.8", form.Text);
                var tabs = Ui.Get<TabControl>(form, "tabControl1");
                Assert.Equal(new[] { "Shopify Settings", "FTP Settings", "Scheduler Settings", "Order Import Settings" },
                    new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text, tabs.TabPages[2].Text, tabs.TabPages[3].Text });
                Assert.Equal("http://shop.test", Ui.Get<TextBox>(form, "txtURL").Text);
                Assert.Equal("tok", Ui.Get<TextBox>(form, "txtToken").Text);
                Assert.Equal("127.0.0.1:2121", Ui.Get<TextBox>(form, "txtFTPServer").Text);
                Assert.Equal("partner", Ui.Get<TextBox>(form, "txtUserFTP").Text);
                Assert.Equal("http://orders.test/orders", Ui.Get<TextBox>(form, "txtAPIURL").Text);
                Assert.Equal("http://orders.test/status?order=", Ui.Get<TextBox>(form, "txtStatusURL").Text);
                Assert.True(Ui.Get<RadioButton>(form, "rdSpecific").Checked);
                Assert.Equal("Minutes", Ui.Get<ComboBox>(form, "txtUnit").Text);
                Assert.Equal(15, Ui.Get<NumericUpDown>(form, "nmrNumber").Value);
                Assert.Equal("09:30", Ui.Get<MaskedTextBox>(form, "masTime1").Text);
                // With startup and interval sync both off, timer1 must not be running after the
                // form opens.
                Assert.False(Ui.Get<Timer>(form, "timer1").Enabled);
            }
        }
    }
}
