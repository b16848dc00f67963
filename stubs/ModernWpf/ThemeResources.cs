// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows;
using System.Windows.Media;

namespace ModernWpf
{
    public class ThemeResources : ResourceDictionary
    {
        public ThemeResources()
        {
            Update();
            ThemeManager.Current.ActualApplicationThemeChanged += (sender, args) => Update();
        }

        private void Update()
        {
            // Only these four brushes exist in this stub, whereas ModernWpf's ThemeResources
            // provides its full set of theme resources.
            Color text = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark ? Colors.White : Colors.Black;
            Color accent = SystemParameters.WindowGlassColor;
            this["SystemControlPageTextBaseHighBrush"] = new SolidColorBrush(text);
            this["SystemControlBackgroundBaseLowRevealBorderBrush"] = new SolidColorBrush(Color.FromArgb(0x33, text.R, text.G, text.B));
            this["SystemAccentColorLight1Brush"] = new SolidColorBrush(Lighten(accent, 0.3));
            this["SystemAccentColorLight3Brush"] = new SolidColorBrush(Lighten(accent, 0.7));
        }

        // Moves each channel the given fraction of the way towards white, fully opaque.
        private static Color Lighten(Color color, double amount)
        {
            return Color.FromRgb(
                (byte)(color.R + (255 - color.R) * amount),
                (byte)(color.G + (255 - color.G) * amount),
                (byte)(color.B + (255 - color.B) * amount));
        }
    }
}
