namespace TalreRix.GuiTool.UserControls
{
    partial class FrequencyUploadControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.labelPlain = new System.Windows.Forms.Label();
            this.radioAllRevisions = new System.Windows.Forms.RadioButton();
            this.radioSelectedRevisions = new System.Windows.Forms.RadioButton();
            this.labelAvRevision = new System.Windows.Forms.Label();
            this.listAvailableRevisions = new System.Windows.Forms.ListBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.labelUploadRevision = new System.Windows.Forms.Label();
            this.listUploadRevisions = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelPlain
            // 
            this.labelPlain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPlain.AutoSize = true;
            this.labelPlain.Location = new System.Drawing.Point(0, 3);
            this.labelPlain.Name = "labelPlain";
            this.labelPlain.Size = new System.Drawing.Size(387, 13);
            this.labelPlain.TabIndex = 0;
            this.labelPlain.Text = "Your plan allow you to upload backups to the cloud backup storage once a day.";
            // 
            // radioAllRevisions
            // 
            this.radioAllRevisions.AutoSize = true;
            this.radioAllRevisions.Location = new System.Drawing.Point(0, 24);
            this.radioAllRevisions.Name = "radioAllRevisions";
            this.radioAllRevisions.Size = new System.Drawing.Size(81, 17);
            this.radioAllRevisions.TabIndex = 1;
            this.radioAllRevisions.TabStop = true;
            this.radioAllRevisions.Text = "&All revisions";
            this.radioAllRevisions.UseVisualStyleBackColor = true;
            // 
            // radioSelectedRevisions
            // 
            this.radioSelectedRevisions.AutoSize = true;
            this.radioSelectedRevisions.Location = new System.Drawing.Point(0, 47);
            this.radioSelectedRevisions.Name = "radioSelectedRevisions";
            this.radioSelectedRevisions.Size = new System.Drawing.Size(111, 17);
            this.radioSelectedRevisions.TabIndex = 2;
            this.radioSelectedRevisions.TabStop = true;
            this.radioSelectedRevisions.Text = "&Selected revisions";
            this.radioSelectedRevisions.UseVisualStyleBackColor = true;
            // 
            // labelAvRevision
            // 
            this.labelAvRevision.AutoSize = true;
            this.labelAvRevision.Location = new System.Drawing.Point(15, 70);
            this.labelAvRevision.Name = "labelAvRevision";
            this.labelAvRevision.Size = new System.Drawing.Size(99, 13);
            this.labelAvRevision.TabIndex = 3;
            this.labelAvRevision.Text = "A&vailable revisions:";
            // 
            // listAvailableRevisions
            // 
            this.listAvailableRevisions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listAvailableRevisions.FormattingEnabled = true;
            this.listAvailableRevisions.Location = new System.Drawing.Point(18, 90);
            this.listAvailableRevisions.Name = "listAvailableRevisions";
            this.listAvailableRevisions.Size = new System.Drawing.Size(120, 199);
            this.listAvailableRevisions.Sorted = true;
            this.listAvailableRevisions.TabIndex = 4;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(155, 138);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 5;
            this.buttonAdd.Text = "&Add >";
            this.buttonAdd.UseVisualStyleBackColor = true;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(155, 167);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "< &Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            // 
            // labelUploadRevision
            // 
            this.labelUploadRevision.AutoSize = true;
            this.labelUploadRevision.Location = new System.Drawing.Point(244, 70);
            this.labelUploadRevision.Name = "labelUploadRevision";
            this.labelUploadRevision.Size = new System.Drawing.Size(104, 13);
            this.labelUploadRevision.TabIndex = 7;
            this.labelUploadRevision.Text = "Revisions to &upload:";
            // 
            // listUploadRevisions
            // 
            this.listUploadRevisions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listUploadRevisions.FormattingEnabled = true;
            this.listUploadRevisions.Location = new System.Drawing.Point(247, 90);
            this.listUploadRevisions.Name = "listUploadRevisions";
            this.listUploadRevisions.Size = new System.Drawing.Size(120, 199);
            this.listUploadRevisions.Sorted = true;
            this.listUploadRevisions.TabIndex = 8;
            // 
            // FrequencyUploadControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.listUploadRevisions);
            this.Controls.Add(this.labelUploadRevision);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.listAvailableRevisions);
            this.Controls.Add(this.labelAvRevision);
            this.Controls.Add(this.radioSelectedRevisions);
            this.Controls.Add(this.radioAllRevisions);
            this.Controls.Add(this.labelPlain);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "FrequencyUploadControl";
            this.Size = new System.Drawing.Size(458, 302);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelPlain;
        private System.Windows.Forms.RadioButton radioAllRevisions;
        private System.Windows.Forms.RadioButton radioSelectedRevisions;
        private System.Windows.Forms.Label labelAvRevision;
        private System.Windows.Forms.ListBox listAvailableRevisions;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Label labelUploadRevision;
        private System.Windows.Forms.ListBox listUploadRevisions;
    }
}
