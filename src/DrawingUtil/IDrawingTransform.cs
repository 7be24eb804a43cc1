namespace DrawingUtil
{
    /// <summary>
    /// Converts image (bitmap) coordinates to panel pixels.
    /// </summary>
    public interface IDrawingTransform
    {
        double ConvertXToDrawing(double x);

        double ConvertYToDrawing(double y);
    }
}
