// Stand-in for the Silverlight runtime (System.ComponentModel): design-mode flag; nothing runs in a
// designer here.
using System.Windows;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>
        /// Always false: the program runs, it is never shown in a XAML designer.
        /// </summary>
        public static bool GetIsInDesignMode(DependencyObject element)
        {
            return false;
        }
    }
}
