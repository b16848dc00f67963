// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shell;

namespace ModernWpf.Controls
{
    public enum NavigationViewPaneDisplayMode
    {
        Left
    }

    public enum NavigationViewBackButtonVisible
    {
        Collapsed,
        Visible
    }

    public class NavigationViewSelectionChangedEventArgs : EventArgs
    {
        internal NavigationViewSelectionChangedEventArgs(object selectedItem, bool isSettingsSelected)
        {
            SelectedItem = selectedItem;
            IsSettingsSelected = isSettingsSelected;
        }

        public object SelectedItem { get; }

        public bool IsSettingsSelected { get; }
    }

    public class NavigationViewBackRequestedEventArgs : EventArgs
    {
    }

    // A list entry of the pane: its Icon left of its Content.
    public class NavigationViewItem : ListBoxItem
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(IconElement), typeof(NavigationViewItem));

        private static readonly DataTemplate IconAndContentTemplate = CreateTemplate();

        public NavigationViewItem()
        {
            ContentTemplate = IconAndContentTemplate;
            Padding = new Thickness(12, 8, 12, 8);
            // Items stack at the top of the pane's DockPanel; the settings item is docked at the bottom.
            DockPanel.SetDock(this, Dock.Top);
        }

        public IconElement Icon
        {
            get => (IconElement)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static DataTemplate CreateTemplate()
        {
            FrameworkElementFactory icon = new FrameworkElementFactory(typeof(ContentPresenter));
            icon.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Icon))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(NavigationViewItem), 1)
            });
            icon.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 12, 0));
            icon.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding());
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            row.AppendChild(icon);
            row.AppendChild(content);
            return new DataTemplate { VisualTree = row };
        }
    }

    // A pane on the left (back button, MenuItems, and a Settings item at the bottom) beside the Content.
    [ContentProperty("Content")]
    public class NavigationView : FrameworkElement
    {
        private readonly Grid _root = new Grid();
        private readonly Button _backButton = new Button
        {
            Content = new FontIcon { Glyph = "\uE72B" },
            IsEnabled = false,
            Visibility = Visibility.Collapsed,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(4),
            Padding = new Thickness(10),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0)
        };
        private readonly ListBox _list = new ListBox { Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
        private readonly NavigationViewItem _settingsItem = new NavigationViewItem { Content = "Settings", Icon = new FontIcon { Glyph = "\uE713" } };
        private NavigationViewBackButtonVisible _isBackButtonVisible = NavigationViewBackButtonVisible.Collapsed;
        private UIElement _content;

        public NavigationView()
        {
            // The items are docked top, the settings item bottom, in a pane of the window's height.
            FrameworkElementFactory itemsPanel = new FrameworkElementFactory(typeof(DockPanel));
            itemsPanel.SetValue(DockPanel.LastChildFillProperty, false);
            _list.ItemsPanel = new ItemsPanelTemplate(itemsPanel);
            ScrollViewer.SetVerticalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
            _list.SetResourceReference(Control.ForegroundProperty, "SystemControlPageTextBaseHighBrush");
            _backButton.SetResourceReference(Control.ForegroundProperty, "SystemControlPageTextBaseHighBrush");
            _backButton.Click += (sender, e) => BackRequested?.Invoke(this, new NavigationViewBackRequestedEventArgs());
            // On Windows 11 MainWindow's WindowChrome makes the window's top band a caption; the button keeps its clicks there.
            WindowChrome.SetIsHitTestVisibleInChrome(_backButton, true);
            DockPanel.SetDock(_settingsItem, Dock.Bottom);

            DockPanel pane = new DockPanel { Width = 240 };
            pane.SetResourceReference(Panel.BackgroundProperty, "NavigationViewExpandedPaneBackground");
            DockPanel.SetDock(_backButton, Dock.Top);
            pane.Children.Add(_backButton);
            pane.Children.Add(_list);

            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition());
            _root.Children.Add(pane);
            AddLogicalChild(_root);
            AddVisualChild(_root);
            Loaded += OnLoaded;
        }

        public event TypedEventHandler<NavigationView, NavigationViewSelectionChangedEventArgs> SelectionChanged;

        public event TypedEventHandler<NavigationView, NavigationViewBackRequestedEventArgs> BackRequested;

        public ObservableCollection<object> MenuItems { get; } = new ObservableCollection<object>();

        public UIElement Content
        {
            get => _content;
            set
            {
                if (_content != null)
                {
                    _root.Children.Remove(_content);
                }
                _content = value;
                Grid.SetColumn(value, 1);
                _root.Children.Add(value);
            }
        }

        public NavigationViewPaneDisplayMode PaneDisplayMode { get; set; }

        public NavigationViewBackButtonVisible IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set
            {
                _isBackButtonVisible = value;
                _backButton.Visibility = value == NavigationViewBackButtonVisible.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsBackEnabled
        {
            get => _backButton.IsEnabled;
            set => _backButton.IsEnabled = value;
        }

        protected override int VisualChildrenCount => 1;

        protected override IEnumerator LogicalChildren => new object[] { _root }.GetEnumerator();

        protected override Visual GetVisualChild(int index)
        {
            return _root;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _root.Measure(availableSize);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _root.Arrange(new Rect(finalSize));
            return finalSize;
        }

        // The items fill the pane only now, so the item marked IsSelected raises SelectionChanged
        // after the window's InitializeComponent has set all its fields.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            object selected = null;
            foreach (object item in MenuItems)
            {
                if (item is NavigationViewItem navigationViewItem && navigationViewItem.IsSelected)
                {
                    selected = item;
                }
                _list.Items.Add(item);
            }
            _list.Items.Add(_settingsItem);
            _list.SelectedItem = selected;
            _list.SelectionChanged += OnListSelectionChanged;
            if (selected != null)
            {
                SelectionChanged?.Invoke(this, new NavigationViewSelectionChangedEventArgs(selected, false));
            }
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, new NavigationViewSelectionChangedEventArgs(_list.SelectedItem, _list.SelectedItem == _settingsItem));
        }
    }
}
