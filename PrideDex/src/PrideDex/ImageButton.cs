using System.Drawing;
using System.Windows.Forms;

namespace PrideDex
{
    /// <summary>
    /// A button that shows only its Image; Click, Text, Location and Size come from Control.
    /// </summary>
    public class ImageButton : System.Windows.Forms.Control
    {
        private Image image;

        public Image Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                Invalidate();
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (image != null)
            {
                e.Graphics.DrawImage(image, 0, 0);
            }
            base.OnPaint(e);
        }
    }
}
