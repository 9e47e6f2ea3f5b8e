using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls.General
{
    /// <summary>
    /// This class overrides drawing borders on toolstrip
    /// </summary>
    public class ToolStripActionPanelRenderer : ToolStripSystemRenderer
    {
        public ToolStripActionPanelRenderer()
            : base()
        {
            
        }

        /// <summary>
        /// Leaving out the base call skips the border drawing; the rest of the toolstrip still
        /// renders as the system renderer does.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            return; // -- just to disable border render
        }
    }
}
