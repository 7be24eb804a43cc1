using System;
using System.Drawing;
using System.Windows.Forms;
using ImageDisplay;
using ScanDataLib;

namespace ImageDisplayExample
{
    /// <summary>
    /// Does the host program's part: the Application with the "DarkGrayColor" resource, a computed scan,
    /// and one form showing it unrolled with rulers and circular with degree labels.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new System.Windows.Application().Resources["DarkGrayColor"] = System.Windows.Media.Color.FromArgb(255, 169, 169, 169);

            // 360 columns of 1°, 100 rows from 60000 µm (row 0) in to 20000 µm, a spiral of depths and a patch with no reading.
            int rows = 100, columns = 360;
            float[] readings = new float[rows * columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    bool missing = row > 40 && row < 55 && column > 200 && column < 240;
                    readings[row * columns + column] = missing ? float.MaxValue : (float)(8 * Math.Sin((column + 3 * row) * Math.PI / 45));
                }
            }

            PanelImage unrolled, circular;
            using (ScanData scan = new ScanData(readings, rows, columns, 0, 360, 20000, 60000))
            using (ScaledData scaled = BitmapFactory.ScaleData16Colors(scan, 20, 1))
            {
                unrolled = BitmapFactory.CreateBitmap(scaled);
                circular = BitmapFactory.CircularizeData(BitmapFactory.ScaleData16Colors(scan, 20, 1), int.MaxValue, true);
            }

            Form form = new Form { Text = "ImageDisplay example", ClientSize = new Size(1000, 540) };

            DisplayImage unrolled_panel = new DisplayImage { Location = new Point(10, 40), Size = new Size(480, 480) };
            unrolled_panel.ShowDisplayRuler(true);
            unrolled_panel.SetupScanData(unrolled);
            unrolled_panel.MouseWheel += (sender, e) =>
            {
                if (e.Delta > 0)
                    unrolled_panel.ZoomIn(e, unrolled_panel);
                else
                    unrolled_panel.ZoomOut(e, unrolled_panel, unrolled.Width, unrolled.Height);
                unrolled_panel.Invalidate();
            };

            // The 4096 pixel circle is 60 mm in radius; a margin of 1700 pixels leaves room for the labels 25 mm beyond it.
            DisplayImageDegree circular_panel = new DisplayImageDegree { Location = new Point(510, 40), Size = new Size(480, 480) };
            circular_panel.setIdealXYSetupModifiers(-1700, 1700, 1700, -1700);
            circular_panel.SetupScanData(circular);

            Button select = new Button { Text = "Select region", Location = new Point(10, 8), AutoSize = true };
            select.Click += (sender, e) => unrolled_panel.StartFullWidthRectangleSelection((selected, start, end) =>
            {
                form.Text = selected ? String.Format("Selected {0:0.0} mm to {1:0.0} mm", start / 1000, end / 1000) : "Selection cancelled";
            });

            form.Controls.AddRange(new Control[] { select, unrolled_panel, circular_panel });
            form.FormClosed += (sender, e) =>
            {
                unrolled.Dispose();
                circular.Dispose();
            };
            Application.Run(form);
        }
    }
}
