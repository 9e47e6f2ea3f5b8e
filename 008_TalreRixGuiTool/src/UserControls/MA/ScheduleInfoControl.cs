/*
 * Shows schedule HTML in a read-only embedded browser and resizes the control's height to fit the
 * content. SetScheduleText hides the browser while it writes, then shows it again;
 * ClearScheduleText only hides it. When the browser has no document, the text goes through
 * WebBrowserText.Show, which returns the height to use.
 */
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls.MA
{
  using System.Windows.Forms;

  public partial class ScheduleInfoControl : UserControl
  {
    private System.Windows.Forms.WebBrowser webSchedule;
  }
}


namespace TalreRix.GuiTool.UserControls.MA
{
  partial class ScheduleInfoControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.webSchedule = new System.Windows.Forms.WebBrowser();
      this.SuspendLayout();
      // 
      // webSchedule
      // 
      this.webSchedule.AllowNavigation = false;
      this.webSchedule.AllowWebBrowserDrop = false;
      this.webSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
      this.webSchedule.IsWebBrowserContextMenuEnabled = false;
      this.webSchedule.Location = new System.Drawing.Point(0, 0);
      this.webSchedule.MinimumSize = new System.Drawing.Size(20, 20);
      this.webSchedule.Name = "webSchedule";
      this.webSchedule.ScrollBarsEnabled = false;
      this.webSchedule.Size = new System.Drawing.Size(453, 109);
      this.webSchedule.TabIndex = 1;
      this.webSchedule.WebBrowserShortcutsEnabled = false;
      // 
      // ScheduleInfoControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Controls.Add(this.webSchedule);
      this.DoubleBuffered = true;
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.Name = "ScheduleInfoControl";
      this.Size = new System.Drawing.Size(453, 109);
      this.ResumeLayout(false);

    }

    #endregion
  }

  public partial class ScheduleInfoControl
  {
    public ScheduleInfoControl()
    {
      InitializeComponent();

      // The browser only displays content; it takes no input. Mono's WebBrowser does not support
      // Enabled.
      try
      {
        webSchedule.Enabled = false;
      }
      catch (System.NotSupportedException)
      {
      }
    }


    public void SetScheduleText(string htmlText)
    {
      webSchedule.Visible = false;

      // Assigning empty DocumentText gives the browser a document, so the writes below have
      // something to write into.
      if (webSchedule.Document == null)
      {
        webSchedule.DocumentText = string.Empty;
      }
      // Mono's WebBrowser has no engine and its Document stays null: the text is shown plain.
      if (webSchedule.Document == null)
      {
        int height = TalreRix.GuiTool.Utils.WebBrowserText.Show(webSchedule, htmlText);
        // Empty text gets a fixed height of 100; otherwise the control takes the height returned
        // by the plain-text display.
        this.Size = new System.Drawing.Size(this.Size.Width, string.IsNullOrEmpty(htmlText) ? 100 : height);
        webSchedule.Visible = true;
        return;
      }
      // OpenNew(true) discards the previous content before Write adds the new HTML.
      webSchedule.Document.OpenNew(true);

      webSchedule.Document.Write(htmlText);

      // Non-empty text sizes the control to the rendered body's scroll height, so the whole
      // schedule shows without scroll bars. Empty text falls back to 100.
      if (!string.IsNullOrEmpty(htmlText))
      {
        System.Drawing.Rectangle rect = webSchedule.Document.Body.ScrollRectangle;

        this.Size = new System.Drawing.Size(this.Size.Width, rect.Height);
      }
      else
      {
        this.Size = new System.Drawing.Size(this.Size.Width, 100);
      }

      webSchedule.Visible = true;
    }

    public void ClearScheduleText()
    {
      webSchedule.Visible = false;
    }
  }
}
