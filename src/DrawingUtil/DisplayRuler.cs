/*
 * Converts between image coordinates and panel pixels, and draws rulers for the range shown.
 * Callers set the display rectangle and the ideal ranges, then call RecomputeScale, because
 * conversions and Draw read only the shown range that it copies from the ideal one. ZoomAboutPoint
 * builds a new ideal range from the shown one and recomputes it. Draw maps each range through the
 * label matrix, picks round tick values and hands their pixel positions to SimpleRulerDrawing.
 */
using System;
using System.Windows.Media;

namespace DrawingUtil
{
    /// <summary>
    /// Maps the range of the image shown onto the display rectangle, x and y each with its own scale,
    /// the y end (top) at the rectangle's top, and draws ticks across that range.
    /// </summary>
    public class DisplayRuler : IDisplayRuler, IDrawingTransform
    {
        private double m_left;
        private double m_top;
        private double m_right;
        private double m_bottom;
        private double m_x_ideal_start;
        private double m_x_ideal_end;
        private double m_y_ideal_start;
        private double m_y_ideal_end;
        /// <summary>
        /// The shown range, which conversions, zooming and Draw use; it changes only in
        /// RecomputeScale.
        /// </summary>
        private double m_x_start;
        private double m_x_end;
        private double m_y_start;
        private double m_y_end;
        private Matrix m_label_scale = Matrix.Identity;

        public void SetDisplayRect(double left, double top, double right, double bottom)
        {
            m_left = left;
            m_top = top;
            m_right = right;
            m_bottom = bottom;
        }

        public void SetXIdealStartEnd(double start, double end)
        {
            m_x_ideal_start = start;
            m_x_ideal_end = end;
        }

        public void SetYIdealStartEnd(double start, double end)
        {
            m_y_ideal_start = start;
            m_y_ideal_end = end;
        }

        public void RecomputeScale()
        {
            m_x_start = m_x_ideal_start;
            m_x_end = m_x_ideal_end;
            m_y_start = m_y_ideal_start;
            m_y_end = m_y_ideal_end;
        }

        public double GetXStart() { return m_x_start; }
        public double GetXEnd() { return m_x_end; }
        public double GetYStart() { return m_y_start; }
        public double GetYEnd() { return m_y_end; }

        public double ConvertXToDrawing(double x)
        {
            // With left 0, right 480 and x from 0 to 360, x = 180 gives 0 + 180 * 480 / 360 = 240.
            return m_left + (x - m_x_start) * (m_right - m_left) / (m_x_end - m_x_start);
        }

        public double ConvertYToDrawing(double y)
        {
            // The y end maps to the top and the y start to the bottom: with top 0, bottom 480, end
            // 0 and start 100, y = 25 gives 120.
            return m_top + (y - m_y_end) * (m_bottom - m_top) / (m_y_start - m_y_end);
        }

        public double ConvertDrawingToX(double x)
        {
            return m_x_start + (x - m_left) * (m_x_end - m_x_start) / (m_right - m_left);
        }

        public double ConvertDrawingToY(double y)
        {
            return m_y_end + (y - m_top) * (m_y_start - m_y_end) / (m_bottom - m_top);
        }

        public void ZoomAboutPoint(double factor, double x, double y)
        {
            // Each edge keeps its distance from x scaled by factor, so x stays under the same
            // pixel: factor 0.5 at x = 100 on 0 to 360 gives 50 to 230.
            SetXIdealStartEnd(x - (x - m_x_start) * factor, x + (m_x_end - x) * factor);
            // y is mirrored because its start is the bottom edge.
            SetYIdealStartEnd(y + (m_y_start - y) * factor, y - (y - m_y_end) * factor);
            RecomputeScale();
        }

        public void SetLabelScale(Matrix label_scale)
        {
            m_label_scale = label_scale;
        }

        public void Draw(SimpleRulerDrawing drawing)
        {
            // M11 and OffsetX turn image x into label values; x ticks are about 80 pixels apart, y
            // ticks about 40.
            DrawTicks(m_x_start, m_x_end, m_label_scale.M11, m_label_scale.OffsetX, m_right - m_left, 80,
                      (x, label) => drawing.DrawXTick(ConvertXToDrawing(x), label));
            DrawTicks(m_y_end, m_y_start, m_label_scale.M22, m_label_scale.OffsetY, m_bottom - m_top, 40,
                      (y, label) => drawing.DrawYTick(ConvertYToDrawing(y), label));
        }

        /// <summary>
        /// Calls tick with the image coordinate and the label of round label values about spacing pixels apart.
        /// </summary>
        private static void DrawTicks(double start, double end, double scale, double offset, double pixels, double spacing, Action<double, string> tick)
        {
            double low = Math.Min(scale * start, scale * end) + offset;
            double high = Math.Max(scale * start, scale * end) + offset;
            double raw_step = (high - low) * spacing / Math.Abs(pixels);
            // An empty or reversed range, NaN or a zero pixel extent draws no ticks.
            if (!(raw_step > 0) || double.IsInfinity(raw_step))
                return;

            double power = Math.Pow(10, Math.Floor(Math.Log10(raw_step)));
            // Rounds up to 1, 2 or 5 times a power of ten: raw_step 37 gives power 10 and step 50.
            double step = power * (raw_step <= power ? 1 : raw_step <= 2 * power ? 2 : raw_step <= 5 * power ? 5 : 10);
            // Starts at the first multiple of step at or above low; each label value is mapped
            // back to an image coordinate by undoing offset and scale.
            for (double index = Math.Ceiling(low / step); index * step <= high; index++)
                tick((index * step - offset) / scale, (index * step).ToString("0.###"));
        }
    }
}
