/*
 * A Windows Forms control that shows the progress of one revision upload: its description, status,
 * byte counts, a progress bar, speed, and elapsed and remaining time. Callers push snapshots into
 * UpdateProgressInfo, which refreshes the labels, stores the start and end times and turns on a
 * one-second timer. Between snapshots, timer_Tick recomputes both clocks from those stored times.
 * ResetProgress stops the timer and restores the initial texts, and UpdateProgressInfo calls it
 * for a null snapshot or a None status.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.UserControls
{
	public class UploadInfoControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Divisor that turns the reported speed into the Kb/sec figure shown by
		/// UpdateProgressInfo.
		/// </summary>
		const int i1Kb = 1024;

		/// <summary>
		/// Written by UpdateProgressInfo and read by timer_Tick on every tick; both stay
		/// DateTime.MinValue until the first snapshot arrives.
		/// </summary>
		private DateTime beginTime, endTime; 
		private TimeSpanConverter _TimeConverter;
		private System.Windows.Forms.Label labelUploadRevisionCaption;
		private System.Windows.Forms.Label labelUploadingRevision;
		private System.Windows.Forms.Label labelSpeedValue;
		private System.Windows.Forms.Label labelSpeedCaption;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label labelRemainingTimeValue;
		private System.Windows.Forms.Label labelRemainingTimeCaption;
		private System.Windows.Forms.Label labelPastTimeValue;
		private System.Windows.Forms.Label labelPastTimeCaption;
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label labelUploadStatus;
		private System.Windows.Forms.Label labelStatusCaption;
		private System.Windows.Forms.Label labelSizeCaption;
		private System.Windows.Forms.Label labelUploadBytes;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelUploadingRevision = new System.Windows.Forms.Label();
			this.labelUploadRevisionCaption = new System.Windows.Forms.Label();
			this.labelSpeedCaption = new System.Windows.Forms.Label();
			this.labelSpeedValue = new System.Windows.Forms.Label();
			this.labelPastTimeCaption = new System.Windows.Forms.Label();
			this.labelPastTimeValue = new System.Windows.Forms.Label();
			this.labelRemainingTimeValue = new System.Windows.Forms.Label();
			this.labelRemainingTimeCaption = new System.Windows.Forms.Label();
			this.timer = new System.Windows.Forms.Timer((this.components));
			this.labelUploadStatus = new System.Windows.Forms.Label();
			this.labelStatusCaption = new System.Windows.Forms.Label();
			this.labelSizeCaption = new System.Windows.Forms.Label();
			this.labelUploadBytes = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(3, 34);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(226, 23);
			this.progressBar.TabIndex = 11;
			// 
			// labelUploadingRevision
			// 
			this.labelUploadingRevision.AutoSize = true;
			this.labelUploadingRevision.Location = new System.Drawing.Point(235, 5);
			this.labelUploadingRevision.Name = "labelUploadingRevision";
			this.labelUploadingRevision.Size = new System.Drawing.Size(47, 13);
			this.labelUploadingRevision.TabIndex = 10;
			this.labelUploadingRevision.Text = "<none>";
			// 
			// labelUploadRevisionCaption
			// 
			this.labelUploadRevisionCaption.AutoSize = true;
			this.labelUploadRevisionCaption.Location = new System.Drawing.Point(0, 5);
			this.labelUploadRevisionCaption.Name = "labelUploadRevisionCaption";
			this.labelUploadRevisionCaption.Size = new System.Drawing.Size(229, 13);
			this.labelUploadRevisionCaption.TabIndex = 9;
			this.labelUploadRevisionCaption.Text = "Информация о выгружаемой ревизии: [msg]";
			// 
			// labelSpeedCaption
			// 
			this.labelSpeedCaption.AutoSize = true;
			this.labelSpeedCaption.Location = new System.Drawing.Point(3, 92);
			this.labelSpeedCaption.Name = "labelSpeedCaption";
			this.labelSpeedCaption.Size = new System.Drawing.Size(77, 13);
			this.labelSpeedCaption.TabIndex = 12;
			this.labelSpeedCaption.Text = "Upload Speed:";
			// 
			// labelSpeedValue
			// 
			this.labelSpeedValue.AutoSize = true;
			this.labelSpeedValue.Location = new System.Drawing.Point(86, 92);
			this.labelSpeedValue.Name = "labelSpeedValue";
			this.labelSpeedValue.Size = new System.Drawing.Size(78, 13);
			this.labelSpeedValue.TabIndex = 13;
			this.labelSpeedValue.Text = "<not defined>";
			// 
			// labelPastTimeCaption
			// 
			this.labelPastTimeCaption.AutoSize = true;
			this.labelPastTimeCaption.Location = new System.Drawing.Point(3, 114);
			this.labelPastTimeCaption.Name = "labelPastTimeCaption";
			this.labelPastTimeCaption.Size = new System.Drawing.Size(121, 13);
			this.labelPastTimeCaption.TabIndex = 14;
			this.labelPastTimeCaption.Text = "Времени прошло[msg]:";
			// 
			// labelPastTimeValue
			// 
			this.labelPastTimeValue.AutoSize = true;
			this.labelPastTimeValue.Location = new System.Drawing.Point(130, 114);
			this.labelPastTimeValue.Name = "labelPastTimeValue";
			this.labelPastTimeValue.Size = new System.Drawing.Size(51, 13);
			this.labelPastTimeValue.TabIndex = 15;
			this.labelPastTimeValue.Text = "00:00:00";
			// 
			// labelRemainingTimeValue
			// 
			this.labelRemainingTimeValue.AutoSize = true;
			this.labelRemainingTimeValue.Location = new System.Drawing.Point(130, 136);
			this.labelRemainingTimeValue.Name = "labelRemainingTimeValue";
			this.labelRemainingTimeValue.Size = new System.Drawing.Size(51, 13);
			this.labelRemainingTimeValue.TabIndex = 17;
			this.labelRemainingTimeValue.Text = "00:00:00";
			// 
			// labelRemainingTimeCaption
			// 
			this.labelRemainingTimeCaption.AutoSize = true;
			this.labelRemainingTimeCaption.Location = new System.Drawing.Point(3, 136);
			this.labelRemainingTimeCaption.Name = "labelRemainingTimeCaption";
			this.labelRemainingTimeCaption.Size = new System.Drawing.Size(129, 13);
			this.labelRemainingTimeCaption.TabIndex = 16;
			this.labelRemainingTimeCaption.Text = "Времени осталось[msg]:";
			// 
			// timer
			// 
			this.timer.Interval = 1000;
			// 
			// labelUploadStatus
			// 
			this.labelUploadStatus.AutoSize = true;
			this.labelUploadStatus.Location = new System.Drawing.Point(86, 69);
			this.labelUploadStatus.Name = "labelUploadStatus";
			this.labelUploadStatus.Size = new System.Drawing.Size(32, 13);
			this.labelUploadStatus.TabIndex = 19;
			this.labelUploadStatus.Text = "None";
			// 
			// labelStatusCaption
			// 
			this.labelStatusCaption.AutoSize = true;
			this.labelStatusCaption.Location = new System.Drawing.Point(3, 69);
			this.labelStatusCaption.Name = "labelStatusCaption";
			this.labelStatusCaption.Size = new System.Drawing.Size(78, 13);
			this.labelStatusCaption.TabIndex = 18;
			this.labelStatusCaption.Text = "Upload Status:";
			// 
			// labelSizeCaption
			// 
			this.labelSizeCaption.AutoSize = true;
			this.labelSizeCaption.Location = new System.Drawing.Point(3, 158);
			this.labelSizeCaption.Name = "labelSizeCaption";
			this.labelSizeCaption.Size = new System.Drawing.Size(95, 13);
			this.labelSizeCaption.TabIndex = 20;
			this.labelSizeCaption.Text = "Выгружено[msg]:";
			// 
			// labelUploadBytes
			// 
			this.labelUploadBytes.AutoSize = true;
			this.labelUploadBytes.Location = new System.Drawing.Point(104, 158);
			this.labelUploadBytes.Name = "labelUploadBytes";
			this.labelUploadBytes.Size = new System.Drawing.Size(35, 13);
			this.labelUploadBytes.TabIndex = 21;
			this.labelUploadBytes.Text = "0 of 0";
			// 
			// UploadInfoControl
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.Controls.Add(this.labelUploadBytes);
			this.Controls.Add(this.labelSizeCaption);
			this.Controls.Add(this.labelUploadStatus);
			this.Controls.Add(this.labelStatusCaption);
			this.Controls.Add(this.labelRemainingTimeValue);
			this.Controls.Add(this.labelRemainingTimeCaption);
			this.Controls.Add(this.labelPastTimeValue);
			this.Controls.Add(this.labelPastTimeCaption);
			this.Controls.Add(this.labelSpeedValue);
			this.Controls.Add(this.labelSpeedCaption);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelUploadingRevision);
			this.Controls.Add(this.labelUploadRevisionCaption);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.Name = "UploadInfoControl";
			this.Size = new System.Drawing.Size(330, 176);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public UploadInfoControl()
		{
			InitializeComponent();
	
			// Formats TimeSpan values for display, so five seconds appears as "00:00:05".
			_TimeConverter = new TimeSpanConverter();

			LinkHandlers();
		}
		//------------------------------------------------------
		private void LinkHandlers()
		{
			timer.Tick += new EventHandler(timer_Tick);
		}
		//------------------------------------------------------
		private void timer_Tick(object sender, EventArgs e)
		{
			TimeSpan pastTime = DateTime.Now.Subtract(beginTime);
			// Rebuilding from the hours, minutes and seconds parts drops milliseconds and also
			// whole days, so 1 day 2 hours shows as 02:00:00.
			pastTime = new TimeSpan(pastTime.Hours, pastTime.Minutes, pastTime.Seconds);
			labelPastTimeValue.Text = _TimeConverter.ConvertToInvariantString(pastTime);
			
			TimeSpan remainingTime = endTime.Subtract(DateTime.Now);
			// Once the end time has passed, the display stays at 00:00:00 instead of going
			// negative.
			if (remainingTime.Ticks > 0)
			{
				remainingTime = new TimeSpan(remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
			}
			else
			{
				remainingTime = new TimeSpan(0);
			}
			labelRemainingTimeValue.Text = _TimeConverter.ConvertToInvariantString(remainingTime);				
		}
		//------------------------------------------------------
		public void UpdateProgressInfo(UploadProgressInfo progress)
		{
			// "сбрасывает" интерфейс в исходное состояние, в случае если передается битый контейнер
			if ((progress == null) || 
				(progress.Status == UploadProgressStatus.None))
			{
				ResetProgress();
				return;
			}

			if (progress.Revision != null)
			{
				labelUploadingRevision.Text =
					string.Format("upload revision for [{0}].[{1}] DateCreated - {2}, ",
					progress.Revision.Instance, progress.Revision.Database, progress.Revision.StartCreateTS);
			}
			labelUploadStatus.Text = GetStatusText(progress.Status);
			labelUploadBytes.Text = GetBytesText(progress.UploadedByteCount, progress.ApproximateTotalByteCount);

			beginTime = progress.StartUploadTime;

			endTime = progress.EndUploadTime;

			// The timer keeps running after this call and stops only in ResetProgress.
			timer.Enabled = true;

			// ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum..Maximum,
			// which default to 0..100.
			progressBar.Value = progress.Percent;

			if (progress.CurrentSpeed <= 0)
			{
				labelSpeedValue.Text = "<not defined>";
			}
			else
			{
				labelSpeedValue.Text = string.Format("{0} Kb/sec", progress.CurrentSpeed/i1Kb);	
			}
		}
		//------------------------------------------------------
		public void ResetProgress()
		{
			labelUploadingRevision.Text = "<none>";
			labelUploadStatus.Text = GetStatusText(UploadProgressStatus.None);
			timer.Enabled = false;
			progressBar.Value = 0;
			labelSpeedValue.Text = "<not defined>";
			labelPastTimeValue.Text = 
				_TimeConverter.ConvertToInvariantString(new TimeSpan());
			labelRemainingTimeValue.Text = 
				_TimeConverter.ConvertToInvariantString(new TimeSpan());
			labelUploadBytes.Text = GetBytesText(0, 0);
		}
		//------------------------------------------------------
		private string GetStatusText(UploadProgressStatus status)
		{
			switch (status)
			{
				case UploadProgressStatus.None:
					return "None";
				case UploadProgressStatus.Preparing:
					return "Preparing";
				case UploadProgressStatus.Uploading:
					return "Uploading";
				case UploadProgressStatus.Pending:
					return "Pending";
				default:
					// An unlisted status throws, with its numeric value as the message.
					throw new NotImplementedException(((int)status).ToString());
			}
		}
		//------------------------------------------------------
		private string GetBytesText(long uploadedCount, long total)
		{
			// Raises the total to the uploaded count when that count exceeds it, so 1500 uploaded
			// against an approximate 1200 shows "1500 of 1500 bytes".
			if (uploadedCount > total)
			{
				total = uploadedCount;
			}
			return string.Format("{0} of {1} bytes", uploadedCount,total);
		}
	}
}
