// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows.Controls;
using System.Windows.Media;

namespace ModernWpf.Controls
{
    // Values are the glyphs' code points in the Segoe MDL2 Assets font.
    public enum Symbol
    {
        Pictures = 0xE8B9,
        Play = 0xE768
    }

    // An icon is a glyph of the Segoe MDL2 Assets font shown as text.
    public class IconElement : TextBlock
    {
        public IconElement()
        {
            FontFamily = new FontFamily("Segoe MDL2 Assets");
            FontSize = 16;
        }
    }

    public class FontIcon : IconElement
    {
        public string Glyph
        {
            get => Text;
            set => Text = value;
        }
    }

    public class SymbolIcon : IconElement
    {
        private Symbol _symbol;

        public Symbol Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                Text = ((char)value).ToString();
            }
        }
    }
}
