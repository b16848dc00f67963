// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public static class WindowHelper
    {
        public static readonly DependencyProperty UseModernWindowStyleProperty = DependencyProperty.RegisterAttached(
            "UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false, OnUseModernWindowStyleChanged));

        public static bool GetUseModernWindowStyle(Window window)
        {
            return (bool)window.GetValue(UseModernWindowStyleProperty);
        }

        public static void SetUseModernWindowStyle(Window window, bool value)
        {
            window.SetValue(UseModernWindowStyleProperty, value);
        }

        // The window's text follows the theme's page text brush.
        private static void OnUseModernWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((Window)d).SetResourceReference(Control.ForegroundProperty, "SystemControlPageTextBaseHighBrush");
            }
            else
            {
                d.ClearValue(Control.ForegroundProperty);
            }
        }
    }
}
