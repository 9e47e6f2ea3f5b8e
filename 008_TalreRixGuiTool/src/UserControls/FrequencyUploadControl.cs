/*
 * Lets the user choose whether every daily execution time of a schedule is uploaded to cloud
 * storage, or only a chosen subset. The times appear as "HH:mm" strings in two sorted list boxes,
 * and the user moves them between the boxes with Add/Remove or by double-clicking. Init must run
 * before Add or Remove is used, because those handlers write straight into the shared _Schedule.
 * Each mode change, Add or Remove clears ScheduleTime.UploadTimes and refills it from
 * GetUploadTimes. The plan limits in AppState decide whether the all-revisions mode can be chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.GuiTool.ServiceObjects;
using CloudBLL.BLL;

namespace TalreRix.GuiTool.UserControls
{
    public partial class FrequencyUploadControl : UserControl
    {
        /// <summary>
        /// Set by Init and rewritten by the handlers; stays null until Init runs.
        /// </summary>
        ScheduleTime _Schedule;
        /// <summary>
        /// Parses the "HH:mm" list strings back into TimeSpan values in GetUploadTimes.
        /// </summary>
        TimeSpanConverter _TimeConverter;

        private const int I_COL_CHECK = 0;
        private const int I_COL_TIME = 1;

        public FrequencyUploadControl()
        {
            InitializeComponent();

            // Handlers are linked before the radio is checked, so the check below runs
            // radioMode_CheckedChanged and sets the initial enabled state; _Schedule is still
            // null, so the schedule is not touched.
            LinkHandlers(); 

            _TimeConverter = new TimeSpanConverter();

            radioAllRevisions.Checked = true;
        }

        private void LinkHandlers()
        {
            radioAllRevisions.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            radioSelectedRevisions.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            buttonRemove.Click += new EventHandler(buttonRemove_Click);
            listAvailableRevisions.SelectedIndexChanged += new EventHandler(listAvailableRevisions_SelectedIndexChanged);
            listUploadRevisions.SelectedIndexChanged += new EventHandler(listUploadRevisions_SelectedIndexChanged);
            listAvailableRevisions.MouseDoubleClick += new MouseEventHandler(listAvailableRevisions_MouseDoubleClick); 
            listUploadRevisions.MouseDoubleClick += new MouseEventHandler(listUploadRevisions_MouseDoubleClick);
     
        }

        /// <summary>
        /// PerformClick does nothing while the button is disabled, so a double-click respects the
        /// current mode and selection.
        /// </summary>
        void listAvailableRevisions_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            buttonAdd.PerformClick();
        }

        void listUploadRevisions_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            buttonRemove.PerformClick();
        }

        void listAvailableRevisions_SelectedIndexChanged(object sender, EventArgs e)
        {
            ActivateButtons();
        }

        void listUploadRevisions_SelectedIndexChanged(object sender, EventArgs e)
        {
            ActivateButtons();
        }

        /// <summary>
        /// Both radios share this handler, and switching mode raises CheckedChanged on both.
        /// </summary>
        void radioMode_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton rb = (System.Windows.Forms.RadioButton)sender;
            // Only the radio that became checked goes on, so the work is not done twice.
            if (!rb.Checked)
            {
                return;
            }
            // The lists can be edited only in selected mode.
            listAvailableRevisions.Enabled = radioSelectedRevisions.Checked;
            listUploadRevisions.Enabled = radioSelectedRevisions.Checked;
            ActivateButtons();
            if (_Schedule != null)
            {
                // In all mode this stores every execution time; in selected mode it stores the
                // contents of the upload list.
                _Schedule.UploadTimes.Clear();
                _Schedule.UploadTimes.AddRange(GetUploadTimes());
            }
        }

        private void ActivateButtons()
        {
            buttonAdd.Enabled = radioSelectedRevisions.Checked && listAvailableRevisions.SelectedIndex >= 0;
            buttonRemove.Enabled = radioSelectedRevisions.Checked && listUploadRevisions.SelectedIndex >= 0;
        }

        void buttonAdd_Click(object sender, EventArgs e)
        {
            if (listAvailableRevisions.SelectedItem == null)
            {
                return;
            }

            // Items are always strings made by FormatTime.
            string sTime = (string)listAvailableRevisions.SelectedItem;
            int previousIndex = listAvailableRevisions.SelectedIndex;
            listAvailableRevisions.Items.RemoveAt(previousIndex);

            if (listAvailableRevisions.Items.Count > 0)
            {
                // Keeps the selection at the same position, or steps back one if the last item was
                // removed; with 3 items and index 2 removed, index 1 is selected.
                listAvailableRevisions.SelectedIndex = previousIndex < listAvailableRevisions.Items.Count ? previousIndex : previousIndex - 1;
            }

            // The list is sorted, and zero-padded "HH:mm" strings sort in time order, so "09:05"
            // lands before "14:00".
            listUploadRevisions.Items.Add(sTime);

            _Schedule.UploadTimes.Clear();
            _Schedule.UploadTimes.AddRange(GetUploadTimes()); 
        }

        void buttonRemove_Click(object sender, EventArgs e)
        {
            if (listUploadRevisions.SelectedItem == null)
            {
                return;
            }
               
            string sTime = (string)listUploadRevisions.SelectedItem;
            listAvailableRevisions.Items.Add(sTime);
            
            int previousIndex = listUploadRevisions.SelectedIndex;
            listUploadRevisions.Items.RemoveAt(previousIndex);

            if (listUploadRevisions.Items.Count > 0)
            {
                listUploadRevisions.SelectedIndex = previousIndex < listUploadRevisions.Items.Count ? previousIndex : previousIndex - 1;
            }

            _Schedule.UploadTimes.Clear();
            _Schedule.UploadTimes.AddRange(GetUploadTimes()); 
        }

        /// <summary>
        /// Stores the schedule, rebuilds both lists from the day's execution times and picks the
        /// mode from the plan and the stored upload times.
        /// </summary>
        public void Init(TalreRix.SharedLocalBLL.DAL.ScheduleTime schedule, AppState state)
        {
            _Schedule = schedule;
            
            labelPlain.Text = GetPlainText(state); 

            listAvailableRevisions.Items.Clear();
            listUploadRevisions.Items.Clear();

            TimeSpan[] times = schedule.GetExecutionTimesForDay(); 

            if (CanUploadAllRevision(state))
            {
                // Only the count is compared; with 4 execution times, either 0 or 4 stored upload
                // times means all mode.
                if (_Schedule.UploadTimes.Count == 0 || _Schedule.UploadTimes.Count == times.Length)
                {
                    SetAllRevisionsMode(times);
                }
                else
                {
                    SetSelectedRevisionsMode(schedule, times);
                }
            }
            else
            {
                // The plan cannot cover every execution, so only selected mode is offered.
                radioAllRevisions.Enabled = false;
                SetSelectedRevisionsMode(schedule, times);
            }

            if (listAvailableRevisions.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which refreshes the button
                // states.
                listAvailableRevisions.SelectedIndex = 0; 
            }

            if (listUploadRevisions.Items.Count > 0)
            {
                listUploadRevisions.SelectedIndex = 0; 
            }
        }

        /// <summary>
        /// Every time goes into the available list, and the upload list stays empty; if the radio
        /// is already checked, no CheckedChanged fires and UploadTimes keeps its stored value.
        /// </summary>
        private void SetAllRevisionsMode(TimeSpan[] times)
        {
            radioAllRevisions.Enabled = true;
            radioAllRevisions.Checked = true; 

            foreach (TimeSpan time in times)
            {
                listAvailableRevisions.Items.Add(FormatTime(time));
            }
        }

        /// <summary>
        /// Detaching the handlers stops radioMode_CheckedChanged from overwriting UploadTimes with
        /// the still-empty upload list before it is filled below.
        /// </summary>
        private void SetSelectedRevisionsMode(ScheduleTime schedule, TimeSpan[] times)
        {
            //let's disable handlers, we don't need them here
            radioAllRevisions.CheckedChanged -= new EventHandler(radioMode_CheckedChanged);
            radioSelectedRevisions.CheckedChanged -= new EventHandler(radioMode_CheckedChanged);

            radioSelectedRevisions.Checked = true; 

            radioAllRevisions.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            radioSelectedRevisions.CheckedChanged += new EventHandler(radioMode_CheckedChanged);

            listAvailableRevisions.Enabled = true;
            listUploadRevisions.Enabled = true;
            ActivateButtons();

            foreach (TimeSpan time in times)
            {
                // A time goes to the upload list only if it exactly equals a stored upload time.
                if (schedule.UploadTimes.Contains(time))
                {
                    listUploadRevisions.Items.Add(FormatTime(time));
                }
                else
                {
                    listAvailableRevisions.Items.Add(FormatTime(time));
                }
            }
        }

        /// <summary>
        /// A null state gives false, and MaxRevFrequency 0 means no limit; with 3 daily times and a
        /// limit of 2, the result is false.
        /// </summary>
        private bool CanUploadAllRevision(AppState state)
        {
            if (state == null)
            {
                return false; 
            }
            if (state.MaxRevFrequency == 0)
            {
                return true; 
            }
            TimeSpan[] times = _Schedule.GetExecutionTimesForDay(); 
            return times.Length <= state.MaxRevFrequency;
        }

        /// <summary>
        /// A null state gives an empty label; for Week and Month nothing is appended, so the
        /// sentence ends after "storage ".
        /// </summary>
        private string GetPlainText(AppState state)
        {
            if (state == null)
            {
                return ""; 
            }
            string sPlain = "Your plan allow you to upload backups to the cloud backup storage ";

            switch (state.FrequencyMeasure)
            {
                case QuotaSizeType.Hour:
                    sPlain += "hourly.";
                    break;
                case QuotaSizeType.Day:
                     if (state.MaxRevFrequency == 1)
                    {
                        sPlain += "once a day.";
                    }
                     else  if (state.MaxRevFrequency == 2)
                     {
                         sPlain += "twice a day."; 
                     } 
                     else
                     {
                         // For example, a limit of 3 gives "3 times a day.".
                         sPlain += string.Format("{0} times a day.", state.MaxRevFrequency);
                     }
                    break;
                case QuotaSizeType.Week:
                    break;
                case QuotaSizeType.Month:
                    break; 
            }
 
            return sPlain; 
        }

         internal bool ValidateFields()
        {
            // Only selected mode can end up with nothing to upload.
            if (radioSelectedRevisions.Checked && listUploadRevisions.Items.Count == 0)
            {
                MsgBox.ShowInformation(ParentForm, "Please select revision(s) to upload to the Cloud Storage.");
                return false;
            }
            return true; 
        }  

        private string FormatTime(TimeSpan time)
        {
            // Days and seconds are dropped; 9 h 5 min becomes "09:05".
            return string.Format("{0:d2}:{1:d2}", time.Hours, time.Minutes);
        }

        public TimeSpan[] GetUploadTimes()
        {
            if (radioAllRevisions.Checked)
            {
                // In all mode the schedule is asked directly, whatever the lists hold.
                return _Schedule.GetExecutionTimesForDay();
            }

            List<TimeSpan> list = new List<TimeSpan>();

            foreach (string sTime in listUploadRevisions.Items)
            {
                TimeSpan converted = (TimeSpan)_TimeConverter.ConvertFrom(sTime); 
                list.Add(converted);       
            }

            list.Sort(delegate(TimeSpan t1, TimeSpan t2)
            {
                  // Ascending order, so the result is independent of list order.
                  return t1 < t2 ? -1 : (t1 == t2 ? 0 : 1); 
            } );

            return list.ToArray();
        }
    }
}
