/*
 * Checks how BitmapFactory turns a ScanData into palette indices, RGBA pixels, an indexed bitmap
 * and a circular bitmap. Each test builds a tiny scan through Host.Scan and compares the raw bytes
 * with values traced by hand. The no-reading colour is checked against Host.DarkGray, so the
 * "DarkGrayColor" resource must exist before any palette is built. The circular bitmap's width is
 * static state, set by SetCircularBitmapWidthHeight before each circular case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using ScanDataLib;
using Xunit;

namespace ImageDisplay.Tests
{
    public class BitmapFactoryTests
    {
        /// <summary>
        /// float.MaxValue is the marker ScanData uses for a point with no reading; passing it as a
        /// reading gives a test one blank point.
        /// </summary>
        const float None = float.MaxValue;

        /// <summary>
        /// xUnit builds a new instance for each test, so Host.Start runs before every one, while it
        /// creates the Application only once.
        /// </summary>
        public BitmapFactoryTests()
        {
            Host.Start();
        }

        /// <summary>
        /// Copies length bytes from unmanaged scan or bitmap memory into a managed array, so whole
        /// rows can be compared in one Assert.Equal.
        /// </summary>
        static unsafe byte[] Bytes(byte* data, int length)
        {
            byte[] bytes = new byte[length];
            Marshal.Copy((IntPtr)data, bytes, 0, length);
            return bytes;
        }

        [Fact]
        public unsafe void ScaleDataRemovesEachRowsMeanAndSpreadsDepthOverTheBands()
        {
            // 16 entries: bands 0 to 14 around 7, a depth of 28 gives 2 a band; 15 is for no reading.
            List<Color> palette = Enumerable.Range(0, 16).Select(k => Color.FromArgb(k, k, k)).ToList();
            // Row 0 is 0, 10, 20 and a blank, with a mean of 10 over its three readings; row 1 is
            // 0, 100, -100, 0, with a mean of 0.
            using (ScanData scan = Host.Scan(2, 4, 0, 10, 20, None, 0, 100, -100, 0))
            using (ScaledData scaled = BitmapFactory.ScaleData(scan, 28, palette, 1))
            using (ScaledData inverted = BitmapFactory.ScaleData(scan, 28, palette, -1))
            {
                // Row 0 traced: 0 is 10 below the mean, or 5 bands of 2, so 7 - 5 = 2; 20 gives
                // 12; the blank takes 15. In row 1, 100 and -100 clamp to 14 and 0.
                Assert.Equal(new byte[] { 2, 7, 12, 15, 7, 14, 0, 7 }, Bytes(scaled.Data, 8));
                // A sign of -1 mirrors each band about 7 and leaves the blank at 15.
                Assert.Equal(new byte[] { 12, 7, 2, 15, 7, 0, 14, 7 }, Bytes(inverted.Data, 8));
                Assert.Equal(new double[] { 10, 0 }, scaled.RowAverages);
                Assert.Equal(new float[] { 0, 0 }, scaled.Min);
                Assert.Equal(new float[] { 20, 100 }, scaled.Max);
                // ScaleData writes the resource colour into the palette list it is given, at index
                // 15.
                Assert.Equal(Host.DarkGray, palette[15]);
            }
        }

        [Fact]
        public unsafe void SixteenColoursAndGreyscaleEndWithTheResourceColour()
        {
            // One row of 0, 1, 2 and a blank, whose mean is 1.
            using (ScanData scan = Host.Scan(1, 4, 0, 1, 2, None))
            using (ScaledData colours = BitmapFactory.ScaleData16Colors(scan, 28, 1))
            using (ScaledData greys = BitmapFactory.ScaleDataGreyscale(scan, 254, 1))
            {
                Assert.Equal(16, colours.Colors.Count);
                Assert.Equal(Color.FromArgb(0, 0, 160), colours.Colors[0]);
                Assert.Equal(Host.DarkGray, colours.Colors[15]);
                // At 2 µm a band, 0 is half a band below 7 and lands in 6, while 2 is half a band
                // above and stays in 7.
                Assert.Equal(new byte[] { 6, 7, 7, 15 }, Bytes(colours.Data, 4));
                Assert.Equal(256, greys.Colors.Count);
                Assert.Equal(Host.DarkGray, greys.Colors[255]);
                // At depth 254 each greyscale band is 1 µm about 127, and the blank takes the last
                // entry, 255.
                Assert.Equal(new byte[] { 126, 127, 128, 255 }, Bytes(greys.Data, 4));
            }
        }

        [Fact]
        public unsafe void Get16ColorsBitmapGivesEachReadingsRgba()
        {
            using (ScanData scan = Host.Scan(1, 4, 0, 10, 20, None))
            {
                // The pixel buffer is unmanaged and the caller owns it, so it is freed in finally
                // even when an assertion fails.
                int* pixels = BitmapFactory.Get16ColorsBitmap(scan, 28, 1);
                try
                {
                    // Bands 2, 7 and 12, then the resource's colour; alpha in the top byte.
                    int[] expected = { unchecked((int)0xFFFF7920), unchecked((int)0xFF00FFFF), unchecked((int)0xFF4000C0), unchecked((int)0xFFA9A9A9) };
                    for (int i = 0; i < 4; i++)
                        Assert.Equal(expected[i], pixels[i]);
                }
                finally
                {
                    Marshal.FreeHGlobal((IntPtr)pixels);
                }
            }
        }

        [Fact]
        public unsafe void CreateBitmapMakesAnIndexedImageOfTheScan()
        {
            using (ScanData scan = Host.Scan(2, 4, 0, 10, 20, None, 0, 100, -100, 0))
            using (ScaledData scaled = BitmapFactory.ScaleData16Colors(scan, 28, 1))
            using (PanelImage image = BitmapFactory.CreateBitmap(scaled))
            {
                // The bitmap is 4 wide and 2 high, with columns across, rows down and one palette
                // index per byte.
                Assert.Equal(PixelFormat.Format8bppIndexed, image.Bitmap.PixelFormat);
                Assert.Equal(new Size(4, 2), image.Bitmap.Size);
                Assert.Equal(Host.DarkGray.ToArgb(), image.Bitmap.Palette.Entries[15].ToArgb());
                Assert.Equal(new byte[] { 2, 7, 12, 15, 7, 14, 0, 7 }, Bytes((byte*)image.GetDataArray(), 8));
                Assert.IsType<BitmapFactory.RectangularBitmapUnitConverter>(image.CoordinateConveter);

                Bitmap bitmap = image.Bitmap;
                // Disposing the PanelImage disposes its Bitmap too, and GDI+ then throws
                // ArgumentException on any property read.
                image.Dispose();
                Assert.Throws<ArgumentException>(() => bitmap.Width);
            }

            // Three columns: a bitmap's rows are padded to four bytes.
            using (ScanData scan = Host.Scan(2, 3, 0, 10, 20, 0, 100, -100))
            using (ScaledData scaled = BitmapFactory.ScaleData16Colors(scan, 28, 1))
            using (PanelImage image = BitmapFactory.CreateBitmap(scaled))
            {
                // A 3 byte row rounds up to a stride of 4, so row 1 starts at byte 4 and the
                // padding byte is never compared.
                Assert.Equal(4, image.Stride);
                Assert.Equal(new byte[] { 2, 7, 12 }, Bytes((byte*)image.GetDataArray(), 3));
                Assert.Equal(new byte[] { 7, 14, 0 }, Bytes((byte*)image.GetDataArray() + 4, 3));
            }
        }

        [Fact]
        public unsafe void CircularizeDataPutsEachReadingAtItsAngleAndRadius()
        {
            // CircularizeData reads this static width, so every circular case sets it first.
            BitmapFactory.SetCircularBitmapWidthHeight(64);
            // 8 columns of 45°, 4 rows; in row 1 one deep reading at 90°, the rest go to band 0.
            float[] readings = new float[32];
            // Index 10 is row 1, column 2. Against the row's mean of 12.5, the 100 clamps to band
            // 14, and each 0 is 6.25 bands below 7 and lands in band 0.
            readings[8 + 2] = 100;
            using (ScanData scan = Host.Scan(4, 8, readings))
            using (PanelImage image = BitmapFactory.CircularizeData(BitmapFactory.ScaleData16Colors(scan, 28, 1), int.MaxValue, true))
            {
                byte* pixels = (byte*)image.GetDataArray();
                double x, y;
                // Column 2 covers 90° to 135°, so 112.5° is its middle; 45000 µm is the middle of
                // row 1, which spans 50000 to 40000 µm.
                image.CoordinateConveter.ConvertPolarToBitmap(112.5, 45000, out x, out y);
                // 112.5° maps into the top half of the 64 pixel bitmap.
                Assert.True(y < 32);
                Assert.Equal(14, pixels[(int)y * 64 + (int)x]);
                // 292.5° is the middle of column 6, which holds a 0.
                image.CoordinateConveter.ConvertPolarToBitmap(292.5, 45000, out x, out y);
                Assert.Equal(0, pixels[(int)y * 64 + (int)x]);
                // The corner pixel lies outside the circle and keeps the no-reading index 15.
                Assert.Equal(15, pixels[0]);
            }

            // An odd width: the rows are padded to four bytes.
            BitmapFactory.SetCircularBitmapWidthHeight(63);
            using (ScanData scan = Host.Scan(4, 8, readings))
            using (PanelImage image = BitmapFactory.CircularizeData(BitmapFactory.ScaleData16Colors(scan, 28, 1), int.MaxValue, true))
            {
                double x, y;
                image.CoordinateConveter.ConvertPolarToBitmap(125, 45000, out x, out y);
                // At a width of 63 a row is padded, so the pixel's offset uses image.Stride rather
                // than the width.
                Assert.Equal(14, ((byte*)image.GetDataArray())[(int)y * image.Stride + (int)x]);
            }
        }
    }
}
