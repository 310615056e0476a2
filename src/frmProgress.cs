using System.Drawing;
using System.Windows.Forms;

namespace QuanoDex
{
    /// <summary>
    /// "Please wait..." dialog that ImportSO shows on a thread of its own and ends with Abort.
    /// </summary>
    public class frmProgress : Form
    {
        private Label lblWait;
        private System.ComponentModel.IContainer components = null;

        public frmProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the dialog as its own thread's message loop, so it blocks only that thread and
        /// goes away when the thread is aborted.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            try
            {
                Application.Run(this);
            }
            finally
            {
                Dispose();
            }
            return DialogResult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblWait = new Label();
            this.SuspendLayout();
            // 
            // lblWait
            // 
            this.lblWait.AutoSize = true;
            this.lblWait.Location = new Point(40, 30);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new Size(73, 13);
            this.lblWait.TabIndex = 0;
            this.lblWait.Text = "Please wait...";
            // 
            // frmProgress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(220, 75);
            this.ControlBox = false;
            this.Controls.Add(this.lblWait);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "frmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Constants.cAppName;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
