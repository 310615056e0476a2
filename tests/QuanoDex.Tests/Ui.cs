using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuanoDex.Tests
{
    /// <summary>
    /// Drives frmMain on the test's thread as the program's message loop would: handlers are
    /// called by name, the loop is pumped, and every message box is recorded and closed.
    /// </summary>
    static class Ui
    {
        public static void ResetSettings()
        {
            Settings1.Default.Reset();
            Settings1.Default.Save();
        }

        public static frmMain Open()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new frmMain();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(Form form, string field) => (T)typeof(frmMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>Calls a private handler, then pumps until done() or the time runs out; returns the texts of the message boxes shown meanwhile.</summary>
        public static List<string> Run(Form form, string handler, Func<List<string>, bool> done, int seconds = 120)
        {
            var messages = new List<string>();
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null && open.Visible)
                    {
                        messages.Add((string)text.GetValue(open));
                        open.Close();
                    }
                }
            };
            closer.Start();
            try
            {
                if (handler != null)
                    typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
                DateTime end = DateTime.Now.AddSeconds(seconds);
                while (!done(messages) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Application.DoEvents();
            }
            finally
            {
                closer.Stop();
                closer.Dispose();
            }
            return messages;
        }

        /// <summary>Starts one of frmMain's private tasks, such as ExportItem, and pumps until it ends; returns the texts of the message boxes it showed.</summary>
        public static List<string> RunTask(Form form, string method)
        {
            var task = (Task)typeof(frmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            return Run(form, null, m => task.IsCompleted);
        }
    }
}
