// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;

namespace ModernWpf.Controls
{
    public enum CommandBarDefaultLabelPosition
    {
        Collapsed
    }

    // Lays its buttons out in a row; the buttons show icons only, their labels as tool tips.
    public class CommandBar : StackPanel
    {
        public CommandBar()
        {
            Orientation = Orientation.Horizontal;
        }

        public CommandBarDefaultLabelPosition DefaultLabelPosition { get; set; }
    }

    public class AppBarButton : Button
    {
        public AppBarButton()
        {
            Padding = new Thickness(10, 6, 10, 6);
        }

        public string Label
        {
            get => ToolTip as string;
            set => ToolTip = value;
        }

        public IconElement Icon
        {
            get => Content as IconElement;
            set => Content = value;
        }

        public Flyout Flyout { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            Flyout?.ShowAt(this);
        }
    }

    // A popup below its button that closes when the user clicks elsewhere.
    [ContentProperty("Content")]
    public class Flyout
    {
        private readonly Border _border = new Border
        {
            Background = SystemColors.WindowBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12)
        };

        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public Flyout()
        {
            _border.SetValue(TextElement.ForegroundProperty, SystemColors.WindowTextBrush);
            _popup.Child = _border;
        }

        public UIElement Content
        {
            get => _border.Child;
            set => _border.Child = value;
        }

        public void ShowAt(FrameworkElement placementTarget)
        {
            _popup.PlacementTarget = placementTarget;
            _popup.IsOpen = true;
        }
    }

    public class CommandBarFlyout : Flyout
    {
    }
}
