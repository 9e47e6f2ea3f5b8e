using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    /// <summary>
    /// Last wizard step: shows the summary text the wizard builds, read-only.
    /// </summary>
    public class ConfirmStepControl : UserControl
    {
        private System.Windows.Forms.Label labelSummary;
        private System.Windows.Forms.TextBox textSummary;
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code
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
            this.labelSummary = new System.Windows.Forms.Label();
            this.textSummary = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelSummary
            // 
            this.labelSummary.AutoSize = true;
            this.labelSummary.Location = new System.Drawing.Point(0, 3);
            this.labelSummary.Name = "labelSummary";
            this.labelSummary.Size = new System.Drawing.Size(238, 13);
            this.labelSummary.TabIndex = 0;
            this.labelSummary.Text = "Please review the settings and click Finish:";
            // 
            // textSummary
            // 
            this.textSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textSummary.BackColor = System.Drawing.SystemColors.Window;
            this.textSummary.Location = new System.Drawing.Point(0, 22);
            this.textSummary.Multiline = true;
            this.textSummary.Name = "textSummary";
            this.textSummary.ReadOnly = true;
            this.textSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textSummary.Size = new System.Drawing.Size(600, 295);
            this.textSummary.TabIndex = 1;
            // 
            // ConfirmStepControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.labelSummary);
            this.Controls.Add(this.textSummary);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "ConfirmStepControl";
            this.Size = new System.Drawing.Size(600, 317);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public ConfirmStepControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wizards build the text with "\r\n" line breaks, which the multiline box shows as
        /// they are.
        /// </summary>
        public void SetSummaryText(string text)
        {
            textSummary.Text = text;
            textSummary.SelectionStart = 0;
            textSummary.SelectionLength = 0;
        }
    }
}
