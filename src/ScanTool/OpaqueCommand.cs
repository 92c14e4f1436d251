/*
 * Marks a control as busy by covering it with a docked gray control of the given alpha, optionally
 * carrying a small picture box. ShowOpaqueLayer builds the layer on its first call and on every
 * call brings it to the front and shows it. HideOpaqueLayer only hides it and keeps it for reuse.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ScanTool
{
    /// <summary>
    /// The busy layer: a translucent layer over a control. The loading picture's art is
    /// missing, so a blank picture stands in for it.
    /// </summary>
    public class OpaqueCommand
    {
        private OpaqueLayer m_OpaqueLayer;

        public void ShowOpaqueLayer(Control control, int alpha, bool showLoadingImage)
        {
            // Only the first call builds and attaches the layer, so the alpha, flag and control
            // passed on later calls are ignored.
            if (m_OpaqueLayer == null)
            {
                m_OpaqueLayer = new OpaqueLayer(alpha, showLoadingImage);
                control.Controls.Add(m_OpaqueLayer);
            }
            m_OpaqueLayer.BringToFront();
            m_OpaqueLayer.Visible = true;
        }

        public void HideOpaqueLayer()
        {
            if (m_OpaqueLayer != null)
            {
                m_OpaqueLayer.Visible = false;
            }
        }

        private class OpaqueLayer : Control
        {
            public OpaqueLayer(int alpha, bool showLoadingImage)
            {
                // Without this style, a BackColor whose alpha is below 255 makes the BackColor
                // setter throw.
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.FromArgb(alpha, Color.Gray);
                Dock = DockStyle.Fill;
                if (showLoadingImage)
                {
                    PictureBox loading = new PictureBox();
                    // The picture box is sized to this 16x16 image.
                    loading.Image = new Bitmap(16, 16);
                    loading.Size = loading.Image.Size;
                    loading.BackColor = Color.Transparent;
                    Controls.Add(loading);
                }
            }
        }
    }
}
