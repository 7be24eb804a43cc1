using System;
using System.Runtime.InteropServices;

namespace ScanDataLib
{
    /// <summary>
    /// One scan's readings: Rows × Columns depths, row after row, in unmanaged memory.
    /// Row 0 is the outer radius <see cref="Y2"/>; <c>float.MaxValue</c> marks a point with no reading.
    /// </summary>
    public class ScanData : IDisposable
    {
        private IntPtr m_data_ptr;

        public int Rows;
        public int Columns;
        /// <summary>
        /// Angle in degrees of the first column.
        /// </summary>
        public double X1;
        /// <summary>
        /// Angle in degrees of the last column.
        /// </summary>
        public double X2;
        /// <summary>
        /// Radius in µm of the inner row.
        /// </summary>
        public double Y1;
        /// <summary>
        /// Radius in µm of the outer row.
        /// </summary>
        public double Y2;

        public ScanData(float[] readings, int rows, int columns, double x1, double x2, double y1, double y2)
        {
            Rows = rows;
            Columns = columns;
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
            m_data_ptr = Marshal.AllocHGlobal(rows * columns * sizeof(float));
            Marshal.Copy(readings, 0, m_data_ptr, rows * columns);
        }

        public int GetNumRows()
        {
            return Rows;
        }

        public int GetNumColumns()
        {
            return Columns;
        }

        public unsafe float* GetDataArray()
        {
            return (float*)m_data_ptr.ToPointer();
        }

        public unsafe ScanData Clone()
        {
            ScanData copy = (ScanData)MemberwiseClone();
            int size = Rows * Columns * sizeof(float);
            copy.m_data_ptr = Marshal.AllocHGlobal(size);
            Buffer.MemoryCopy(m_data_ptr.ToPointer(), copy.m_data_ptr.ToPointer(), size, size);
            return copy;
        }

        public void Dispose()
        {
            if (m_data_ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_data_ptr);
                m_data_ptr = IntPtr.Zero;
            }
        }
    }
}
