using System;
using System.Windows.Forms;
using System.Windows.Media;
using ScanDataLib;
using System.Drawing;
using DrawingUtil;
using System.Windows;

namespace ImageDisplay
{
    public class DisplayImageDegree : DisplayImage
    {


        public DisplayImageDegree()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            



           if (m_coordinate_converter != null)
            {

                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.White);

                double end = m_data.Y2;
                double middle_start, middle_end;
                m_coordinate_converter.ConvertPolarToBitmap(0, 0, out middle_start, out middle_end);
                double text_start_diff, text_end_diff;
                m_coordinate_converter.ConvertPolarToBitmap(0, end + 25000, out text_start_diff, out text_end_diff);

                middle_start = ((IDrawingTransform)m_ruler).ConvertXToDrawing(middle_start);
                middle_end = ((IDrawingTransform)m_ruler).ConvertYToDrawing(middle_end);
                text_start_diff = ((IDrawingTransform)m_ruler).ConvertXToDrawing(text_start_diff);
                text_end_diff = ((IDrawingTransform)m_ruler).ConvertYToDrawing(text_end_diff);

                for (int angle = 0; angle < 360; angle += 15)
                {
                    string text_val = String.Format("{0}°", angle.ToString());
                    Font font = new Font("Tahoma", 14);
                    SizeF size = e.Graphics.MeasureString(text_val, font);

                    float half_width = size.Width / 2;
                    float half_height = size.Height / 2;

                    
                    PointF[] points_points = new PointF[] { new PointF(half_width, half_height) };


                    double text_start_x, text_start_y, text_end_x, text_end_y;
                    m_coordinate_converter.ConvertPolarToBitmap(angle, end + 5000, out text_start_x, out text_start_y);
                    m_coordinate_converter.ConvertPolarToBitmap(angle, end + 25000, out text_end_x, out text_end_y);

                    System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();
                    System.Drawing.Drawing2D.Matrix rot_mat = new System.Drawing.Drawing2D.Matrix();
                    rot_mat.Translate((float)text_start_diff, (float)text_end_diff, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Translate((float)-middle_start, (float)-middle_end, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Rotate(-angle, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Translate((float)middle_start, (float)middle_end, System.Drawing.Drawing2D.MatrixOrder.Append);
                    float repair = size.Height / 2;
                    if (angle > 90 && angle < 270)
                    {
                        rot_mat.TransformPoints(points_points);
                        rot_mat.Translate(-points_points[0].X, -points_points[0].Y, System.Drawing.Drawing2D.MatrixOrder.Append);
                        rot_mat.Scale(-1, -1, System.Drawing.Drawing2D.MatrixOrder.Append);
                        rot_mat.Translate(points_points[0].X, points_points[0].Y, System.Drawing.Drawing2D.MatrixOrder.Append);
                       
                        repair = -repair;
                    }
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    e.Graphics.Transform = rot_mat;
                    e.Graphics.DrawString(text_val, font, pen.Brush, 0, -repair);
                    
                    e.Graphics.Restore(state);
                }

                e.Graphics.Flush();
            }
            

        }


    }
}
