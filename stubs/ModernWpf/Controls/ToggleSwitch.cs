// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    // A check box whose check mark shows IsOn; a click flips IsOn.
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            nameof(IsOn), typeof(bool), typeof(ToggleSwitch), new PropertyMetadata(false, OnIsOnChanged));

        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(
            nameof(Toggled), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ToggleSwitch));

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public event RoutedEventHandler Toggled
        {
            add => AddHandler(ToggledEvent, value);
            remove => RemoveHandler(ToggledEvent, value);
        }

        protected override void OnToggle()
        {
            IsOn = !IsOn;
        }

        // Raised for every change of IsOn, by a click or by code.
        private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleSwitch toggleSwitch = (ToggleSwitch)d;
            toggleSwitch.IsChecked = (bool)e.NewValue;
            toggleSwitch.RaiseEvent(new RoutedEventArgs(ToggledEvent, toggleSwitch));
        }
    }
}
