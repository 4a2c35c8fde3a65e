/*
 * A fixed-size About dialog with one label and an OK button that closes it. Callers fill the label
 * through SetVersionText before showing it.
 */
namespace easyRadioCompanion
{
    using System;
    using System.Windows.Forms;

    public partial class about1 : Form
    {
        public about1()
        {
            InitializeComponent();
        }

        public void SetVersionText(string text)
        {
            label1.Text = text;
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 20);
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(197, 60);
            this.button1.Text = "OK";
            this.AcceptButton = this.button1;
            this.ClientSize = new System.Drawing.Size(284, 95);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
    }
}
