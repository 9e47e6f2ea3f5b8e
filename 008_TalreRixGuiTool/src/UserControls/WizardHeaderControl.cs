/*
 * A wizard page header showing a bold title and a description above a bevel, with an optional
 * 48×48 icon painted directly onto the control. SetIcon only records a manifest resource name and
 * which assembly holds it. OnPaint loads the icon on the first paint that finds it and caches it
 * in iconForm for later paints. Title, description, font and positions are passed straight to the
 * labels built by InitializeComponent.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    public partial class WizardHeaderControl : UserControl
    {
        private Icon iconForm = null;
        private ResourceLocationType IconLocationType;
        private string IconResourceName = null;



        public WizardHeaderControl()
        {
            InitializeComponent();
            // With TabStop off, the header is skipped when tabbing between controls.
            TabStop = false;
        }

        /// <summary>
        /// Nothing is drawn until SetIcon has supplied a name. A missing resource or an unknown
        /// location type skips the icon, and because iconForm then stays null the lookup runs again
        /// on every paint. The icon sits 20 pixels from the left and is centred vertically: at the
        /// designer height of 72 it is drawn at y = (72 − 48) / 2 = 12.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (IconResourceName == null)
                return;

            if (iconForm == null)
            {
                Assembly executingExecutable;
                
                switch (IconLocationType)
                {
                    case ResourceLocationType.EntryAssembly :
                        executingExecutable = Assembly.GetEntryAssembly(); 
                        break;

                    case ResourceLocationType.ExecutingAssembly:
                        executingExecutable = Assembly.GetExecutingAssembly(); 
                        break;

                    default:
                        return;
                }

                Stream imgStream = executingExecutable.GetManifestResourceStream(IconResourceName);
                if (imgStream == null)
                    return;

                iconForm = new Icon(imgStream,48, 48);
            }
            e.Graphics.DrawIcon(iconForm, 20, (Height - 48) / 2);
        }

         public void SetIcon(String resourceName, ResourceLocationType resourceLocationType)
         {
            IconResourceName = resourceName;
            IconLocationType = resourceLocationType;
         }

         public void SetText(String title, String description)
         {
             textStepTitle.Text = title;    
             textStepDescription.Text = description;
         }

         public string Title
         {
             get { return textStepTitle.Text; }
             set { textStepTitle.Text = value; }
         }

         public string Description
         {
             get { return textStepDescription.Text; }
             set { textStepDescription.Text = value; }
         }

         public Font TitleFont
         {
             get { return textStepTitle.Font; }
             set { textStepTitle.Font = value; }
         }

         public Point TitleLocation
         {
             get { return textStepTitle.Location; }
             set { textStepTitle.Location = value; }
         }

         /// <summary>
         /// The description keeps the control's Font and wraps at the right edge; it fills the
         /// space down to the bevel and follows the control's size.
         /// </summary>
         public Point DescriptionLocation
         {
             get { return textStepDescription.Location; }
             // The size is recomputed from the new position, so the label ends 10 pixels short of
             // the right edge and stops above the bevel. With the designer width of 684 and X 85,
             // that gives 684 − 85 − 10 = 589. Math.Max keeps the size from going negative on a
             // small control.
             set
             {
                 textStepDescription.Location = value;
                 textStepDescription.Size = new Size(Math.Max(0, Width - value.X - 10), Math.Max(0, Height - value.Y - bevel.Height - 2));
             }
         }
    }

    
}
