/*
 * Shows a status icon and an HTML summary of the last week's backups, and sizes the control's
 * height to fit the rendered text. SetSummaryInfo fills both parts and makes the browser visible;
 * ClearSummary hides the browser again and removes the icon. Where the browser has no document,
 * rendering falls back to WebBrowserText, and the height it returns sets the size instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalreRix.GuiTool.Utils;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.UserControls.MA
{
    public partial class SummaryInfoControl : UserControl
    {
        public SummaryInfoControl()
        {
            InitializeComponent();
            // The browser stays hidden until SetSummaryInfo has content to show.
            webSummary.Visible = false;
            // Mono's WebBrowser does not support Enabled.
            try
            {
                webSummary.Enabled = false;
            }
            catch (NotSupportedException)
            {
            }
        }

        #region Private Methods

        private void webBrowser1_Resize(object sender, EventArgs e)
        {
        }
        #endregion

        #region Public Methods

        public void ClearSummary()
        {
            webSummary.Visible = false;
            imageStatus.Image = null;
        }

        public void SetSummaryInfo(SummaryInfoQueryResult summary, string headerText, bool isServer)
        {
            var imgList = isServer ? imageListServer : imageListDb;

            // The status's integer value indexes the image list, whose images run ok, warning,
            // error, unknown. GeneralStatus values must therefore map to 0 through 3.
            imageStatus.Image = imgList.Images[(int) summary.GeneralStatus];

            // Disk space saved is the total backup size minus the size on disk, with the saved
            // share in parentheses. For example, 10 GB total and 2.5 GB on disk give "7.50 GB
            // (75.00%)".
            var backupsSize = DataFormater.GetFormatSize(summary.Backups.TotalBackupsSize - summary.Backups.TotalRevisionsSize) + string.Format(" ({0})", DataFormater.GetFormatRatio(summary.Backups.TotalRevisionsSize, summary.Backups.TotalBackupsSize));

            var text2 = string.Format(@"
<div style='font-family:Tahoma;font-size:8.25pt;'>{0}</div>
<table width='600px' style='font-family:Tahoma;font-size:8.25pt;padding-top:15px;;margin-top:15px'>
<tr>
     <td colspan='2' align='left'>
     <b>In the last 7 days</b>
     </td>
</tr>
<tr>
     <td width='150px;' style='padding-left:20px' align='left'><b>Total backups performed:</b></td>
     <td width='450px;' align='left'>{1}</td>
</tr>
<tr>
     <td align='left' style='padding-left:20px'><b>Backups uploaded:</b></td>
     <td align='left'>{2}</td>
</tr>
<tr>
     <td align='left' style='padding-left:20px'><b>Total size of backups:</b></td>
     <td align='left'>{3}</td>
</tr>
<tr>
     <td align='left' style='padding-left:20px'><b>Backups on disk:</b></td>
     <td align='left'>{4}</td>
</tr>
<tr>
     <td align='left' style='padding-left:20px'><b>Disk space saved:</b></td>
     <td align='left'>{5}</td>
</tr>
<tr>
<td colspan='2' align='left' style='padding-top:10px'>
     <b>Current backup status:</b><span style='padding-left:10px'>{6}</span>
</td>
</tr>
</table>",
 headerText,
 summary.Backups.TotalRevisionCount,
 summary.Backups.TotalUploadRevisionCount,
 DataFormater.GetFormatSize(summary.Backups.TotalBackupsSize),
DataFormater.GetFormatSize(summary.Backups.TotalRevisionsSize),
 backupsSize,
 GetCurrentStatusText(summary.CurrentProblemStatus)
 );

            var content = string.Format("<body style='margin-top:8px;'>{0}</body>", text2);
            // An empty DocumentText is assigned first so that a Document can exist before writing.
            // If it is still null afterwards, the plain-text path below is taken.
            if (webSummary.Document == null) 
                webSummary.DocumentText = string.Empty;

            // Mono's WebBrowser has no engine and its Document stays null: the text is shown plain.
            if (webSummary.Document == null)
            {
                // WebBrowserText.Show returns the height taken by the text, and 10 pixels of
                // margin are added to it.
                Size = new Size(Size.Width, WebBrowserText.Show(webSummary, content) + 10);
                webSummary.Visible = true;
                return;
            }

            // OpenNew(true) replaces any earlier summary, so repeated calls don't pile up content.
            webSummary.Document.OpenNew(true);
            webSummary.Document.Write(content);

            if (!string.IsNullOrEmpty(content))
            {
                // The height follows the body's scroll rectangle plus 10 pixels, while the width
                // is kept; 180 pixels of rendered text make the control 190 high.
                Rectangle rec = webSummary.Document.Body.ScrollRectangle;
                Size = new Size(Size.Width, rec.Height + 10);
            }
            else
            {
                Size = new Size(Size.Width, 100);
            }
            webSummary.Visible = true;
        }

        private string GetCurrentStatusText(CurrentProblemStatus status)
        {
            switch (status)
            {
                case CurrentProblemStatus.OK:
                    return "OK. No action is required.";

                case CurrentProblemStatus.Error:
                    return "Some errors occurred. Checking Event Log is recommended.";

                case CurrentProblemStatus.Serios:
                    return "Warning! Serious errors occurred. Please check the Event Log immediately.";

                // Any other status leaves the status line empty after its label.
                default: return string.Empty;
            }
        }

        #endregion
    }
}
