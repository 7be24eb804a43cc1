/*
 * Drives DisplayImage and DisplayImageDegree as a form would: setting up an unrolled or circular
 * PanelImage, laying out rulers, zooming, selecting a band of radii with the mouse, and painting.
 * Drawings are compared pixel by pixel after DrawToBitmap. The mouse handlers are raised directly
 * through a subclass rather than by real input. Host.Start runs before each test so the palette's
 * resource colour is present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScanDataLib;
using Xunit;

namespace ImageDisplay.Tests
{
    public class DisplayImageTests
    {
        /// <summary>
        /// Raises the control's own mouse handlers.
        /// </summary>
        class MousePanel : DisplayImage
        {
            /// <summary>
            /// x is fixed at 100; the tests vary only y and the button.
            /// </summary>
            public void Press(MouseButtons button, int y)
            {
                OnMouseDown(new MouseEventArgs(button, 1, 100, y, 0));
            }

            public void Drag(int y)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 100, y, 0));
            }

            public void Release(int y)
            {
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 100, y, 0));
            }
        }

        public DisplayImageTests()
        {
            Host.Start();
        }

        /// <summary>
        /// 20 columns by 10 rows of 4000 µm, unrolled.
        /// </summary>
        static PanelImage Unrolled()
        {
            // All-zero readings give a uniform image, so only its size, 20 by 10, and the scan's
            // radii matter here.
            using (ScanData scan = Host.Scan(10, 20, new float[200]))
            using (ScaledData scaled = BitmapFactory.ScaleData16Colors(scan, 28, 1))
                return BitmapFactory.CreateBitmap(scaled);
        }

        /// <summary>
        /// Returns every pixel's ARGB in row-major order, so two panels' drawings can be compared
        /// in one Assert.Equal.
        /// </summary>
        static int[] Drawn(DisplayImage panel)
        {
            using (Bitmap drawn = new Bitmap(panel.Width, panel.Height))
            {
                panel.DrawToBitmap(drawn, new Rectangle(Point.Empty, drawn.Size));
                return Enumerable.Range(0, drawn.Width * drawn.Height).Select(i => drawn.GetPixel(i % drawn.Width, i / drawn.Width).ToArgb()).ToArray();
            }
        }

        [Fact]
        public void SetupScanDataShowsTheWholeImageBesideTheRulers()
        {
            using (PanelImage image = Unrolled())
            using (DisplayImage panel = new DisplayImage { Size = new Size(440, 240) })
            {
                panel.ShowDisplayRuler(true);
                panel.SetupScanData(image);
                // With rulers on, the bitmap goes in the 400 by 200 area right of the 40 pixel
                // left ruler and above the 40 pixel bottom ruler.
                Assert.True(panel.CurrentView.Contains(image.Rectangle));
                Assert.Equal(new Rectangle(40, 0, 400, 200), panel.BitmapView);

                // 20 mm to 60 mm on 200 pixels: a black tick every 10 mm on the left ruler.
                using (Bitmap drawn = new Bitmap(440, 240))
                {
                    panel.DrawToBitmap(drawn, new Rectangle(Point.Empty, drawn.Size));
                    // x 37 falls on the tick lines, drawn from the ruler width minus 5 to the
                    // ruler width; ticks at 20, 30, 40, 50 and 60 mm give 5 black pixels.
                    Assert.Equal(5, Enumerable.Range(0, 240).Count(y => drawn.GetPixel(37, y).ToArgb() == Color.Black.ToArgb()));
                }

                // The rulers turned on after the scan is set up show the same labels.
                using (DisplayImage later = new DisplayImage { Size = new Size(440, 240) })
                {
                    later.SetupScanData(image);
                    later.ShowDisplayRuler(true);
                    // The drawings match, so the order of SetupScanData and ShowDisplayRuler
                    // doesn't change what is drawn.
                    Assert.Equal(Drawn(panel), Drawn(later));
                }

                int resized = 0;
                panel.SizeChanged += (sender, e) => resized++;
                // Shrinking the width by 100 raises SizeChanged once and narrows the bitmap area
                // by the same 100 pixels.
                panel.Size = new Size(340, 240);
                Assert.Equal(1, resized);
                Assert.Equal(new Rectangle(40, 0, 300, 200), panel.BitmapView);

                // A bitmap that can't be drawn is left out, and the panel painted once.
                using (Form form = new Form())
                {
                    form.Controls.Add(panel);
                    form.Show();
                    int painted = 0;
                    panel.UpdateDrawing += (graphics, sender) => painted++;
                    // After the image is disposed its Bitmap can't be drawn, yet Refresh still
                    // paints and raises UpdateDrawing once.
                    image.Dispose();
                    panel.Refresh();
                    Assert.Equal(1, painted);
                }
            }
        }

        [Fact]
        public void ZoomInShrinksTheViewAroundThePointerAndZoomOutReturnsToTheWholeImage()
        {
            using (PanelImage image = Unrolled())
            using (DisplayImage panel = new DisplayImage { Size = new Size(440, 240) })
            {
                panel.SetupScanData(image);
                Rectangle whole = panel.CurrentView;
                // A delta of 120 is one wheel notch, at panel point (110, 60).
                MouseEventArgs pointer = new MouseEventArgs(MouseButtons.None, 0, 110, 60, 120);
                panel.ZoomIn(pointer, panel);
                Assert.True(panel.CurrentView.Width < whole.Width && panel.CurrentView.Height < whole.Height);
                // The point (5, 2) checks that the smaller view is taken around the pointer and
                // not from a corner.
                Assert.True(panel.CurrentView.Contains(5, 2));

                panel.ZoomOut(pointer, panel, image.Width, image.Height);
                // One ZoomOut after one ZoomIn gives back exactly the image's rectangle.
                Assert.Equal(image.Rectangle, panel.CurrentView);

                // Zoomed out past the top and right edges, the view keeps to the image's top.
                panel.SetupScanData(image);
                MouseEventArgs top_right = new MouseEventArgs(MouseButtons.None, 0, 430, 10, 120);
                panel.ZoomIn(top_right, panel);
                panel.ZoomIn(top_right, panel);
                panel.ZoomOut(top_right, panel, image.Width, image.Height);
                // 6 + 14 = 20 columns, so the view ends at the image's right edge and starts at
                // its top row.
                Assert.Equal(new Rectangle(6, 0, 14, 7), panel.CurrentView);
            }
        }

        [Fact]
        public void PressDragAndReleaseSelectTheRadiiUnderThePointerAndARightClickCancels()
        {
            using (PanelImage image = Unrolled())
            using (MousePanel panel = new MousePanel { Size = new Size(440, 240) })
            {
                panel.SetupScanData(image);
                List<Tuple<bool, double, double>> results = new List<Tuple<bool, double, double>>();
                // The callback gets whether a selection was made, then its start and end radii in
                // µm.
                panel.StartFullWidthRectangleSelection((selected, start, end) => results.Add(Tuple.Create(selected, start, end)));
                // 11 rows shown on 240 pixels: y 24 is row 1.1, y 120 is row 5.5.
                panel.Press(MouseButtons.Left, 24);
                panel.Drag(120);
                // Releasing ends the selection and calls back once.
                panel.Release(120);
                // A press after the selection has ended starts nothing, so no result is added for
                // it.
                panel.Press(MouseButtons.Left, 200);
                panel.StartFullWidthRectangleSelection((selected, start, end) => results.Add(Tuple.Create(selected, start, end)));
                panel.Press(MouseButtons.Left, 24);
                // A right press during a selection cancels it.
                panel.Press(MouseButtons.Right, 24);

                Assert.Equal(2, results.Count);
                Assert.True(results[0].Item1);
                // Row 0 is the outer radius and a row is 4000 µm, so row 1.1 is 60000 - 4400 =
                // 55600 µm and row 5.5 is 60000 - 22000 = 38000 µm.
                Assert.Equal(55600, results[0].Item2, 3);
                Assert.Equal(38000, results[0].Item3, 3);
                // Tuple equality uses Equals, under which NaN equals NaN, so the cancelled result
                // can be matched whole.
                Assert.Equal(Tuple.Create(false, double.NaN, double.NaN), results[1]);
            }
        }

        [Fact]
        public void DisplayImageDegreeDrawsItsLabelsInTheMarginAroundTheCircle()
        {
            BitmapFactory.SetCircularBitmapWidthHeight(64);
            using (ScanData scan = Host.Scan(10, 20, new float[200]))
            using (PanelImage image = BitmapFactory.CircularizeData(BitmapFactory.ScaleData16Colors(scan, 28, 1), int.MaxValue, true))
            {
                int[] white = new int[2];
                // The same setup is drawn on a DisplayImageDegree and on a plain DisplayImage, so
                // the white pixels can be put down to the degree labels.
                DisplayImage[] panels = { new DisplayImageDegree(), new DisplayImage() };
                for (int i = 0; i < 2; i++)
                {
                    using (Bitmap drawn = new Bitmap(300, 300))
                    using (DisplayImage panel = panels[i])
                    {
                        // The circle's 32 pixel radius is 60 mm: the labels stand 25 mm beyond it.
                        panel.Size = drawn.Size;
                        // A margin of 40 pixels each side: 25 mm beyond a 60 mm radius of 32
                        // pixels is about 13 pixels, well inside it.
                        panel.setIdealXYSetupModifiers(-40, 40, 40, -40);
                        panel.SetupScanData(image);
                        panel.DrawToBitmap(drawn, new Rectangle(Point.Empty, drawn.Size));
                        for (int y = 0; y < 300; y++)
                            for (int x = 0; x < 300; x++)
                                if (drawn.GetPixel(x, y).ToArgb() == Color.White.ToArgb())
                                    white[i]++;
                    }
                }
                Assert.True(white[0] > 20);
                // The plain panel paints no white at all.
                Assert.Equal(0, white[1]);
            }
        }
    }
}
