using System.Drawing;

namespace TalreRix.GuiTool.UiStyle
{
    /// <summary>
    /// Colours of the dashboard: its background (also that of the action bars) and the vertical
    /// gradient of its headers.
    /// </summary>
    public static class CustomColor
    {
        public static readonly Color DashBordBackgroundColor = Color.FromArgb(247, 247, 247);
        public static readonly Color DashBordHeaderBeginColor = Color.FromArgb(236, 240, 245);
        public static readonly Color DashBordHeaderEndColor = Color.FromArgb(190, 201, 214);
    }
}
