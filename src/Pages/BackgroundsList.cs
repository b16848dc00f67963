/*
 * Shows the saved background layouts whose monitor count equals the number of connected monitors
 * as a list of thumbnails, and lets the user add, edit, delete, duplicate and apply them. The
 * observable collection bound to the list view holds one entry per matching layout, in the same
 * order as MainWindow.BackgroundsSettings.backgrounds. CalcSelectedSettingsIndex turns a list
 * position into a settings position by walking the settings and skipping other monitor counts, and
 * stores it in MainWindow.selectedSettingsIndex for the selection, delete and duplicate handlers.
 * Add, Delete and Duplicate change both lists at matching places so that order holds. The first
 * OnLoad builds every thumbnail, later loads rebuild only the one at editingIndex, which Edit sets
 * before navigating to OneImage, and a display change rebuilds in place or from scratch depending
 * on the monitor count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace MultiBackgrounds.Pages;

/// <summary>
/// 背景画面一覧
/// </summary>
public partial class BackgroundsList : Page
{
    /// <summary>
    /// また開かれてからの1回目の<see cref="OnLoad(object, EventArgs)"/>がどうかのフラグ
    /// </summary>
    bool isFirstLoaded = true;
    /// <summary>
    /// エラーメッセージを表示したがどうかのフラグ
    /// </summary>
    bool shownErrorMessage = false;

    /// <summary>
    /// 編集中のサムネイルのインデックス
    /// </summary>
    int editingIndex = -1;

    /// <summary>
    /// Listview表示用
    /// </summary>
    ObservableCollection<ListviewList> list = new();

    /// <summary>
    /// 現在表示しているモニターの数
    /// </summary>
    int viewingMonitorCount = -1;

    /// <summary>
    /// 背景画面一覧のコンストラクター
    /// </summary>
    /// 最初の表示のみこのコンストラクターから
    /// その後はこの続きを<see cref="OnLoad(object, EventArgs)"/>で行われる
    public BackgroundsList()
    {
        // Builds the XAML-defined controls only; list setup waits for the first OnLoad, which runs
        // once the page is in a window.
        InitializeComponent();
    }
    /// <summary>
    /// ダークモード時の色をセットする
    /// </summary>
    void SetDarkMode()
    {
        // The border brush is taken from the app resources, so a missing key leaves the border
        // with no background.
        mainBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
    }

    /// <summary>
    /// フォームが開けられるたび、実行される
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    void OnLoad(object sender, EventArgs args)
    {
        //ディスプレイ設定変更時とき
        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

        // The DisplaySettingsChanged handler above is attached on every load, while this branch
        // runs only once per page instance.
        if (isFirstLoaded)//一番初めのロード時
        {
            // Cleared before the slider is set below, so the ValueChanged raised by that
            // assignment is handled by Slider_ValueChanged.
            isFirstLoaded = false;
            //ダークモードの色をセット
            SetDarkMode();

            //バックグラウンド設定がnullならリストを作る
            if (MainWindow.BackgroundsSettings.backgrounds == null)
            {
                // Later code iterates and appends to this list, so it must exist before any
                // thumbnail is built.
                MainWindow.BackgroundsSettings.backgrounds = new List<MultiBackgrounds.Properties.Backgrounds>();
            }

            // Restores the persisted thumbnail width; AddAllThumbnailImage reads its width from
            // the slider.
            slider.Value = MultiBackgrounds.Properties.Settings.Default.ThumbnailWidth;
            listview.DataContext = list;

            // Thumbnails are only built here when the main window has not rendered yet.
            if ((Window.GetWindow(this) as MainWindow).isFirstRendered == false)//まだ１回も描画されていない時
            {
                //描画中でなくならないとスレッドエラーが発生する恐れがあるので、操作をできないようにする
                UIElement uIElement = (UIElement)VisualTreeHelper.GetChild(this, 0);
                // The page's first visual child is disabled so no input reaches the list while the
                // thumbnails are generated.
                uIElement.IsEnabled = false;
                //全てのサムネイル生成
                AddAllThumbnailImage();
                //有効化
                uIElement.IsEnabled = true;
            }
        }
        else
        {
            // editingIndex is a list position set by Edit, so it is only not -1 after an edit was
            // started from this page.
            if (editingIndex != -1)//インデックスが変更されているとき編集しているとき
            {
                //現在のモニターの数と同じか調べ、編集済みのサムネイルを再度生成
                int index = 0;
                // Walks the settings in order, counting only layouts for the current monitor
                // count, so index matches the list position of each matching layout.
                foreach (MultiBackgrounds.Properties.Backgrounds backgrounds in MainWindow.BackgroundsSettings.backgrounds)
                {
                    //現在表示するモニターの数と同じか調べ、あったら操作対象のリストに入れる
                    if (backgrounds.monitorCount == SetBackgrounds.GetMonitorsRect(false).Count)
                    {
                        // Example: settings monitor counts [2, 1, 2] with two monitors and
                        // editingIndex 1 rebuild the settings entry at position 2.
                        if (index == editingIndex)
                        {
                            var (error, bitmap) = MakeBackgrounds.MakeThumbnailImage(backgrounds, GetFrameColor(),
                                GetMonitorColor());
                            // The new image is stored even on error so the list shows whatever
                            // MakeThumbnailImage returned.
                            list[editingIndex].ThumbnailImage = bitmap;
                            if (error != 0)
                            {
                                // A failed rebuild flags the entry, so Edit then refuses it with
                                // ErrorCantEdit, and returns before resizing and refreshing.
                                list[editingIndex].IsError = true;
                                return;
                            }
                            // Uses the stored width setting rather than the slider value.
                            list[editingIndex].Width = MultiBackgrounds.Properties.Settings.Default.ThumbnailWidth;
                            // Keeps the aspect ratio of the whole desktop; for example width 320
                            // on a 3840 by 1080 desktop gives 90.
                            list[editingIndex].Height =
                                (int)(list[editingIndex].Width * MakeBackgrounds.allMonitorsHeight / MakeBackgrounds.allMonitorsWidth);

                            // A refresh redraws the list view after the properties of the entry
                            // are changed in place.
                            listview.Items.Refresh();
                            return;
                        }
                        //次のサムネイルの
                        index++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// ディスプレイ設定変更時のイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
        //モニター情報を更新
        MakeBackgrounds.CalcMonitorPosition(true);

        //現在のモニターの数のモニター座標
        List<Rect> monitors = SetBackgrounds.GetMonitorsRect(true);

        //現在表示しているモニターの数と新しく変更するモニター数が同じときはサムネイルを編集
        if (viewingMonitorCount == monitors.Count)
        {
            //現在のモニターの数と同じか調べ、同じモニター数のサムネイルの再表示を行う
            int index = 0;
            // With an unchanged monitor count the list positions still match the filtered
            // settings, so each existing entry is updated in place.
            foreach (MultiBackgrounds.Properties.Backgrounds backgrounds in MainWindow.BackgroundsSettings.backgrounds)
            {
                if (backgrounds.monitorCount == monitors.Count)
                {
                    var (error, bitmap) = MakeBackgrounds.MakeThumbnailImage(backgrounds, GetFrameColor(), GetMonitorColor());
                    // Written before the error check, so an entry that failed still gets the
                    // returned image.
                    list[index].ThumbnailImage = bitmap;
                    if (error != 0)//エラー型の時はエラーメッセージを表示
                    {
                        // Stops at the first failing layout, leaving the remaining thumbnails
                        // unchanged and skipping the refresh below.
                        MainWindow.ShowErrorMessage(error);
                        return;
                    }
                    // Advanced only for matching layouts so it stays a list position, not a
                    // settings position.
                    index++;
                }
            }

            listview.Items.Refresh();
        }
        else//全部再取得を行う
        {
            // A different monitor count selects a different set of layouts, so the list is emptied
            // and rebuilt from the settings.
            list.Clear();
            AddAllThumbnailImage();
        }
    }

    /// <summary>
    /// 全てのサムネイル表示時型のバックグラウンド設定からサムネイルを生成、一覧に追加する
    /// </summary>
    public void AddAllThumbnailImage()
    {
        // Reset so that the first failing thumbnail of this batch shows a message and later
        // failures only flag their entries.
        shownErrorMessage = false;
        // The width comes from the slider, which the first OnLoad fills from the saved setting.
        int width = (int)slider.Value;
        if (MakeBackgrounds.allMonitorsHeight == 0 || MakeBackgrounds.allMonitorsWidth == 0)
        {
            // Recomputes the desktop size when either dimension is zero, because both are used as
            // divisor and multiplier just below.
            MakeBackgrounds.CalcMonitorPosition(true);
        }
        // One height is shared by every thumbnail in the batch; for example width 200 on a 1920 by
        // 1080 desktop gives 112.
        int height = (int)(width * MakeBackgrounds.allMonitorsHeight / MakeBackgrounds.allMonitorsWidth);

        // Entries are appended in settings order, which keeps list positions aligned with
        // CalcSelectedSettingsIndex.
        foreach (MultiBackgrounds.Properties.Backgrounds backgrounds in MainWindow.BackgroundsSettings.backgrounds)
        {
            //現在表示するモニターの数と同じか調べ、あったら操作対象のリストに入れる
            if (backgrounds.monitorCount == SetBackgrounds.GetMonitorsRect(false).Count)
            {
                AddThumbnailImage(backgrounds, width, height);
            }
        }
        // Cleared again so a later single add reports its own error.
        shownErrorMessage = false;
        if (list.Count == 0)
        {
            // With no layout for this monitor count the placeholder text switches to a prompt to
            // add one.
            loadingText.Text = MultiBackgrounds.Properties.Resources.PleaseClickAddButton;
            loadingText.Visibility = Visibility.Visible;
        }
        else
        {
            //「読込み中」の表示を非表示
            loadingText.Visibility = Visibility.Hidden;
        }
        // Recorded so the display change handler can tell whether the monitor count changed since
        // this build.
        viewingMonitorCount = SetBackgrounds.GetMonitorsRect(false).Count;
        // A refresh redraws the list view once the whole batch has been added.
        listview.Items.Refresh();
    }
    /// <summary>
    /// バックグラウンド設定の構造体からサムネイルを生成、一覧に追加する
    /// </summary>
    /// <param name="backgrounds"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public void AddThumbnailImage(MultiBackgrounds.Properties.Backgrounds backgrounds, int width, int height)
    {
        //サムネイルの生成
        ListviewList listviewList = new()
        {
            Width = width,
            Height = height,
            IsError = false,
        };
        //サムネイル生成もエラーが発生したら配列やバックグラウンド設定ファイルやpngファイルによる不具合
        var (error, bitmap) = MakeBackgrounds.MakeThumbnailImage(backgrounds, GetFrameColor(),
            GetMonitorColor());
        // The returned image is assigned whether or not generation failed.
        listviewList.ThumbnailImage = bitmap;

        //エラーが発生したら
        if (error != 0)
        {
            //１回も画像無しエラーが発生していないとき、エラーメッセージを出す
            if (shownErrorMessage == false)
            {
                // Only the first failure in a batch reaches the user as a message; the flag is
                // reset by AddAllThumbnailImage and AddButton_Click.
                MainWindow.ShowErrorMessage(error);
                shownErrorMessage = true;
            }
            //エラーが発生したサムネイルはクリック時エラーメッセージを出す
            listviewList.IsError = true;
            // A failed layout is still added so every matching settings entry keeps a list
            // position.
            list.Add(listviewList);
            return;
        }

        //サムネイルのリストに加える
        list.Add(listviewList);
    }

    /// <summary>
    /// フレームの色を取得
    /// </summary>
    /// <returns></returns>
    static Color GetFrameColor()
        => Colors.Gray;

    /// <summary>
    /// モニターの色を取得
    /// </summary>
    /// <returns></returns>
    Color GetMonitorColor()
        => (FindResource("SystemAccentColorLight3Brush") as SolidColorBrush).Color;

    /// <summary>
    /// Listviewで選ばられたとき、背景を即時に適用されるかどうか
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The selected layout is looked up on every selection, so Delete and Duplicate act on
        // it; it is applied only when realtime apply is on.
        if (listview.SelectedIndex == -1)
        {
            // SelectedIndex is -1 when the selection is cleared, for example after the selected
            // item is removed.
            return;
        }

        // The lookup runs for every selection, not only with realtime apply on.
        CalcSelectedSettingsIndex();
        //即時に背景を適用されるのか
        if (MultiBackgrounds.Properties.Settings.Default.RealtimeApplyBackgroundsList)
        {
            // The last-used slot is written by monitor count, so two monitors write to slot 1.
            MainWindow.CheckLastUsedIndex();
            MultiBackgrounds.Properties.Settings.Default.LastUsedIndex[SetBackgrounds.GetMonitorsRect(false).Count - 1] = MainWindow.selectedSettingsIndex;
            // Applies the chosen layout right away as the desktop background.
            var error = MakeBackgrounds.SetBackgrandsImage(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex]);
            if (error != 0)
            {
                // Return codes 1 to 3 become the matching apply-background messages; any other
                // nonzero code is shown as it is.
                error = error switch
                {
                    0 => (int)ErrorMessage.ErrorFailedCreateDirectoryAndApplyBackground,
                    1 => (int)ErrorMessage.ErrorFailedSaveImageFileAndApplyBackground,
                    2 => (int)ErrorMessage.ErrorFailedSaveSettingsFileAndApplyBackground,
                    3 => (int)ErrorMessage.ErrorFailedOpenImageFileAndApplyBackground,
                    _ => error,
                };
                MainWindow.ShowErrorMessage(error);
            }
        }
    }

    /// <summary>
    /// Listviewのサムネイルがダブルクリックされたとき
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Listview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-click follows the same path as the Edit button.
        Edit();
    }

    /// <summary>
    /// 選択されているバックグラウンドを編集
    /// </summary>
    void Edit()
    {
        if (listview.SelectedIndex == -1)
        {
            // Nothing is selected, so there is no layout to edit.
            return;
        }
        //クリックされたサムネイルはエラーが発生したら
        if (list[listview.SelectedIndex].IsError)
        {
            //エラーメッセージを出す
            MainWindow.ShowErrorMessage((int)ErrorMessage.ErrorCantEdit);
            return;
        }
        // Stored so the next OnLoad of this page rebuilds only this thumbnail.
        this.editingIndex = listview.SelectedIndex;
        // Runs before navigating, so MainWindow.selectedSettingsIndex names the settings entry of
        // the chosen thumbnail.
        CalcSelectedSettingsIndex();
        OneImage oneImage = new();
        // Leaving the page through the navigation service, so coming back raises OnLoad again.
        this.NavigationService.Navigate(oneImage);
    }

    /// <summary>
    /// 選択されているバックグラウンド図の背景設定構造体およびリストのインデックスを計算
    /// </summary>
    void CalcSelectedSettingsIndex()
    {
        if (listview.SelectedIndex == -1)
        {
            // Without a selection the shared index is marked invalid.
            MainWindow.selectedSettingsIndex = -1;
            return;
        }

        // Counts settings positions while index counts only matching layouts.
        MainWindow.selectedSettingsIndex = 0;

        //選んでいるサムネイルと現在のモニター数に合う背景設定リストのインデックスを探る
        int index = 0;
        // Example: monitor counts [2, 1, 2, 2] with two monitors and selection 1: the first entry
        // moves index to 1, the second is skipped, the third matches and breaks with the result 2.
        foreach (MultiBackgrounds.Properties.Backgrounds backgrounds in MainWindow.BackgroundsSettings.backgrounds)
        {
            if (backgrounds.monitorCount == SetBackgrounds.GetMonitorsRect(false).Count)
            {
                if (listview.SelectedIndex == index)
                {
                    // Leaves before the increment below, so the result is the position of the
                    // matching entry.
                    break;
                }
                index++;
            }
            // Advanced for every entry, matching or not, to track the settings position.
            MainWindow.selectedSettingsIndex++;
        }
        //密のリストにはない時minusに戻す
        if (MainWindow.selectedSettingsIndex >= MainWindow.BackgroundsSettings.backgrounds.Count)
        {
            // When the loop runs out without a match the position equals Count, which is turned
            // into -1.
            MainWindow.selectedSettingsIndex = -1;
        }
    }

    /// <summary>
    /// クリック時、ファイルを選択し、Listviewに追加する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (loadingText.Visibility == Visibility.Visible)
        {
            // Hides the empty-list prompt once a layout is being added.
            loadingText.Visibility = Visibility.Hidden;
        }
        // A new layout has the current monitor count, no images and one light blue background
        // colour.
        MultiBackgrounds.Properties.Backgrounds backgrounds = new()
        {
            monitorCount = SetBackgrounds.GetMonitorsRect(false).Count,

            imageFiles = new List<MultiBackgrounds.Properties.ImageFile>(),

            backgroundColors = new System.Drawing.Color[0],

            backgroundColorsString = new List<string>(),
        };
        //背景設定リストに加える
        backgrounds.backgroundColorsString.Add(Colors.LightBlue.ToString());
        // Appended at the end, which matches the list entry appended below, so positions stay
        // aligned.
        MainWindow.BackgroundsSettings.backgrounds.Add(backgrounds);

        int width = (int)slider.Value;
        // Same aspect-ratio height as in AddAllThumbnailImage.
        int height = (int)(width * MakeBackgrounds.allMonitorsHeight / MakeBackgrounds.allMonitorsWidth);

        // Reset so an error from this single thumbnail is shown.
        this.shownErrorMessage = false;
        AddThumbnailImage(backgrounds, width, height);
    }

    /// <summary>
    /// Listviewで選ばされているバックグラウンドを編集
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void EditButton_Click(object sender, RoutedEventArgs e)
    {
        // The button shares Edit with double-click.
        Edit();
    }

    /// <summary>
    /// Listviewで選ばされているバックグラウンドを削除
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (listview.SelectedIndex == -1)
        {
            // Delete acts only on a selected thumbnail.
            return;
        }
        //有効なリストのインデックスなら
        if (MainWindow.selectedSettingsIndex != -1)
        {
            // Relies on MainWindow.selectedSettingsIndex set by Listview_SelectionChanged for this
            // selection.
            list.RemoveAt(listview.SelectedIndex);
            listview.Items.Refresh();
            // Removing one matching entry from each list keeps the remaining positions aligned.
            MainWindow.BackgroundsSettings.backgrounds.RemoveAt(MainWindow.selectedSettingsIndex);
            MainWindow.CheckLastUsedIndex();
            List<Rect> monitors = SetBackgrounds.GetMonitorsRect(false);
            // Shifts the last-used index down when the removed entry was at or before it; for
            // example 3 becomes 2 after deleting entry 1.
            if (MainWindow.selectedSettingsIndex <= MultiBackgrounds.Properties.Settings.Default.LastUsedIndex[monitors.Count - 1])
            {
                MultiBackgrounds.Properties.Settings.Default.LastUsedIndex[monitors.Count - 1]--;
            }
        }
    }

    /// <summary>
    /// スライダーでサムネイルの大きさを変更する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The sender is cast because the field of the same name is hidden by this local.
        Slider slider = sender as Slider;
        //一番初めの起動時はスキップ
        if (slider != null && isFirstLoaded == false)
        {
            // Persisted so later loads and rebuilt thumbnails use this width.
            MultiBackgrounds.Properties.Settings.Default.ThumbnailWidth = (int)slider.Value;
            ChangeListviewSize((int)slider.Value);
        }
    }

    /// <summary>
    /// サムネイルの幅に合って縦の大きさを調整する
    /// </summary>
    /// <param name="width"></param>
    void ChangeListviewSize(int width)
    {
        // Containers are resized directly; the pass ends at the first index with no generated
        // container, which includes i equal to Count.
        for (int i = 0; i <= listview.Items.Count; i++)
        {
            // ContainerFromIndex returns null for items whose container has not been generated.
            var item = (ListViewItem)listview.ItemContainerGenerator.ContainerFromIndex(i);
            if (item == null)
            {
                return;
            }
            var contentPresenter = FindVisualChild<ContentPresenter>(item);
            // The grid is looked up by name inside the item's data template.
            Grid thumbnailGrid = (Grid)contentPresenter.ContentTemplate.FindName("thumbnailGrid", contentPresenter);

            // 動的にアイテムの横幅を調整
            thumbnailGrid.Width = width;
            // Keeps each thumbnail in the desktop's aspect ratio as the width changes.
            thumbnailGrid.Height = width * MakeBackgrounds.allMonitorsHeight / MakeBackgrounds.allMonitorsWidth;
        }
    }

    /// <summary>
    /// The first descendant of type T in the visual tree, depth first
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <returns></returns>
    static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        // Depth first: each child is tested before its own descendants are searched.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
            {
                return found;
            }
            var descendant = FindVisualChild<T>(child);
            if (descendant != null)
            {
                return descendant;
            }
        }
        // Returns null when no descendant of type T exists.
        return null;
    }

    /// <summary>
    /// 選択されているバックグラウンド図を複製する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void DuplicateButton_Click(object sender, RoutedEventArgs e)
    {
        if (listview.SelectedIndex == -1)
        {
            // Duplicate acts only on a selected thumbnail.
            return;
        }
        //有効なリストのインデックスなら
        if (MainWindow.selectedSettingsIndex != -1)
        {
            //複製する
            MultiBackgrounds.Properties.Backgrounds newBackgrounds = new()
            {
                monitorCount = MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].monitorCount,

                imageFiles = new List<MultiBackgrounds.Properties.ImageFile>(),
            };
            // Each image entry is copied field by field into a new object, so editing the copy
            // leaves the source entries alone.
            foreach (MultiBackgrounds.Properties.ImageFile imageFile in MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles)
            {
                MultiBackgrounds.Properties.ImageFile newImageFile = new()
                {
                    filePath = imageFile.filePath,
                    fitPosition = imageFile.fitPosition,
                    targetMonitor = imageFile.targetMonitor,
                    X = imageFile.X,
                    Y = imageFile.Y,
                    width = imageFile.width,
                    height = imageFile.height,
                    originalWidth = imageFile.originalWidth,
                    originalHeight = imageFile.originalHeight,
                };

                newBackgrounds.imageFiles.Add(newImageFile);
            }
            // The colour array is given the source length, then filled element by element.
            newBackgrounds.backgroundColors = new System.Drawing.Color[MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColors.Length];
            int i = 0;
            foreach (System.Drawing.Color color in MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColors)
            {
                newBackgrounds.backgroundColors[i] = color;
                i++;
            }
            newBackgrounds.backgroundColorsString = new List<string>();
            // The colour strings are copied into a new list.
            foreach (string str in MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString)
            {
                newBackgrounds.backgroundColorsString.Add(str);
            }
            // Inserted right after the source; it has the same monitor count, so it also follows
            // the source in the list view.
            MainWindow.BackgroundsSettings.backgrounds.Insert(MainWindow.selectedSettingsIndex + 1, newBackgrounds);
            MainWindow.CheckLastUsedIndex();
            List<Rect> monitors = SetBackgrounds.GetMonitorsRect(false);
            // A last-used index after the source shifts up by one; for example 4 becomes 5 when
            // entry 2 is duplicated, while an index equal to the source keeps pointing at the
            // source.
            if (MainWindow.selectedSettingsIndex < MultiBackgrounds.Properties.Settings.Default.LastUsedIndex[monitors.Count - 1])
            {
                MultiBackgrounds.Properties.Settings.Default.LastUsedIndex[monitors.Count - 1]++;
            }

            //サムネイルを複製する
            ListviewList newListviewList = new()
            {
                Width = this.list[listview.SelectedIndex].Width,
                Height = this.list[listview.SelectedIndex].Height,
                ThumbnailImage = this.list[listview.SelectedIndex].ThumbnailImage.Clone(),
                IsError = this.list[listview.SelectedIndex].IsError,
            };
            // Inserted at the list position after the selection to match the settings insert
            // above.
            this.list.Insert(listview.SelectedIndex + 1, newListviewList);
            listview.Items.Refresh();
        }
    }
}
