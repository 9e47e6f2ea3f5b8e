using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TalreRix.GuiTool.Utils
{
    /// <summary>
    /// Shows the HTML meant for a WebBrowser that has no browser engine (Mono's, whose Document
    /// stays null) as plain text, in a label inside the browser. Line breaks come from br, div, p,
    /// table rows and tables; table cells are separated by a space; other tags are dropped.
    /// </summary>
    static class WebBrowserText
    {
        /// <returns>The height the text needs at the browser's width, in pixels.</returns>
        public static int Show(WebBrowser browser, string html)
        {
            Label label = browser.Controls.Count > 0 ? browser.Controls[0] as Label : null;
            if (label == null)
            {
                label = new Label();
                label.Dock = DockStyle.Fill;
                label.BackColor = SystemColors.Window;
                label.Padding = new Padding(8);
                browser.Controls.Add(label);
            }
            label.Text = ToPlainText(html);

            Size text = TextRenderer.MeasureText(label.Text, label.Font, new Size(browser.Width - 16, int.MaxValue), TextFormatFlags.WordBreak);
            return text.Height + 16;
        }

        private static string ToPlainText(string html)
        {
            string text = Regex.Replace(html ?? string.Empty, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</(div|p|tr|table)>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</td>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", string.Empty));
            text = Regex.Replace(text, @" *\n *", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
        }
    }
}
