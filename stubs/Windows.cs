// Stand-in for WPF's System.Windows classes (PresentationFramework), which Mono does not ship:
// only the members that ImageDisplay and its host call.
using System.Collections.Generic;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// Throws for a key the resources lack.
        /// </summary>
        public object FindResource(object key)
        {
            return Resources[key];
        }
    }

    public class FrameworkElement
    {
        /// <summary>
        /// An element with no parent finds the application's resources.
        /// </summary>
        public object FindResource(object key)
        {
            return Application.Current.FindResource(key);
        }
    }

    public static class MessageBox
    {
        public static void Show(string text)
        {
            System.Windows.Forms.MessageBox.Show(text);
        }
    }
}
