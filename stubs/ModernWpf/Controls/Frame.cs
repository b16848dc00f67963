// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System;
using System.Windows;
using System.Windows.Navigation;

namespace ModernWpf.Controls
{
    public class Frame : System.Windows.Controls.Frame
    {
        public Frame()
        {
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
            // Lets the pages inherit the window's text colour and find its resources.
            InheritanceBehavior = InheritanceBehavior.Default;
        }

        public bool Navigate(Type sourcePageType)
        {
            return base.Navigate(Activator.CreateInstance(sourcePageType));
        }
    }
}
