/*
 * Lets the user pick how revisions are uploaded: once a day at a chosen time, every day from a
 * start time repeating every N hours, or at a custom set of half-hour times. The constructor fills
 * every time list with the same "HH:mm" strings, wires the handlers, and then selects the
 * once-a-day option. Choosing a radio button enables only the matching inputs. The custom lists
 * move times between "available" and "scheduled" so that a time sits in only one of them.
 * GetScheduleTime turns the inputs into a ScheduleTime and SetScheduleTime loads one back in, with
 * TimeSpanConverter parsing the shared text format both ways.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TalreRix.SharedLocalBLL.DAL;
using System.ComponentModel;

namespace TalreRix.GuiTool.UserControls
{
	/// <summary>
	/// Control that allows to specify the schedule to upload the revision at
	/// </summary>
	public class ScheduleControl : UserControl
	{
		RadioButton radioOnceDay;
		Label labelOnceDayTime;
		ComboBox comboOnceDay;
		RadioButton radioEveryHours;
		Label labelEveryHourTime;
		RadioButton radioCustom;
		ComboBox comboEveryDay;
		ComboBox comboHourStep;
		Label label1;
		Panel panel1;
		ListBox listUploadTimes;
		Label labelUploadRevision;
		Button buttonRemoveCustomTime;
		Button buttonAddCustomTime;
		ListBox listAvailableTimes;
		Label labelAvRevision;
		Label label2;
		IContainer components;
		/// <summary>
		/// Parses the "HH:mm" text shown in the combos and lists back into TimeSpan values, and
		/// formats spans for TimeDescription.
		/// </summary>
		TimeSpanConverter TimeConverter;

		protected override void Dispose(bool disposing)
		{
			// Child components are released only on an explicit Dispose, not when called from a
			// finalizer.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		void InitializeComponent()
		{
			this.radioOnceDay = new RadioButton();
			this.labelOnceDayTime = new Label();
			this.comboOnceDay = new ComboBox();
			this.radioEveryHours = new RadioButton();
			this.labelEveryHourTime = new Label();
			this.radioCustom = new RadioButton();
			this.comboEveryDay = new ComboBox();
			this.comboHourStep = new ComboBox();
			this.label1 = new Label();
			this.panel1 = new Panel();
			this.label2 = new Label();
			this.listUploadTimes = new ListBox();
			this.labelUploadRevision = new Label();
			this.buttonRemoveCustomTime = new Button();
			this.buttonAddCustomTime = new Button();
			this.listAvailableTimes = new ListBox();
			this.labelAvRevision = new Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioOnceDay
			// 
			this.radioOnceDay.AutoSize = true;
			this.radioOnceDay.Location = new Point(3, 3);
			this.radioOnceDay.Name = "radioOnceDay";
			this.radioOnceDay.Size = new Size(81, 17);
			this.radioOnceDay.TabIndex = 0;
			this.radioOnceDay.TabStop = true;
			this.radioOnceDay.Text = "&Once a Day";
			this.radioOnceDay.UseVisualStyleBackColor = true;
			// 
			// labelOnceDayTime
			// 
			this.labelOnceDayTime.AutoSize = true;
			this.labelOnceDayTime.Location = new Point(21, 23);
			this.labelOnceDayTime.Name = "labelOnceDayTime";
			this.labelOnceDayTime.Size = new Size(97, 13);
			this.labelOnceDayTime.TabIndex = 1;
			this.labelOnceDayTime.Text = "Select &time of day:";
			// 
			// comboOnceDay
			// 
			this.comboOnceDay.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboOnceDay.FormattingEnabled = true;
			this.comboOnceDay.Location = new Point(124, 20);
			this.comboOnceDay.Name = "comboOnceDay";
			this.comboOnceDay.Size = new Size(120, 21);
			this.comboOnceDay.TabIndex = 2;
			// 
			// radioEveryHours
			// 
			this.radioEveryHours.AutoSize = true;
			this.radioEveryHours.Location = new Point(3, 48);
			this.radioEveryHours.Name = "radioEveryHours";
			this.radioEveryHours.Size = new Size(87, 17);
			this.radioEveryHours.TabIndex = 3;
			this.radioEveryHours.Text = "&Every day at";
			this.radioEveryHours.UseVisualStyleBackColor = true;
			// 
			// labelEveryHourTime
			// 
			this.labelEveryHourTime.AutoSize = true;
			this.labelEveryHourTime.Location = new Point(172, 50);
			this.labelEveryHourTime.Name = "labelEveryHourTime";
			this.labelEveryHourTime.Size = new Size(60, 13);
			this.labelEveryHourTime.TabIndex = 5;
			this.labelEveryHourTime.Text = "t&hen every";
			// 
			// radioCustom
			// 
			this.radioCustom.AutoSize = true;
			this.radioCustom.Location = new Point(3, 74);
			this.radioCustom.Name = "radioCustom";
			this.radioCustom.Size = new Size(86, 17);
			this.radioCustom.TabIndex = 7;
			this.radioCustom.Text = "&Custom Time";
			this.radioCustom.UseVisualStyleBackColor = true;
			// 
			// comboEveryDay
			// 
			this.comboEveryDay.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboEveryDay.FormattingEnabled = true;
			this.comboEveryDay.Location = new Point(96, 47);
			this.comboEveryDay.Name = "comboEveryDay";
			this.comboEveryDay.Size = new Size(70, 21);
			this.comboEveryDay.TabIndex = 4;
			// 
			// comboHourStep
			// 
			this.comboHourStep.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboHourStep.FormattingEnabled = true;
			this.comboHourStep.Location = new Point(238, 47);
			this.comboHourStep.Name = "comboHourStep";
			this.comboHourStep.Size = new Size(70, 21);
			this.comboHourStep.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(314, 50);
			this.label1.Name = "label1";
			this.label1.Size = new Size(42, 13);
			this.label1.TabIndex = 18;
			this.label1.Text = "hour(s)";
			// 
			// panel1
			// 
			this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.listUploadTimes);
			this.panel1.Controls.Add(this.labelUploadRevision);
			this.panel1.Controls.Add(this.buttonRemoveCustomTime);
			this.panel1.Controls.Add(this.buttonAddCustomTime);
			this.panel1.Controls.Add(this.listAvailableTimes);
			this.panel1.Controls.Add(this.labelAvRevision);
			this.panel1.Location = new Point(3, 74);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(389, 226);
			this.panel1.TabIndex = 8;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(18, 20);
			this.label2.Name = "label2";
			this.label2.Size = new Size(362, 13);
			this.label2.TabIndex = 9;
			this.label2.Text = "Click an available time and then click Add to add it to the backup schedule.";
			// 
			// listUploadTimes
			// 
			this.listUploadTimes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.listUploadTimes.FormattingEnabled = true;
			this.listUploadTimes.Location = new Point(253, 59);
			this.listUploadTimes.Name = "listUploadTimes";
			this.listUploadTimes.Size = new Size(120, 160);
			this.listUploadTimes.Sorted = true;
			this.listUploadTimes.TabIndex = 15;
			// 
			// labelUploadRevision
			// 
			this.labelUploadRevision.AutoSize = true;
			this.labelUploadRevision.Location = new Point(250, 43);
			this.labelUploadRevision.Name = "labelUploadRevision";
			this.labelUploadRevision.Size = new Size(83, 13);
			this.labelUploadRevision.TabIndex = 14;
			this.labelUploadRevision.Text = "&Scheduled time:";
			// 
			// buttonRemoveCustomTime
			// 
			this.buttonRemoveCustomTime.Location = new Point(158, 126);
			this.buttonRemoveCustomTime.Name = "buttonRemoveCustomTime";
			this.buttonRemoveCustomTime.Size = new Size(75, 23);
			this.buttonRemoveCustomTime.TabIndex = 13;
			this.buttonRemoveCustomTime.Text = "< &Remove";
			this.buttonRemoveCustomTime.UseVisualStyleBackColor = true;
			// 
			// buttonAddCustomTime
			// 
			this.buttonAddCustomTime.Location = new Point(158, 97);
			this.buttonAddCustomTime.Name = "buttonAddCustomTime";
			this.buttonAddCustomTime.Size = new Size(75, 23);
			this.buttonAddCustomTime.TabIndex = 12;
			this.buttonAddCustomTime.Text = "&Add >";
			this.buttonAddCustomTime.UseVisualStyleBackColor = true;
			// 
			// listAvailableTimes
			// 
			this.listAvailableTimes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.listAvailableTimes.FormattingEnabled = true;
			this.listAvailableTimes.Location = new Point(21, 59);
			this.listAvailableTimes.Name = "listAvailableTimes";
			this.listAvailableTimes.Size = new Size(120, 160);
			this.listAvailableTimes.Sorted = true;
			this.listAvailableTimes.TabIndex = 11;
			// 
			// labelAvRevision
			// 
			this.labelAvRevision.AutoSize = true;
			this.labelAvRevision.Location = new Point(18, 43);
			this.labelAvRevision.Name = "labelAvRevision";
			this.labelAvRevision.Size = new Size(77, 13);
			this.labelAvRevision.TabIndex = 10;
			this.labelAvRevision.Text = "A&vailable time:";
			// 
			// ScheduleControl
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboHourStep);
			this.Controls.Add(this.comboEveryDay);
			this.Controls.Add(this.labelEveryHourTime);
			this.Controls.Add(this.radioEveryHours);
			this.Controls.Add(this.comboOnceDay);
			this.Controls.Add(this.labelOnceDayTime);
			this.Controls.Add(this.radioOnceDay);
			this.Controls.Add(this.radioCustom);
			this.Controls.Add(this.panel1);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			this.MinimumSize = new Size(392, 300);
			this.Name = "ScheduleControl";
			this.Size = new Size(392, 300);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Creates a new instance of the ScheduleControl
		/// </summary>
		public ScheduleControl()
		{
			this.InitializeComponent();
			this.TimeConverter = new TimeSpanConverter();
			// Fill runs before LinkHandlers and the radio is checked after them, so the
			// CheckedChanged handler sees the change and ActivateOnceDayControls sets the initial
			// enabled state.
			this.Fill();
			this.LinkHandlers();
			this.radioOnceDay.Checked = true;
		}

		/// <summary>
		/// Connects event handlers
		/// </summary>
		void LinkHandlers()
		{
			this.buttonAddCustomTime.Click += new EventHandler(buttonAddCustomTime_Click);
			this.buttonRemoveCustomTime.Click += new EventHandler(buttonRemove_Click);

			this.radioOnceDay.CheckedChanged += new EventHandler(radio_CheckedChanged);
			this.radioEveryHours.CheckedChanged += new EventHandler(radio_CheckedChanged);
			this.radioCustom.CheckedChanged += new EventHandler(radio_CheckedChanged);

			// The digit filter is attached only to the once-a-day combo.
			this.comboOnceDay.KeyPress += new KeyPressEventHandler(comboHour_KeyPress);

			this.listAvailableTimes.MouseDoubleClick += new MouseEventHandler(listAvailableTimes_MouseDoubleClick);
			this.listUploadTimes.MouseDoubleClick += new MouseEventHandler(listUploadTimes_MouseDoubleClick);
		}

		void listAvailableTimes_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Double-clicking either list goes through the button click, so moving a time by mouse
			// keeps the same rules as the Add and Remove buttons.
			this.buttonAddCustomTime.PerformClick();
		}

		void listUploadTimes_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.buttonRemoveCustomTime.PerformClick();
		}

		/// <summary>
		/// Allows only digit and column ( : ) in
		/// the times drop-down boxes
		/// </summary>
		void comboHour_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Digits, backspace (0x08) and ':' pass through. Any other key is marked handled, so
			// the combo ignores it.
			if ( !(Char.IsDigit(e.KeyChar) || 
				e.KeyChar == 0x08 || 
				e.KeyChar == ':'))
			{
				e.Handled = true;
			}
		}

		void radio_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton s = (RadioButton)sender;

			// Both the radio being cleared and the one being set raise CheckedChanged. Only the
			// newly checked one switches the control state.
			if (!s.Checked)
				return;

			if (s == this.radioOnceDay)
				this.ActivateOnceDayControls();
			else
			if (s == this.radioEveryHours)
				this.ActivateEveryHourControls();
			else
			if (s == this.radioCustom)
				this.ActivateCustomControls();
		}

		/// <summary>
		/// Fills available time lists, hour combos,
		/// default values etc.
		/// </summary>
		void Fill()
		{
			TimeSpan time = new TimeSpan(0, 0, 0);
			TimeSpan delta = new TimeSpan(0, 30, 0);
			TimeSpan end = new TimeSpan(23, 59, 59);

			// This yields 48 entries, 00:00 through 23:30. The next value, 24:00, is not below
			// 23:59:59, so the loop stops.
			while (time < end)
			{
				string t = this.FormatTime(time);

				this.comboOnceDay.Items.Add(t);
				this.comboEveryDay.Items.Add(t);
				this.listAvailableTimes.Items.Add(t);

				time = time.Add(delta);
			}

			// These are the allowed repeat intervals in hours. Each one divides 24 evenly.
			this.comboHourStep.Items.AddRange(new object[] { 1, 2, 3, 4, 6, 8, 12 });
			this.comboOnceDay.SelectedIndex = 0;
			this.comboEveryDay.SelectedIndex = 0;
			this.comboHourStep.SelectedIndex = 0;
		}

		void buttonAddCustomTime_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.listAvailableTimes.SelectedItem == null)
					return;

				// The selected text is parsed and then reformatted, so the duplicate check and the
				// added item use the same "HH:mm" form as Fill. For example, "9:30" would become
				// "09:30".
				TimeSpan time = (TimeSpan)this.TimeConverter.ConvertFromString(
					this.listAvailableTimes.SelectedItem.ToString());

				string s = this.FormatTime(time);

				if (this.listUploadTimes.Items.Contains(s))
					return;

				this.listUploadTimes.Items.Add(s);
				this.listUploadTimes.SelectedItem = s;
				// The item is removed only after it is added to the other list, so it is never
				// held by both lists or by neither.
				this.listAvailableTimes.Items.Remove(this.listAvailableTimes.SelectedItem);

				this.buttonRemoveCustomTime.Enabled = true;

				// After a move the first remaining item is selected, so repeated Add clicks keep
				// working. When the list is empty, Add is disabled.
				if (this.listAvailableTimes.Items.Count > 0)
					this.listAvailableTimes.SelectedIndex = 0;
				else
					this.buttonAddCustomTime.Enabled = false;
			}
			catch
			{
				// A parse failure is reported to the user instead of being thrown.
				MsgBox.ShowInformation(this, "Please specify a correct time value.");
			}
		}

		/// <summary>
		/// This mirrors the Add handler, moving the selected scheduled time back into the available
		/// list.
		/// </summary>
		void buttonRemove_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.listUploadTimes.SelectedItem == null)
					return;

				TimeSpan time = (TimeSpan)this.TimeConverter.ConvertFromString(
					this.listUploadTimes.SelectedItem.ToString());

				string s = this.FormatTime(time);

				if (this.listAvailableTimes.Items.Contains(s))
					return;

				this.listAvailableTimes.Items.Add(s);
				this.listAvailableTimes.SelectedItem = s;
				this.listUploadTimes.Items.Remove(this.listUploadTimes.SelectedItem);

				this.buttonAddCustomTime.Enabled = true;

				if (this.listUploadTimes.Items.Count > 0)
					this.listUploadTimes.SelectedIndex = 0;
				else
					this.buttonRemoveCustomTime.Enabled = false;
			}
			catch
			{
				MsgBox.ShowInformation(this, "Please specify a correct time value.");
			}
		}

		/// <summary>
		/// Returns the ScheduleTime object 
		/// specified in the form
		/// </summary>
		public ScheduleTime GetScheduleTime()
		{
			ScheduleTime schedule = new ScheduleTime();

			if (this.radioOnceDay.Checked)
			{
				schedule.Type = ScheduleTime.ScheduleType.OnceDay;
				// Any parse or conversion error here is not caught. ValidateFields and
				// TimeDescription catch it; other callers receive the exception.
				schedule.Time = (TimeSpan)this.TimeConverter.ConvertFromInvariantString(this.comboOnceDay.Text);
			}
			else
			if (this.radioEveryHours.Checked)
			{
				schedule.Type = ScheduleTime.ScheduleType.Recurrent;
				schedule.Time = (TimeSpan)this.TimeConverter.ConvertFromInvariantString(this.comboEveryDay.Text);
				// The step combo text is a whole number of hours. For example, "6" becomes a
				// TimeSpan of 6:00:00.
				schedule.Step = new TimeSpan(Convert.ToInt32(this.comboHourStep.Text), 0, 0);
			}
			else
			{
				schedule.Type = ScheduleTime.ScheduleType.Custom;

				// Each scheduled string becomes one CustomTimes entry. The list is sorted, so the
				// entries come out in text order, which for "HH:mm" is also time order.
				foreach (object obj in this.listUploadTimes.Items)
				{
					TimeSpan span = (TimeSpan)this.TimeConverter.ConvertFromInvariantString(obj.ToString());
					schedule.CustomTimes.Add(span);
				}

			}
			return schedule;
		}

		string FormatTime(TimeSpan time)
		{
			// Only the Hours and Minutes parts are used. Days and seconds are dropped, so
			// 1.02:30:15 is shown as "02:30".
			return string.Format("{0:d2}:{1:d2}", time.Hours, time.Minutes);
		}

		/// <summary>
		/// Sets the internal controls accordingly to the schedule
		/// object passed
		/// </summary>
		public void SetScheduleTime(ScheduleTime schedule)
		{
			if (schedule == null)
				return;

			switch (schedule.Type)
			{
				case ScheduleTime.ScheduleType.OnceDay:
					{
						this.radioOnceDay.Checked = true;
						// The selection is cleared before the text is assigned. In a drop-down
						// list, the assigned text then selects the matching item, if one exists.
						this.comboOnceDay.SelectedIndex = -1;
						this.comboOnceDay.Text = this.FormatTime(schedule.Time);
					}
					break;
				case ScheduleTime.ScheduleType.Recurrent:
					{
						this.radioEveryHours.Checked = true;
						this.comboEveryDay.Text = this.FormatTime(schedule.Time);
						// Only the hours part of Step is shown. A step of 6:00:00 selects "6".
						this.comboHourStep.Text = schedule.Step.Hours.ToString();
					}
					break;
				case ScheduleTime.ScheduleType.Custom:
					{
						// Checking the radio first runs ActivateCustomControls. The button states
						// are then computed again below, once the lists reflect the loaded times.
						this.radioCustom.Checked = true;

						foreach (TimeSpan s in schedule.CustomTimes)
						{
							string text = this.FormatTime(s);
							this.listUploadTimes.Items.Add(text);
							// Each loaded time is taken out of the available list so it appears on
							// only one side.
							this.listAvailableTimes.Items.Remove(text);
						}

						this.buttonAddCustomTime.Enabled = this.listAvailableTimes.Items.Count > 0;
						this.buttonRemoveCustomTime.Enabled = this.listUploadTimes.Items.Count > 0;

						if (this.listUploadTimes.Items.Count > 0)
							this.listUploadTimes.SelectedIndex = 0;

						if (this.listAvailableTimes.Items.Count > 0)
							this.listAvailableTimes.SelectedIndex = 0;

					} break;

				default:
					// A schedule type with no branch here raises an exception naming that type.
					throw new NotImplementedException(schedule.Type.ToString());
			}
		}

		/// <summary>
		/// Changes the state of the controls to control
		/// "Once A Day" schedule option
		/// </summary>
		void ActivateOnceDayControls()
		{
			this.comboOnceDay.Enabled = true;
			this.comboEveryDay.Enabled = false;
			this.comboHourStep.Enabled = false;
			this.buttonAddCustomTime.Enabled = false;
			this.buttonRemoveCustomTime.Enabled = false;
			this.listAvailableTimes.Enabled = false;
			this.listUploadTimes.Enabled = false;
		}

		/// <summary>
		/// Changes the state of the controls to control
		/// "Every N Hours" schedule option
		/// </summary>
		void ActivateEveryHourControls()
		{
			this.comboOnceDay.Enabled = false;
			this.comboEveryDay.Enabled = true;
			this.comboHourStep.Enabled = true;
			this.buttonAddCustomTime.Enabled = false;
			this.buttonRemoveCustomTime.Enabled = false;
			this.listAvailableTimes.Enabled = false;
			this.listUploadTimes.Enabled = false;
		}

		/// <summary>
		/// Changes the state of the controls to control
		/// "Custom Time" schedule option
		/// </summary>
		void ActivateCustomControls()
		{
			this.comboOnceDay.Enabled = false;
			this.comboEveryDay.Enabled = false;
			this.comboHourStep.Enabled = false;
			this.listAvailableTimes.Enabled = true;
			this.listUploadTimes.Enabled = true;
			// Add and Remove are enabled only while their source list has items to move.
			this.buttonAddCustomTime.Enabled = this.listAvailableTimes.Items.Count > 0;
			this.buttonRemoveCustomTime.Enabled = this.listUploadTimes.Items.Count > 0;
		}

		/// <summary>
		/// Validates fields in the control and
		/// returns the string with error message is any 
		/// </summary>
		internal string ValidateFields()
		{
			try
			{
				ScheduleTime schedule = this.GetScheduleTime();

				// A custom schedule counts as invalid when no time has been added, even though
				// every value parsed.
				if (schedule.Type == ScheduleTime.ScheduleType.Custom && schedule.CustomTimes.Count == 0)
					return "Please specify a backup time.";

				return string.Empty;
			}
			catch(Exception)
			{
				// The control tied to the failed value gets focus, so the user lands on the field
				// to correct.
				if (this.radioOnceDay.Checked)
					this.comboOnceDay.Focus();

				if (this.radioCustom.Checked)
					this.listAvailableTimes.Focus();

				return "Please specify a correct time value.";
			}
		}

		/// <summary>
		/// Returns the start date. Now it is always Today.
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				return DateTime.Today.Date;
			}
		}

		/// <summary>
		/// Returns the comma-separated list of the execution times for a day
		/// </summary>
		public string TimeDescription()
		{
			try
			{
				ScheduleTime schedule = this.GetScheduleTime();
				string s = string.Empty;
				List<string> times = new List<string>();

				// Each span is written in the converter's invariant form. For example, 6 hours
				// becomes "06:00:00", so the result reads like "06:00:00, 12:00:00".
				foreach (TimeSpan span in schedule.GetExecutionTimesForDay())
					times.Add(this.TimeConverter.ConvertToInvariantString(span));

				s += string.Join(", ", times.ToArray());

				return s;
			}
			catch
			{
				// Any failure while building the schedule gives an empty description instead of an
				// exception.
				return string.Empty;
			}
		}

	}
}
