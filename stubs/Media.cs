// Stand-in for WPF's System.Windows.Media (PresentationCore), which Mono does not ship:
// only the members that ImageDisplay calls. Matrix is WindowsBase's own.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public abstract class Transform
    {
        public abstract Matrix Value { get; }
    }

    public class ScaleTransform : Transform
    {
        Matrix m_value;

        public ScaleTransform(double scale_x, double scale_y)
        {
            m_value = new Matrix(scale_x, 0, 0, scale_y, 0, 0);
        }

        public override Matrix Value { get { return m_value; } }
    }

    public class TranslateTransform : Transform
    {
        Matrix m_value;

        public TranslateTransform(double offset_x, double offset_y)
        {
            m_value = new Matrix(1, 0, 0, 1, offset_x, offset_y);
        }

        public override Matrix Value { get { return m_value; } }
    }

    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();

        /// <summary>
        /// The children's matrices multiplied in order: the first child is applied first.
        /// </summary>
        public override Matrix Value
        {
            get
            {
                Matrix value = Matrix.Identity;
                foreach (Transform child in Children)
                    value = Matrix.Multiply(value, child.Value);
                return value;
            }
        }
    }
}
