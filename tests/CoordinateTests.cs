/*
 * Checks the coordinate mappings. Each bitmap unit converter, rectangular or circular, must give
 * back the polar and track coordinates it was given after a trip through the bitmap. DisplayRuler
 * must map image and panel coordinates both ways and keep a point under its pixel while zooming.
 */
using DrawingUtil;
using ScanDataLib;
using Xunit;

namespace ImageDisplay.Tests
{
    public class CoordinateTests
    {
        [Fact]
        public void ConvertersComeBackFromTheBitmap()
        {
            Host.Start();
            BitmapFactory.SetCircularBitmapWidthHeight(64);
            using (ScanData scan = Host.Scan(4, 8, new float[32]))
            {
                // One rectangular converter and two circular converters, with different third
                // arguments, go through the same round-trip checks.
                IConvertBitmapCoordinates[] converters =
                {
                    new BitmapFactory.RectangularBitmapUnitConverter(scan, 16, 8),
                    new BitmapFactory.CircularBitmapUnitConverter(scan, 64, int.MaxValue),
                    new BitmapFactory.CircularBitmapUnitConverter(scan, 64, 10),
                };
                foreach (IConvertBitmapCoordinates converter in converters)
                {
                    double x, y, angle, radius, column, row;
                    // 135° and 45000 µm lie inside the scan's 0° to 360° and 20000 to 60000 µm.
                    converter.ConvertPolarToBitmap(135, 45000, out x, out y);
                    converter.ConvertBitmapToPolar(x, y, out angle, out radius);
                    Assert.Equal(135, angle, 6);
                    Assert.Equal(45000, radius, 6);
                    Assert.Equal(45000, converter.ConvertBitmapToRadius(converter.ConvertRadiusToBitmap(45000)), 6);

                    // A column past 180° too; the circular bitmap is read at whole pixels.
                    converter.ConvertTrackToBitmap(6.5, 1.5, out x, out y);
                    // Column 6.5 is 292.5° at 45° a column; rounding x and y to whole pixels is
                    // why the checks below allow 0.2 either way.
                    converter.ConvertBitmapToTrack((int)System.Math.Round(x), (int)System.Math.Round(y), out column, out row);
                    Assert.InRange(column, 6.3, 6.7);
                    Assert.InRange(row, 1.3, 1.7);
                }
            }
        }

        [Fact]
        public void DisplayRulerMapsBothWaysAndZoomKeepsThePointUnderItsPixel()
        {
            DisplayRuler ruler = new DisplayRuler();
            // The image's range spans 400 by 200 panel pixels from x 40, which is 4 pixels a unit
            // on both axes.
            ruler.SetDisplayRect(40, 0, 440, 200);
            ruler.SetXIdealStartEnd(0, 100);
            ruler.SetYIdealStartEnd(50, 0);
            ruler.RecomputeScale();
            // x 25 is 100 pixels from the left edge, giving 140; y 10 is 40 pixels below the top,
            // since the end, y 0, is the top edge here.
            Assert.Equal(140, ruler.ConvertXToDrawing(25), 6);
            Assert.Equal(40, ruler.ConvertYToDrawing(10), 6);
            Assert.Equal(25, ruler.ConvertDrawingToX(140), 6);
            Assert.Equal(10, ruler.ConvertDrawingToY(40), 6);

            // Halving about (25, 10) leaves 50 units of x and 25 of y, and the asserts after it
            // check that (25, 10) still maps to (140, 40).
            ruler.ZoomAboutPoint(0.5, 25, 10);
            Assert.Equal(50, ruler.GetXEnd() - ruler.GetXStart(), 6);
            // The y start is the bottom and the larger value, so the span is start minus end.
            Assert.Equal(25, ruler.GetYStart() - ruler.GetYEnd(), 6);
            Assert.Equal(140, ruler.ConvertXToDrawing(25), 6);
            Assert.Equal(40, ruler.ConvertYToDrawing(10), 6);
        }
    }
}
