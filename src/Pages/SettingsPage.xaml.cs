/*
 * Loads the user's settings into this page's toggles and fit-position combo box each time the page
 * loads, and writes every control change straight back to Properties.Settings.Default. The combo
 * box index and the stored FitPos value are mapped in both directions by two matching tables:
 * Page_Loaded turns the stored value into an index, and the selection handler turns an index back
 * into a value. The notification-area toggle also shows or hides the main window's tray icon at
 * once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MultiBackgrounds.Pages
{
    /// <summary>
    /// SettingsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingsPage : Page
    {



        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded can fire again whenever the page is shown again, so this flag limits the brush
        /// setup to the first load.
        /// </summary>
        bool isFirstLoaded = true;

        private void SetDarkMode()
        {
            // Each panel border takes its brush from the theme resources by key. FindResource
            // throws if the key is missing, and `as Brush` yields null if the resource is not a
            // brush.
            generalBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
            backgroundsListBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
            oneImageBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
            aboutBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            realtimeApplySettingsChangedToggle.IsOn = Properties.Settings.Default.RelatimeApplyDisplaySettingsChanged;
            realtimeApplySelectChangedToggle.IsOn = Properties.Settings.Default.RealtimeApplyBackgroundsList;
            // Only the four fit-one-monitor values have an entry. A stored 12
            // (FitMonitorFixAspectCenter) selects index 1, and any other value, such as a
            // fit-all-monitors 21, falls back to index 0.
            ComboDefaultFitPos.SelectedIndex = Properties.Settings.Default.DefaultFitPosition switch
            {
                (int)FitPos.FitMonitorFreeAspect => 0,
                (int)FitPos.FitMonitorFixAspectCenter => 1,
                (int)FitPos.FitMonitorFixAspectTopOrLeft => 2,
                (int)FitPos.FitMonitorFixAspectBottomOrRight => 3,
                _ => 0,
            };
            notificationAreaToggle.IsOn = Properties.Settings.Default.NotificationArea;

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            versionText.Text = "Ver." + assembly.GetName().Version.Major + "." + assembly.GetName().Version.Minor + "." + assembly.GetName().Version.Build;

            if (isFirstLoaded)
            {
                isFirstLoaded = false;
                SetDarkMode();
            }
        }



        private void RealtimeApplySettingsChangedToggle_Toggled(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.RelatimeApplyDisplaySettingsChanged = realtimeApplySettingsChangedToggle.IsOn;
        }

        private void RealtimeApplySelectChangedToggle_Toggled(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.RealtimeApplyBackgroundsList = realtimeApplySelectChangedToggle.IsOn;
        }

        private void ComboDefaultFitPos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index order must match the switch in Page_Loaded. Index -1 (no selection) hits
            // default, which leaves the stored value unchanged.
            switch (ComboDefaultFitPos.SelectedIndex)
            {
                case 0:
                    Properties.Settings.Default.DefaultFitPosition = (int)FitPos.FitMonitorFreeAspect;
                    break;
                case 1:
                    Properties.Settings.Default.DefaultFitPosition = (int)FitPos.FitMonitorFixAspectCenter;
                    break;
                case 2:
                    Properties.Settings.Default.DefaultFitPosition = (int)FitPos.FitMonitorFixAspectTopOrLeft;
                    break;
                case 3:
                    Properties.Settings.Default.DefaultFitPosition = (int)FitPos.FitMonitorFixAspectBottomOrRight;
                    break;
                default:
                    break;
            }

        }

        private void NotificationAreaToggleToggle_Toggled(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.NotificationArea = notificationAreaToggle.IsOn;
            // Besides storing the preference, this changes the tray icon on the window hosting
            // this page immediately.
            if (notificationAreaToggle.IsOn)
            {
                (Window.GetWindow(this) as MainWindow).taskbarIcon.Visibility = Visibility.Visible;

            }
            else
            {
                (Window.GetWindow(this) as MainWindow).taskbarIcon.Visibility = Visibility.Collapsed;

            }
        }

    }
}
