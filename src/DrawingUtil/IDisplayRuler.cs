namespace DrawingUtil
{
    /// <summary>
    /// Maps the range of the image shown onto a display rectangle, and draws its rulers.
    /// On y the start is the bottom edge (the larger bitmap y) and the end the top.
    /// </summary>
    public interface IDisplayRuler
    {
        void SetDisplayRect(double left, double top, double right, double bottom);

        void SetXIdealStartEnd(double start, double end);

        void SetYIdealStartEnd(double start, double end);

        /// <summary>
        /// Makes the range shown the ideal range.
        /// </summary>
        void RecomputeScale();

        double GetXStart();

        double GetXEnd();

        double GetYStart();

        double GetYEnd();

        double ConvertYToDrawing(double y);

        double ConvertDrawingToX(double x);

        double ConvertDrawingToY(double y);

        /// <summary>
        /// Shrinks (factor &lt; 1) or grows the range shown about the image point (x, y), which stays under the same pixel.
        /// </summary>
        void ZoomAboutPoint(double factor, double x, double y);

        /// <summary>
        /// Maps an image point to the values written on the rulers.
        /// </summary>
        void SetLabelScale(System.Windows.Media.Matrix label_scale);

        void Draw(SimpleRulerDrawing drawing);
    }
}
