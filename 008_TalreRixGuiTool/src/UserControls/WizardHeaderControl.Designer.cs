namespace TalreRix.GuiTool.UserControls
{
    partial class WizardHeaderControl
    {
        void InitializeComponent()
        {
            textStepTitle = new System.Windows.Forms.Label();
            textStepDescription = new System.Windows.Forms.Label();
            bevel = new System.Windows.Forms.Label();
            SuspendLayout();

            textStepTitle.AutoSize = true;
            textStepTitle.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
            textStepTitle.Location = new System.Drawing.Point(85, 29);
            textStepTitle.Name = "textStepTitle";
            textStepTitle.Size = new System.Drawing.Size(0, 14);
            textStepTitle.TabIndex = 1;

            textStepDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textStepDescription.Location = new System.Drawing.Point(85, 47);
            textStepDescription.Name = "textStepDescription";
            textStepDescription.Size = new System.Drawing.Size(589, 20);
            textStepDescription.TabIndex = 3;

            bevel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            bevel.Dock = System.Windows.Forms.DockStyle.Bottom;
            bevel.Location = new System.Drawing.Point(0, 70);
            bevel.Name = "bevel";
            bevel.Size = new System.Drawing.Size(684, 2);
            bevel.TabIndex = 2;
            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.White;
            Controls.Add(bevel);
            Controls.Add(textStepTitle);
            Controls.Add(textStepDescription);
            Name = "WizardHeaderControl";
            Size = new System.Drawing.Size(684, 72);
            ResumeLayout(false);
            PerformLayout();
        }

        public System.Windows.Forms.Label textStepTitle;
        private System.Windows.Forms.Label textStepDescription;
        private System.Windows.Forms.Label bevel;
    }
}
