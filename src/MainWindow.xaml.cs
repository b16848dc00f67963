/*
 * Main window of a WPF app that applies desktop background sets chosen per monitor count. On
 * Windows 11 builds it draws a Mica backdrop and follows the dark or light theme. It drives a
 * ModernWpf NavigationView whose tags pick page types from _pages, and keeps the breadcrumb in
 * step with the shown page. SourceInitialized restores window placement and background settings
 * and loads the image JSON; Closed saves settings, cleans the cache and saves the JSON. Static
 * state (BackgroundsSettings, the slideshow timer, shuffle list and index) is shared with the
 * slideshow tick handler. Closing can hide the window to the notification area instead of exiting.
 */
using H.NotifyIcon;
using MultiBackgrounds.Pages;
using MultiBackgrounds.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using static MultiBackgrounds.Properties.BackgroundsSettingsClass;

namespace MultiBackgrounds
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays true until Window_ContentRendered_1 has run for the first time.
        /// </summary>
        public bool isFirstRendered = true;
        /// <summary>
        /// Holds the Tag of the last selected navigation item, or "Settings". SetDarkMode compares
        /// it with "OneImage" to pick the breadcrumb colour. It becomes null when the selected item
        /// has no Tag.
        /// </summary>
        private String iconName = "";
        /// <summary>
        /// Window_Closing reads IsEnabled on this timer to decide whether a slideshow is running;
        /// SlideshowTimerTicked has the EventHandler signature a Tick handler needs.
        /// </summary>
        public static DispatcherTimer slideshowTimer;
        public static DateTime slideshowStartTime;
        /// <summary>
        /// LoadSettings replaces this with the stored value and SaveSettings writes it back.
        /// LastUsedIndex entries and slideshowShuffleList entries are indexes into its backgrounds
        /// list.
        /// </summary>
        public static Properties.BackgroundsSettingsClass BackgroundsSettings = new Properties.BackgroundsSettingsClass();
        public static int selectedSettingsIndex = -1;
        /// <summary>
        /// Indexes into BackgroundsSettings.backgrounds for the entries that fit the current
        /// monitor count, in random order. slideshowIndex is the position of the next one to apply.
        /// </summary>
        public static List<int> slideshowShuffleList = new List<int>();
        public static int slideshowIndex = 0;

        /// <summary>
        /// NaviView_SelectionChanged parses a navigation tag into NaviIcon and navigates to the
        /// page type listed here. A parsed icon with no entry throws, and that handler's catch
        /// absorbs the exception.
        /// </summary>
        public static IReadOnlyDictionary<NaviIcon, Type> _pages = new Dictionary<NaviIcon, Type>
        {
            { NaviIcon.BackgroundsList , typeof(Pages.BackgroundsList) },
            { NaviIcon.OneImage , typeof(Pages.OneImage) },
            { NaviIcon.Settings , typeof(Pages.SettingsPage) },
            { NaviIcon.SlideShow , typeof(Pages.Slideshow) },
        };

        /// <summary>
        /// The numeric values are the attribute ids passed straight to DwmSetWindowAttribute.
        /// </summary>
        [Flags]
        public enum DwmWindowAttribute : uint
        {
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
            DWMWA_MICA_EFFECT = 1029,
        }

        /// <summary>
        /// The return code is discarded by every caller in this class.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, ref int pvAttribute, int cbAttribute);

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dark-mode attribute gets 1 for a dark theme and 0 otherwise, despite the name
        /// noMica. The Mica attribute then always gets 1, whatever the theme. Each value is passed
        /// by reference with a size of 4 bytes.
        /// </summary>
        public static void EnableMica(HwndSource source, bool darkThemeEnabled)
        {
            int useImmersiveDarkMode = 1;
            int noMica = 0;

            if (darkThemeEnabled)
            {
                _ = DwmSetWindowAttribute(source.Handle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, ref useImmersiveDarkMode, Marshal.SizeOf(typeof(int)));
            }
            else
            {
                _ = DwmSetWindowAttribute(source.Handle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, ref noMica, Marshal.SizeOf(typeof(int)));
            }
            _ = DwmSetWindowAttribute(source.Handle, DwmWindowAttribute.DWMWA_MICA_EFFECT, ref useImmersiveDarkMode, Marshal.SizeOf(typeof(int)));
        }

        public static void UpdateStyleAttributes(HwndSource hwnd)
        {
            // ActualApplicationTheme is the resolved theme, so a "use system setting" choice still
            // yields Dark or Light here.
            bool isDarkTheme = (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ModernWpf.ApplicationTheme.Dark);
            EnableMica(hwnd, isDarkTheme);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The sender is the PresentationSource this handler was attached to in
            // SourceInitialized, which is why the cast to HwndSource holds.
            UpdateStyleAttributes((HwndSource)sender);

            // Re-applies the frame attributes whenever the app theme changes. A new delegate is
            // added each time ContentRendered fires.
            ModernWpf.ThemeManager.Current.ActualApplicationThemeChanged += delegate (ModernWpf.ThemeManager s, object ev)
            {
                UpdateStyleAttributes((HwndSource)sender);
            };
        }

        /// <summary>
        /// On the edit page, breadcrumb1 is grey because it acts as a back link; elsewhere it uses
        /// the theme's text brush.
        /// </summary>
        private void SetDarkMode()
        {
            if (iconName=="OneImage")
            {
                breadcrumb1.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                breadcrumb1.Foreground = FindResource("SystemControlPageTextBaseHighBrush") as Brush;
            }

            // This is the exact complement of the check in Window_SourceInitialized. Windows
            // without the transparent Mica setup get a solid black or white background to match
            // the theme instead.
            if (Environment.OSVersion.Version.Major < 10 || Environment.OSVersion.Version.Build < 22000)
            {
                if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ModernWpf.ApplicationTheme.Dark)
                {
                    Background = Brushes.Black;
                }
                else
                {
                    Background = Brushes.White;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // On Windows 11 builds the background is made transparent and a GlassFrameThickness of
            // -1 extends the frame over the whole client area, so the Mica backdrop shows through.
            // The caption height is 20 and the resize border is 8.
            if (Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= 22000)
            {
                Background = Brushes.Transparent;

                WindowChrome windowChrome = new WindowChrome();
                windowChrome.CaptionHeight = 20;
                windowChrome.ResizeBorderThickness = new Thickness(8);
                windowChrome.CornerRadius = new CornerRadius(0);
                windowChrome.GlassFrameThickness = new Thickness(-1);
                windowChrome.UseAeroCaptionButtons = true;
                WindowChrome.SetWindowChrome(this, windowChrome);

                // The PresentationSource exists only once the HWND has been created, which is why
                // this hook is attached here rather than in the constructor.
                PresentationSource.FromVisual((Visual)sender).ContentRendered += Window_ContentRendered;
            }

            SetDarkMode();

            // A transparent pane lets the backdrop show behind the navigation pane too.
            Resources["NavigationViewExpandedPaneBackground"] = new SolidColorBrush(Colors.Transparent);

            // SystemEvents is static, so this subscription lasts as long as the process.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Runs after the HWND exists, because the first-launch branch of LoadSettings needs a
            // window handle and a PresentationSource.
            LoadSettings();

            ImageManager.LoadJSON();
        }
        /// <summary>
        /// Skips the update while the edit page is open, since breadcrumb2 is visible only there.
        /// When realtime apply is on, LastUsedIndex[n-1] holds the background last used with n
        /// monitors. For example, with 3 monitors it reads slot 2; a value of -1 or an out-of-range
        /// index applies nothing.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            if (breadcrumb2.Visibility == Visibility.Visible)
            {
                return;
            }

            if (Settings.Default.RelatimeApplyDisplaySettingsChanged)
            {

                CheckLastUsedIndex();

                int monitorCount = SetBackgrounds.GetMonitorsRect(true).Count;

                // This count check guards the index on its own, separate from the padding done by
                // CheckLastUsedIndex.
                if (Settings.Default.LastUsedIndex != null && Settings.Default.LastUsedIndex.Count >= monitorCount)
                {
                    int key = Settings.Default.LastUsedIndex[monitorCount - 1];

                    if (key != -1 && key < BackgroundsSettings.backgrounds.Count)
                    {
                        int result = MakeBackgrounds.SetBackgrandsImage(BackgroundsSettings.backgrounds[key]);
                        // Any nonzero return is treated as an ErrorMessage code.
                        if (result != 0)
                        {
                            ShowErrorMessage(result);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps each ErrorMessage code to its localized text. An unknown code shows the generic
        /// message with the number in parentheses, for example ErrorOccurred + "(42)".
        /// </summary>
        public static void ShowErrorMessage(int result)
        {
            string message="";

            switch (result)
            {
                case (int)ErrorMessage.ErrorFailedCreateDirectory: message = Properties.Resources.ErrorFailedCreateDirectory; break;
                case (int)ErrorMessage.ErrorFailedSaveImageFile: message = Properties.Resources.ErrorFailedSaveImageFile; break;
                case (int)ErrorMessage.ErrorFailedSaveSettingsFile: message = Properties.Resources.ErrorFailedSaveSettingsFile; break;
                case (int)ErrorMessage.ErrorFailedOpenImageFile: message = Properties.Resources.ErrorFailedOpenImageFile; break;
                case (int)ErrorMessage.ErrorFailedCreateDirectoryAndApplyBackground: message = Properties.Resources.ErrorFailedCreateDirectoryAndApplyBackground; break;
                case (int)ErrorMessage.ErrorFailedSaveImageFileAndApplyBackground: message = Properties.Resources.ErrorFailedSaveImageFileAndApplyBackground; break;
                case (int)ErrorMessage.ErrorFailedSaveSettingsFileAndApplyBackground: message = Properties.Resources.ErrorFailedSaveSettingsFileAndApplyBackground; break;
                case (int)ErrorMessage.ErrorFailedOpenImageFileAndApplyBackground: message = Properties.Resources.ErrorFailedOpenImageFileAndApplyBackground; break;
                case (int)ErrorMessage.ErrorFailedCreateDirectoryAndBackToBackgroundsList: message = Properties.Resources.ErrorFailedCreateDirectoryAndBackToBackgroundsList; break;
                case (int)ErrorMessage.ErrorFailedSaveImageFileAndBackToBackgroundsList: message = Properties.Resources.ErrorFailedSaveImageFileAndBackToBackgroundsList; break;
                case (int)ErrorMessage.ErrorFailedSaveSettingsFileAndBackToBackgroundsList: message = Properties.Resources.ErrorFailedSaveSettingsFileAndBackToBackgroundsList; break;
                case (int)ErrorMessage.ErrorFailedOpenImageFileAndBackToBackgroundsList: message = Properties.Resources.ErrorFailedOpenImageFileAndBackToBackgroundsList; break;
                case (int)ErrorMessage.ErrorCantEdit: message = Properties.Resources.ErrorCantEdit; break;
                default: message = Properties.Resources.ErrorOccurred + "(" + result.ToString() + ")"; break;
            }
            MessageBox.Show(message);
        }
        /// <summary>
        /// Pads LastUsedIndex with -1 ("nothing chosen") so it has at least one slot per monitor;
        /// it never shrinks. For example, 1 entry and 3 monitors adds two -1 entries.
        /// </summary>
        public static void CheckLastUsedIndex()
        {
            if (Settings.Default.LastUsedIndex == null)
            {
                Settings.Default.LastUsedIndex = new List<int>();
            }

            List<Rect> monitors = SetBackgrounds.GetMonitorsRect(false);

            if (Settings.Default.LastUsedIndex.Count < monitors.Count)
            {
                for (int i = monitors.Count - Settings.Default.LastUsedIndex.Count; i > 0; i--)
                {
                    Settings.Default.LastUsedIndex.Add(-1);
                }
            }
        }
        private void ContentFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {

        }

        /// <summary>
        /// The back button follows the frame's history. Only the OneImage page shows "list &gt;
        /// Edit" with a grey breadcrumb1 that navigates back on click. Every other page detaches
        /// that click handler, so breadcrumb1 is clickable only on the edit page.
        /// </summary>
        private void ContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            NaviView.IsBackEnabled = ContentFrame.CanGoBack;

            var content = e.Content;

            if (content is Pages.BackgroundsList)
            {
                breadcrumb1.Text = Properties.Resources.BackgroundsList;
                breadcrumb2.Visibility = Visibility.Hidden;
                breadcrumb1.Foreground = FindResource("SystemControlPageTextBaseHighBrush") as Brush;
                breadcrumb1ContentControl.MouseDown -= ContentControl_MouseDown;
            }
            else if (content is Pages.OneImage)
            {
                breadcrumb1.Text = Properties.Resources.BackgroundsList;
                breadcrumb2.Text = " > " + Properties.Resources.Edit;
                breadcrumb2.Visibility = Visibility.Visible;
                breadcrumb1.Foreground = new SolidColorBrush(Colors.Gray);
                breadcrumb1ContentControl.MouseDown += ContentControl_MouseDown;
            }
            else if (content is Pages.Slideshow)
            {
                breadcrumb1.Text = Properties.Resources.Slideshow;
                breadcrumb2.Visibility = Visibility.Hidden;
                breadcrumb1.Foreground = FindResource("SystemControlPageTextBaseHighBrush") as Brush;
                breadcrumb1ContentControl.MouseDown -= ContentControl_MouseDown;
            }
            else if (content is Pages.SettingsPage)
            {
                breadcrumb1.Text = Properties.Resources.Settings;
                breadcrumb2.Visibility = Visibility.Hidden;
                breadcrumb1.Foreground = FindResource("SystemControlPageTextBaseHighBrush") as Brush;
                breadcrumb1ContentControl.MouseDown -= ContentControl_MouseDown;
            }
            else
            {
                breadcrumb1.Text = "";
                breadcrumb2.Visibility = Visibility.Hidden;
                breadcrumb1.Foreground = FindResource("SystemControlPageTextBaseHighBrush") as Brush;
                breadcrumb1ContentControl.MouseDown -= ContentControl_MouseDown;
            }
        }
        /// <summary>
        /// Any exception here is swallowed, including an invalid cast when the selected item is not
        /// a NavigationViewItem.
        /// </summary>
        private void NaviView_SelectionChanged(ModernWpf.Controls.NavigationView sender, ModernWpf.Controls.NavigationViewSelectionChangedEventArgs args)
        {
            try
            {
                if (args.IsSettingsSelected)
                {
                    iconName = "Settings";
                }
                else
                {
                    ModernWpf.Controls.NavigationViewItem nvitem = (ModernWpf.Controls.NavigationViewItem)args.SelectedItem;
                    iconName = nvitem.Tag?.ToString();
                }
                // Tags and the settings entry must match NaviIcon names exactly; anything
                // else is ignored and no navigation happens.
                if (Enum.TryParse(iconName, out NaviIcon icon))
                {
                    ContentFrame.Navigate(_pages[icon]);

                    NaviView.IsBackEnabled = ContentFrame.CanGoBack;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Upgrade pulls values forward from the previous application version's user settings.
        /// Saving IsUpgraded right after makes that happen only once.
        /// </summary>
        private void LoadSettings()
        {
            if (!Settings.Default.IsUpgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.IsUpgraded = true;
                Settings.Default.Save();
            }

            this.Width = Settings.Default.WindowWidth;
            this.Height = Settings.Default.WindowHeight;

            // The screen's WorkingArea is in device pixels, so it is divided by the DPI scale from
            // TransformToDevice to get WPF units before centring. For example, 1920x1040 at 150%
            // gives 1280x693 units; an 800-wide window then gets Left = (1280-800)/2 = 240 plus
            // the scaled screen offset.
            if (Settings.Default.IsFirstLaunch)
            {
                var mWindow = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double dx = m.M11;
                double dy = m.M22;
                var _rect = mWindow.WorkingArea;
                int scaledWidth = (int)Math.Floor(_rect.Width / dx);
                int scaledHeight = (int)Math.Floor(_rect.Height / dy);
                this.Left = (scaledWidth - this.Width) / 2 + _rect.Left / dx;
                this.Top = (scaledHeight - this.Height) / 2 + _rect.Top / dy;
                Settings.Default.IsFirstLaunch = false;
            }
            else
            {
                this.Left = Settings.Default.WindowLeft;
                this.Top = Settings.Default.WindowTop;
            }
            // Maximizing comes after the bounds are restored, so un-maximizing returns to the
            // saved size and position.
            if (Settings.Default.WindowMaxmized)
            {
                this.WindowState = WindowState.Maximized;
            }
            if (Settings.Default.NotificationArea)
            {
                taskbarIcon.Visibility = Visibility.Visible;
            }

            // The stored value is null when nothing has been saved yet, so a fresh empty instance
            // is used instead.
            BackgroundsSettings = Settings.Default.BackgraundsSettings;
            if (BackgroundsSettings == null)
            {
                BackgroundsSettings = new Properties.BackgroundsSettingsClass();
            }
        }

        private void SaveSettings()
        {
            Settings.Default.WindowMaxmized = this.WindowState == WindowState.Maximized;
            Settings.Default.WindowLeft = this.Left;
            Settings.Default.WindowTop = this.Top;
            Settings.Default.WindowWidth = this.Width;
            Settings.Default.WindowHeight = this.Height;
            Settings.Default.BackgraundsSettings = BackgroundsSettings;
            // A failed save shows an error message instead of letting the exception escape from
            // window close.
            try
            {
                Settings.Default.Save();
            }
            catch
            {
                ShowErrorMessage((int)ErrorMessage.ErrorFailedSaveSettingsFile);
            }
        }
        /// <summary>
        /// Runs only when the close is not cancelled; Window_Closing cancels it while
        /// notification-area mode is on.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SaveSettings();

            ImageManager.CleanCacheFile();
            ImageManager.SaveJSON();
        }

        private void NaviView_BackRequested(ModernWpf.Controls.NavigationView sender, ModernWpf.Controls.NavigationViewBackRequestedEventArgs args)
        {

            // With no history left, the back button is disabled instead of navigating.
            if (ContentFrame.CanGoBack)
            {
                ContentFrame.GoBack();
            }
            else
            {
                NaviView.IsBackEnabled = false;
            }
        }

        /// <summary>
        /// Breadcrumb click handler, attached only while OneImage is shown; it behaves like the
        /// back button.
        /// </summary>
        private void ContentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ContentFrame.CanGoBack)
            {
                ContentFrame.GoBack();
            }
            else
            {
                NaviView.IsBackEnabled = false;
            }
        }

        private void Window_ContentRendered_1(object sender, EventArgs e)
        {
            // When the first page is the background list, its thumbnails are built with the
            // window's root element disabled, so input is ignored during the load.
            if (ContentFrame.Content is BackgroundsList backgroundsList)
            {
                var main = (UIElement)VisualTreeHelper.GetChild(this, 0);
                main.IsEnabled = false;
                backgroundsList.AddAllThumbnailImage();
                main.IsEnabled = true;
            }

            isFirstRendered = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When a slideshow is running and tray mode is off, the user is asked what to do.
            // Cancel aborts the close, No lets it proceed, and Yes turns tray mode on and shows
            // the tray icon.
            if (slideshowTimer != null && slideshowTimer.IsEnabled)
            {
                if (Settings.Default.NotificationArea == false)
                {
                    switch (MessageBox.Show(Properties.Resources.MessageExitSlideshow, "", MessageBoxButton.YesNoCancel))
                    {
                        case MessageBoxResult.Cancel:
                            e.Cancel = true;
                            break;
                        case MessageBoxResult.No:
                            break;
                        case MessageBoxResult.Yes:
                            Settings.Default.NotificationArea = true;
                            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                            if (mainWindow != null)
                            {
                                mainWindow.taskbarIcon.Visibility = Visibility.Visible;
                            }
                            break;
                    }
                }
            }

            // In tray mode the close is cancelled and the window is only hidden, so the app and
            // any slideshow timer keep running.
            if (Settings.Default.NotificationArea == true)
            {
                this.Visibility = Visibility.Collapsed;
                this.ShowInTaskbar = false;
                e.Cancel = true;
            }

        }
        private void TaskbarIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            ViewMainWindow();
        }

        private void TaskbarView_Click(object sender, RoutedEventArgs e)
        {
            ViewMainWindow();
        }

        private void TaskbarExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit uses Shutdown because closing the window in tray mode only hides it.
            Application.Current.Shutdown();
        }
        private void ViewMainWindow()
        {
            this.Visibility = Visibility.Visible;
            this.ShowInTaskbar = true;
        }
        /// <summary>
        /// Counts the backgrounds whose monitorCount equals the current monitor count; with none,
        /// the tick does nothing. The shuffle list is rebuilt when that count no longer matches its
        /// length or every entry has been shown. For example, with 3 matches, once slideshowIndex
        /// reaches 3 it reshuffles and starts again at 0.
        /// </summary>
        public static void SlideshowTimerTicked(object? sender, EventArgs e)
        {
            int c = 0;
            foreach (var item in BackgroundsSettings.backgrounds)
            {
                if (item.monitorCount == SetBackgrounds.GetMonitorsRect(false).Count)
                {
                    c++;
                }
            }

            if (c == 0)
            {
                return;
            }

            // The rebuild also covers monitors being added or removed, because the count of
            // matching entries changes.
            if (c != slideshowShuffleList.Count || slideshowShuffleList.Count == slideshowIndex)
            {
                int r = CreateShuffleList();
                if (r != 0)
                {
                    return;
                }
            }

            // Applies the background at the current shuffle position; an error code is shown to
            // the user.
            int result = MakeBackgrounds.SetBackgrandsImage(BackgroundsSettings.backgrounds[slideshowShuffleList[slideshowIndex]]);
            if (result != 0)
            {
                switch (result)
                {
                    case 0: result = (int)ErrorMessage.ErrorFailedCreateDirectoryAndApplyBackground; break;
                    case 1: result = (int)ErrorMessage.ErrorFailedSaveImageFileAndApplyBackground; break;
                    case 2: result = (int)ErrorMessage.ErrorFailedSaveSettingsFileAndApplyBackground; break;
                    case 3: result = (int)ErrorMessage.ErrorFailedOpenImageFileAndApplyBackground; break;
                }
                ShowErrorMessage(result);
            }

            // The index advances even after a failed apply, so one broken background does not
            // stall the slideshow.
            slideshowIndex++;
            slideshowStartTime = DateTime.Now;
        }
        /// <summary>
        /// Collects the indexes of backgrounds made for the current monitor count, orders them by a
        /// random Guid key and resets slideshowIndex to 0. For example, monitorCounts [2,1,2] on 2
        /// monitors give [0,2] in random order. It returns 1, leaving the list empty, when nothing
        /// matches.
        /// </summary>
        public static int CreateShuffleList()
        {
            int c = 0;

            slideshowShuffleList.Clear();

            foreach (var item in BackgroundsSettings.backgrounds)
            {
                if (item.monitorCount == SetBackgrounds.GetMonitorsRect(false).Count)
                {
                    slideshowShuffleList.Add(c);
                }
                c++;
            }
            if (slideshowShuffleList.Count == 0)
            {
                return 1;
            }
            slideshowShuffleList = slideshowShuffleList.OrderBy(a => Guid.NewGuid()).ToList();
            slideshowIndex = 0;

            return 0;
        }
    }
    /// <summary>
    /// Data item holding a thumbnail bitmap, its width and height, and an error flag.
    /// </summary>
    class ListviewList
    {
        public BitmapSource ThumbnailImage { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsError { get; set; }
    }
}
