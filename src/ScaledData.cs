/*
 * Holds one byte per scan cell, the palette indices ScaleData writes, along with the per-row mean,
 * min and max, the palette, and a clone of the scan. The pixel buffer is unmanaged and zeroed on
 * construction. ReleaseDataOwnership hands the buffer to a PanelImage, after which Dispose frees
 * only the scan clone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ImageDisplay
{
    public class ScaledData : IDisposable
    {
        public IntPtr DataPtr;
        public unsafe byte *Data;
        public int Width;
        public int Height;
        public double[] RowAverages;
        public float[] Max;
        public float[] Min;
        public List<System.Drawing.Color> Colors;
        public ScanDataLib.ScanData Scan;

        private string m_stack_trace;

        public int Length { get { return Width * Height; } }

        /// <summary>
        /// Reports an instance finalized without Dispose, showing the construction stack trace.
        /// </summary>
        ~ScaledData()
        {
            System.Windows.MessageBox.Show("Scaled Data not released." + Environment.NewLine + m_stack_trace);
        }

        public unsafe ScaledData(ScanDataLib.ScanData in_data)
        {
            m_stack_trace = System.Environment.StackTrace;


            Width = in_data.GetNumColumns();
            Height = in_data.GetNumRows();

            DataPtr = Marshal.AllocHGlobal(Width * Height);
            Data = (byte*)DataPtr.ToPointer();
            Colors = new List<System.Drawing.Color>();
            Scan = in_data.Clone();
            RowAverages = new double[Height];
            Max = new float[Height];
            Min = new float[Height];

            for (int i = 0; i < Width * Height; i++)
                Data[i] = 0;

        }

        /// <summary>
        /// Clears DataPtr so Dispose will not free the buffer. Data still points at it, and the
        /// buffer is now owned by the receiver.
        /// </summary>
        public IntPtr ReleaseDataOwnership()
        {
            IntPtr data = DataPtr;
            DataPtr = IntPtr.Zero;
            return data;
        }

        public unsafe void Dispose()
        {
            if (DataPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(DataPtr);
                DataPtr = IntPtr.Zero;
                Data = null;
                Scan.Dispose();
            }
            else
            {
                Scan.Dispose();
            }

            // Dispose of this instance's finalizer.
            GC.SuppressFinalize(this);
        }

    }
}
