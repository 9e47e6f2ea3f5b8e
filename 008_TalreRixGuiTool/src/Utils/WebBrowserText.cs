using System;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TalreRix.GuiTool.Utils
{
    /// <summary>
    /// Shows the HTML meant for a WebBrowser that has no browser engine (Mono's, whose Document
    /// stays null) as plain text, in a label laid over the browser that is shown and hidden with
    /// it. Line breaks come from br, div, p, table rows and tables; table cells are separated by a
    /// space; other tags are dropped.
    /// </summary>
    static class WebBrowserText
    {
        /// <returns>The height the browser's host needs to show all the text, in pixels.</returns>
        public static int Show(WebBrowser browser, string html)
        {
            // A label inside the browser would not do: Mono never shows a WebBrowser that was
            // hidden before its window was created, so the label is the browser's sibling.
            Label label = browser.Tag as Label;
            if (label == null)
            {
                label = new Label();
                label.BackColor = SystemColors.Window;
                label.Padding = new Padding(8);
                label.Bounds = browser.Bounds;
                label.Anchor = browser.Anchor;
                label.Dock = browser.Dock;
                browser.Parent.Controls.Add(label);
                label.BringToFront();
                browser.VisibleChanged += delegate { label.Visible = browser.Visible; };
                browser.Tag = label;
            }
            label.Text = ToPlainText(html);
            label.Visible = browser.Visible;

            // The text, the label's padding, and the part of the host around the label.
            using (Graphics graphics = label.CreateGraphics())
                return (int)Math.Ceiling(graphics.MeasureString(label.Text, label.Font, label.Width - 16).Height) + 16
                    + browser.Parent.Height - label.Height;
        }

        private static string ToPlainText(string html)
        {
            string text = Regex.Replace(html ?? string.Empty, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</(div|p|tr|table)>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</td>|<span[^>]*>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", string.Empty));
            text = Regex.Replace(Regex.Replace(text, @" {2,}", " "), @" *\n *", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
        }
    }
}
