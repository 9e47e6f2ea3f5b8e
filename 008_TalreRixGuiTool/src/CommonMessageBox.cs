/*
 * Shows a reusable modal message dialog with text that may carry tagged web links, an icon, a row
 * of buttons and an optional check box. CommonMessageBox holds one shared CommonMessageForm.
 * Callers set the owner, check box, default button or help topic through Settings, and a Show call
 * then runs CustomizeSettings to rebuild the text, buttons and size. After ShowDialog returns,
 * ResetSettings copies the check box into CheckBoxValue for Results and clears the settings for
 * the next call. MsgBox only sets the owner and default button before calling CommonMessageBox.
 * Closing without a button press is refused unless the dialog's result matches one of its buttons,
 * and Ctrl+C copies the dialog as text.
 */
namespace TalreRix.GuiTool
{
    #region NAMESPACES

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using TalreRix.SharedLocalBLL;
    #endregion

    /// <summary>
    /// Form reused for every message. CustomizeSettings must run before each ShowDialog so that bs,
    /// the icon and the size match the new message, because Paint, Closing and Ctrl+C all read
    /// them.
    /// </summary>
    internal class CommonMessageForm : Form
    {
        #region VARIABLES

        /// <summary>
        /// Height of the bottom band that holds the buttons and check box; Paint fills only the
        /// area above it and draws the separator line at its top.
        /// </summary>
        private const int BUTTON_AREA_HEIGHT = 35;
        /// <summary>
        /// Gap between neighbouring buttons; the width formula also counts it once per gap plus
        /// one.
        /// </summary>
        private const int BUTTON_OFFSET = 8;
        /// <summary>
        /// Gap between the right edge of the form and the rightmost button when there are two or
        /// more buttons.
        /// </summary>
        private const int FIRST_BUTTON_OFFSET = 14;
        /// <summary>
        /// Buttons of the current showing, in the order of the ButtonDescription array; replaced on
        /// each CustomizeSettings.
        /// </summary>
        private Button[] bs;
        /// <summary>
        /// Set by any button's Click and cleared by CustomizeSettings; when true, Form_Closing lets
        /// the dialog close without checking its result.
        /// </summary>
        private bool buttonWasPressed;
        private const int MIN_WIDTH = 392;
        /// <summary>
        /// Measured height in pixels of the wrapped message text, set by SetText and used by
        /// Form_Paint to place the icon.
        /// </summary>
        private int StringHeight;
        private MessageBoxIcon IconType;
        private Pen penBorder;
        private string HelpTopic;
        /// <summary>
        /// Check box state copied by CommonMessageBox.ResetSettings after the dialog closes,
        /// because the check box itself is cleared there; CommonMessageBoxResults reads this copy.
        /// </summary>
        internal bool CheckBoxValue;
        /// <summary>
        /// Hidden between showings by ResetSettings; CommonMessageBoxSettings.Activate_Checkbox
        /// shows it and sets its caption.
        /// </summary>
        internal CheckBox checkBox;
        private LinkLabel labelText;
        private Container components;

        #endregion

        #region CONSTRUCTOR

        public CommonMessageForm()
        {
            // The designer controls must exist before LinkHandlers subscribes to labelText.
            InitializeComponent();
            this.penBorder = new Pen(ControlPaint.Light(SystemColors.ControlDark));
            LinkHandlers();
        }

        void LinkHandlers()
        {
            labelText.LinkClicked += new LinkLabelLinkClickedEventHandler(labelText_LinkClicked);
            Paint += new PaintEventHandler(Form_Paint);
            Activated += new EventHandler(Form_Activated);
            Closing += new CancelEventHandler(Form_Closing);
            FormClosed += new FormClosedEventHandler(CommonMessageBox_FormClosed);
            HelpRequested += new HelpEventHandler(Form_HelpRequested);
            HelpButtonClicked += new CancelEventHandler(Form_HelpButtonClicked);
        }

        #endregion

        #region METHODS

        #region COMMON

        /// <summary>
        /// Maps a standard button set to captions and results, leftmost first; '&amp;' marks the
        /// access key letter. Sets not listed here, such as RetryCancel, throw an Exception whose
        /// message is the enum name.
        /// </summary>
        internal void CustomizeSettings(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            ButtonDescription[] bds;
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    bds = new ButtonDescription[] { new ButtonDescription(DialogResult.OK, "OK") };
                    break;
                case MessageBoxButtons.OKCancel:
                    bds = new ButtonDescription[] {
                        new ButtonDescription(DialogResult.OK, "OK"),
                        new ButtonDescription(DialogResult.Cancel, "Cancel")};
                    break;
                case MessageBoxButtons.YesNo:
                    bds = new ButtonDescription[] {
                        new ButtonDescription(DialogResult.Yes, "&Yes"),
                        new ButtonDescription(DialogResult.No, "&No")};
                    break;
                case MessageBoxButtons.YesNoCancel:
                    bds = new ButtonDescription[] {
                        new ButtonDescription(DialogResult.Yes, "&Yes"),
                        new ButtonDescription(DialogResult.No, "&No"),
                        new ButtonDescription(DialogResult.Cancel, "Cancel")};
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    bds = new ButtonDescription[] {
                        new ButtonDescription(DialogResult.Abort, "&Abort"),
                        new ButtonDescription(DialogResult.Retry, "&Retry"),
                        new ButtonDescription(DialogResult.Ignore, "&Ignore")};
                    break;
                default:
                    throw new Exception(buttons.ToString());
            }
            CustomizeSettings(text, bds, icon);
        }

        /// <summary>
        /// Rebuilds the dialog for one showing. The order matters: the text is measured, the
        /// buttons are created and measured to get the form width, and the text is measured again
        /// because the anchored label widened with the form. Only then are the buttons placed,
        /// since their positions depend on the final Width and client height.
        /// </summary>
        internal void CustomizeSettings(string text, ButtonDescription[] buttons, MessageBoxIcon icon)
        {
            // Cleared so that a press or accept/cancel button from the previous showing, whose
            // buttons are removed below, doesn't carry over.
            buttonWasPressed = false;
            this.AcceptButton = null;
            this.CancelButton = null;

            Text = AppInfo.Name;

            IconType = icon;

            SetText(text);

            // remove old buttons
            if (bs != null)
                foreach (Button b in bs)
                    if (Controls.Contains(b))
                        Controls.Remove(b);

            // create new
            bs = new Button[buttons.Length];
            int bsWidth = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                bs[i] = new Button();
                bs[i].Text = buttons[i].Text;
                bs[i].DialogResult = buttons[i].Result;

                // A button keeps its default width unless the caption is wider; then it gets the
                // caption width plus 10, e.g. a caption measuring 90 gives a 100-pixel button.
                int textWidth = (int)this.CreateGraphics().MeasureString(bs[i].Text, this.Font).Width;
                if (bs[i].Width < textWidth)
                    bs[i].Width = textWidth + 10;
                bsWidth += bs[i].Width;
            }
            // Leaves room for the check box, the buttons and one BUTTON_OFFSET per gap plus one.
            // With checkBox.Right at 256 (designer size) and three 75-pixel buttons: 256 + 10 +
            // 225 + 4*8 = 523. A smaller sum leaves the form 392 wide.
            this.Width = checkBox.Right + 10 + bsWidth + ((bs.Length + 1) * BUTTON_OFFSET);
            if (this.Width < MIN_WIDTH)
                this.Width = MIN_WIDTH;

            SetText(text);

            // Buttons are placed right to left; toEnd is the distance from the form's right edge
            // to the left edge of the button being placed.
            int toEnd = 0;
            for (int i = bs.Length - 1; i >= 0; i--)
            {
                bs[i].FlatStyle = FlatStyle.System;
                // A lone button sits BUTTON_OFFSET from the right edge and is centred vertically
                // in the button band; a 23-pixel button sits 6 pixels below the band top.
                if (bs.Length == 1)
                    bs[i].Location = new Point(Width - bs[0].Width - BUTTON_OFFSET,
                        this.ClientRectangle.Height - BUTTON_AREA_HEIGHT +
                        (BUTTON_AREA_HEIGHT - bs[i].Height) / 2);
                else
                {
                    // Example with two 75-pixel buttons and Width 392: the last one gets toEnd 14
                    // + 75 = 89, so x is 303; the first gets 89 + 8 + 75 = 172, so x is 220.
                    toEnd += (i == bs.Length - 1) ? FIRST_BUTTON_OFFSET : BUTTON_OFFSET;
                    toEnd += bs[i].Width;
                    bs[i].Location = new Point(Width - toEnd,
                        this.ClientRectangle.Height - BUTTON_AREA_HEIGHT +
                        (BUTTON_AREA_HEIGHT - bs[i].Height) / 2);
                }
                // Tab order follows the array, after the label (0) and the check box (1).
                bs[i].TabIndex = 2 + i;
                bs[i].Visible = true;
                bs[i].Click += new EventHandler(button_Click);
                bs[i].KeyDown += new KeyEventHandler(button_KeyDown);
                Controls.Add(bs[i]);

                // OK becomes the Enter button and Cancel the Esc button; sets without them, such
                // as Yes/No, leave both null.
                switch (bs[i].DialogResult)
                {
                    case DialogResult.OK:
                        this.AcceptButton = bs[i];
                        break;
                    case DialogResult.Cancel:
                        this.CancelButton = bs[i];
                        break;
                }
            }
            checkBox.Top = this.ClientRectangle.Height - BUTTON_AREA_HEIGHT +
                (BUTTON_AREA_HEIGHT - checkBox.Height) / 2;
            // Reset so that a result left from the previous showing can't satisfy the check in
            // Form_Closing.
            this.DialogResult = DialogResult.None;
            // The focus is also given here, for window systems that show the dialog without
            // activating it.
            this.ActiveControl = DefaultButton;

        }

        #region DESIGNER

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
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.labelText = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // checkBox
            // 
            this.checkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox.AutoSize = true;
            this.checkBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox.Location = new System.Drawing.Point(13, 122);
            this.checkBox.Name = "checkAgain";
            this.checkBox.Size = new System.Drawing.Size(243, 22);
            this.checkBox.TabIndex = 1;
            this.checkBox.Text = "   <Don\'t show this dialog box again>";
            this.checkBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_KeyDown);
            // 
            // labelText
            // 
            this.labelText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelText.BackColor = System.Drawing.Color.Transparent;
            this.labelText.Location = new System.Drawing.Point(58, 24);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(238, 60);
            this.labelText.TabIndex = 0;
            this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommonMessageForm
            // 
            this.ClientSize = new System.Drawing.Size(304, 146);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.checkBox);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Information, Warning and Error share values with Asterisk, Exclamation and Hand, so this
        /// switch covers them too; any other value, such as None, gives null.
        /// </summary>
        Icon MessageIcon
        {
            get
            {
                switch (IconType)
                {
                    case MessageBoxIcon.Asterisk:
                        return SystemIcons.Asterisk;
                    case MessageBoxIcon.Hand: // same as MessageBoxIcon.Error
                        return SystemIcons.Error;
                    case MessageBoxIcon.Exclamation:
                        return SystemIcons.Exclamation;
                    case MessageBoxIcon.Question:
                        return SystemIcons.Question;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Sets the message and sizes the label and form to it. The form height is the label height
        /// plus 70, and the label is then moved down so the measured text sits vertically centred
        /// in it.
        /// </summary>
        void SetText(string text)
        {
            labelText.Text = DetectLinks(text.TrimEnd());

            // Starts from the minimum label height, so a previous, longer message doesn't keep the
            // form tall.
            labelText.Height = 57;

            Graphics gr = labelText.CreateGraphics();
            StringFormat stringFormat = new StringFormat();
            // The whole text is one measured range, wrapped at the label's current width with a
            // 2000-pixel height limit.
            CharacterRange[] characterRanges = { new CharacterRange(0, labelText.Text.Length) };
            stringFormat.SetMeasurableCharacterRanges(characterRanges);
            Region[] stringRegions = new Region[1];

            // Measure string.  
            stringRegions = gr.MeasureCharacterRanges(labelText.Text, labelText.Font,
                new Rectangle(0, 0, labelText.Width, 2000), stringFormat);

            RectangleF measureRect = stringRegions[0].GetBounds(gr);
            int labelHeight = (int)Math.Round((double)measureRect.Height);
            StringHeight = labelHeight;

            // Short texts keep the 57-pixel label; a text within 10 pixels of that height grows
            // the label to the text height plus 20. Example: text 30 high leaves 57 and form
            // Height 127; text 100 high gives a 120 label and form Height 190.
            if (labelHeight >= labelText.Height - 10)
            {
                labelText.Height = labelHeight + 20;
            }
            labelText.Top = (0);
            Height = labelText.Height + 70;

            // Mono draws only the last line of a wrapped LinkLabel whose text is not at its top, so
            // the text is top-aligned and the label moved down to keep it centred.
            labelText.TextAlign = ContentAlignment.TopLeft;
            // Half the spare room goes above the text, and the label is shortened by the same
            // amount: text 30 high in a 57 label gives Top 13 and Height 44.
            labelText.Top = (labelText.Height - labelHeight) / 2;
            labelText.Height -= labelText.Top;
        }

        // Highlights links in form ...<L>link</L>... and removes Link tags
        // The real link address is set into LinkData of the link
        string DetectLinks(string sText)
        {
            // Null or empty text yields an empty label.
            if (string.IsNullOrEmpty(sText)) return string.Empty;
            labelText.Links.Clear();
            for (; ; )
            {
                int pos = sText.IndexOf("http://");
                if (pos < 0) pos = sText.IndexOf("www.");
                if (pos < 0 || pos >= sText.Length) break;
                // The address ends before the next space, comma or apostrophe found after it.
                int endPos = sText.IndexOfAny(new char[] { ' ', ',', '\'' }, pos);
                if (endPos <= 0) endPos = sText.Length - 1;
                if (sText[endPos] == '.') endPos--;
                string link = sText.Substring(pos, endPos - pos);

                // find tags
                pos = sText.LastIndexOf("<", pos);
                if (pos < 0) break;
                endPos = sText.IndexOf(">", pos); endPos = sText.IndexOf(">", endPos + 1);
                if (endPos < 0) break;
                int startTag = sText.IndexOf(">", pos) + 1;
                int endTag = sText.LastIndexOf("<", endPos);
                // Empty content between the tags ends the search.
                if (endTag <= startTag || endPos == sText.Length) break;

                // get test without tags
                string sTmp = sText.Substring(startTag, endTag - startTag);
                // remove tags
                sText = sText.Substring(0, pos) + sTmp + sText.Substring(endPos + 1);
                // link
                labelText.Links.Add(pos, sTmp.Length, link);
            }
            return sText;
        }

        #endregion

        #endregion

        #region EVENTS

        /// <summary>
        /// True only when the check box is both shown and ticked.
        /// </summary>
        public bool CheckBoxChecked { get { return checkBox.Checked && checkBox.Visible; } }

        /// <summary>
        /// Unlike CheckBoxChecked, this ignores whether the check box is visible.
        /// </summary>
        public bool DontShowInFuture
        {
            get { return checkBox.Checked; }
        }

        /// <summary>
        /// Runs on every close. After a button press the close is allowed. A single-button dialog
        /// closes with that button's result whatever caused the close. Otherwise the close is
        /// cancelled unless the form's DialogResult equals one of the buttons' results. WinForms
        /// gives a modal form closed from its title bar the result Cancel, so OK/Cancel closes that
        /// way but Yes/No stays open.
        /// </summary>
        void Form_Closing(object sender, CancelEventArgs e)
        {
            if (buttonWasPressed)
                return;

            if (bs.Length == 1)
            {
                DialogResult = bs[0].DialogResult;
            }
            else
            {
                bool correct = false;
                foreach (Button b in bs)
                {
                    if (b.DialogResult == DialogResult)
                    {
                        correct = true;
                        break;
                    }
                }
                if (!correct)
                    e.Cancel = true;
            }
        }
        /// <summary>
        /// Clears the help topic so the Help button doesn't carry into the next showing.
        /// </summary>
        void CommonMessageBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            SetHelpTopic(string.Empty);
        }

        /// <summary>
        /// Index of the button that gets the focus, so Enter picks it. Out of range means the
        /// first button.
        /// </summary>
        internal int DefaultButtonIndex;

        /// <summary>
        /// Focus target for Enter: index 1 in a Yes/No dialog gives No; 0, negative values and
        /// indexes past the end give the first button; null before any buttons exist.
        /// </summary>
        Button DefaultButton
        {
            get
            {
                if (bs == null || bs.Length == 0)
                    return null;
                return bs[(DefaultButtonIndex > 0 && DefaultButtonIndex < bs.Length) ? DefaultButtonIndex : 0];
            }
        }

        void Form_Activated(object sender, EventArgs e)
        {
            // Focus goes to the default button on every activation, so Enter picks it, for example
            // Yes in a Yes/No dialog.
            if (DefaultButton != null)
                DefaultButton.Focus();
        }

        /// <summary>
        /// Paints the message area above the button band in the window colour, leaves the band in
        /// the form's own colour, and draws the separator line at the band top.
        /// </summary>
        void Form_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rect = this.ClientRectangle;
            rect.Height -= BUTTON_AREA_HEIGHT;
            e.Graphics.FillRectangle(SystemBrushes.Window, rect);
            e.Graphics.DrawLine(penBorder, 0,
                this.ClientRectangle.Height - BUTTON_AREA_HEIGHT,
                Width, this.ClientRectangle.Height - BUTTON_AREA_HEIGHT);

            // message icon
            Icon messageIcon = MessageIcon;
            // A null icon from MessageIcon is reported as an exception naming the icon type.
            if (messageIcon == null)
                throw new Exception("Can not find icon " + IconType.ToString());
            // The icon is centred in the message area and in the margin left of the label: a
            // 32-pixel icon with the label at x 58 gets x 13.
            int iconTop = (this.ClientRectangle.Height - BUTTON_AREA_HEIGHT - messageIcon.Height) / 2;
            int iconLeft = (labelText.Left - messageIcon.Width) / 2;
            // When the text is taller than the icon, the icon moves up: label height 110 and text
            // height 100 give a top of 5.
            if (messageIcon.Height < StringHeight)
            {
                iconTop = (labelText.Height / 2) - (StringHeight / 2);
            }
            e.Graphics.DrawIcon(messageIcon, iconLeft, iconTop);
        }

        void labelText_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        /// <summary>
        /// Wired to every button and to the check box. Ctrl+C copies the title, the message and the
        /// button captions, each block followed by a line of 27 dashes; captions lose their '&amp;'
        /// and are each followed by three spaces, e.g. "Yes   No   ".
        /// </summary>
        void button_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && e.Control)
            {
                // ctrl-C pressing

                string totalText = "";
                string topSep = "";
                for (int i = 0; i < 27; i++)
                    topSep += "-";
                topSep += Environment.NewLine;
                totalText = topSep + this.Text + Environment.NewLine + topSep +
                    labelText.Text + Environment.NewLine + topSep;
                string buttonsText = "";
                foreach (Button b in bs)
                    buttonsText += b.Text.Replace("&", "") + "   ";
                totalText += buttonsText + Environment.NewLine + topSep;

                Clipboard.SetText(totalText);
            }
        }

        void button_Click(object sender, EventArgs e)
        {
            buttonWasPressed = true;
        }

        /// <summary>
        /// Lets code outside the form mark the close as a button press, which skips the result
        /// check in Form_Closing.
        /// </summary>
        internal bool ClosedByButton
        {
            set { buttonWasPressed = value; }
        }

        #region Help
        /// <summary>
        /// The title-bar Help button appears only for a non-empty topic; it can show because the
        /// form has no minimize or maximize box.
        /// </summary>
        public void SetHelpTopic(string topic)
        {
            HelpTopic = topic;
            HelpButton = !string.IsNullOrEmpty(topic);
        }

        void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ViewHelp();
        }

        /// <summary>
        /// Cancelling stops the question-mark cursor mode, so the click goes straight to ViewHelp.
        /// </summary>
        void Form_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ViewHelp();
        }

        void ViewHelp()
        {
        }
        #endregion

        #endregion

        #endregion

    }

    /// <summary>
    /// Options for the next showing of CommonMessageBox; ResetSettings clears the owner, check box,
    /// default button and help topic after each one.
    /// </summary>
    public class CommonMessageBoxSettings
    {
        /// <summary>
        /// Owner window passed to ShowDialog; null leaves WinForms to use the active window.
        /// </summary>
        public IWin32Window Owner;

        private readonly CommonMessageForm Form;
        internal CommonMessageBoxSettings(CommonMessageForm form) { this.Form = form; }

        public void SetHelpTopic(string topic)
        {
            Form.SetHelpTopic(topic);
        }

        public void Activate_Checkbox(string checkboxText)
        {
            Form.checkBox.Visible = true;
            // Three leading spaces, as in the designer caption.
            Form.checkBox.Text = new string(' ', 3) + checkboxText;
        }

        public void Activate_DontShowInFuture()
        {
        }

        /// <summary>
        /// Zero-based index of the button focused in the next showing.
        /// </summary>
        public int DefaultButtonIndex
        {
            set { Form.DefaultButtonIndex = value; }
        }
    }

    /// <summary>
    /// Outcome of the last showing; CheckboxChecked keeps its value until the next showing ends.
    /// </summary>
    public class CommonMessageBoxResults
    {
        private readonly CommonMessageForm Form;
        internal CommonMessageBoxResults(CommonMessageForm form) { this.Form = form; }
        public bool CheckboxChecked { get { return Form.CheckBoxValue; } }
        /// <summary>
        /// Both properties return the same copied value.
        /// </summary>
        public bool DontShowInFuture { get { return CheckboxChecked; } }
    }

    /// <summary>
    /// Dialog window with message text, buttons and may be icon.
    /// It support saving message + buttons to Clipboard by ctrl-C pressing.
    /// </summary>
    public static class CommonMessageBox
    {
        /// <summary>
        /// One form shared by every call; it is created once and reused, so its buttons, text and
        /// size are rebuilt for each call.
        /// </summary>
        private static readonly CommonMessageForm Instance;
        public static readonly CommonMessageBoxSettings Settings;
        public static readonly CommonMessageBoxResults Results;

        #region STATIC METHODS

        /// <summary>
        /// Every Show method follows the same steps: rebuild, show modally with Settings.Owner,
        /// then ResetSettings, so settings made before a call apply to that call only.
        /// </summary>
        public static DialogResult ShowYesNo(string text)
        {
            Instance.CustomizeSettings(text,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult ShowError(string text)
        {
            Instance.CustomizeSettings(text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        /// <summary>
        /// Information shares its value with Asterisk, so the asterisk icon is drawn.
        /// </summary>
        public static DialogResult ShowInformation(string text)
        {
            Instance.CustomizeSettings(text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult ShowExclamation(string text)
        {
            Instance.CustomizeSettings(text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult Show(string text, MessageBoxIcon icon)
        {
            Instance.CustomizeSettings(text,
                MessageBoxButtons.OK, icon);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult Show(string text,
            ButtonDescription[] buttons, MessageBoxIcon icon)
        {
            Instance.CustomizeSettings(text, buttons, icon);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult Show(string text,
            MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Instance.CustomizeSettings(text, buttons, icon);
            DialogResult r = Instance.ShowDialog(Settings.Owner);
            ResetSettings();
            return r;
        }

        public static DialogResult Show(string text,
            MessageBoxButtons buttons, MessageBoxIcon icon, bool showCheckBox)
        {
            if (showCheckBox)
                CommonMessageBox.Settings.Activate_DontShowInFuture();
            return Show(text, buttons, icon);
        }

        #region Settings

        /// <summary>
        /// Runs after each showing and once at start-up. CheckBoxValue must be copied before
        /// Checked is cleared, or Results would always read false.
        /// </summary>
        static void ResetSettings()
        {
            Settings.Owner = null;
            Instance.CheckBoxValue = Instance.checkBox.Checked;
            Instance.checkBox.Checked = false;
            Instance.checkBox.Visible = false;
            Instance.DefaultButtonIndex = 0;
            Instance.SetHelpTopic(string.Empty);
        }

        #endregion

        #endregion

        /// <summary>
        /// Creates the shared form and the two wrappers around it; ResetSettings here hides the
        /// check box, which the designer leaves visible.
        /// </summary>
        static CommonMessageBox()
        {
            Instance = new CommonMessageForm();
            Settings = new CommonMessageBoxSettings(Instance);
            Results = new CommonMessageBoxResults(Instance);
            ResetSettings();
        }
    }

    /// <summary>
    /// CommonMessageBox with the owner passed on each call. The owner may be null.
    /// </summary>
    public static class MsgBox
    {
        public static DialogResult ShowError(IWin32Window owner, string text)
        {
            CommonMessageBox.Settings.Owner = owner;
            return CommonMessageBox.ShowError(text);
        }

        public static DialogResult ShowInformation(IWin32Window owner, string text)
        {
            CommonMessageBox.Settings.Owner = owner;
            return CommonMessageBox.ShowInformation(text);
        }

        /// <summary>
        /// The literal 0 binds to the int overload, so Yes gets the focus.
        /// </summary>
        public static DialogResult ShowYesNo(IWin32Window owner, string text)
        {
            return ShowYesNo(owner, text, 0);
        }

        /// <summary>
        /// Button2 (0x100) shifts to 1, the No button; Button3 gives 2, past the two buttons, so
        /// Yes is focused.
        /// </summary>
        public static DialogResult ShowYesNo(IWin32Window owner, string text, MessageBoxDefaultButton defaultButton)
        {
            // Button1, Button2 and Button3 are 0, 0x100 and 0x200.
            return ShowYesNo(owner, text, (int)defaultButton >> 8);
        }

        /// <summary>
        /// The default button index keeps the 0 left by ResetSettings, so Yes is focused.
        /// </summary>
        public static DialogResult ShowYesNo(IWin32Window owner, string text, MessageBoxIcon icon)
        {
            CommonMessageBox.Settings.Owner = owner;
            return CommonMessageBox.Show(text, MessageBoxButtons.YesNo, icon);
        }

        /// <summary>
        /// defaultButton is the zero-based index of the button that has the focus: 0 Yes, 1 No.
        /// </summary>
        public static DialogResult ShowYesNo(IWin32Window owner, string text, int defaultButton)
        {
            CommonMessageBox.Settings.Owner = owner;
            CommonMessageBox.Settings.DefaultButtonIndex = defaultButton;
            return CommonMessageBox.ShowYesNo(text);
        }
    }

    /// <summary>
    /// Caption and result of one custom button; an '&amp;' in the caption marks its access key and
    /// is dropped from Ctrl+C text.
    /// </summary>
    public class ButtonDescription
    {
        public readonly DialogResult Result;
        public readonly string Text;

        public ButtonDescription(DialogResult result, string text)
        {
            this.Result = result;
            this.Text = text;
        }
    }
}
