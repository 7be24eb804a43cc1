using System.Windows;
using ScanDataLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageDisplay.Tests
{
    /// <summary>
    /// The host program's part: its Application with the "DarkGrayColor" resource, and scans.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// Same gray as the DarkGrayColor resource below.
        /// </summary>
        public static readonly System.Drawing.Color DarkGray = System.Drawing.Color.FromArgb(169, 169, 169);

        public static void Start()
        {
            // WPF allows one Application per AppDomain, so it is made only when none exists.
            if (Application.Current == null)
                new Application().Resources["DarkGrayColor"] = System.Windows.Media.Color.FromArgb(255, 169, 169, 169);
        }

        /// <summary>
        /// A scan of 0° to 360° and 20000 µm to 60000 µm, row 0 the outer.
        /// </summary>
        public static ScanData Scan(int rows, int columns, params float[] readings)
        {
            return new ScanData(readings, rows, columns, 0, 360, 20000, 60000);
        }
    }
}
