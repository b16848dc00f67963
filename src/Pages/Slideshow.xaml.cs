/*
 * Runs a slideshow whose timer and start time live as static members of MainWindow, so the
 * slideshow keeps running while this page is not shown. Play replaces that timer with one ticking
 * every SlideshowInterval minutes and records the start time. It also starts this page's
 * one-second refresh timer, which draws the remaining time, and then builds the shuffle list. Stop
 * halts both timers. The interval combo box takes only typed digits. A value from 1 to 10080
 * minutes is stored, and it restarts a slideshow that is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MultiBackgrounds.Pages
{
    /// <summary>
    /// Slideshow.xaml の相互作用ロジック
    /// </summary>
    public partial class Slideshow : Page
    {


        /// <summary>
        /// Page-owned timer that redraws the countdown once a second. RunRefleshTimer stops any
        /// previous instance before replacing it, so only one runs per page.
        /// </summary>
        DispatcherTimer refleshTimer;


        public Slideshow()
        {
            InitializeComponent();
        }

        bool isFirstLoaded = true;

        private void SetDarkMode()
        {
            BaseBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
            IndicatorStop.Fill = FindResource("SystemAccentColorLight1Brush") as Brush;
            IndicatorPlay.Fill = FindResource("SystemAccentColorLight1Brush") as Brush;
        }


        private void OnLoad(object sender, RoutedEventArgs e)
        {

            if (isFirstLoaded)
            {
                isFirstLoaded = false;
                SetDarkMode();
                // The handlers are detached while the saved interval is written into the combo
                // box. Otherwise ComboInterval_TextChanged would treat that value as a user edit
                // and call Play, which restarts a running slideshow.
                ComboInterval.SelectionChanged -= ComboInterval_SelectionChanged;
                ComboInterval.RemoveHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(ComboInterval_TextChanged));
                if (Properties.Settings.Default.SlideshowInterval > 0)
                {
                    ComboInterval.Text = Properties.Settings.Default.SlideshowInterval.ToString();
                }
                else
                {
                    // When no positive interval is saved, the fourth preset in the list is used and
                    // stored, so Play never starts a timer with a zero interval.
                    ComboInterval.SelectedIndex = 3;
                    Properties.Settings.Default.SlideshowInterval = int.Parse(((ComboBoxItem)ComboInterval.SelectedItem).Content.ToString());
                }

                ComboInterval.SelectionChanged += ComboInterval_SelectionChanged;
                ComboInterval.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(ComboInterval_TextChanged));

                // If a slideshow is already running when the page first loads, its countdown
                // display is resumed without restarting the slideshow.
                if (MainWindow.slideshowTimer != null)
                {
                    if (MainWindow.slideshowTimer.IsEnabled)
                    {
                        RunRefleshTimer();
                    }
                }
            }


        }





        public void BorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        private void RefleshTimerTicked(object? sender, System.EventArgs e)
        {
            TimeSpan nowIntervalTime = DateTime.Now - MainWindow.slideshowStartTime;

            // For an interval of 5 with 1:20 elapsed, TotalMinutes is 1 and Seconds is 20. That
            // gives minute = 5 - 1 - 1 = 3 and second = 40, so the text reads "3:40".
            int minute = Properties.Settings.Default.SlideshowInterval - (int)nowIntervalTime.TotalMinutes - (nowIntervalTime.Seconds == 0 ? 0 : 1);
            // At exactly 0 seconds elapsed within a minute, the minute is not reduced and the
            // seconds part shows 00 instead of 60, so 2:00 elapsed of 5 minutes shows "3:00".
            int second = (60 - nowIntervalTime.Seconds) == 60 ? 0 : (60 - nowIntervalTime.Seconds);
            slideshowRemainingTime.Text = minute.ToString() + ":" + string.Format("{0:D2}", second);
            // The first tick after Play, or after the page reloads during a slideshow, switches
            // the indicators to the playing state.
            if (IndicatorPlay.Visibility != Visibility.Visible)
            {
                IndicatorPlay.Visibility = Visibility.Visible;
                IndicatorStop.Visibility = Visibility.Hidden;
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.slideshowTimer != null)
            {
                MainWindow.slideshowTimer.Stop();
            }
            if (refleshTimer != null)
            {
                refleshTimer.Stop();
            }
            slideshowRemainingTime.Text = "0:00";
            IndicatorStop.Visibility = Visibility.Visible;
            IndicatorPlay.Visibility = Visibility.Hidden;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Play runs only when no slideshow timer exists or it is stopped. Pressing Play while
            // the slideshow is running does not reset the countdown.
            if (MainWindow.slideshowTimer == null || (MainWindow.slideshowTimer != null && MainWindow.slideshowTimer.IsEnabled == false))
            {
                Play();
            }
        }

        private void Play()
        {
            if (MainWindow.slideshowTimer != null)
            {
                MainWindow.slideshowTimer.Stop();
            }
            // A fresh timer is created each time, after stopping the old one so it no longer
            // fires. TimeSpan(0, n, 0) makes the interval n minutes.
            MainWindow.slideshowTimer = new DispatcherTimer();
            MainWindow.slideshowTimer.Interval = new TimeSpan(0, Properties.Settings.Default.SlideshowInterval, 0);
            MainWindow.slideshowTimer.Tick += MainWindow.SlideshowTimerTicked;
            MainWindow.slideshowTimer.Start();
            // The start time is set right after Start because RefleshTimerTicked measures the
            // remaining time from it.
            MainWindow.slideshowStartTime = DateTime.Now;
            RunRefleshTimer();
            MainWindow.CreateShuffleList();
        }

        private void RunRefleshTimer()
        {
            if (refleshTimer != null)
            {
                refleshTimer.Stop();
            }
            refleshTimer = new DispatcherTimer();
            refleshTimer.Interval = new TimeSpan(0, 0, 1);
            refleshTimer.Tick += RefleshTimerTicked;
            refleshTimer.Start();
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the same handler the timer uses, so the image changes immediately. The timer
            // and start time are left untouched, so the next automatic change and the countdown
            // keep their original schedule.
            MainWindow.SlideshowTimerTicked(sender, e);
        }

        private void ComboInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The pattern matches if any digit appears anywhere in the text. Mixed text such as
            // "5a" passes this check, but int.Parse then throws, and the empty catch ignores it.
            var regex = new System.Text.RegularExpressions.Regex("[0-9]");
            if (regex.IsMatch(ComboInterval.Text))
            {
                try
                {
                    int newInterval = int.Parse(ComboInterval.Text);
                    // The upper bound is 7 * 24 * 60 = 10080 minutes, which is one week. Values
                    // outside 1..10080 leave the stored interval unchanged.
                    if (0 < newInterval && newInterval <= 7 * 24 * 60)
                    {
                        Properties.Settings.Default.SlideshowInterval = newInterval;
                        if (MainWindow.slideshowTimer != null && MainWindow.slideshowTimer.IsEnabled == true)
                        {
                            Play();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void ComboInterval__PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[0-9]");
            // Typed input that contains no digit is marked handled, so it never reaches the text
            // box.
            e.Handled = !regex.IsMatch(e.Text);

        }

        private void ComboInterval__PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text does not pass through PreviewTextInput, so paste is blocked here to keep
            // non-digits out.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}
