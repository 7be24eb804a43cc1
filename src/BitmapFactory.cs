/*
 * Turns a grid of float scan samples into palette-indexed images, either rectangular or wrapped
 * around a circle, and provides the coordinate converters for each shape. ScaleData sorts each
 * cell into a colour band by its distance from the row mean and stores the result in a ScaledData.
 * CreateBitmap wraps that buffer as it is. CircularizeData instead resamples it, mapping every
 * output pixel back to a cell through CircularBitmapUnitConverter. That converter reads the static
 * atan2 and distance tables, whose side must match the bitmap being built. Cells equal to
 * float.MaxValue count as empty and take the last palette entry.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ScanDataLib;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ImageDisplay
{
    public class BitmapFactory
    {
        /// <summary>
        /// Holds fifteen data bands plus an empty-cell entry at index 15; ScaleData16Colors and
        /// Get16ColorsBitmap reset that entry to DarkGrayColor on each call.
        /// </summary>
        static List<System.Drawing.Color> m_palette;


        /// <summary>
        /// Angle in degrees, in (-180, 180], from the centre to each pixel, indexed y * side + x,
        /// with y counted upward from the centre.
        /// </summary>
        public static double [] m_atan2_lookup_table;
        /// <summary>
        /// Pixel distance from the centre, indexed like the angle table.
        /// </summary>
        public static double [] m_sqrt_table;
        /// <summary>
        /// The side both tables were built for, which is also the side CircularizeData gives its
        /// output.
        /// </summary>
        static int m_bitmap_width_height;

        #region DLL IMPORT
        [DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory")]
        static extern void ZeroMemory(IntPtr dest, IntPtr size);


        #endregion

        public static ScaledData ScaleData16Colors(ScanData geom_data, int depth, int invert)
        {
            return ScaleData(geom_data, depth, m_palette, invert);
        }

        /// <summary>
        /// ScaleData turns index 255 into the empty-cell colour, leaving 0 to 254 as data bands.
        /// </summary>
        public static ScaledData ScaleDataGreyscale(ScanData geom_data, int depth, int invert)
        {
            List<Color> graycolors = new List<Color>();
            for (int k = 0; k < 256; k++)
            {
                graycolors.Add(Color.FromArgb(k, k, k));
            }
            return ScaleData(geom_data, depth, graycolors, invert);
        }



        /// <summary>
        /// Stores one palette index per cell in a new ScaledData. Each value has its row mean
        /// subtracted, is divided by depth / (Count - 2), multiplied by invert, shifted to the
        /// centre band (Count - 1) / 2 and clamped to 0..Count - 2. The row mean and the min and
        /// max of the absolute values are recorded too. The caller must dispose the result or pass
        /// its buffer to CreateBitmap.
        /// </summary>
        public static unsafe ScaledData ScaleData(ScanData geom_data, int depth, List<System.Drawing.Color> palette, int invert)
        {
            ScaledData sd = new ScaledData(geom_data);
            sd.Colors = palette;

            System.Windows.Media.Color dark_gray_color = (System.Windows.Media.Color)System.Windows.Application.Current.FindResource("DarkGrayColor");
            // Edits the caller's list in place, and needs a running WPF Application that defines
            // DarkGrayColor.
            palette[palette.Count - 1] = Color.FromArgb(dark_gray_color.A, dark_gray_color.R, dark_gray_color.G, dark_gray_color.B);


            float current_value;
            float row_low, row_high;
            byte* bitmap_ptr = sd.Data;
            float *horizontal_data_ptr = geom_data.GetDataArray();

            double color_range_divisor = (double)depth / (palette.Count - 2);

            int[] len = new int[sd.Height];

            for (int row = 0, index = 0; row < sd.Height; row++, index += sd.Width)
            {

                // row_low starts at float.MaxValue as a marker for a row without valid cells.
                row_high = 0;
                row_low = float.MaxValue;
                for (int column = 0; column < sd.Width; column++)
                {
                    if (horizontal_data_ptr[index + column] != float.MaxValue)
                    {
                        // The signed value goes into the row sum before current_value is replaced
                        // by its absolute value.
                        sd.RowAverages[row] += current_value = horizontal_data_ptr[index + column];
                        len[row]++;
                        current_value = Math.Abs(current_value);
                        if (current_value > row_high)
                            row_high = current_value;
                        if (current_value < row_low)
                            row_low = current_value;
                    }
                }
                if (row_low == float.MaxValue)
                {
                    sd.Min[row] = 0;
                }
                else
                {
                    sd.Min[row] = row_low;
                }
                sd.Max[row] = row_high;
                // An all-empty row gives 0.0 / 0, a NaN that is reset to 0 below.
                sd.RowAverages[row] /= len[row];
                if (Double.IsNaN(sd.RowAverages[row]))
                    sd.RowAverages[row] = 0;



                // The band a value equal to the row mean lands in: 7 for 16 colours, 127 for the
                // grey ramp.
                int color_divisor_padding = (palette.Count - 1) / 2;

                for (int column = 0; column < sd.Width; column++)
                {
                    double current_depth_in_pixels = horizontal_data_ptr[index + column];
                    if (current_depth_in_pixels != float.MaxValue)
                    {

                        // With 16 colours, depth 140 and invert 1, each band spans 10 units. A
                        // value 30 above the mean gives 3 + 7 = 10. One 100 below gives -3 and
                        // clamps to 0, and one 100 above gives 17 and clamps to 14. An invert of
                        // -1 mirrors the bands about 7.
                        current_depth_in_pixels -= sd.RowAverages[row];
                        current_depth_in_pixels /= color_range_divisor;
                        current_depth_in_pixels *= invert;
                        current_depth_in_pixels += color_divisor_padding;

                        if (current_depth_in_pixels < 0)
                            current_depth_in_pixels = 0;
                        else if (current_depth_in_pixels > palette.Count - 2)  // the data color bands range from 0 to count-2 and transparent is count -1
                            current_depth_in_pixels = (byte)(palette.Count - 2);

                        // The cast drops the fraction, so 3.7 becomes band 3.
                        bitmap_ptr[index + column] = (byte)(current_depth_in_pixels);
                    }
                    else
                    {
                        bitmap_ptr[index + column] = (byte)(palette.Count - 1);

                    }
                }
            }

            return sd;
        }


        /// <summary>
        /// Uses the same banding as ScaleData over m_palette, but writes 32-bit colours instead of
        /// indices and records no row statistics. The Rows * Columns * 4 byte buffer comes from
        /// Marshal.AllocHGlobal, and the caller must free it with Marshal.FreeHGlobal.
        /// </summary>
        public static unsafe int* Get16ColorsBitmap(ScanData geom_data, int depth, int invert)
        {
            System.Windows.Media.Color dark_gray_color = (System.Windows.Media.Color)System.Windows.Application.Current.FindResource("DarkGrayColor");
            m_palette[m_palette.Count - 1] = Color.FromArgb(dark_gray_color.A, dark_gray_color.R, dark_gray_color.G, dark_gray_color.B);
            float *horizontal_data_ptr = geom_data.GetDataArray();
            int* int_bitmap_ptr = (int*)Marshal.AllocHGlobal(geom_data.Rows * geom_data.Columns * 4).ToPointer();

            double color_range_divisor = (double)depth / (m_palette.Count - 2);

            for (int row = 0, index=0; row < geom_data.Rows; row++, index+=geom_data.Columns)
            {
                double row_average = 0;
                int len = 0;
                for (int o = 0; o < geom_data.Columns; o++)
                {
                    if (horizontal_data_ptr[index + o] != float.MaxValue)
                    {
                        row_average += horizontal_data_ptr[index + o];
                        len++;
                    }
                }
                // An all-empty row keeps an average of 0 instead of dividing by zero.
                if (len != 0)
                    row_average /= len;



                int color_divisor_padding = (m_palette.Count - 1) / 2;

                for (int column = 0; column < geom_data.Columns; column++)
                {
                    double current_depth_in_pixels = horizontal_data_ptr[index + column];
                    if (current_depth_in_pixels != float.MaxValue)
                    {

                        current_depth_in_pixels -= row_average;
                        current_depth_in_pixels /= color_range_divisor;
                        current_depth_in_pixels *= invert;
                        current_depth_in_pixels += color_divisor_padding;

                        if (current_depth_in_pixels < 0)
                            current_depth_in_pixels = 0;
                        else if (current_depth_in_pixels > m_palette.Count - 2)  // the data color bands range from 0 to count-2 and transparent is count -1
                            current_depth_in_pixels = (byte)(m_palette.Count - 2);

                        Color color = m_palette[(int)current_depth_in_pixels];
                        int_bitmap_ptr[index + column] = RGBA(color.R, color.G, color.B, color.A);
                    }
                    else
                    {
                        Color color = m_palette[m_palette.Count - 1];
                        int_bitmap_ptr[index + column] = RGBA(color.R, color.G, color.B, color.A);
                    }


                }
            }

            return int_bitmap_ptr;

        }

        /// <summary>
        /// For example, r 0x10, g 0x20, b 0x30 and a 0xFF give 0xFF302010, so on a little-endian
        /// machine memory holds R, G, B, A.
        /// </summary>
        static int RGBA(ushort r, ushort g, ushort b, ushort a)
        {
            return (r) | (g << 8) | (b << 16) | (a << 24);
        }


        /// <summary>
        /// Needs the WPF Application and its DarkGrayColor resource. At side 4096 each lookup table
        /// holds 16,777,216 doubles, 128 MiB apiece.
        /// </summary>
        static BitmapFactory()
        {
            System.Windows.Media.Color dark_gray_color = (System.Windows.Media.Color)System.Windows.Application.Current.FindResource("DarkGrayColor");
            SetCircularBitmapWidthHeight(4096);
            m_palette = new List<System.Drawing.Color>{/*0*/ Color.FromArgb(0,0,160),      /*1*/Color.FromArgb(0,0,255),    /*2*/   Color.FromArgb(32,121,255), 
                                                       /*3*/ Color.FromArgb(1,222,254),   /*4*/Color.FromArgb(0,227,0),  /*5*/  Color.FromArgb(128,255,128),
                                                       /*6*/ Color.FromArgb(209,253,130), /*7*/Color.FromArgb(255,255,0),/*8*/  Color.FromArgb(254,216,1),
                                                       /*9*/ Color.FromArgb(254,147,105),/*10*/Color.FromArgb(241,67,1), /*11*/ Color.FromArgb(225,0,0),
                                                       /*12*/ Color.FromArgb(192,0,64),  /*13*/Color.FromArgb(179,0,0), /*14*/  Color.FromArgb(128,64,64),
                                                         /*15 */Color.FromArgb(dark_gray_color.A, dark_gray_color.R, dark_gray_color.G, dark_gray_color.B)  };
        }

        /// <summary>
        /// The centre is (width / 2, width / 2) using integer division, matching
        /// CircularBitmapUnitConverter's bitmap transform, and y2 flips rows to point upward. At
        /// side 4096, pixel (2048, 0) gives angle 90 and distance 2048. width * width must fit in
        /// an int. CircularizeData and ConvertBitmapToTrack read the side from
        /// m_bitmap_width_height at the time they run.
        /// </summary>
        public static void SetCircularBitmapWidthHeight(int width)
        {
            m_bitmap_width_height = width;
            m_atan2_lookup_table = new double[width * width];
            m_sqrt_table = new double[width * width];

            for (int y = 0; y < width; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double x2 = x - width / 2;
                    double y2 = ((-1 * y) + width / 2);
                    m_atan2_lookup_table[y * width +  x] = Math.Atan2(y2, x2) * 180 / Math.PI;
                    m_sqrt_table[y * width +  x] = new Vector(x2, y2).Length;
                }
            }
        }


        /// <summary>
        /// Builds a square 8-bit indexed image in which each track row is a ring and each column a
        /// spoke. Every byte is first filled with the empty-cell index; then each pixel gets the
        /// palette index of the cell the converter maps it to. inner_location is the pixel radius
        /// given to Y1, with int.MaxValue meaning none. If dispose_of_scaled_data is true, data is
        /// disposed here. The caller must dispose the returned PanelImage.
        /// </summary>
        public static unsafe PanelImage CircularizeData(ScaledData data, int inner_location, bool dispose_of_scaled_data)
        {
            int bitmap_width_and_height = m_bitmap_width_height;

            CircularBitmapUnitConverter convert = new CircularBitmapUnitConverter(data.Scan, bitmap_width_and_height, inner_location);
            PixelFormat pixelFormat = PixelFormat.Format8bppIndexed;
            PanelImage panel_image = new PanelImage(bitmap_width_and_height, bitmap_width_and_height, pixelFormat, 1, data.Scan, convert);
            byte *bitmap_ptr = (byte *)panel_image.GetDataArray().ToPointer();
            panel_image.RowAverages = data.RowAverages;

            byte *geom_data_ptr = data.Data;

            // Bitmap.Palette returns a copy, so the copy is edited and then assigned back. An
            // 8-bit palette has 256 entries, which bounds data.Colors.Count.
            ColorPalette bp = panel_image.Bitmap.Palette;
            for (int iter = 0; iter < data.Colors.Count; iter++)
            {
                bp.Entries[iter] = data.Colors[iter];
            }
            panel_image.Bitmap.Palette = bp;

            // Also fills the stride padding, so unvisited pixels show the empty-cell colour.
            for (int i = 0; i < panel_image.Stride * bitmap_width_and_height; i++)
                bitmap_ptr[i] = (byte)(data.Colors.Count - 1);
            int radial_start = (int)data.Scan.Y1;
            double low_start_point, low_end_point;
            double rad_min, rad_max;


            // The 45° point on the Y1 circle gives the corners of the square inscribed in that
            // circle, centre ± r / √2 pixels on each axis. Pixels strictly inside that square are
            // nearer the centre than Y1 and are skipped without a lookup.
            convert.ConvertPolarToBitmap(45, radial_start, out low_start_point, out low_end_point);
            rad_min = Math.Min(low_start_point, low_end_point);
            rad_max = Math.Max(low_start_point, low_end_point);

            int start = 0;
            for (int bitmap_y = 0; bitmap_y < bitmap_width_and_height; bitmap_y++)
            {
                for (int bitmap_x = 0; bitmap_x < bitmap_width_and_height; bitmap_x++)
                {
                    if (!(bitmap_y > rad_min && bitmap_x > rad_min && bitmap_x < rad_max && bitmap_y < rad_max))
                    {
                        double column, row;
                        // The angle lies in [0, 360), so column stays below Width and needs no
                        // check.
                        convert.ConvertBitmapToTrack(bitmap_x, bitmap_y, out column, out row);
                        // The (int) cast truncates, so any row that truncates to 0 or less, or
                        // reaches Height, leaves the pixel at the empty-cell index.
                        if ((int)row > 0 && (int)row < data.Height)
                            bitmap_ptr[start + bitmap_x] = geom_data_ptr[data.Width * (int)row + (int)column];
                    }
                }
                start += panel_image.Stride;
            }

            if (dispose_of_scaled_data)
                data.Dispose();

            return panel_image;

        }


        /// <summary>
        /// Takes over the ScaledData's pixel buffer through ReleaseDataOwnership rather than
        /// copying it, and shares its statistics arrays. Afterwards the ScaledData's Dispose frees
        /// only its scan clone, and the PanelImage frees the pixels; both objects still need
        /// disposing.
        /// </summary>
        public static PanelImage CreateBitmap(ScaledData data)
        {
            PanelImage panel_image = new PanelImage(data.Width, data.Height, PixelFormat.Format8bppIndexed, 1, data.Scan, new RectangularBitmapUnitConverter(data.Scan, data.Width, data.Height), data.ReleaseDataOwnership());
            panel_image.RowAverages = data.RowAverages;
            panel_image.Max = data.Max;
            panel_image.Min = data.Min;


            System.Drawing.Imaging.ColorPalette bp = panel_image.Bitmap.Palette;
            for (int iter = 0; iter < data.Colors.Count; iter++)
            {
                bp.Entries[iter] = data.Colors[iter];
            }
            panel_image.Bitmap.Palette = bp;
            return panel_image;

        }

        /// <summary>
        /// Maps cells to a rectangular bitmap by scaling each axis on its own, mirroring x when X2
        /// is below X1. Each matrix is a scale plus a translation, so the methods read only M11,
        /// M22 and the offsets.
        /// </summary>
        public class RectangularBitmapUnitConverter : IConvertBitmapCoordinates
        {
            System.Windows.Media.Matrix m_bitmap_conversion_matrix;
            System.Windows.Media.Matrix m_bitmap_reversion_matrix;

            System.Windows.Media.Matrix m_coordinate_conversion_matrix;
            System.Windows.Media.Matrix m_coordinate_reversion_matrix;

            public RectangularBitmapUnitConverter(ScanData data, int destination_bitmap_width, int destination_bitmap_height)
            {
                double direction = Math.Sign(data.X2 - data.X1);
                bool flip_x = direction < 0;



                // With 100 columns, width 200 and X2 < X1, column 10 maps to -2 * 10 + 200 = 180.
                m_bitmap_conversion_matrix = new System.Windows.Media.ScaleTransform(direction * destination_bitmap_width / data.Columns, (double)destination_bitmap_height / data.Rows).Value;
                m_bitmap_conversion_matrix.Translate(flip_x ? destination_bitmap_width : 0, 0);
                m_bitmap_reversion_matrix = m_bitmap_conversion_matrix;
                m_bitmap_reversion_matrix.Invert();

                // The children apply in order: flip, shift back into the positive range, scale
                // cells to scan units, offset by (X1, Y1), then scale by Columns / W and Rows / H.
                // When the bitmap matches the grid, as in CreateBitmap, bitmap row 0 maps to Y2
                // and row Rows maps to Y1.
                TransformGroup coordinate_transform = new TransformGroup();
                coordinate_transform.Children.Add(new System.Windows.Media.ScaleTransform(direction, -1));
                coordinate_transform.Children.Add(new System.Windows.Media.TranslateTransform(flip_x ? data.Columns : 0, data.Rows));
                coordinate_transform.Children.Add(new System.Windows.Media.ScaleTransform((data.X2 - data.X1) / data.Columns, (data.Y2 - data.Y1) / data.Rows));
                coordinate_transform.Children.Add(new System.Windows.Media.TranslateTransform(data.X1, data.Y1));
                coordinate_transform.Children.Add(new System.Windows.Media.ScaleTransform((double)data.Columns / destination_bitmap_width, (double)data.Rows / destination_bitmap_height));
                m_coordinate_reversion_matrix = coordinate_transform.Value;
                m_coordinate_conversion_matrix = m_coordinate_reversion_matrix;
                // A singular chain, as when Y2 equals Y1, leaves the conversion matrix equal to
                // the reversion matrix.
                if (m_coordinate_conversion_matrix.HasInverse)
                    m_coordinate_conversion_matrix.Invert();
            }

            public void ConvertTrackToBitmap(double column, double row, out double bitmap_x, out double bitmap_y)
            {
                bitmap_x = m_bitmap_conversion_matrix.M11 * column + m_bitmap_conversion_matrix.OffsetX;
                bitmap_y = m_bitmap_conversion_matrix.M22 * row + m_bitmap_conversion_matrix.OffsetY;
            }

            public void ConvertBitmapToTrack(int bitmap_x, int bitmap_y, out double column, out double row)
            {
                column = m_bitmap_reversion_matrix.M11 * bitmap_x + m_bitmap_reversion_matrix.OffsetX;
                row = m_bitmap_reversion_matrix.M22 * bitmap_y + m_bitmap_reversion_matrix.OffsetY;
            }

            public void ConvertPolarToBitmap(double angle, double radius, out double bitmap_x, out double bitmap_y)
            {
                bitmap_x = m_coordinate_conversion_matrix.M11 * angle + m_coordinate_conversion_matrix.OffsetX;
                bitmap_y = m_coordinate_conversion_matrix.M22 * radius + m_coordinate_conversion_matrix.OffsetY;
            }

            /// <summary>
            /// Converts a length, not a position: it scales without an offset.
            /// </summary>
            public double ConvertRadiusToBitmap(double radius)
            {
                return m_coordinate_conversion_matrix.M22 * radius;
            }

            public double ConvertBitmapToRadius(double bitmap_y)
            {
                return m_coordinate_reversion_matrix.M22 * bitmap_y;
            }

            public void ConvertBitmapToPolar(double bitmap_x, double bitmap_y, out double angle, out double radius)
            {
                angle = m_coordinate_reversion_matrix.M11 * bitmap_x + m_coordinate_reversion_matrix.OffsetX;
                radius = m_coordinate_reversion_matrix.M22 * bitmap_y + m_coordinate_reversion_matrix.OffsetY;
            }

        }


        /// <summary>
        /// Maps cells onto a disc centred in a square bitmap. Each column becomes an angle in
        /// degrees, with 0 pointing right and angles increasing counterclockwise. Each row becomes
        /// a scan radius, which is turned into a pixel distance as (radius - m_radial_offset) *
        /// m_radial_scale. The bitmap matrices only flip y and move the origin to the centre.
        /// </summary>
        public class CircularBitmapUnitConverter : IConvertBitmapCoordinates
        {
            double m_radial_offset;
            double m_radial_scale;
            double m_radial_bitmap_scale;
            
            System.Windows.Media.Matrix m_bitmap_conversion_matrix;
            System.Windows.Media.Matrix m_bitmap_reversion_matrix;

            double m_track_scale;
            double m_track_offset;
            double m_track_bitmap_scale;
            double m_track_angle_conversion;

            System.Windows.Media.Matrix m_track_to_coordinates;
            System.Windows.Media.Matrix m_coordinates_to_track;

            public CircularBitmapUnitConverter(ScanData data, int dest_bitmap_width_and_height, int radial_start_position)
            {
                // By default the centre is radius 0 and the edge is Y2: side 4096 and Y2 2048 give
                // a scale of 1.
                m_radial_offset = 0;
                double height = (data.Y2 - m_radial_offset);
                m_radial_scale = (double)dest_bitmap_width_and_height / (2.0 * height);

                // A start position puts Y1 at that pixel radius and Y2 at the edge. Side 4096,
                // start 512, Y1 300 and Y2 1068 give scale 1536 / 768 = 2 and offset 300 - 256 =
                // 44, and then (1068 - 44) * 2 = 2048.
                if (radial_start_position != int.MaxValue)
                {
                    double diff = data.Y2 - data.Y1;
                    double radial_scale = (dest_bitmap_width_and_height / 2 - radial_start_position)  / diff;
                    double radial_offset = (data.Y1 - radial_start_position / radial_scale);
                    m_radial_offset = radial_offset;
                    m_radial_scale = radial_scale;
                }

                 m_radial_bitmap_scale = (1 / m_radial_scale);


                TransformGroup bitmap_transform = new TransformGroup();
                bitmap_transform.Children.Add(new System.Windows.Media.ScaleTransform(1, -1));
                bitmap_transform.Children.Add(new System.Windows.Media.TranslateTransform(dest_bitmap_width_and_height / 2, dest_bitmap_width_and_height / 2));
                m_bitmap_conversion_matrix = bitmap_transform.Value;
                m_bitmap_reversion_matrix = m_bitmap_conversion_matrix;
                m_bitmap_reversion_matrix.Invert();

                int row_0_offset = (int)((data.Y1 - m_radial_offset) * m_radial_scale);
                double rows = data.Rows;
                m_track_scale = (dest_bitmap_width_and_height / 2 - row_0_offset) / rows;
                m_track_scale *= -1;
                m_track_offset = row_0_offset + rows * m_track_scale;
                m_track_scale = m_radial_scale;
                m_track_offset = 0;
                m_track_bitmap_scale = 1 / m_track_scale;
                m_track_angle_conversion = 2 * Math.PI / data.Columns;

                // angle = column * 360 / Columns and radius = (Rows - row) * (Y2 - Y1) / Rows +
                // Y1, so row 0 is Y2 on the outside and row Rows is Y1 on the inside.
                TransformGroup coordinate_transform = new TransformGroup();
                coordinate_transform.Children.Add(new System.Windows.Media.ScaleTransform(360.0 / data.Columns, -1));
                coordinate_transform.Children.Add(new System.Windows.Media.TranslateTransform(0, data.Rows));
                coordinate_transform.Children.Add(new System.Windows.Media.ScaleTransform(1, (data.Y2 - data.Y1) / data.Rows));
                coordinate_transform.Children.Add(new System.Windows.Media.TranslateTransform(0, data.Y1));
                m_track_to_coordinates = coordinate_transform.Value;
                m_coordinates_to_track = m_track_to_coordinates;
                m_coordinates_to_track.Invert();
            }




            public void ConvertTrackToBitmap(double column, double row, out double bitmap_x, out double bitmap_y)
            {

                double angle = m_track_to_coordinates.M11 * column + m_track_to_coordinates.OffsetX;
                double radius = (m_track_to_coordinates.M22 * row + m_track_to_coordinates.OffsetY - m_radial_offset) * m_radial_scale;

                double x = radius * Math.Cos(angle * Math.PI / 180.0);
                double y = radius * Math.Sin(angle * Math.PI / 180.0);

                bitmap_x = m_bitmap_conversion_matrix.M11 * x + m_bitmap_conversion_matrix.OffsetX;
                bitmap_y = m_bitmap_conversion_matrix.M22 * y + m_bitmap_conversion_matrix.OffsetY;

            }

            /// <summary>
            /// The pixel must lie inside the square the shared tables were last built for. Negative
            /// angles are moved into [0, 360) to match the column range. The pixel distance becomes
            /// a scan radius before the inverse coordinate matrix yields column and row.
            /// </summary>
            public void ConvertBitmapToTrack(int bitmap_x, int bitmap_y, out double column, out double row)
            {
                double angle = BitmapFactory.m_atan2_lookup_table[bitmap_y * BitmapFactory.m_bitmap_width_height + bitmap_x];
                if (angle < 0)
                    angle += 360;
                double diff = BitmapFactory.m_sqrt_table[bitmap_y * BitmapFactory.m_bitmap_width_height + bitmap_x];

                double row_val = m_radial_bitmap_scale * diff + m_radial_offset;

                column = m_coordinates_to_track.M11  * angle  + m_coordinates_to_track.OffsetX;
                row = m_coordinates_to_track.M22 * row_val + m_coordinates_to_track.OffsetY;

            }

            public void ConvertPolarToBitmap(double angle, double radius, out double bitmap_x, out double bitmap_y)
            {
                double radius_val = (radius - m_radial_offset) * m_radial_scale;
                double x = radius_val * Math.Cos(angle * Math.PI / 180.0);
                double y = radius_val * Math.Sin(angle * Math.PI / 180.0);


                bitmap_x = m_bitmap_conversion_matrix.M11 * x + m_bitmap_conversion_matrix.OffsetX;
                bitmap_y = m_bitmap_conversion_matrix.M22 * y + m_bitmap_conversion_matrix.OffsetY;

            }

            /// <summary>
            /// M11 here is 1, so this returns the pixel distance from the centre for a scan radius.
            /// </summary>
            public double ConvertRadiusToBitmap(double radius)
            {
                double bmp_y = (radius - m_radial_offset) * m_radial_scale;
                return m_bitmap_conversion_matrix.M11 * bmp_y;
            }

            public double ConvertBitmapToRadius(double diff)
            {
                return m_bitmap_reversion_matrix.M11 * diff * m_radial_bitmap_scale + m_radial_offset;
            }

            /// <summary>
            /// Unlike ConvertBitmapToTrack, the angle stays in (-180, 180] without wrapping.
            /// </summary>
            public void ConvertBitmapToPolar(double bitmap_x, double bitmap_y, out double angle, out double radius)
            {
                double x = m_bitmap_reversion_matrix.M11 * bitmap_x + m_bitmap_reversion_matrix.OffsetX;
                double y = m_bitmap_reversion_matrix.M22 * bitmap_y + m_bitmap_reversion_matrix.OffsetY;

                double diff = new Vector(x, y).Length * m_radial_bitmap_scale;
                radius = diff + m_radial_offset;

                angle = Math.Atan2(y, x) * 180 / Math.PI;


            }

        }
    }
}
