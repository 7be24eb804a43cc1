/*
 * Wraps an unmanaged pixel buffer in a GDI+ Bitmap, together with a clone of the scan data and the
 * coordinate converter for the image. The buffer is either allocated here or adopted from the
 * caller, and in both cases Dispose frees it along with the bitmap. The finalizer only reports an
 * instance that was never disposed, showing the stack trace captured at construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using ScanDataLib;

namespace ImageDisplay
{
    public class ImageDataIndex
    {
        public const int FullImage = 0;
        public const int PartialImage = 1;
    }

    public class PanelImage : IDisposable
    {
        IntPtr m_data_ptr;
        System.Drawing.Bitmap m_bitmap;

        int m_stride;
        int m_size_of;
        int m_width;
        int m_height;
        int m_inner_radius;
        double[] m_row_averages;
        System.Drawing.Rectangle m_rect;
        System.Drawing.Imaging.PixelFormat m_pixel_format;

        ScanData m_scan_data;

        IConvertBitmapCoordinates m_converter;

        string m_stack_trace;

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~PanelImage()
        {
            System.Windows.Forms.MessageBox.Show("Panel Image not released." + Environment.NewLine + m_stack_trace);
        }

        public PanelImage(int width, int height, System.Drawing.Imaging.PixelFormat pixel_format, int size_of, ScanData data, IConvertBitmapCoordinates converter)
        {
            m_stack_trace = System.Environment.StackTrace;

            m_width = width;
            m_height = height;
            // Rows are padded to a multiple of four bytes, as GDI+ requires: a width of 4097
            // one-byte pixels gives a stride of 4100.
            m_stride = (width * size_of + 3) / 4 * 4;
            m_size_of = size_of;
            m_pixel_format = pixel_format;
            // Marshal.AllocHGlobal leaves the contents undefined; CircularizeData fills every
            // byte.
            m_data_ptr = Marshal.AllocHGlobal(m_stride * m_height);
            m_bitmap = new System.Drawing.Bitmap(m_width, m_height, m_stride, m_pixel_format, m_data_ptr);
            m_rect = new System.Drawing.Rectangle(0, 0, m_width, m_height);
            m_scan_data = data.Clone();
            m_converter = converter;
        }

        /// <summary>
        /// Takes ownership of data, which must come from Marshal.AllocHGlobal and hold width *
        /// size_of * height packed bytes. If the rows are already aligned, the buffer is used as it
        /// is. Otherwise it is copied row by row into a padded buffer and freed here.
        /// </summary>
        public unsafe PanelImage(int width, int height, System.Drawing.Imaging.PixelFormat pixel_format, int size_of, ScanData scan_data, IConvertBitmapCoordinates converter, IntPtr data)
        {
            m_stack_trace = System.Environment.StackTrace;


            m_width = width;
            m_height = height;
            m_stride = (width * size_of + 3) / 4 * 4;
            m_size_of = size_of;
            m_pixel_format = pixel_format;
            m_data_ptr = data;
            if (m_stride != width * size_of)
            {
                // A bitmap's rows are a multiple of four bytes: move the packed rows into such rows.
                m_data_ptr = Marshal.AllocHGlobal(m_stride * m_height);
                for (int row = 0; row < m_height; row++)
                    Buffer.MemoryCopy((byte*)data + row * width * size_of, (byte*)m_data_ptr + row * m_stride, m_stride, width * size_of);
                Marshal.FreeHGlobal(data);
            }
            m_bitmap = new System.Drawing.Bitmap(m_width, m_height, m_stride, m_pixel_format, m_data_ptr);
            m_rect = new System.Drawing.Rectangle(0, 0, m_width, m_height);
            m_scan_data = scan_data.Clone();
            m_converter = converter;
        }

        public IntPtr GetDataArray()
        {
            return m_data_ptr;
        }

        public int Stride { get { return m_stride; } }
        public ScanData ScanData { get { return m_scan_data; } }
        public int SizeOf { get { return m_size_of; } }
        public int Width { get { return m_width; } }
        public IConvertBitmapCoordinates CoordinateConveter { get { return m_converter; } }
        public int Height { get { return m_height; } }
        public System.Drawing.Imaging.PixelFormat PixelFormat { get { return m_pixel_format; } }
        /// <summary>
        /// Dispose disposes whichever bitmap is set here.
        /// </summary>
        public System.Drawing.Bitmap Bitmap { get { return m_bitmap; } set { m_bitmap = value; } }
        public System.Drawing.Rectangle Rectangle { get { return m_rect; } }
        public int InnerRadius { get { return m_inner_radius; } set { m_inner_radius = value; } }

        public double[] RowAverages { get { return m_row_averages; } set { m_row_averages = value; } }
        public float [] Max { get; set; }
        public float [] Min { get; set; }

        /// <summary>
        /// The buffer and bitmap are released once, guarded by m_data_ptr; the scan data clone is
        /// disposed in both branches.
        /// </summary>
        public void Dispose()
        {
            if (m_data_ptr != IntPtr.Zero)
            {
                m_bitmap.Dispose();
                Marshal.FreeHGlobal(m_data_ptr);
                m_data_ptr = IntPtr.Zero;
                m_bitmap = null;
                m_scan_data.Dispose();
            }
            else
            {
                m_scan_data.Dispose();
            }

            // Dispose of this instance's finalizer.
            GC.SuppressFinalize(this);
        }

    }




}
