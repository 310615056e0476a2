/*
 * Drives frmMain's auto-run schedule: saving it, enabling its fields, and running timer1_Tick when
 * a run is due. Schedules go to Settings1 through SaveSchedule, with the flags as the strings
 * "True" and "False". Due times are forced by setting the static StartedTime by reflection, or by
 * putting the current minute into SpecificTime1. A run is judged by the ImportDone message, by
 * catsync.zip appearing in the FTP folder, and by orders reaching the shop server.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace QuanoDex.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// One active product with one variant, in the shop API's snake_case JSON, with the price
        /// given as the text "1.00".
        /// </summary>
        const string SmallShop = "{\"products\": [{\"id\": 1, \"title\": \"P\", \"status\": \"active\", \"variants\": [{\"id\": 2, \"sku\": \"S\", \"price\": \"1.00\", \"inventory_item_id\": 3}]}]}";
        /// <summary>
        /// The message that ends a run; the tests wait for it and count it.
        /// </summary>
        const string ImportDone = "Order Information Successfully Exported.";

        /// <summary>
        /// StartedTime is a private static field on frmMain, so it is set with SetValue(null, ...)
        /// and holds for whatever form is open.
        /// </summary>
        static void SetStartedTime(DateTime value) => typeof(frmMain).GetField("StartedTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        /// <summary>
        /// Builds the saved schedule: for example, every = true gives SyncEvery "True" and
        /// SyncSpecific "False". SpecificTime2 is "23:59", or "00:01" when time1 is itself "23:59",
        /// so the two times always differ.
        /// </summary>
        static void SaveSchedule(bool every, string unit, string duration, string time1)
        {
            Settings1.Default.StartupSync = "True";
            Settings1.Default.SyncEvery = every.ToString();
            Settings1.Default.SyncSpecific = (!every).ToString();
            Settings1.Default.EveryUnit = unit;
            Settings1.Default.EveryDuration = duration;
            Settings1.Default.SpecificTime1 = time1;
            Settings1.Default.SpecificTime2 = "23:59" == time1 ? "00:01" : "23:59";
            Settings1.Default.Save();
        }

        [Fact]
        public void SaveAndAutoRunSavesEveryFieldAndResumesOnNextStart()
        {
            Ui.ResetSettings();
            using (var form = Ui.Open())
            {
                // The URL is padded with spaces; after reopening it must come back trimmed.
                Ui.Get<TextBox>(form, "txtURL").Text = " http://shop.test ";
                Ui.Get<TextBox>(form, "txtToken").Text = "tok";
                Ui.Get<CheckBox>(form, "chkStart").Checked = true;
                Ui.Get<NumericUpDown>(form, "nmrNumber").Value = 5;
                Ui.Get<ComboBox>(form, "txtUnit").Text = "Hours";
                Ui.Get<RadioButton>(form, "rdSpecific").Checked = true;
                // Digits only are typed; on reopening the mask must show them as "09:30".
                Ui.Get<MaskedTextBox>(form, "masTime1").Text = "0930";
                Ui.Get<MaskedTextBox>(form, "masTime2").Text = "1745";
                Ui.Get<TextBox>(form, "txtAPIURL").Text = "http://orders.test/orders";
                Ui.Get<TextBox>(form, "txtStatusURL").Text = "http://orders.test/status?order=";

                var messages = Ui.Run(form, "btnAutoRun_Click", m => true);

                Assert.Equal(new[] { "Auto run feature has been activated. Click on OK button to continue." }, messages);
                // Saving must also start timer1 at once, with no restart needed.
                Assert.True(Ui.Get<Timer>(form, "timer1").Enabled);
            }
            // A new form reads the saved settings, and the timer must come up enabled at start-up
            // because StartupSync was saved.
            using (var form = Ui.Open())
            {
                Assert.Equal("http://shop.test", Ui.Get<TextBox>(form, "txtURL").Text);
                Assert.Equal("tok", Ui.Get<TextBox>(form, "txtToken").Text);
                Assert.True(Ui.Get<CheckBox>(form, "chkStart").Checked);
                Assert.Equal(5, Ui.Get<NumericUpDown>(form, "nmrNumber").Value);
                Assert.Equal("Hours", Ui.Get<ComboBox>(form, "txtUnit").Text);
                Assert.True(Ui.Get<RadioButton>(form, "rdSpecific").Checked);
                Assert.Equal("09:30", Ui.Get<MaskedTextBox>(form, "masTime1").Text);
                Assert.Equal("17:45", Ui.Get<MaskedTextBox>(form, "masTime2").Text);
                Assert.Equal("http://orders.test/orders", Ui.Get<TextBox>(form, "txtAPIURL").Text);
                Assert.Equal("http://orders.test/status?order=", Ui.Get<TextBox>(form, "txtStatusURL").Text);
                Assert.True(Ui.Get<Timer>(form, "timer1").Enabled);
            }
        }

        [Fact]
        public void RadioButtonsEnableOnlyTheirOwnFields()
        {
            Ui.ResetSettings();
            using (var form = Ui.Open())
            {
                Ui.Get<RadioButton>(form, "rdSpecific").Checked = true;
                Assert.True(Ui.Get<MaskedTextBox>(form, "masTime1").Enabled && Ui.Get<MaskedTextBox>(form, "masTime2").Enabled);
                // Choosing the specific-time option must disable the interval fields, and choosing
                // the interval option must do the reverse.
                Assert.False(Ui.Get<NumericUpDown>(form, "nmrNumber").Enabled || Ui.Get<ComboBox>(form, "txtUnit").Enabled);

                Ui.Get<RadioButton>(form, "rdEvery").Checked = true;
                Assert.True(Ui.Get<NumericUpDown>(form, "nmrNumber").Enabled && Ui.Get<ComboBox>(form, "txtUnit").Enabled);
                Assert.False(Ui.Get<MaskedTextBox>(form, "masTime1").Enabled || Ui.Get<MaskedTextBox>(form, "masTime2").Enabled);
            }
        }

        [Fact]
        public void DueTickExportsAndImportsWithoutADialogAndEarlyTickDoesNothing()
        {
            using (var servers = new Servers())
            {
                servers.SaveSettings();
                SaveSchedule(true, "Minutes", "1", "00:00");
                using (var form = Ui.Open())
                {
                    Assert.True(Ui.Get<Timer>(form, "timer1").Enabled);
                    // StartedTime is now, so the one-minute interval has not passed: two ticks
                    // must show no message and upload nothing.
                    SetStartedTime(DateTime.Now);
                    Assert.Empty(Ui.Run(form, "timer1_Tick", m => false, 2));
                    Assert.False(File.Exists(Path.Combine(servers.FtpDir, "catsync.zip")));

                    // The timer itself ticks, every 100 ms: the run, far longer, is not started again
                    // over itself.
                    Ui.Get<Timer>(form, "timer1").Interval = 100;
                    // Moving StartedTime back one minute makes the "every 1 Minutes" run due.
                    SetStartedTime(DateTime.Now.AddMinutes(-1));
                    var messages = Ui.Run(form, null, m => m.Contains(ImportDone));
                    // Three more rounds with nothing expected check that no second run or extra
                    // message follows the first.
                    messages.AddRange(Ui.Run(form, null, m => false, 3));

                    Assert.Equal(new[] { ImportDone }, messages);
                    Assert.True(File.Exists(Path.Combine(servers.FtpDir, "catsync.zip")));
                    // The run must both upload the export and create three orders on the shop
                    // server.
                    Assert.Equal(3, servers.Shop("orders").Count);
                }
            }
        }

        [Fact]
        public void TickAtASpecificTimeRunsOnlyInThatMinute()
        {
            using (var servers = new Servers(shopJson: SmallShop))
            {
                servers.SaveSettings();
                using (var form = Ui.Open())
                {
                    // A time two minutes ahead is not the current minute, so no run may start.
                    // Near midnight it wraps: at 23:59 the time saved is "00:01".
                    SaveSchedule(false, "Minutes", "1", DateTime.Now.AddMinutes(2).ToString("HH:mm"));
                    Assert.Empty(Ui.Run(form, "timer1_Tick", m => false, 2));
                    Assert.False(File.Exists(Path.Combine(servers.FtpDir, "catsync.zip")));

                    // Saving the current minute as the specific time makes the very next tick
                    // start a run.
                    SaveSchedule(false, "Minutes", "1", DateTime.Now.ToString("HH:mm"));
                    var messages = Ui.Run(form, "timer1_Tick", m => m.Contains(ImportDone));

                    Assert.Equal(new[] { ImportDone }, messages);
                    Assert.True(File.Exists(Path.Combine(servers.FtpDir, "catsync.zip")));
                }
            }
        }

        [Fact]
        public void CloseEndsTheFormAfterAnImport()
        {
            using (var servers = new Servers(shopJson: SmallShop))
            {
                servers.SaveSettings();
                var form = Ui.Open();
                // Runs ImportSO on the form first, so the close below follows a finished import.
                Ui.RunTask(form, "ImportSO");

                // The rounds stop as soon as the form is disposed, or after 10.
                Ui.Run(form, "btnClose_Click", m => form.IsDisposed, 10);

                Assert.True(form.IsDisposed);
                // Beyond being disposed, the form must also be gone from Application.OpenForms.
                Assert.DoesNotContain(form, Application.OpenForms.Cast<Form>());
            }
        }
    }
}
