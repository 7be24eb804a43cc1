using System.Drawing;
using System.Windows.Forms;

namespace DrawingUtil
{
    /// <summary>
    /// Draws the ticks and labels of a ruler in the strip <see cref="m_ruler_width"/> wide at the left
    /// and the strip <see cref="m_ruler_height"/> high at the bottom of <see cref="m_panel"/>.
    /// </summary>
    public class SimpleRulerDrawing
    {
        public Control m_panel;
        public Graphics m_g;
        public int m_ruler_width;
        public int m_ruler_height;
        private Font m_font = new Font(FontFamily.GenericSansSerif, 8);

        /// <summary>
        /// Tick at panel x on the bottom ruler, its label below it.
        /// </summary>
        public void DrawXTick(double x, string label)
        {
            float top = m_panel.Height - m_ruler_height;
            SizeF size = m_g.MeasureString(label, m_font);
            m_g.DrawLine(Pens.Black, (float)x, top, (float)x, top + 5);
            m_g.DrawString(label, m_font, Brushes.Black, (float)x - size.Width / 2, top + 6);
        }

        /// <summary>
        /// Tick at panel y on the left ruler, its label to its left.
        /// </summary>
        public void DrawYTick(double y, string label)
        {
            SizeF size = m_g.MeasureString(label, m_font);
            m_g.DrawLine(Pens.Black, m_ruler_width - 5, (float)y, m_ruler_width, (float)y);
            m_g.DrawString(label, m_font, Brushes.Black, m_ruler_width - 6 - size.Width, (float)y - size.Height / 2);
        }
    }
}
