/*
 * Shows one revision's details in a dialog with two tabs: a property grid summary and an event
 * log. When the form is shown, a worker thread fetches the revision's events from the service
 * manager and hands the result back to the UI thread via Invoke. A waiting splash disables the tab
 * control until that result is handled. Selecting an event row puts its message in the text box,
 * and switching tabs rewrites the header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TenTec.Windows.iGridLib;

namespace TalreRix.GuiTool.Forms
{
	public class RevisionDetailsForm : Form
	{
		private IContainer components;
		/// <summary>
		/// Set once in the constructor; only its Id is read later, when the form is shown.
		/// </summary>
		private LocalRevisionInfo Revision;

		/// <summary>
		/// A new thread is created and started each time Shown fires.
		/// </summary>
		private Thread _ThreadRetriveErrors;

		private IServiceManager ServiceWrapper;
		private Button buttonClose;
		private UserControls.WaitingSplash WaitingSplash;
		private TabControl tabControl;
		private TabPage tabDetails;
		private TabPage tabLog;
		private PropertyGrid propertyGrid;
		private Label labelDetails;
		private Label labelEvents;
		private UserControls.WizardHeaderControl wizardHeader;
		private UserControls.General.PanelWithBorder panel;
		private RichTextBox textEvents;
		internal iGrid gridEvents;
		private ImageList imageList;
		private iGCellStyle gridEventsCol2CellStyle;
		private iGColHdrStyle gridEventsCol2ColHdrStyle;
		private iGCellStyle gridEventsCol1CellStyle1;
		private iGColHdrStyle gridEventsCol1ColHdrStyle1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			iGColPattern iGColPattern = new iGColPattern();
			iGColPattern iGColPattern2 = new iGColPattern();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(RevisionDetailsForm));
			gridEventsCol2CellStyle = new iGCellStyle(true);
			gridEventsCol2ColHdrStyle = new iGColHdrStyle(true);
			gridEventsCol1CellStyle1 = new iGCellStyle(true);
			gridEventsCol1ColHdrStyle1 = new iGColHdrStyle(true);
			buttonClose = new Button();
			tabControl = new TabControl();
			tabDetails = new TabPage();
			propertyGrid = new PropertyGrid();
			tabLog = new TabPage();
			gridEvents = new iGrid("IGRID_LICENSE_KEY_PLACEHOLDER");
			imageList = new ImageList(components);
			panel = new UserControls.General.PanelWithBorder();
			textEvents = new RichTextBox();
			labelDetails = new Label();
			labelEvents = new Label();
			wizardHeader = new UserControls.WizardHeaderControl();
			WaitingSplash = new TalreRix.GuiTool.UserControls.WaitingSplash(components);
			tabControl.SuspendLayout();
			tabDetails.SuspendLayout();
			tabLog.SuspendLayout();
			panel.SuspendLayout();
			SuspendLayout();
			gridEventsCol2CellStyle.ImageAlign = iGContentAlignment.MiddleLeft;
			gridEventsCol1CellStyle1.TextAlign = iGContentAlignment.MiddleLeft;
			buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonClose.DialogResult = DialogResult.Cancel;
			buttonClose.Location = new Point(510, 470);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new Size(75, 23);
			buttonClose.TabIndex = 5;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = true;
			tabControl.Controls.Add(tabDetails);
			tabControl.Controls.Add(tabLog);
			tabControl.Location = new Point(10, 70);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new Size(575, 392);
			tabControl.TabIndex = 1;
			tabDetails.Controls.Add(propertyGrid);
			tabDetails.Location = new Point(4, 22);
			tabDetails.Name = "tabDetails";
			tabDetails.Padding = new Padding(3);
			tabDetails.Size = new Size(567, 366);
			tabDetails.TabIndex = 0;
			tabDetails.Text = "Summary";
			tabDetails.UseVisualStyleBackColor = true;
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.Location = new Point(3, 3);
			propertyGrid.Name = "propertyGrid";
			propertyGrid.PropertySort = PropertySort.Categorized;
			propertyGrid.Size = new Size(561, 360);
			propertyGrid.TabIndex = 2;
			propertyGrid.ToolbarVisible = false;
			tabLog.Controls.Add(gridEvents);
			tabLog.Controls.Add(panel);
			tabLog.Controls.Add(labelDetails);
			tabLog.Controls.Add(labelEvents);
			tabLog.Location = new Point(4, 22);
			tabLog.Name = "tabLog";
			tabLog.Padding = new Padding(3);
			tabLog.Size = new Size(567, 366);
			tabLog.TabIndex = 1;
			tabLog.Text = "Log";
			tabLog.UseVisualStyleBackColor = true;
			gridEvents.Redraw = false;
			gridEvents.Anchor = (AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top);
			gridEvents.BorderStyle = iGBorderStyle.Flat;
			iGColPattern.AllowGrouping = false;
			iGColPattern.AllowMoving = false;
			iGColPattern.AllowSizing = false;
			iGColPattern.CellStyle = gridEventsCol2CellStyle;
			iGColPattern.ColHdrStyle = gridEventsCol2ColHdrStyle;
			iGColPattern.Width = 22;
			iGColPattern2.AllowGrouping = false;
			iGColPattern2.AllowMoving = false;
			iGColPattern2.AllowSizing = false;
			iGColPattern2.CellStyle = gridEventsCol1CellStyle1;
			iGColPattern2.ColHdrStyle = gridEventsCol1ColHdrStyle1;
			iGColPattern2.Text = "Date";
			iGColPattern2.Width = 130;
			gridEvents.Cols.AddRange(new iGColPattern[2]
			{
				iGColPattern,
				iGColPattern2
			});
			gridEvents.DefaultRow.Height = 18;
			gridEvents.GridLines.Mode = iGGridLinesMode.None;
			gridEvents.Header.Height = 20;
			gridEvents.ImageList = imageList;
			gridEvents.Location = new Point(4, 22);
			gridEvents.Name = "gridEvents";
			gridEvents.ReadOnly = true;
			gridEvents.RowMode = true;
			gridEvents.Size = new Size(155, 339);
			gridEvents.TabIndex = 16;
			gridEvents.Redraw = true;
			imageList.ImageStream = (ImageListStreamer)componentResourceManager.GetObject("imageList.ImageStream");
			imageList.TransparentColor = Color.Transparent;
			imageList.Images.SetKeyName(0, "bullet_green_4618.png");
			imageList.Images.SetKeyName(1, "bullet_orange_3862.png");
			imageList.Images.SetKeyName(2, "bullet_red_7445.png");
			panel.BackColor = SystemColors.Control;
			panel.Controls.Add(textEvents);
			panel.Location = new Point(174, 22);
			panel.Name = "panel";
			panel.Padding = new Padding(2, 1, 1, 1);
			panel.Size = new Size(387, 339);
			panel.TabIndex = 15;
			textEvents.BorderStyle = BorderStyle.None;
			textEvents.Dock = DockStyle.Fill;
			textEvents.Location = new Point(2, 1);
			textEvents.Name = "textEvents";
			textEvents.ReadOnly = true;
			textEvents.Size = new Size(384, 337);
			textEvents.TabIndex = 0;
			textEvents.Text = "";
			labelDetails.AutoSize = true;
			labelDetails.Location = new Point(177, 6);
			labelDetails.Name = "labelDetails";
			labelDetails.Size = new Size(39, 13);
			labelDetails.TabIndex = 14;
			labelDetails.Text = "Details";
			labelEvents.AutoSize = true;
			labelEvents.Location = new Point(3, 6);
			labelEvents.Name = "labelEvents";
			labelEvents.Size = new Size(70, 13);
			labelEvents.TabIndex = 12;
			labelEvents.Text = "Summary List";
			wizardHeader.BackColor = SystemColors.Window;
			wizardHeader.Description = "Database backup details.";
			wizardHeader.DescriptionLocation = new Point(45, 25);
			wizardHeader.Dock = DockStyle.Top;
			wizardHeader.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			wizardHeader.Location = new Point(0, 0);
			wizardHeader.MinimumSize = new Size(0, 60);
			wizardHeader.Name = "wizardHeader";
			wizardHeader.Size = new Size(594, 62);
			wizardHeader.TabIndex = 0;
			wizardHeader.TabStop = false;
			wizardHeader.Title = "Summary";
			wizardHeader.TitleFont = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 204);
			wizardHeader.TitleLocation = new Point(30, 10);
			AutoScaleMode = AutoScaleMode.Inherit;
			CancelButton = buttonClose;
			ClientSize = new Size(594, 502);
			Controls.Add(wizardHeader);
			Controls.Add(tabControl);
			Controls.Add(buttonClose);
			DoubleBuffered = true;
			Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(600, 530);
			Name = "RevisionDetailsForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Details";
			tabControl.ResumeLayout(false);
			tabDetails.ResumeLayout(false);
			tabLog.ResumeLayout(false);
			tabLog.PerformLayout();
			panel.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Reaches the property grid's non-public gridView field by reflection and calls its
		/// MoveSplitterTo with x. Any failure, including a missing field or method, is reported
		/// without showing it and then swallowed.
		/// </summary>
		private static void MoveSplitterTo(PropertyGrid grid, int x)
		{
			try
			{
				FieldInfo field = typeof(PropertyGrid).GetField("gridView", BindingFlags.Instance | BindingFlags.NonPublic);
				field.FieldType.GetMethod("MoveSplitterTo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(field.GetValue(grid), new object[1]
				{
					x
				});
			}
			catch (Exception e)
			{
				ExceptionManager.TrySendReport(e, false);
			}
		}

		/// <summary>
		/// InitializeComponent must run before LinkHandlers and the property grid setup, because
		/// both use controls it creates.
		/// </summary>
		public RevisionDetailsForm(LocalRevisionInfo revision, IServiceManager serviceManager)
		{
			Revision = revision;
			ServiceWrapper = serviceManager;
			InitializeComponent();
			LinkHandlers();
			propertyGrid.SelectedObject = new RevisionProperties(revision);
			propertyGrid.ViewForeColor = Color.FromArgb(0, SystemColors.WindowText);
			SetTitle();
		}

		private void LinkHandlers()
		{
			base.Shown += RevisionDetailsForm_Shown;
			base.FormClosed += RevisionDetailsForm_FormClosed;
			gridEvents.CurCellChanged += gridEvents_CurCellChanged;
			gridEvents.DynamicForeColor += gridEvents_DynamicForeColor;
			tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
		}

		private void RevisionDetailsForm_Shown(object sender, EventArgs e)
		{
			MoveSplitterTo(propertyGrid, 150);
			// The id is read on the UI thread and captured by the worker, so the worker does not
			// touch Revision.
			int revisionId = Revision.Id;
			_ThreadRetriveErrors = new Thread(delegate()
			{
				EventListQueryResult oResult = ServiceWrapper.GetEventsFor(revisionId);
				// The form can close between this check and Invoke; the two catches cover that
				// race. The result is then dropped, so the splash is never deactivated.
				if (!base.Disposing && IsHandleCreated)
				{
					try
					{
						this.Invoke(new MethodInvoker(delegate
						{
							AfterRetriveEvents(oResult);
						}));
					}
					catch (ObjectDisposedException)
					{
					}
					catch (InvalidOperationException)
					{
					}
				}
			});
			// The splash is activated before the thread starts, so the Deactivate call in
			// AfterRetriveEvents always comes after it.
			WaitingSplash.SetDisabledControls(tabControl);
			WaitingSplash.Activate(this, "Please wait. Working.");
			_ThreadRetriveErrors.Start();
		}

		private void RevisionDetailsForm_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		private void gridEvents_CurCellChanged(object sender, EventArgs e)
		{
			if (gridEvents.CurRow == null)
				return;
			// Rows get their EventsInfo tag in FillEventList; an untagged row leaves the text
			// unchanged.
			EventsInfo eventsInfo = gridEvents.CurRow.Tag as EventsInfo;
			if (eventsInfo == null)
				return;
			textEvents.Text = eventsInfo.Message;
		}

		private void gridEvents_DynamicForeColor(object sender, iGDynamicColorEventArgs e)
		{
			// Colours every event that is not Information red.
			EventsInfo eventsInfo = gridEvents.Rows[e.RowIndex].Tag as EventsInfo;
			if (eventsInfo != null && eventsInfo.Severity != EventsType.Information)
			{
				e.Color = Color.Red;
			}
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetTitle();
		}

		/// <summary>
		/// Runs on the UI thread. On an error it shows the message and leaves the grid as it was.
		/// </summary>
		private void AfterRetriveEvents(EventListQueryResult result)
		{
			WaitingSplash.Deactivate();
			if (!string.IsNullOrEmpty(result.Error))
			{
				MsgBox.ShowError(this, result.Error);
				return;
			}
			List<EventsInfo> list = new List<EventsInfo>();
			foreach (SerializableEventsInfo eventsInfo in result.Events)
			{
				list.Add(new EventsInfo(eventsInfo));
			}
			FillEventList(list.ToArray());
		}

		private void FillEventList(EventsInfo[] events)
		{
			gridEvents.Rows.Clear();
			foreach (EventsInfo eventsInfo in events)
			{
				iGRow item = gridEvents.Rows.Add();
				// Severity minus one picks the image. For example, a severity whose value is 1
				// gets image 0, the first of the three bullet images.
				item.Cells[0].ImageIndex = (int)(eventsInfo.Severity - 1);
				item.Cells[1].Value = eventsInfo.Date.Local;
				item.Tag = eventsInfo;
			}
			// With no events, the grid has no current row and the details text is not changed.
			if (gridEvents.Rows.Count > 0)
			{
				gridEvents.CurRow = gridEvents.Rows[0];
			}
		}

		/// <summary>
		/// Called from the constructor and on every tab change, so the header always matches the
		/// selected tab.
		/// </summary>
		private void SetTitle()
		{
			if (tabControl.SelectedTab == tabDetails)
			{
				wizardHeader.Title = "Summary";
				wizardHeader.Description = "Database backup details.";
			}
			else
			{
				wizardHeader.Title = "Log";
				wizardHeader.Description = "Database backup event log.";
			}
		}
	}
}
