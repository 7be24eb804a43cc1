/*
 * Paints degree labels every 15° around the circular image after the base control has painted it.
 * Each label's position comes from the coordinate converter at 25000 scan units beyond Y2 and is
 * converted through m_ruler into drawing space. The label placed at 0° is then rotated about the
 * radius-0 point to its own angle.
 */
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
            



           // No labels are drawn until a coordinate converter is set.
           if (m_coordinate_converter != null)
            {

                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.White);

                double end = m_data.Y2;
                double middle_x, middle_y;
                // The bitmap point for angle 0 and radius 0, which is the centre only when the
                // converter's radial offset is 0.
                m_coordinate_converter.ConvertPolarToBitmap(0, 0, out middle_x, out middle_y);
                double text_x, text_y;
                m_coordinate_converter.ConvertPolarToBitmap(0, end + 25000, out text_x, out text_y);

                middle_x = ((IDrawingTransform)m_ruler).ConvertXToDrawing(middle_x);
                middle_y = ((IDrawingTransform)m_ruler).ConvertYToDrawing(middle_y);
                text_x = ((IDrawingTransform)m_ruler).ConvertXToDrawing(text_x);
                text_y = ((IDrawingTransform)m_ruler).ConvertYToDrawing(text_y);

                for (int angle = 0; angle < 360; angle += 15)
                {
                    string text_val = String.Format("{0}°", angle);
                    Font font = new Font("Tahoma", 14);
                    SizeF size = e.Graphics.MeasureString(text_val, font);

                    float half_width = size.Width / 2;
                    float half_height = size.Height / 2;

                    
                    PointF[] center_points = new PointF[] { new PointF(half_width, half_height) };


                    double text_start_x, text_start_y, text_end_x, text_end_y;
                    m_coordinate_converter.ConvertPolarToBitmap(angle, end + 5000, out text_start_x, out text_start_y);
                    m_coordinate_converter.ConvertPolarToBitmap(angle, end + 25000, out text_end_x, out text_end_y);

                    System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();
                    System.Drawing.Drawing2D.Matrix rot_mat = new System.Drawing.Drawing2D.Matrix();
                    // The appended steps put the origin on the 0° label point and then rotate it
                    // about the radius-0 point. GDI+ rotates clockwise for positive angles, hence
                    // -angle.
                    rot_mat.Translate((float)text_x, (float)text_y, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Translate((float)-middle_x, (float)-middle_y, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Rotate(-angle, System.Drawing.Drawing2D.MatrixOrder.Append);
                    rot_mat.Translate((float)middle_x, (float)middle_y, System.Drawing.Drawing2D.MatrixOrder.Append);
                    float y_offset = half_height;
                    // Labels between 90° and 270° would read upside down, so they are turned 180°
                    // about the transformed point (half_width, half_height). Drawing them at
                    // +half_height instead of -half_height makes the turned text fill the same box
                    // as an unturned label, centred vertically on the label point.
                    if (angle > 90 && angle < 270)
                    {
                        rot_mat.TransformPoints(center_points);
                        rot_mat.Translate(-center_points[0].X, -center_points[0].Y, System.Drawing.Drawing2D.MatrixOrder.Append);
                        rot_mat.Scale(-1, -1, System.Drawing.Drawing2D.MatrixOrder.Append);
                        rot_mat.Translate(center_points[0].X, center_points[0].Y, System.Drawing.Drawing2D.MatrixOrder.Append);
                       
                        y_offset = -y_offset;
                    }
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    e.Graphics.Transform = rot_mat;
                    e.Graphics.DrawString(text_val, font, pen.Brush, 0, -y_offset);
                    
                    // Restores the saved graphics state so the next label starts from the
                    // untransformed drawing.
                    e.Graphics.Restore(state);
                }

                e.Graphics.Flush();
            }
            

        }


    }
}
