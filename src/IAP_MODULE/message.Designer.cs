using System;
using System.Windows.Forms;

namespace IAP_MODULE
{
    public class message : Form
    {
        private System.Windows.Forms.Label label1;

        public message()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(72, 61);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "Please Hodeon...";
            // 
            // message
            // 
            this.ClientSize = new System.Drawing.Size(265, 148);
            this.Controls.Add(this.label1);
            this.Name = "message";
            this.Text = "Tips";
            this.Load += new System.EventHandler(this.message_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void message_Load(object sender, EventArgs e)
        {
            try
            {
                CenterToParent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text);
            }
        }
    }
}
