using System;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    /// <summary>
    /// First step of the schedule wizard for a server that already has a schedule: edit it,
    /// activate it (only when it is suspended) or delete it.
    /// </summary>
    public class ScheduleActionControl : UserControl
    {
        public enum EditMode
        {
            EditActiveSchedule,
            EditInactiveSchedule
        }

        public enum ScheduleAction
        {
            Edit,
            Activate,
            Delete
        }

        private System.Windows.Forms.Label labelAction;
        private System.Windows.Forms.RadioButton radioEdit;
        private System.Windows.Forms.RadioButton radioActivate;
        private System.Windows.Forms.RadioButton radioDelete;
        private System.ComponentModel.IContainer components = null;

        private EditMode _Mode;

        public event EventHandler ActionOnChanged;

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
            this.labelAction = new System.Windows.Forms.Label();
            this.radioEdit = new System.Windows.Forms.RadioButton();
            this.radioActivate = new System.Windows.Forms.RadioButton();
            this.radioDelete = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // labelAction
            // 
            this.labelAction.AutoSize = true;
            this.labelAction.Location = new System.Drawing.Point(0, 3);
            this.labelAction.Name = "labelAction";
            this.labelAction.Size = new System.Drawing.Size(274, 13);
            this.labelAction.TabIndex = 0;
            this.labelAction.Text = "A backup schedule is already configured for this server.";
            // 
            // radioEdit
            // 
            this.radioEdit.AutoSize = true;
            this.radioEdit.Checked = true;
            this.radioEdit.Location = new System.Drawing.Point(3, 30);
            this.radioEdit.Name = "radioEdit";
            this.radioEdit.Size = new System.Drawing.Size(111, 17);
            this.radioEdit.TabIndex = 1;
            this.radioEdit.TabStop = true;
            this.radioEdit.Text = "&Edit the schedule";
            this.radioEdit.UseVisualStyleBackColor = true;
            // 
            // radioActivate
            // 
            this.radioActivate.AutoSize = true;
            this.radioActivate.Location = new System.Drawing.Point(3, 53);
            this.radioActivate.Name = "radioActivate";
            this.radioActivate.Size = new System.Drawing.Size(127, 17);
            this.radioActivate.TabIndex = 2;
            this.radioActivate.Text = "&Activate the schedule";
            this.radioActivate.UseVisualStyleBackColor = true;
            // 
            // radioDelete
            // 
            this.radioDelete.AutoSize = true;
            this.radioDelete.Location = new System.Drawing.Point(3, 76);
            this.radioDelete.Name = "radioDelete";
            this.radioDelete.Size = new System.Drawing.Size(119, 17);
            this.radioDelete.TabIndex = 3;
            this.radioDelete.Text = "&Delete the schedule";
            this.radioDelete.UseVisualStyleBackColor = true;
            // 
            // ScheduleActionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.labelAction);
            this.Controls.Add(this.radioEdit);
            this.Controls.Add(this.radioActivate);
            this.Controls.Add(this.radioDelete);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MinimumSize = new System.Drawing.Size(380, 150);
            this.Name = "ScheduleActionControl";
            this.Size = new System.Drawing.Size(380, 150);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public ScheduleActionControl()
        {
            InitializeComponent();
            LinkHandlers();
        }

        private void LinkHandlers()
        {
            radioEdit.CheckedChanged += new EventHandler(radioAction_CheckedChanged);
            radioActivate.CheckedChanged += new EventHandler(radioAction_CheckedChanged);
            radioDelete.CheckedChanged += new EventHandler(radioAction_CheckedChanged);
        }

        /// <summary>
        /// Activate is offered only for a suspended schedule. Setting the mode selects Edit again.
        /// </summary>
        public EditMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                radioActivate.Visible = (_Mode == EditMode.EditInactiveSchedule);
                radioDelete.Top = radioActivate.Visible ? radioActivate.Bottom + 6 : radioActivate.Top;
                labelAction.Text = (_Mode == EditMode.EditInactiveSchedule)
                    ? "A backup schedule is configured for this server, but it is suspended."
                    : "A backup schedule is already configured for this server.";
                radioEdit.Checked = true;
            }
        }

        public ScheduleAction Action
        {
            get
            {
                if (radioDelete.Checked)
                    return ScheduleAction.Delete;
                if (radioActivate.Checked && radioActivate.Visible)
                    return ScheduleAction.Activate;
                return ScheduleAction.Edit;
            }
        }

        private void radioAction_CheckedChanged(object sender, EventArgs e)
        {
            // Both radios of a switch raise CheckedChanged; only the newly checked one reports.
            if (!((RadioButton)sender).Checked)
                return;

            if (ActionOnChanged != null)
                ActionOnChanged(this, EventArgs.Empty);
        }
    }
}
