using DrawingUtil;
using ScanDataLib;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Drawing2D;

namespace ImageDisplay
{
    /// <summary>
    /// Display control that manages the computation of <see cref="CurrentView"/>. 
    /// </summary>
    public class DisplayImage : System.Windows.Forms.Panel
    {
        private PanelImage m_image;
        /// <summary>
        /// Drawing converter for rulers.
        /// </summary>
        public IDisplayRuler m_ruler;
        private Rectangle m_current_view;
        /// <summary>
        /// Scandata the <see cref="m_image"/> is from.
        /// </summary>
        public ScanData m_data;
        /// <summary>
        /// Initial ruler setup modifier for the <see cref="DisplayRuler"/>
        /// For a full image set to <c> 0 </c>.
        /// For a region set to <c> -50 </c>.
        /// </summary>
        public int m_xStartModifier;
        /// <summary>
        /// Initial ruler setup modifier for the <see cref="DisplayRuler"/>
        /// For a full image set to <c> 1 </c>.
        /// For a region set to <c> 100 </c>.
        /// </summary>
        public int m_xEndModifier;
        /// <summary>
        /// Initial ruler setup modifier for the <see cref="DisplayRuler"/>
        /// For a full image set to <c> 1 </c>.
        /// For a region set to <c> 50 </c>.
        /// </summary>
        public int m_yStartModifier;
        /// <summary>
        /// Initial ruler setup modifier for the <see cref="DisplayRuler"/>
        /// For a full image set to <c> 0 </c>.
        /// For a region set to <c> 0 </c>.
        /// </summary>
        public int m_yEndModifier;
        private SimpleRulerDrawing m_drawing_ruler;
        private int m_ruler_width = 40;
        private int m_ruler_height = 40;
        private Rectangle m_bitmap_dest_rectangle;
        private Action<bool, double, double> m_region_selection_callback;
        private double m_selecting_region_start = double.NaN;
        private double m_selecting_region_end = double.NaN;
        /// <summary>
        /// Used to translate track data coordinates into bitmap coordinates.
        /// </summary>
        public IConvertBitmapCoordinates m_coordinate_converter;

        /// <summary>
        /// This display interface for combining multiple displays.
        /// </summary>
        public IDisplayRuler Ruler
        {
            get { return m_ruler; }
        }

        /// <summary>
        /// Rectangle holding the top left corner as the ( x,y ) position to begin displaying from and 
        /// a length and height taken as the amount to display.
        /// </summary>
        public Rectangle CurrentView { get { return m_current_view; } set { m_current_view = value; } }

        /// <summary>
        /// Rectangle on the panel where the bitmap will be drawn.
        /// </summary>
        public Rectangle BitmapView { get { return m_bitmap_dest_rectangle; } set { m_bitmap_dest_rectangle = value; } }

        /// <summary>
        /// Gradient bitmap to be drawn.
        /// </summary>
        public PanelImage Image { get { return m_image; } set { m_image = value; } }

        /// <summary>
        /// Simple ruler drawing class.
        /// </summary>
        public SimpleRulerDrawing DrawingRuler { get { return m_drawing_ruler; } set { m_drawing_ruler = value; } }

        /// <summary>
        /// Width of the vertical ruler section including the ruler border.
        /// </summary>
        public int RulerWidth { get { return m_ruler_width; } set { m_ruler_width = value; } }

        /// <summary>
        /// Height of the horizontal ruler section including the ruler border.
        /// </summary>
        public int RulerHeight { get { return m_ruler_height; } set { m_ruler_height = value; } }

        /// <summary>
        /// Used to translate track data coordinates into bitmap coordinates.
        /// </summary>
        public IConvertBitmapCoordinates CoordinateConverter { get { return m_coordinate_converter; } }

        /// <summary>
        /// Allows the user to select a region by a press and hold of leftclick. 
        /// Regions are only full width across display i.e. the region start and end is along the radial dimension.
        /// Callback returns true, start radius and end radius if a selection was made.
        /// Callback returns false, double.NaN, double.NaN if the selection was cancelled.
        /// </summary>
        public void StartFullWidthRectangleSelection(Action<bool, double, double> callback)
        {
            m_region_selection_callback = callback;
        }

        /// <summary>
        /// Intialize the ruler to have an ideal dimension that is 
        /// halfway between the first and last columns and rows.
        /// </summary>
        public DisplayImage()
        {
            m_xStartModifier = 0;
            m_xEndModifier = 1;
            m_yStartModifier = 1;
            m_yEndModifier = 0;
            m_ruler = new DisplayRuler();

            // The client size at construction is only provisional. OnSizeChanged recomputes the
            // display rectangle.
            m_ruler.SetDisplayRect(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Right, this.ClientRectangle.Bottom);

            // With Opaque and AllPaintingInWmPaint set, the background is never erased, so OnPaint
            // must cover the whole client area itself.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            DoubleBuffered = true;
        }

        /// <summary>
        /// Allows the modifier to be set to figures from when the SetupScanData function was called.
        /// </summary>
        /// <param name="xStart"> <c> 0 </c> if showing the whole image; <c> -50 </c> if showing a region. </param>
        /// <param name="xEnd">  <c> 1 </c> if showing the whole image; <c> 100 </c> if showing a region.</param>
        /// <param name="yStart">  <c> 1 </c> if showing the whole image; <c> 50 </c> if showing a region. </param>
        /// <param name="yEnd"> <c> 0 </c> if showing the whole image; <c> 0 </c> if showing a region.</param>
        public void setIdealXYSetupModifiers(int xStart, int xEnd, int yStart, int yEnd)
        {
            m_xStartModifier = xStart;
            m_xEndModifier = xEnd;
            m_yStartModifier = yStart;
            m_yEndModifier = yEnd;
        }

        /// <summary>
        /// Setup the display to show a single track or a whole image.
        /// Updates the NumberOfRows() and NumberOfColumns values and computes the correct scale.
        /// Sets the current view to be the whole image or track.
        /// </summary>
        public void SetupScanData(PanelImage image)
        {
            if (image != null)
            {
                m_image = image;
                m_data = image.ScanData;
                // The y range runs from Height + yStart down to yEnd, so GetYEnd is the top of the
                // view.
                m_ruler.SetXIdealStartEnd(m_xStartModifier, image.Width + m_xEndModifier);
                m_ruler.SetYIdealStartEnd(image.Height + m_yStartModifier, m_yEndModifier);
                m_ruler.RecomputeScale();

                m_coordinate_converter = image.CoordinateConveter;
                m_current_view = new Rectangle((int)m_ruler.GetXStart(), (int)m_ruler.GetYEnd(), (int)m_ruler.GetXEnd(), (int)m_ruler.GetYStart());

                if (m_data != null && m_drawing_ruler != null)
                {
                    // This must stay identical to the label transform in ShowDisplayRuler. x
                    // becomes degrees, mirrored by the sign of X2 - X1 and offset by X1. y runs
                    // from Y2 at row 0 to Y1 at the last row, then is scaled by 0.001.
                    var transform = new System.Windows.Media.TransformGroup();
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(360.0 / m_data.Columns, -1.0));
                    transform.Children.Add(new System.Windows.Media.TranslateTransform(0, m_data.Rows));
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(Math.Sign(m_data.X2 - m_data.X1), (m_data.Y2 - m_data.Y1) / m_data.Rows));
                    transform.Children.Add(new System.Windows.Media.TranslateTransform(m_data.X1, m_data.Y1));
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(1.0, 0.001));
                    m_ruler.SetLabelScale(transform.Value);
                }

                // This must run after the ruler's ideal range is set. It replaces m_current_view
                // with an (x, y, width, height) rectangle.
                UpdateDisplayRect();
            }
            else
            {
                // A null image keeps the previous m_data, converter and ruler range.
                m_image = image;
            }

            Invalidate();
        }

        private void UpdateDisplayRect()
        {
            if (m_drawing_ruler != null)
            {
                // ClientRectangle starts at (0, 0), so Bottom - m_ruler_height equals the height
                // left above the horizontal ruler.
                m_bitmap_dest_rectangle = new Rectangle(this.ClientRectangle.Left + m_ruler_width, this.ClientRectangle.Top, this.ClientRectangle.Width - m_ruler_width, this.ClientRectangle.Bottom - m_ruler_height);
            }
            else
            {
                m_bitmap_dest_rectangle = this.ClientRectangle;
            }

            m_ruler.SetDisplayRect(m_bitmap_dest_rectangle.Left, m_bitmap_dest_rectangle.Top, m_bitmap_dest_rectangle.Right, m_bitmap_dest_rectangle.Bottom);
            int xstart = (int)m_ruler.GetXStart();
            int yend = (int)m_ruler.GetYEnd();
            int width = (int)(m_ruler.GetXEnd() - m_ruler.GetXStart());
            int height = (int)(m_ruler.GetYStart() - m_ruler.GetYEnd());
            m_current_view = new Rectangle(xstart, yend, width, height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // An element with no parent resolves DarkGrayColor from the application resources.
            FrameworkElement outer_panel = new FrameworkElement();
            var col = (System.Windows.Media.Color)outer_panel.FindResource("DarkGrayColor");

            if (m_image != null)
            {
                e.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B)), this.ClientRectangle);

                // Nearest neighbour keeps palette bands sharp when the bitmap is scaled up.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                try
                {
                    e.Graphics.DrawImage(m_image.Bitmap, m_bitmap_dest_rectangle, m_current_view, GraphicsUnit.Pixel);
                }
                catch (Exception)
                {
                    //ignore out of view exceptions

                }
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B)), this.ClientRectangle);
            }

            if (m_drawing_ruler != null)
            {
                // Because the control is Opaque, both ruler strips are filled before the ruler
                // draws over them.
                e.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B)), new Rectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(m_ruler_width, Height)));
                e.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B)), new Rectangle(new System.Drawing.Point(m_ruler_width, Height - m_ruler_height), new System.Drawing.Size(Width - m_ruler_width, m_ruler_height)));
                // The Graphics is valid only during this paint, so the ruler gets a fresh one on
                // every frame.
                m_drawing_ruler.m_panel = this;
                m_drawing_ruler.m_g = e.Graphics;
                m_ruler.Draw(m_drawing_ruler);

            }

            // Only y is used from the converted points, and the band spans the full panel width.
            // Sorting the two y values keeps the rectangle's height non-negative.
            if (!double.IsNaN(m_selecting_region_start) && !double.IsNaN(m_selecting_region_end))
            {
                double start_x, start_y;
                m_coordinate_converter.ConvertPolarToBitmap(0.0, m_selecting_region_start, out start_x, out start_y);
                start_y = (int)m_ruler.ConvertYToDrawing(start_y);

                double end_x, end_y;
                m_coordinate_converter.ConvertPolarToBitmap(0.0, m_selecting_region_end, out end_x, out end_y);
                end_y = (int)m_ruler.ConvertYToDrawing(end_y);

                if (start_y > end_y)
                {
                    double temp = start_y;
                    start_y = end_y;
                    end_y = temp;
                }

                e.Graphics.DrawRectangle(Pens.Black, 0, (int)start_y, Width, (int)(end_y - start_y));
            }

            // Subscribers draw last, on top of the image, rulers and selection band.
            UpdateDrawing?.Invoke(e.Graphics, this);
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateDisplayRect();
        }

        protected override void OnMouseHover(EventArgs e)
        {
            // Base is not called, so MouseHover subscribers are not raised.
            Focus();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A selection is active only between StartFullWidthRectangleSelection and
            // EndRegionSelection.
            if (m_region_selection_callback == null)
                return;

            if (e.Button == MouseButtons.Left)
            {
                // The press starts a zero-height band at the radius under the pointer.
                m_selecting_region_start = m_selecting_region_end = ConvertDrawingToRadius(e);
            }
            else if (e.Button == MouseButtons.Right)
            {
                EndRegionSelection(false, double.NaN, double.NaN);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_region_selection_callback != null && !double.IsNaN(m_selecting_region_start) && e.Button == MouseButtons.Left)
            {
                m_selecting_region_end = ConvertDrawingToRadius(e);
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Start and end are passed in press and release order, not sorted, so start may exceed
            // end. A press made before a callback was set leaves start NaN, so no release ends a
            // selection.
            if (m_region_selection_callback != null && !double.IsNaN(m_selecting_region_start) && e.Button == MouseButtons.Left)
            {
                EndRegionSelection(true, m_selecting_region_start, m_selecting_region_end);
            }
        }

        /// <summary>
        /// Radius under the pointer.
        /// </summary>
        private double ConvertDrawingToRadius(MouseEventArgs e)
        {
            double angle, radius;
            // The ruler turns panel pixels into bitmap pixels, and the converter turns those into
            // polar values. Only the radius is kept.
            m_coordinate_converter.ConvertBitmapToPolar(m_ruler.ConvertDrawingToX(e.X), m_ruler.ConvertDrawingToY(e.Y), out angle, out radius);
            return radius;
        }

        /// <summary>
        /// Drops the selection's callback and rectangle, then calls the callback with the result.
        /// </summary>
        private void EndRegionSelection(bool selected, double start, double end)
        {
            // The state is cleared before the call, so the callback can start a new selection
            // without it being wiped.
            Action<bool, double, double> callback = m_region_selection_callback;
            m_region_selection_callback = null;
            m_selecting_region_start = double.NaN;
            m_selecting_region_end = double.NaN;
            Invalidate();
            callback(selected, start, end);
        }

        /// <summary>
        /// Zoom in to a region on the drawing panel about the mouse location. The bitmap pixels then fill this zoomed in screen space.
        /// </summary>
        /// <param name="e"> Mouse Event Args to get the position of the mouse. </param>
        /// <param name="caller"> Image causing this zoom action. <see cref="DisplayImage.CurrentView"/> </param>
        public void ZoomIn(MouseEventArgs e, DisplayImage caller)
        {
            // Works on the caller's ruler. 0.7 shrinks the visible range around the pointer, for
            // example from 1000 columns to 700.
            caller.Ruler.ZoomAboutPoint(0.7, caller.Ruler.ConvertDrawingToX(e.X), caller.Ruler.ConvertDrawingToY(e.Y));
            caller.CurrentView = new Rectangle((int)caller.Ruler.GetXStart(), (int)caller.Ruler.GetYEnd(),
                                               (int)(caller.Ruler.GetXEnd() - caller.Ruler.GetXStart()), (int)(caller.Ruler.GetYStart() - caller.Ruler.GetYEnd()));
        }

        /// <summary>
        /// Zoom out from a region on the drawing panel about the mouse location. The bitmap pixels then fill the smaller screen space until the region matches the image size.
        /// </summary>
        /// <param name="e"> Mouse Event Args to get the position of the mouse. </param>
        /// <param name="caller"> Image causing this zoom action. <see cref="DisplayImage.CurrentView"/> </param>
        public void ZoomOut(MouseEventArgs e, DisplayImage caller, int nominal_xend, int nominal_ystart)
        {
            // 1 / 0.7 (about 1.43) undoes one ZoomIn step.
            caller.Ruler.ZoomAboutPoint(1 / 0.7, caller.Ruler.ConvertDrawingToX(e.X), caller.Ruler.ConvertDrawingToY(e.Y));

            //This is in terms of the original image's coordinates
            //The original image size won't change
            int yend = (int)caller.Ruler.GetYEnd();
            int ystart = (int)caller.Ruler.GetYStart();
            int xstart = (int)caller.Ruler.GetXStart();
            int xend = (int)caller.Ruler.GetXEnd();
            // Once the view reaches the nominal size in either axis, it resets to the full image.
            // Otherwise the branches below shift the view back inside the image while keeping its
            // size. Example: nominal 1000, xstart 800 and xend 1100 become x 700 with width 300.
            if (Math.Abs(xend - xstart) >= nominal_xend || Math.Abs(ystart - yend) >= nominal_ystart)
            {
                ZoomNormal(caller);
            }
            else if (yend <= 0 && xstart <= 0)
            {
                //top left
                if (Math.Abs(xend - xstart) >= nominal_xend || Math.Abs(ystart - yend) >= nominal_ystart)
                {
                    ZoomNormal(caller);
                }
                else
                {
                    caller.CurrentView = new Rectangle(0, 0,
                                               xend - xstart, ystart - yend);
                }

            }
            else if (xend >= nominal_xend && yend <= 0)
            {
                //top right
                if (Math.Abs(xend - xstart) >= nominal_xend || Math.Abs(ystart - yend) >= nominal_ystart)
                {
                    ZoomNormal(caller);
                }
                else
                {
                    caller.CurrentView = new Rectangle(xstart - (xend - nominal_xend), 0,
                                               xend - xstart, ystart - yend);
                }
            }
            else if (xend >= nominal_xend && ystart >= nominal_ystart)
            {
                //bottom right
                if (Math.Abs(xend - xstart) >= nominal_xend || Math.Abs(ystart - yend) >= nominal_ystart)
                {
                    ZoomNormal(caller);
                }
                else
                {
                    caller.CurrentView = new Rectangle(xstart - (xend - nominal_xend), yend - (ystart - nominal_ystart),
                                               xend - xstart, ystart - yend);
                }
            }
            else if (xstart <= 0 && ystart >= nominal_ystart)
            {
                //bottom left
                if (Math.Abs(xend - xstart) >= nominal_xend || Math.Abs(ystart - yend) >= nominal_ystart)
                {
                    ZoomNormal(caller);
                }
                else
                {
                    caller.CurrentView = new Rectangle(0, yend - (ystart - nominal_ystart),
                                               xend - xstart, ystart - yend);
                }
            }
            else if (xstart <= 0)
            {
                //left
                caller.CurrentView = new Rectangle(0, yend,
                                               xend - xstart, ystart - yend);
            }
            else if (xend >= nominal_xend)
            {
                //right
                caller.CurrentView = new Rectangle(xstart - (xend - nominal_xend), yend,
                                               xend - xstart, ystart - yend);
            }
            else
            {
                caller.CurrentView = new Rectangle(xstart, yend,
                                               xend - xstart, ystart - yend);
            }

            // The ruler must rescale after CurrentView or its ideal range changes.
            caller.Ruler.RecomputeScale();
        }

        /// <summary>
        /// Uses this control's m_data, not the caller's, so m_data must be set. Y runs from Rows
        /// down to 0.
        /// </summary>
        private void ZoomNormal(DisplayImage caller)
        {
            caller.CurrentView = new Rectangle(0, 0, m_data.Columns, m_data.Rows);
            caller.Ruler.SetXIdealStartEnd(0, m_data.Columns);
            caller.Ruler.SetYIdealStartEnd(m_data.Rows, 0);
        }

        /// <summary>
        /// Raised at the end of every paint with that paint's Graphics.
        /// </summary>
        public event Action<Graphics, DisplayImage> UpdateDrawing;

        /// <summary>
        /// The ruler sizes are copied now, so later RulerWidth or RulerHeight changes do not reach
        /// the drawing ruler until this is called again.
        /// </summary>
        public void ShowDisplayRuler(bool on)
        {
            // Create a default ruler
            if (on)
            {
                m_drawing_ruler = new SimpleRulerDrawing();
                m_drawing_ruler.m_ruler_width = m_ruler_width;
                m_drawing_ruler.m_ruler_height = m_ruler_height;

                if (m_data != null)
                {
                    // Must match the label transform in SetupScanData.
                    var transform = new System.Windows.Media.TransformGroup();
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(360.0 / m_data.Columns, -1.0));
                    transform.Children.Add(new System.Windows.Media.TranslateTransform(0, m_data.Rows));
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(Math.Sign(m_data.X2 - m_data.X1), (m_data.Y2 - m_data.Y1) / m_data.Rows));
                    transform.Children.Add(new System.Windows.Media.TranslateTransform(m_data.X1, m_data.Y1));
                    transform.Children.Add(new System.Windows.Media.ScaleTransform(1.0, 0.001));
                    m_ruler.SetLabelScale(transform.Value);
                }

                m_bitmap_dest_rectangle = new Rectangle(this.ClientRectangle.Left + m_ruler_width, this.ClientRectangle.Top, this.ClientRectangle.Width - m_ruler_width, this.ClientRectangle.Bottom - m_ruler_height);
            }
            else
            {
                m_drawing_ruler = null;
                m_bitmap_dest_rectangle = this.ClientRectangle;
            }

            m_ruler.SetDisplayRect(m_bitmap_dest_rectangle.Left, m_bitmap_dest_rectangle.Top, m_bitmap_dest_rectangle.Right, m_bitmap_dest_rectangle.Bottom);
            m_current_view = new Rectangle((int)m_ruler.GetXStart(), (int)m_ruler.GetYEnd(), (int)(m_ruler.GetXEnd() - m_ruler.GetXStart()), (int)(m_ruler.GetYStart() - m_ruler.GetYEnd()));

        }
    }

    /// <summary>
    /// All bitmap coordinates start at the top left of the bitmap.
    /// All array indexing starts at the top left and are in terms of columns for x and rows for y.
    /// </summary>
    public interface IConvertBitmapCoordinates
    {
        /// <summary>
        /// Converts a column and row of data into bitmap coordinates.
        /// All indices start at the top left of the array and the bitmap.
        /// </summary>
        void ConvertTrackToBitmap(double column, double row, out double bitmap_x, out double bitmap_y);

        /// <summary>
        /// Converts a bitmap coordinate to a column and row value of a datapoint array.
        /// All indices start at the top left of the array and the bitmap.
        /// </summary>
        void ConvertBitmapToTrack(int bitmap_x, int bitmap_y, out double column, out double row);

        /// <summary>
        /// The circular implementation takes the angle in degrees.
        /// </summary>
        void ConvertPolarToBitmap(double angle, double radius, out double bitmap_x, out double bitmap_y);
        /// <summary>
        /// Both implementations return a length in pixels, not a position.
        /// </summary>
        double ConvertRadiusToBitmap(double radius);

        double ConvertBitmapToRadius(double bitmap_y);

        void ConvertBitmapToPolar(double bitmap_x, double bitmap_y, out double angle, out double radius);
    }
}
