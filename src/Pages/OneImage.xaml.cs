/*
 * Edits one wallpaper layout, the entry at MainWindow.selectedSettingsIndex in
 * MainWindow.BackgroundsSettings.backgrounds. It draws every monitor scaled into MonitorCanvas and
 * lays each image of the layout over them in its own clipped canvas. The user can select an image,
 * drag or resize its frame when it uses a free-position mode, pick a fit mode and target monitor,
 * replace, remove or reorder images, and set the background color with RGB sliders. Every edit
 * writes straight into the shared settings object and then goes through CalcImagePosition,
 * DrawBackgroundImageOnCanvas and RealtimeApply in that order. selectedImageIndex and
 * imageCanvassList index the layout's imageFiles list in step, so every method that changes one
 * must change the other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ModernWpf.Controls;
using MultiBackgrounds.Lang;
using MultiBackgrounds.Properties;
using Microsoft.Win32;

namespace MultiBackgrounds.Pages
{
    /// <summary>
    /// OneImage.xaml の相互作用ロジック
    /// </summary>
    public partial class OneImage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Button for adding an image that spans all monitors. DrawMonitorImage creates it lazily
        /// on its first run and gives it Tag -1, which AddButton_Click stores as the new image's
        /// targetMonitor.
        /// </summary>
        Button AddAllMonitorButton;
        /// <summary>
        /// Index of the selected image in both imageFiles and imageCanvassList. It is -1 when
        /// nothing is selected, and it starts at 0 because it has no initializer. Most handlers
        /// check for -1 or an empty imageFiles list before they use it as an index.
        /// </summary>
        private int selectedImageIndex;
        /// <summary>
        /// Selection outline in MonitorCanvas coordinates. Dragging rebuilds it, and the mouse-move
        /// handler converts it back into layout units. DrawBackgroundImageOnCanvas recomputes it
        /// from the selected canvas. The 50 by 50 start matches the smallest size the resize code
        /// allows.
        /// </summary>
        private Rect frameRect = new Rect(0, 0, 50, 50);
        /// <summary>
        /// Taken from the page resources in the constructor, after InitializeComponent has loaded
        /// them.
        /// </summary>
        private CommandBarFlyout CommandBarFlyout1;
        /// <summary>
        /// Fill rectangles, one per entry in MakeBackgrounds.allMonitorsPosition, matched by
        /// position. DrawMonitorImage adds entries when more monitors appear but never removes any,
        /// and it reuses the existing ones on every redraw.
        /// </summary>
        private List<Rectangle> monitorsRect = new List<Rectangle>();
        /// <summary>
        /// Border rectangles drawn over the images, matched to monitors by position in the same way
        /// as monitorsRect.
        /// </summary>
        private List<Rectangle> monitorFramesRect = new List<Rectangle>();
        /// <summary>
        /// One "+" button per monitor, centred on that monitor. Each button's Tag holds the monitor
        /// index that AddButton_Click reads.
        /// </summary>
        private List<Button> addButtonsRect = new List<Button>();
        /// <summary>
        /// One clipping canvas per image, in the same order as imageFiles. Each canvas holds a
        /// single ContentControl whose Content is an Image and whose Tag is that image's current
        /// index. RemoveButton_Click, UpButton_Click and DownButton_Click keep those Tags equal to
        /// the list positions.
        /// </summary>
        private List<Canvas> imageCanvassList = new List<Canvas>();
        /// <summary>
        /// Once true, later failures from applying or positioning are not shown again. Nothing in
        /// this page sets it back to false, so at most one such message appears for each page
        /// instance.
        /// </summary>
        private bool shownErrorMessage = false;

        /// <summary>
        /// True between a left press and its release on the operation area. Leaving the area also
        /// clears it.
        /// </summary>
        private bool _isMouseDown;
        /// <summary>
        /// Pointer position at the previous drag step. It is reset after each move, so every delta
        /// is the distance since the last event, not since the press.
        /// </summary>
        private Point _startPoint;
        private Point _currentPoint;

        /// <summary>
        /// Set while the button is up if the pointer is over a resize handle. It is left alone
        /// during the drag, so the choice made when the press starts holds until release.
        /// </summary>
        private bool _isChangeFrameSize = false;
        /// <summary>
        /// Which handle the drag resizes. The hover test is the only code that sets it, so it
        /// defaults to None until the pointer first touches a handle.
        /// </summary>
        private FrameSizePosition changeFrameSizePosition;
        /// <summary>
        /// The eight handles, placed on the corners and edge midpoints of the frame, plus None.
        /// </summary>
        enum FrameSizePosition
        {
            None,
            LeftTop,
            CenterTop,
            RightTop,
            LeftCenter,
            RightCenter,
            LeftBottom,
            CenterBottom,
            RightBottom,
        }
        /// <summary>
        /// InitializeComponent has to run first: the lookup that follows reads a resource that the
        /// XAML defines.
        /// </summary>
        public OneImage()
        {
            this.InitializeComponent();
            CommandBarFlyout1 = (CommandBarFlyout)Resources["CommandBarFlyout1"];
        }
        /// <summary>
        /// Applies theme brushes to the border, the outline and all eight handle paths.
        /// FindResource throws if a key is missing, and the as-casts leave a stroke null if the
        /// resource is not a Brush.
        /// </summary>
        private void SetDarkMode()
        {
            // Darkテーマ
            mainBorder.Background = FindResource("SystemControlBackgroundBaseLowRevealBorderBrush") as Brush;
            PathFrame.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;

            PathLeftTop.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathCenterTop.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathRightTop.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathLeftCenter.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathRightCenter.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathLeftBottom.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathCenterBottom.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
            PathRightBottom.Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
        }

        /// <summary>
        /// Only records where the press happened, in MonitorCanvas coordinates; the mouse-move
        /// handler does all the drag work. Marking the event handled stops it from bubbling to
        /// parent elements.
        /// </summary>
        private void OperationArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
            _startPoint = e.GetPosition(MonitorCanvas);
            e.Handled = true;
        }

        /// <summary>
        /// Applies the wallpaper once, when the button is released, instead of on every drag step.
        /// The mouse-move handler only redraws the preview.
        /// </summary>
        private void OperationArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
            RealtimeApply();
            e.Handled = true;
        }

        /// <summary>
        /// Works in two phases. While the button is up, it hit-tests the pointer against the
        /// handles to set the cursor and pick a resize handle. While it is down, it moves or
        /// resizes the frame, writes the result back into the layout and redraws. Both phases only
        /// run for the two free-position fit modes.
        /// </summary>
        private void OperationArea_MouseMove(object sender, MouseEventArgs e)
        {
            _currentPoint = e.GetPosition(MonitorCanvas);
            // Nothing is selected or the layout has no images, so there is no frame to test or
            // move.
            if (selectedImageIndex == -1 || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                return;
            }
            // Fitted modes are positioned by the program, so dragging them is ignored and the
            // cursor is left as it is.
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition != FitPos.FreePositionFreeAspect &&
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition != FitPos.FreePositionFixAspect)
            {
                return;
            }
            // Each handle is a hit zone from 5 px before to 5 px after its point on each axis,
            // with open bounds. For a frame at X = 100, the left edge zone is 95 < x < 105.
            int marginMouseToFrame = 5; //適当なマージン5px
            // The zones are tested in order, first the four corners and then the four edge
            // midpoints, and the first match wins. If none matches, _isChangeFrameSize is false
            // and a later drag moves the whole frame.
            if (!_isMouseDown)
            {
                // Assumed true here and cleared in the final else, so exactly one outcome is left
                // after the chain of tests.
                _isChangeFrameSize = true;

                // Top-left corner zone. For a frame at (100, 80), it matches 95 < x < 105 and 75 <
                // y < 85.
                if ((frameRect.X - marginMouseToFrame < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame)
                    && (frameRect.Y - marginMouseToFrame < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame))
                {
                    OperationArea.Cursor = Cursors.SizeNWSE;
                    changeFrameSizePosition = FrameSizePosition.LeftTop;
                }
                else if ((frameRect.X - marginMouseToFrame + frameRect.Width < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame + frameRect.Width)
                    && (frameRect.Y - marginMouseToFrame + frameRect.Height < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame + frameRect.Height))
                {
                    OperationArea.Cursor = Cursors.SizeNWSE;
                    changeFrameSizePosition = FrameSizePosition.RightBottom;
                }
                else if ((frameRect.X - marginMouseToFrame + frameRect.Width < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame + frameRect.Width)
                    && (frameRect.Y - marginMouseToFrame < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame))
                {
                    OperationArea.Cursor = Cursors.SizeNESW;
                    changeFrameSizePosition = FrameSizePosition.RightTop;
                }
                else if ((frameRect.X - marginMouseToFrame < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame)
                    && (frameRect.Y - marginMouseToFrame + frameRect.Height < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame + frameRect.Height))
                {
                    OperationArea.Cursor = Cursors.SizeNESW;
                    changeFrameSizePosition = FrameSizePosition.LeftBottom;
                }
                else if ((frameRect.X - marginMouseToFrame < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame)
                    && (frameRect.Y - marginMouseToFrame + frameRect.Height / 2 < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame + frameRect.Height / 2))
                {
                    OperationArea.Cursor = Cursors.SizeWE;
                    changeFrameSizePosition = FrameSizePosition.LeftCenter;
                }
                else if ((frameRect.X - marginMouseToFrame + frameRect.Width < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame + frameRect.Width)
                    && (frameRect.Y - marginMouseToFrame + frameRect.Height / 2 < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame + frameRect.Height / 2))
                {
                    OperationArea.Cursor = Cursors.SizeWE;
                    changeFrameSizePosition = FrameSizePosition.RightCenter;
                }
                else if ((frameRect.X - marginMouseToFrame + frameRect.Width / 2 < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame + frameRect.Width / 2)
                    && (frameRect.Y - marginMouseToFrame < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame))
                {
                    OperationArea.Cursor = Cursors.SizeNS;
                    changeFrameSizePosition = FrameSizePosition.CenterTop;
                }
                else if ((frameRect.X - marginMouseToFrame + frameRect.Width / 2 < _currentPoint.X && _currentPoint.X < frameRect.X + marginMouseToFrame + frameRect.Width / 2)
                    && (frameRect.Y - marginMouseToFrame + frameRect.Height < _currentPoint.Y && _currentPoint.Y < frameRect.Y + marginMouseToFrame + frameRect.Height))
                {
                    OperationArea.Cursor = Cursors.SizeNS;
                    changeFrameSizePosition = FrameSizePosition.CenterBottom;
                }
                else
                {
                    _isChangeFrameSize = false;
                    OperationArea.Cursor = Cursors.Arrow;
                }
            }
            // This branch does not run the hover test, so the cursor and the handle chosen before
            // the press stay fixed for the whole drag.
            if (_isMouseDown)
            {
                //マウスの移動距離を計算
                double deltaX = _currentPoint.X - _startPoint.X;
                double deltaY = _currentPoint.Y - _startPoint.Y;

                // Every case below starts from Frame.Rect, the geometry last drawn by
                // SetFrameRect, and keeps width and height at least 50 px.
                if (_isChangeFrameSize)
                {
                    // With a fixed aspect ratio, the horizontal delta drives the change and the
                    // height follows the image's original ratio. deltaY is then worked out so the
                    // bottom-right corner stays put. Example: a 200 by 100 frame, an original 400
                    // by 200 image and deltaX = 20 give w = 180, h = 90 and deltaY = 10, so the
                    // frame moves to (X+20, Y+10) and its far corner stays at (X+200, Y+100).
                    if (changeFrameSizePosition == FrameSizePosition.LeftTop)
                    {
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            // Clamps so the width cannot drop below 50. Example: width 80 with
                            // deltaX 40 would give 40, so deltaX becomes 30 and w is exactly 50.
                            if (Frame.Rect.Width - deltaX <= 50)
                            {
                                deltaX = Frame.Rect.Width - 50;
                            }
                            else if ((Frame.Rect.Width - deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = Frame.Rect.Width - deltaX;
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            deltaY = Frame.Rect.Height - h;
                            frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y + deltaY, w, h);
                        }
                        else
                        {
                            // Free aspect: each axis changes on its own. If an axis would drop to
                            // 50 or below, its position is kept and its size is set to 50.
                            // Example: width 60 with deltaX 20 gives 40, so X stays and the width
                            // becomes 50.
                            frameRect = new Rect((Frame.Rect.Width - deltaX > 50 ? Frame.Rect.X + deltaX : Frame.Rect.X), (Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Y + deltaY : Frame.Rect.Y), (Frame.Rect.Width - deltaX > 50 ? Frame.Rect.Width - deltaX : 50), (Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Height - deltaY : 50));
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.RightBottom)
                    {
                        // The top-left corner is the anchor, so only the size changes. The width
                        // grows with a positive deltaX and the height follows the original ratio.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Width + deltaX <= 50)
                            {
                                // Sets deltaX so that w comes out as exactly 50. Example: width 80
                                // and deltaX -40 give deltaX = -30 and w = 50.
                                deltaX = -Frame.Rect.Width + 50;
                            }
                            else if ((Frame.Rect.Width + deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = (Frame.Rect.Width + deltaX);
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y, w, h);
                        }
                        else
                        {
                            // Free aspect with the top-left fixed. Each side grows with its delta
                            // and is held at 50 if it would fall to that size or below.
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y, Frame.Rect.Width + deltaX > 50 ? Frame.Rect.Width + deltaX : 50, Frame.Rect.Height + deltaY > 50 ? Frame.Rect.Height + deltaY : 50);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.RightTop)
                    {
                        // The right edge drives the width and the top edge follows, so that the
                        // bottom edge stays fixed. Example: height 100 shrinking to 90 gives
                        // deltaY = 10, which moves Y down by 10.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Width + deltaX <= 50)
                            {
                                deltaX = -Frame.Rect.Width + 50;
                            }
                            else if ((Frame.Rect.Width + deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = (Frame.Rect.Width + deltaX);
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            deltaY = Frame.Rect.Height - h;
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y + deltaY, w, h);
                        }
                        else
                        {
                            // Free aspect: the top edge moves with the pointer only while the
                            // remaining height stays above 50. The width changes on the right.
                            frameRect = new Rect(Frame.Rect.X, (Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Y + deltaY : Frame.Rect.Y), Frame.Rect.Width + deltaX > 50 ? Frame.Rect.Width + deltaX : 50, Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Height - deltaY : 50);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.LeftBottom)
                    {
                        // The left edge drives the width, the top stays fixed and the height
                        // follows the ratio, so the bottom edge moves.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Width - deltaX <= 50)
                            {
                                deltaX = Frame.Rect.Width - 50;
                            }
                            else if ((Frame.Rect.Width - deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = Frame.Rect.Width - deltaX;
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y, w, h);
                        }
                        else
                        {
                            // Free aspect: the left edge and the bottom edge move on their own,
                            // and each is held at 50 in the same way as the other cases.
                            frameRect = new Rect((Frame.Rect.Width - deltaX > 50 ? Frame.Rect.X + deltaX : Frame.Rect.X), Frame.Rect.Y, Frame.Rect.Width - deltaX > 50 ? Frame.Rect.Width - deltaX : 50, Frame.Rect.Height + deltaY > 50 ? Frame.Rect.Height + deltaY : 50);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.LeftCenter)
                    {
                        // Left edge handle with a fixed ratio: deltaY is half of the height
                        // change, so the vertical centre stays in place. Example: height 100
                        // falling to 90 gives deltaY = 5, which trims 5 px off the top and 5 px
                        // off the bottom.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Width - deltaX <= 50)
                            {
                                deltaX = Frame.Rect.Width - 50;
                            }
                            else if ((Frame.Rect.Width - deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = Frame.Rect.Width - deltaX;
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            deltaY = (Frame.Rect.Height - h) / 2;
                            frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y + deltaY, w, h);
                        }
                        else
                        {
                            // Free aspect: a side handle changes only the width, and the height is
                            // copied unchanged.
                            frameRect = new Rect((Frame.Rect.Width - deltaX > 50 ? Frame.Rect.X + deltaX : Frame.Rect.X), Frame.Rect.Y, Frame.Rect.Width - deltaX > 50 ? Frame.Rect.Width - deltaX : 50, Frame.Rect.Height);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.RightCenter)
                    {
                        // The right edge drives the width, the left edge is fixed and the vertical
                        // centre is kept by splitting the height change.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Width + deltaX <= 50)
                            {
                                deltaX = -Frame.Rect.Width + 50;
                            }
                            else if ((Frame.Rect.Width + deltaX) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth <= 50)
                            {
                                deltaX = 0;
                            }
                            var w = (Frame.Rect.Width + deltaX);
                            var h = w * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                            deltaY = (Frame.Rect.Height - h) / 2;
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y + deltaY, w, h);
                        }
                        else
                        {
                            // Free aspect: only the width changes, growing to the right.
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y, Frame.Rect.Width + deltaX > 50 ? Frame.Rect.Width + deltaX : 50, Frame.Rect.Height);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.CenterTop)
                    {
                        // Top edge handle: here the height drives the change and the width follows
                        // from the original width/height ratio. deltaX is half of the width
                        // change, so the horizontal centre stays put and the bottom edge is the
                        // anchor.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Height - deltaY <= 50)
                            {
                                deltaY = Frame.Rect.Height - 50;
                            }
                            else if ((Frame.Rect.Height - deltaY) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight <= 50)
                            {
                                deltaY = 0;
                            }
                            var h = Frame.Rect.Height - deltaY;
                            var w = h * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight;
                            deltaX = (Frame.Rect.Width - w) / 2;
                            frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y + deltaY, w, h);
                        }
                        else
                        {
                            // Free aspect: only the top edge moves and the width is kept. The
                            // height is held at 50 in the same way as the other cases.
                            frameRect = new Rect(Frame.Rect.X, (Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Y + deltaY : Frame.Rect.Y), Frame.Rect.Width, Frame.Rect.Height - deltaY > 50 ? Frame.Rect.Height - deltaY : 50);
                        }
                    }
                    else if (changeFrameSizePosition == FrameSizePosition.CenterBottom)
                    {
                        // The bottom edge drives the height, the top is fixed and the width is
                        // re-centred around the old centre.
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                        {
                            if (Frame.Rect.Height + deltaY <= 50)
                            {
                                deltaY = (-Frame.Rect.Height + 50);
                            }
                            else if ((Frame.Rect.Height + deltaY) * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight <= 50)
                            {
                                deltaY = 0;
                            }
                            var h = Frame.Rect.Height + deltaY;
                            var w = h * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight;
                            deltaX = (Frame.Rect.Width - w) / 2;
                            frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y, w, h);
                        }
                        else
                        {
                            // Free aspect: only the height changes, growing downward.
                            frameRect = new Rect(Frame.Rect.X, Frame.Rect.Y, Frame.Rect.Width, Frame.Rect.Height + deltaY > 50 ? Frame.Rect.Height + deltaY : 50);

                        }
                    }
                }
                else
                {
                    // No handle under the pointer at press time: the frame moves by the delta and
                    // keeps its size. Nothing here stops it from leaving the monitor area.
                    frameRect = new Rect(Frame.Rect.X + deltaX, Frame.Rect.Y + deltaY, Frame.Rect.Width, Frame.Rect.Height);
                }
                // Reverses the mapping that DrawBackgroundImageOnCanvas uses. It subtracts the
                // offset that centres the scaled monitor area, then divides by the same scale
                // factor. Example: an inner area of 800 by 450 and monitors totalling 3840 by 1080
                // give a factor of about 0.2083 and a vertical offset of (450 - 225) / 2 = 112.5,
                // so frameRect.Y = 112.5 maps back to Y = 0.
                var width1 = OperationArea.ActualWidth - OperationArea.Padding.Left - OperationArea.Padding.Right;
                var height1 = OperationArea.ActualHeight - OperationArea.Padding.Top - OperationArea.Padding.Bottom;
                var w1 = width1 / MakeBackgrounds.allMonitorsWidth;
                var h1 = height1 / MakeBackgrounds.allMonitorsHeight;
                var factor = Math.Min(w1, h1);
                // Stores the frame in layout units, the pixel space of the combined monitors,
                // which is the space the drawing code reads from.
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].X = (frameRect.X - (width1 - MakeBackgrounds.allMonitorsWidth * factor) / 2) / factor;
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].Y = (frameRect.Y - (height1 - MakeBackgrounds.allMonitorsHeight * factor) / 2) / factor;
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].width = frameRect.Width / factor;
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].height = frameRect.Height / factor;
                // Redraws the preview from the new values. That also rebuilds frameRect, moves the
                // handles and repositions the command bar. The wallpaper itself waits for the
                // button-up handler.
                DrawBackgroundImageOnCanvas();
                // Makes the next delta relative to this step. Without this line, deltas would
                // build up and the frame would speed away from the pointer.
                _startPoint = _currentPoint;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the drag without applying, so a drag that leaves the area only reaches the
        /// wallpaper after a later release or another edit.
        /// </summary>
        private void OperationArea_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseDown = false;
            e.Handled = true;
        }

        /// <summary>
        /// Sets up the controls from the stored layout: theme, fit-mode radio, the monitor picker,
        /// aspect-dependent options, the real-time toggle and the color sliders. It does not draw
        /// monitors or images itself.
        /// </summary>
        private void OnLoad(object sender, EventArgs args)
        {
            SetDarkMode();
            SelectFitPosRadioButton();
            SetCommandBarVisibleMultiMonitor();
            SetCommandBarVisibleAspectRatio();

            // A layout with no images shows no command bar and no outline or handles. SetFrameRect
            // shows them again once an image is drawn.
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                ImageCommandBar.Visibility = Visibility.Hidden;
                PathFrame.Visibility = Visibility.Hidden;
                PathLeftTop.Visibility = Visibility.Hidden;
                PathCenterTop.Visibility = Visibility.Hidden;
                PathRightTop.Visibility = Visibility.Hidden;
                PathLeftCenter.Visibility = Visibility.Hidden;
                PathRightCenter.Visibility = Visibility.Hidden;
                PathLeftBottom.Visibility = Visibility.Hidden;
                PathCenterBottom.Visibility = Visibility.Hidden;
                PathRightBottom.Visibility = Visibility.Hidden;
            }
            // When RealtimeApplyBackgroundsList is true, ApplyToggle_Toggled is removed while IsOn
            // is restored from RelatimeApplyEdit and then added back, so restoring the saved state
            // does not save and apply on its own. When it is false, this method leaves the
            // subscription as it is.
            if (Settings.Default.RealtimeApplyBackgroundsList)
            {
                realtimeApplyToggle.Toggled -= ApplyToggle_Toggled;
            }
            realtimeApplyToggle.IsOn = Settings.Default.RelatimeApplyEdit;
            if (Settings.Default.RealtimeApplyBackgroundsList)
            {
                realtimeApplyToggle.Toggled += ApplyToggle_Toggled;
            }

            // Removing the handlers before adding them again keeps repeated loads of the same page
            // from attaching Slider_PreviewMouseUp twice.
            sliderR.PreviewMouseUp -= Slider_PreviewMouseUp;
            sliderG.PreviewMouseUp -= Slider_PreviewMouseUp;
            sliderB.PreviewMouseUp -= Slider_PreviewMouseUp;

            // The layout may have no color list yet. One black entry is created so that index 0
            // can always be read below, and only entry 0 is used by this page.
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString == null)
            {
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString = new List<string>();
            }
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Count == 0)
            {
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Add(Colors.Black.ToString());
            }
            // ConvertFromString returns an object, and the ?? fallback turns a null result into
            // black. The byte channels give slider values from 0 to 255.
            var color = (Color)(ColorConverter.ConvertFromString(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString[0]) ?? Colors.Black);
            sliderR.Value = color.R;
            sliderG.Value = color.G;
            sliderB.Value = color.B;

            sliderR.PreviewMouseUp += Slider_PreviewMouseUp;
            sliderG.PreviewMouseUp += Slider_PreviewMouseUp;
            sliderB.PreviewMouseUp += Slider_PreviewMouseUp;

            // This subscribes to a static system event each time the page loads; OnUnload
            // removes it again, so a page that has been left neither stays alive nor runs it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }
        /// <summary>
        /// Removes the static subscription added in OnLoad, so a page that is no longer shown stops
        /// reacting to display changes.
        /// </summary>
        private void OnUnload(object sender, EventArgs args)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }
        /// <summary>
        /// Called when the display configuration changes. A different monitor count makes this
        /// layout no longer fit, so the page goes back. Otherwise the page redraws images and
        /// monitors, refreshes the aspect-dependent options and applies again with the new
        /// geometry.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].monitorCount != SetBackgrounds.GetMonitorsRect(true).Count)
            {
                if (NavigationService != null)
                {
                    NavigationService.GoBack();
                }
                return;
            }
            // Drawing returns nonzero when an image cannot be loaded, and it has already shown the
            // message by then.
            if (DrawBackgroundImageOnCanvas() != 0)
            {
                NavigationService.GoBack();
            }
            DrawMonitorImage();
            SetCommandBarVisibleAspectRatio();
            RealtimeApply();
        }
        /// <summary>
        /// Syncs the fit-mode radio buttons with the selected image. Each case detaches
        /// RadioButton_Checked while setting IsChecked, so showing the stored mode does not write
        /// it back and trigger a recalculation and apply. A value not listed falls back to FitPos0.
        /// </summary>
        private void SelectFitPosRadioButton()
        {
            if (selectedImageIndex == -1 || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                return;
            }
            switch (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition)
            {
                case FitPos.FreePositionFreeAspect:
                    FitPos0.Checked -= RadioButton_Checked;
                    FitPos0.IsChecked = true;
                    FitPos0.Checked += RadioButton_Checked;
                    break;
                case FitPos.FreePositionFixAspect:
                    FitPos1.Checked -= RadioButton_Checked;
                    FitPos1.IsChecked = true;
                    FitPos1.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitMonitorFreeAspect:
                    FitPos10.Checked -= RadioButton_Checked;
                    FitPos10.IsChecked = true;
                    FitPos10.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitMonitorFixAspectTopOrLeft:
                    FitPos11.Checked -= RadioButton_Checked;
                    FitPos11.IsChecked = true;
                    FitPos11.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitMonitorFixAspectCenter:
                    FitPos12.Checked -= RadioButton_Checked;
                    FitPos12.IsChecked = true;
                    FitPos12.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitMonitorFixAspectBottomOrRight:
                    FitPos13.Checked -= RadioButton_Checked;
                    FitPos13.IsChecked = true;
                    FitPos13.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitAllMonitorFreeAspect:
                    FitPos20.Checked -= RadioButton_Checked;
                    FitPos20.IsChecked = true;
                    FitPos20.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitAllMonitorFixAspectTopOrLeft:
                    FitPos21.Checked -= RadioButton_Checked;
                    FitPos21.IsChecked = true;
                    FitPos21.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitAllMonitorFixAspectCenter:
                    FitPos22.Checked -= RadioButton_Checked;
                    FitPos22.IsChecked = true;
                    FitPos22.Checked += RadioButton_Checked;
                    break;
                case FitPos.FitAllMonitorFixAspectBottomOrRight:
                    FitPos23.Checked -= RadioButton_Checked;
                    FitPos23.IsChecked = true;
                    FitPos23.Checked += RadioButton_Checked;
                    break;
                default:
                    FitPos0.Checked -= RadioButton_Checked;
                    FitPos0.IsChecked = true;
                    FitPos0.Checked += RadioButton_Checked;
                    break;
            }

            // The target-monitor picker is synced after the radio button, since both show state of
            // the same selected image.
            SetFitPosComboBoxTargetMonitor();
        }
        /// <summary>
        /// Shows the selected image's targetMonitor in the picker without triggering its handler. A
        /// value of -1, meaning the image is not tied to one monitor, shows entry 0. The items are
        /// built with index equal to Tag, so SelectedIndex n stands for monitor n.
        /// </summary>
        private void SetFitPosComboBoxTargetMonitor()
        {
            FitPosComboBoxTargetMonitor.SelectionChanged -= FitPosComboBoxTargetMonitor_SelectionChanged;
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor == -1)
            {
                FitPosComboBoxTargetMonitor.SelectedIndex = 0;
            }
            else
            {
                FitPosComboBoxTargetMonitor.SelectedIndex = MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor;
            }
            FitPosComboBoxTargetMonitor.SelectionChanged += FitPosComboBoxTargetMonitor_SelectionChanged;
        }

        /// <summary>
        /// Places the outline and, for free-position modes, the eight 10 by 10 handle squares.
        /// Their origin is 5 px back on each axis, so each square is centred on its corner or edge
        /// midpoint. Example: a frame at (100, 80) sized 200 by 100 puts the right-centre square at
        /// (295, 125). For fitted modes only the outline is shown.
        /// </summary>
        private void SetFrameRect(Rect frameRect, bool isFree)
        {
            int marginMouseToFrame = 5; //適当なマージン5px
            Frame.Rect = frameRect;
            // OnLoad hides the outline when the layout has no image, so it is shown again here.
            PathFrame.Visibility = Visibility.Visible;
            // When isFree is false the handle geometry is not updated, but those handles are
            // hidden just below.
            if (isFree)
            {
                FrameLeftTop.Rect = new Rect(frameRect.X - marginMouseToFrame, frameRect.Y - marginMouseToFrame, 10, 10);
                FrameCenterTop.Rect = new Rect(frameRect.X - marginMouseToFrame + frameRect.Width / 2, frameRect.Y - marginMouseToFrame, 10, 10);
                FrameRightTop.Rect = new Rect(frameRect.X - marginMouseToFrame + frameRect.Width, frameRect.Y - marginMouseToFrame, 10, 10);
                FrameLeftCenter.Rect = new Rect(frameRect.X - marginMouseToFrame, frameRect.Y - marginMouseToFrame + frameRect.Height / 2, 10, 10);
                FrameRightCenter.Rect = new Rect(frameRect.X - marginMouseToFrame + frameRect.Width, frameRect.Y - marginMouseToFrame + frameRect.Height / 2, 10, 10);
                FrameLeftBottom.Rect = new Rect(frameRect.X - marginMouseToFrame, frameRect.Y - marginMouseToFrame + frameRect.Height, 10, 10);
                FrameCenterBottom.Rect = new Rect(frameRect.X - marginMouseToFrame + frameRect.Width / 2, frameRect.Y - marginMouseToFrame + frameRect.Height, 10, 10);
                FrameRightBottom.Rect = new Rect(frameRect.X - marginMouseToFrame + frameRect.Width, frameRect.Y - marginMouseToFrame + frameRect.Height, 10, 10);
            }

            PathLeftTop.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathCenterTop.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathRightTop.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathLeftCenter.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathRightCenter.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathLeftBottom.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathCenterBottom.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
            PathRightBottom.Visibility = isFree ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Pins the command bar inside the selected image canvas, 5 px from its top-right corner.
        /// It uses ActualWidth, so the bar's position is only right after it has been measured.
        /// </summary>
        private void SetCommandBar(Canvas imageCanvas)
        {
            Canvas.SetLeft(ImageCommandBar, Canvas.GetLeft(imageCanvas) + imageCanvas.Width - ImageCommandBar.ActualWidth - 5);
            Canvas.SetTop(ImageCommandBar, Canvas.GetTop(imageCanvas) + 5);
            ImageCommandBar.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// With two or more monitors, shows the target-monitor picker and the all-monitors fit
        /// options, and rebuilds the picker with one item per monitor, numbered from 0. The
        /// SelectionChanged handler is detached during Clear and the adds so that rebuilding does
        /// not write a targetMonitor. With one monitor, these controls are collapsed.
        /// </summary>
        private void SetCommandBarVisibleMultiMonitor()
        {
            if (MakeBackgrounds.allMonitorsPosition.Count >= 2)
            {
                FitPosTargetMonitor.Visibility = Visibility.Visible;
                FitPosComboBoxTargetMonitor.Visibility = Visibility.Visible;
                FitPosComboBoxTargetMonitor.SelectionChanged -= FitPosComboBoxTargetMonitor_SelectionChanged;
                FitPosComboBoxTargetMonitor.Items.Clear();
                var count = 0;
                foreach (var _ in MakeBackgrounds.allMonitorsPosition)
                {
                    var comboBox = new ComboBoxItem ();
                    comboBox.Content = count;
                    comboBox.Tag = count;
                    FitPosComboBoxTargetMonitor.Items.Add(comboBox);
                    count++;
                }
                FitPosComboBoxTargetMonitor.SelectionChanged += FitPosComboBoxTargetMonitor_SelectionChanged;

                FitPosStarkPanelFitAllMonitorsAreaFreeAspectRatio.Visibility = Visibility.Visible;
                FitPosStarkPanelFitAllMonitorsAreaFixAspectRatio.Visibility = Visibility.Visible;
                FitPosTextBlockFitAllMonitorsAreaFreeAspectRatio.Visibility = Visibility.Visible;
            }
            else
            {
                FitPosTargetMonitor.Visibility = Visibility.Collapsed;
                FitPosComboBoxTargetMonitor.Visibility = Visibility.Collapsed;
                FitPosStarkPanelFitAllMonitorsAreaFreeAspectRatio.Visibility = Visibility.Collapsed;
                FitPosStarkPanelFitAllMonitorsAreaFixAspectRatio.Visibility = Visibility.Collapsed;
                FitPosTextBlockFitAllMonitorsAreaFreeAspectRatio.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Enables or disables fit options by comparing the image's original aspect ratio with the
        /// target monitor's and with the whole monitor area's. When the ratios are exactly equal,
        /// FitPos10, FitPos11 and FitPos13 (or FitPos20, FitPos21 and FitPos23) are disabled and
        /// dimmed to 0.5, while FitPos12 and FitPos22 stay enabled. Otherwise it shows either the
        /// top/bottom or the left/right snap pictures.
        /// </summary>
        private void SetCommandBarVisibleAspectRatio()
        {
            if (selectedImageIndex == -1 || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                return;
            }
            double imageAspectRatio = (double)MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight;
            // An image with targetMonitor -1 is not tied to one monitor, so the per-monitor
            // options are left as they are.
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor != -1)
            {
                var monitorsSize = SetBackgrounds.GetMonitorsRect();
                double monitorAspectRatio = (double)monitorsSize[MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor].Width / monitorsSize[MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor].Height;
                if (imageAspectRatio == monitorAspectRatio)
                {
                    FitPos11.IsEnabled = FitPos13.IsEnabled = FitPos10.IsEnabled = false;
                    StackPanelFitPos11.Opacity = StackPanelFitPos13.Opacity = StackPanelFitPos10.Opacity = 0.5;
                }
                else
                {
                    FitPos11.IsEnabled = FitPos13.IsEnabled = FitPos10.IsEnabled = true;
                    StackPanelFitPos11.Opacity = StackPanelFitPos13.Opacity = StackPanelFitPos10.Opacity = 1;

                    // Example: a 1920 by 1080 monitor (about 1.778) and a 4:3 image (about 1.333)
                    // give a monitor ratio at least as large as the image's, so the top/bottom
                    // snap pictures are shown and the left/right ones collapsed.
                    if (monitorAspectRatio >= imageAspectRatio)
                    {
                        CanvasFixedAspectRatioSnapTop.Visibility = Visibility.Visible;
                        LabelFixedAspectRatioSnapTop.Visibility = Visibility.Visible;
                        CanvasFixedAspectRatioSnapBottom.Visibility = Visibility.Visible;
                        LabelFixedAspectRatioSnapBottom.Visibility = Visibility.Visible;
                        CanvasFixedAspectRatioCenterTB.Visibility = Visibility.Visible;

                        CanvasFixedAspectRatioSnapLeft.Visibility = Visibility.Collapsed;
                        LabelFixedAspectRatioSnapLeft.Visibility = Visibility.Collapsed;
                        CanvasFixedAspectRatioSnapRight.Visibility = Visibility.Collapsed;
                        LabelFixedAspectRatioSnapRight.Visibility = Visibility.Collapsed;
                        CanvasFixedAspectRatioCenterLR.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        CanvasFixedAspectRatioSnapTop.Visibility = Visibility.Collapsed;
                        LabelFixedAspectRatioSnapTop.Visibility = Visibility.Collapsed;
                        CanvasFixedAspectRatioSnapBottom.Visibility = Visibility.Collapsed;
                        LabelFixedAspectRatioSnapBottom.Visibility = Visibility.Collapsed;
                        CanvasFixedAspectRatioCenterTB.Visibility = Visibility.Collapsed;

                        CanvasFixedAspectRatioSnapLeft.Visibility = Visibility.Visible;
                        LabelFixedAspectRatioSnapLeft.Visibility = Visibility.Visible;
                        CanvasFixedAspectRatioSnapRight.Visibility = Visibility.Visible;
                        LabelFixedAspectRatioSnapRight.Visibility = Visibility.Visible;
                        CanvasFixedAspectRatioCenterLR.Visibility = Visibility.Visible;
                    }

                }
            }


            // The same decision for the whole combined monitor area, which applies to the
            // all-monitors fit options.
            double allMonitorsAspectRatio = MakeBackgrounds.allMonitorsWidth / MakeBackgrounds.allMonitorsHeight;
            if (imageAspectRatio == allMonitorsAspectRatio)
            {
                FitPos21.IsEnabled = FitPos23.IsEnabled = FitPos20.IsEnabled = false;
                StackPanelFitPos21.Opacity = StackPanelFitPos23.Opacity = StackPanelFitPos20.Opacity = 0.5;
                // With equal ratios the snap pictures are left with whatever visibility they
                // already had.
                return;
            }
            FitPos21.IsEnabled = FitPos23.IsEnabled = FitPos20.IsEnabled = true;
            StackPanelFitPos21.Opacity = StackPanelFitPos23.Opacity = StackPanelFitPos20.Opacity = 1;

            if (allMonitorsAspectRatio >= imageAspectRatio)
            {
                CanvasAllMonitorsFixedAspectRatioSnapTop.Visibility = Visibility.Visible;
                LabelAllMonitorsFixedAspectRatioSnapTop.Visibility = Visibility.Visible;
                CanvasAllMonitorsFixedAspectRatioSnapBottom.Visibility = Visibility.Visible;
                LabelAllMonitorsFixedAspectRatioSnapBottom.Visibility = Visibility.Visible;
                CanvasAllMonitorsFixedAspectRatioCenterTB.Visibility = Visibility.Visible;

                CanvasAllMonitorsFixedAspectRatioSnapLeft.Visibility = Visibility.Collapsed;
                LabelAllMonitorsFixedAspectRatioSnapLeft.Visibility = Visibility.Collapsed;
                CanvasAllMonitorsFixedAspectRatioSnapRight.Visibility = Visibility.Collapsed;
                LabelAllMonitorsFixedAspectRatioSnapRight.Visibility = Visibility.Collapsed;
                CanvasAllMonitorsFixedAspectRatioCenterLR.Visibility = Visibility.Collapsed;
            }
            else
            {
                CanvasAllMonitorsFixedAspectRatioSnapTop.Visibility = Visibility.Collapsed;
                LabelAllMonitorsFixedAspectRatioSnapTop.Visibility = Visibility.Collapsed;
                CanvasAllMonitorsFixedAspectRatioSnapBottom.Visibility = Visibility.Collapsed;
                LabelAllMonitorsFixedAspectRatioSnapBottom.Visibility = Visibility.Collapsed;
                CanvasAllMonitorsFixedAspectRatioCenterTB.Visibility = Visibility.Collapsed;

                CanvasAllMonitorsFixedAspectRatioSnapLeft.Visibility = Visibility.Visible;
                LabelAllMonitorsFixedAspectRatioSnapLeft.Visibility = Visibility.Visible;
                CanvasAllMonitorsFixedAspectRatioSnapRight.Visibility = Visibility.Visible;
                LabelAllMonitorsFixedAspectRatioSnapRight.Visibility = Visibility.Visible;
                CanvasAllMonitorsFixedAspectRatioCenterLR.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Draws each monitor as a filled rectangle, a border and a "+" button, scaled uniformly to
        /// fit the operation area and centred in it. Example: an inner area of 1000 by 500 with
        /// monitors totalling 3840 by 1080 gives a factor of min(0.2604, 0.463) = 0.2604, a drawn
        /// height of 281.25 and a vertical offset of 109.375.
        /// </summary>
        private void DrawMonitorImage()
        {
            var width = OperationArea.ActualWidth - OperationArea.Padding.Left - OperationArea.Padding.Right;
            var height = OperationArea.ActualHeight - OperationArea.Padding.Top - OperationArea.Padding.Bottom;
            var w = width / MakeBackgrounds.allMonitorsWidth;
            var h = height / MakeBackgrounds.allMonitorsHeight;
            var factor = Math.Min(w, h);
            int count = 0;
            // The z-indices set the layering. Fills (10+i) and add buttons (50+i) sit under the
            // image canvases (1000+i), and the borders (10000+i) sit above them, so monitor edges
            // stay visible over pictures.
            foreach (var item in MakeBackgrounds.allMonitorsPosition)
            {
                if (monitorsRect == null || monitorsRect.Count <= count)
                {
                    monitorsRect.Add(new Rectangle());
                    Panel.SetZIndex(monitorsRect[count], 10 + count);
                    monitorsRect[count].Tag = count;
                    monitorsRect[count].MouseMove += OneImage_MouseMove;
                    MonitorCanvas.Children.Add(monitorsRect[count]);
                }
                // Every monitor gets the same fill, taken from color entry 0. The list is made to
                // exist here as well because the sliders redraw through this method.
                if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString == null)
                {
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString = new List<string>();
                }
                if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Count == 0)
                {
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Add(Colors.Black.ToString());
                }

                var color = (Color)(ColorConverter.ConvertFromString(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString[0]) ?? Colors.Black);
                monitorsRect[count].Fill = new SolidColorBrush(color);

                monitorsRect[count].Width = item.Width * factor;
                monitorsRect[count].Height = item.Height * factor;
                Canvas.SetLeft(monitorsRect[count], item.X * factor + (width - MakeBackgrounds.allMonitorsWidth * factor) / 2);
                Canvas.SetTop(monitorsRect[count], item.Y * factor + (height - MakeBackgrounds.allMonitorsHeight * factor) / 2);

                // The stroke is picked only when the border is created: gray when there are
                // several monitors, the accent brush when there is one.
                if (monitorFramesRect == null || monitorFramesRect.Count <= count)
                {
                    monitorFramesRect.Add(new Rectangle());
                    Panel.SetZIndex(monitorFramesRect[count], 10000 + count);
                    if (MakeBackgrounds.allMonitorsPosition.Count >= 2)
                    {
                        monitorFramesRect[count].Stroke = Brushes.Gray;
                    }
                    else
                    {
                        monitorFramesRect[count].Stroke = FindResource("SystemAccentColorLight1Brush") as Brush;
                    }
                    monitorFramesRect[count].StrokeThickness = 2;
                    MonitorCanvas.Children.Add(monitorFramesRect[count]);
                }
                monitorFramesRect[count].Width = (item.Width) * factor;
                monitorFramesRect[count].Height = (item.Height) * factor;
                Canvas.SetLeft(monitorFramesRect[count], item.X * factor + (width - MakeBackgrounds.allMonitorsWidth * factor) / 2);
                Canvas.SetTop(monitorFramesRect[count], item.Y * factor + (height - MakeBackgrounds.allMonitorsHeight * factor) / 2);

                if (addButtonsRect == null || addButtonsRect.Count <= count)
                {
                    addButtonsRect.Add(new Button());
                    addButtonsRect[count].Width = 50;
                    addButtonsRect[count].Height = 50;
                    addButtonsRect[count].Content = "+";
                    addButtonsRect[count].Tag = count;
                    addButtonsRect[count].Click += AddButton_Click;
                    Panel.SetZIndex(addButtonsRect[count], 50 + count);
                    MonitorCanvas.Children.Add(addButtonsRect[count]);
                }
                // Centres the button on its monitor's fill rectangle, using the 50 by 50 size set
                // when it was created.
                Canvas.SetLeft(addButtonsRect[count], Canvas.GetLeft(monitorsRect[count]) + monitorsRect[count].Width / 2 - addButtonsRect[count].Width / 2);
                Canvas.SetTop(addButtonsRect[count], Canvas.GetTop(monitorsRect[count]) + monitorsRect[count].Height / 2 - addButtonsRect[count].Height / 2);
                count++;
            }
            // Created once. Its Tag of -1 makes AddButton_Click add an image that is not tied to
            // one monitor.
            if (AddAllMonitorButton == null)
            {
                AddAllMonitorButton = new Button();
                AddAllMonitorButton.Width = 50;
                AddAllMonitorButton.Height = 50;
                AddAllMonitorButton.Content = "+";
                AddAllMonitorButton.Tag = -1;
                AddAllMonitorButton.Click += AddButton_Click;
                Panel.SetZIndex(AddAllMonitorButton, 10000);
                MonitorCanvas.Children.Add(AddAllMonitorButton);
            }
            // Placed in the bottom-right corner of MonitorCanvas, using that canvas's current
            // ActualWidth and ActualHeight.
            Canvas.SetLeft(AddAllMonitorButton, MonitorCanvas.ActualWidth - AddAllMonitorButton.Width);
            Canvas.SetTop(AddAllMonitorButton, MonitorCanvas.ActualHeight - AddAllMonitorButton.Height);
        }

        /// <summary>
        /// Adds a new image from a file dialog, targeted at the monitor in the clicked button's
        /// Tag. DefaultFitPosition is cast straight to FitPos, and 10 is added for the all-monitors
        /// button. The entry is added before CalcImagePosition runs, so the positioning step sees
        /// it, and DrawBackgroundImageOnCanvas then creates its canvas because the canvas list is
        /// one entry short. The selection is not moved to the new image.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var path = OpenImageFile();
                // An empty string means the dialog was cancelled, and nothing changes.
                if (path != "")
                {
                    var imageFile = new MultiBackgrounds.Properties.ImageFile();
                    imageFile.filePath = path;
                    imageFile.targetMonitor = int.Parse(((Button)sender).Tag.ToString());
                    if (imageFile.targetMonitor == -1)
                    {
                        imageFile.fitPosition = (FitPos)(Settings.Default.DefaultFitPosition + 10);
                    }
                    else
                    {
                        imageFile.fitPosition = (FitPos)(Settings.Default.DefaultFitPosition);
                    }
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Add(imageFile);
                    var (preBackgroundMonitorRect, _) = MakeBackgrounds.CalcMonitorPosition();

                    var result = MakeBackgrounds.CalcImagePosition(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex], preBackgroundMonitorRect);
                    // A nonzero result is treated as a positioning failure: the page leaves and
                    // reports it. The new entry stays in the list.
                    if (result != 0)
                    {
                        NavigationService.GoBack();
                        MainWindow.ShowErrorMessage((int)MessageBoxError.CalcImagePositionError);
                        return;
                    }
                    result = DrawBackgroundImageOnCanvas();
                    if (result != 0)
                    {
                        NavigationService.GoBack();
                    }

                    // The wallpaper is applied directly here instead of through RealtimeApply, so
                    // LastUsedIndex is not updated on this path.
                    if (realtimeApplyToggle.IsOn)
                    {
                        result = MakeBackgrounds.SetBackgrandsImage(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex]);
                        if (result != 0)
                        {
                            if (!shownErrorMessage)
                            {
                                // Codes 1 to 3 are turned into specific wallpaper error messages,
                                // and any other code is passed on as it is.
                                result = result switch
                                {
                                    0 => (int)MessageBoxError.SetWallpaperError,
                                    1 => (int)MessageBoxError.SetWallpaperSaveImageError,
                                    2 => (int)MessageBoxError.SetWallpaperSaveSettingsError,
                                    3 => (int)MessageBoxError.SetWallpaperCannotReadImageError,
                                    _ => result
                                };
                                MainWindow.ShowErrorMessage(result);
                                shownErrorMessage = true;
                            }
                            // After an apply failure the radio and aspect refresh below is
                            // skipped.
                            return;
                        }
                    }
                    SelectFitPosRadioButton();
                    SetCommandBarVisibleAspectRatio();
                }
            }
        }

        private void OneImage_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returns 0 on success and 1 when an image file cannot be loaded, after the message has
        /// been shown. Canvases are created only for entries past the end of imageCanvassList, and
        /// existing canvases keep their Image, so replacing a file is handled in OpenImage. Each
        /// canvas clips its content: fitted modes crop the image to the monitor or area the canvas
        /// covers.
        /// </summary>
        private int DrawBackgroundImageOnCanvas()
        {
            var width = OperationArea.ActualWidth - OperationArea.Padding.Left - OperationArea.Padding.Right;
            var height = OperationArea.ActualHeight - OperationArea.Padding.Top - OperationArea.Padding.Bottom;
            var w = width / MakeBackgrounds.allMonitorsWidth;
            var h = height / MakeBackgrounds.allMonitorsHeight;
            var factor = Math.Min(w, h);
            int count = 0;
            foreach (MultiBackgrounds.Properties.ImageFile imageFile in MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles)
            {
                if (imageCanvassList == null || imageCanvassList.Count <= count)
                {
                    var imageCanvas = new Canvas();
                    var contentControlImage = new ContentControl();
                    var image = new Image();
                    imageCanvas.ClipToBounds = true;
                    var (error, source) = ImageManager.GetImage(imageFile.filePath, false);
                    image.Source = source;
                    // A load failure returns before the canvas is added, so the list stays no
                    // longer than the number of images that loaded.
                    if (error != 0)
                    {
                        error = error switch
                        {
                            0 => (int)MessageBoxError.GetImageError,
                            1 => (int)MessageBoxError.GetImageSaveImageError,
                            2 => (int)MessageBoxError.GetImageSaveSettingsError,
                            3 => (int)MessageBoxError.GetImageCannotReadImageError,
                            _ => error
                        };
                        MainWindow.ShowErrorMessage(error);
                        return 1;
                    }
                    contentControlImage.Content = image;
                    imageCanvas.Children.Add(contentControlImage);
                    imageCanvassList.Add(imageCanvas);
                    // The Tag gives the click handlers this image's index. A higher z-index puts
                    // images later in the list on top, which is why the up and down buttons move
                    // entries to the ends of the list.
                    contentControlImage.Tag = count;
                    Panel.SetZIndex(imageCanvas, 1000 + count);
                    // Fill is used because the Image gets its width and height from the layout,
                    // which need not match the picture's own proportions.
                    image.Stretch = Stretch.Fill;
                    contentControlImage.MouseDown += ContentControl_MouseDown;
                    contentControlImage.MouseDoubleClick += ContentControl_MouseDoubleClick;
                    contentControlImage.MouseMove += ContentControl_MouseMove;
                    MonitorCanvas.Children.Add(imageCanvas);
                }
                switch (imageFile.fitPosition)
                {
                    // In free modes the canvas is the image rectangle itself and the picture sits
                    // at its origin, so nothing is cropped.
                    case FitPos.FreePositionFreeAspect:
                    case FitPos.FreePositionFixAspect:
                        imageCanvassList[count].Width = imageFile.width * factor;
                        imageCanvassList[count].Height = imageFile.height * factor;
                        Canvas.SetLeft(imageCanvassList[count], imageFile.X * factor + (width - MakeBackgrounds.allMonitorsWidth * factor) / 2);
                        Canvas.SetTop(imageCanvassList[count], imageFile.Y * factor + (height - MakeBackgrounds.allMonitorsHeight * factor) / 2);
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Width = imageFile.width * factor;
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Height = imageFile.height * factor;
                        Canvas.SetLeft(imageCanvassList[count].Children[0], 0);
                        Canvas.SetTop(imageCanvassList[count].Children[0], 0);
                        break;
                    // The canvas covers the target monitor and the picture is offset relative to
                    // that monitor's origin. Example: a monitor at X = 1920, an image at X = 1800
                    // and factor 0.25 give a left offset of 450 - 480 = -30, so 30 px are cropped
                    // on the left.
                    case FitPos.FitMonitorFreeAspect:
                    case FitPos.FitMonitorFixAspectTopOrLeft:
                    case FitPos.FitMonitorFixAspectCenter:
                    case FitPos.FitMonitorFixAspectBottomOrRight:
                        imageCanvassList[count].Width = MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].Width * factor;
                        imageCanvassList[count].Height = MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].Height * factor;
                        Canvas.SetLeft(imageCanvassList[count], MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].X * factor + (width - MakeBackgrounds.allMonitorsWidth * factor) / 2);
                        Canvas.SetTop(imageCanvassList[count], MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].Y * factor + (height - MakeBackgrounds.allMonitorsHeight * factor) / 2);
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Width = imageFile.width * factor;
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Height = imageFile.height * factor;
                        Canvas.SetLeft(imageCanvassList[count].Children[0], imageFile.X * factor - MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].X * factor);
                        Canvas.SetTop(imageCanvassList[count].Children[0], imageFile.Y * factor - MakeBackgrounds.allMonitorsPosition[imageFile.targetMonitor].Y * factor);
                        break;
                    // The canvas covers the whole monitor area and the picture is placed by its
                    // layout position times the factor.
                    case FitPos.FitAllMonitorFreeAspect:
                    case FitPos.FitAllMonitorFixAspectTopOrLeft:
                    case FitPos.FitAllMonitorFixAspectCenter:
                    case FitPos.FitAllMonitorFixAspectBottomOrRight:
                        imageCanvassList[count].Width = MakeBackgrounds.allMonitorsWidth * factor;
                        imageCanvassList[count].Height = MakeBackgrounds.allMonitorsHeight * factor;
                        Canvas.SetLeft(imageCanvassList[count], (width - MakeBackgrounds.allMonitorsWidth * factor) / 2);
                        Canvas.SetTop(imageCanvassList[count], (height - MakeBackgrounds.allMonitorsHeight * factor) / 2);
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Width = imageFile.width * factor;
                        ((Image)((ContentControl)imageCanvassList[count].Children[0]).Content).Height = imageFile.height * factor;
                        Canvas.SetLeft(imageCanvassList[count].Children[0], imageFile.X * factor);
                        Canvas.SetTop(imageCanvassList[count].Children[0], imageFile.Y * factor);
                        break;
                }
                count++;
            }
            // The outline and command bar follow only a real selection, so an empty layout stops
            // after drawing nothing.
            if (selectedImageIndex == -1 || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                return 0;
            }
            // For fitted modes the outline follows the canvas, which is the monitor or whole area
            // rather than the picture's full size.
            frameRect = new Rect(Canvas.GetLeft(imageCanvassList[selectedImageIndex]), Canvas.GetTop(imageCanvassList[selectedImageIndex]), imageCanvassList[selectedImageIndex].Width, imageCanvassList[selectedImageIndex].Height);
            SetFrameRect(frameRect, MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFreeAspect || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect);
            SetCommandBar(imageCanvassList[selectedImageIndex]);
            return 0;
        }

        private void ContentControl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Selects the clicked image by its Tag, then moves the outline and command bar to it and
        /// syncs the fit-mode and aspect controls.
        /// </summary>
        private void ContentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ContentControl contentControl = sender as ContentControl;
            if (contentControl != null)
            {
                selectedImageIndex = int.Parse(contentControl.Tag.ToString());
                SetFrameRect(new Rect(Canvas.GetLeft(imageCanvassList[selectedImageIndex]), Canvas.GetTop(imageCanvassList[selectedImageIndex]), imageCanvassList[selectedImageIndex].Width, imageCanvassList[selectedImageIndex].Height), MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFreeAspect || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect);
                SetCommandBar(imageCanvassList[selectedImageIndex]);
                SelectFitPosRadioButton();
                SetCommandBarVisibleAspectRatio();

            }
        }

        /// <summary>
        /// A double click replaces the image file, like the open button does.
        /// </summary>
        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenImage();
        }

        /// <summary>
        /// Replaces the selected image's file and keeps its fit settings. The stored original size
        /// is set to 0 first, so the size recorded for the old file is not kept for the new one.
        /// The new picture is loaded into the existing ContentControl, because
        /// DrawBackgroundImageOnCanvas only loads files when it creates a canvas.
        /// </summary>
        private void OpenImage()
        {
            if (selectedImageIndex == -1)
            {
                return;
            }
            var path = OpenImageFile();
            if (path != "")
            {
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].filePath = path;
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth = 0;
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight = 0;
                var (preBackgroundMonitorRect, _) = MakeBackgrounds.CalcMonitorPosition();

                var result = MakeBackgrounds.CalcImagePosition(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex], preBackgroundMonitorRect);
                // A positioning failure leaves the page; the file path has already been changed in
                // the layout.
                if (result != 0)
                {
                    NavigationService.GoBack();
                    MainWindow.ShowErrorMessage((int)MessageBoxError.CalcImagePositionError);
                    return;
                }

                //次の画像をセット
                var image = new Image();
                var (error, source) = ImageManager.GetImage(path, false);
                image.Source = source;
                // A load failure also leaves the page. Codes 1 to 3 become specific messages and
                // any other code is passed on as it is.
                if (error != 0)
                {
                    NavigationService.GoBack();
                    error = error switch
                    {
                        0 => (int)MessageBoxError.GetImageError,
                        1 => (int)MessageBoxError.GetImageSaveImageError,
                        2 => (int)MessageBoxError.GetImageSaveSettingsError,
                        3 => (int)MessageBoxError.GetImageCannotReadImageError,
                        _ => error
                    };
                    MainWindow.ShowErrorMessage(error);
                    return;
                }
                ((ContentControl)imageCanvassList[selectedImageIndex].Children[0]).Content = image;
                result = DrawBackgroundImageOnCanvas();
                if (result != 0)
                {
                    NavigationService.GoBack();
                }

                RealtimeApply();
            }
        }

        /// <summary>
        /// The scale factor depends on the operation area's size, so any resize redraws both the
        /// images and the monitors.
        /// </summary>
        private void BorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawBackgroundImageOnCanvas();
            DrawMonitorImage();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenImage();
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when ShowDialog returns anything but true,
        /// which callers take as a cancel. The filter text puts localized labels in front of the
        /// fixed extension patterns.
        /// </summary>
        private static string OpenImageFile()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = Properties.Resources.ImageFiles + "(*.jpg;*.jpeg;*.png;*.gif)|*.jpg;*.jpeg;*.png;*.gif|" + Properties.Resources.AllFiles + "(*.*)|*.*";
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Deletes the selected image from the layout and from the canvas, then moves the selection
        /// to the first image, or to -1 when none remain. Tags after the removed canvas are reduced
        /// by one so they keep matching list positions. Example: Tags 0, 1 and 2 with image 1
        /// removed become 0 and 1.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.RemoveAt(selectedImageIndex);
            var count = 0;
            foreach (var _ in imageCanvassList)
            {
                // Finds the canvas whose ContentControl Tag equals the removed index. The Tags are
                // expected to match list positions, so this lands on that position.
                if (int.Parse(((ContentControl)imageCanvassList[count].Children[0]).Tag.ToString()) == selectedImageIndex)
                {
                    break;
                }
                count++;
            }
            MonitorCanvas.Children.Remove(imageCanvassList[count]);
            imageCanvassList.RemoveAt(count);
            for (int i = count; i < imageCanvassList.Count; i++)
            {
                ((ContentControl)imageCanvassList[i].Children[0]).Tag = int.Parse(((ContentControl)imageCanvassList[i].Children[0]).Tag.ToString()) - 1;
            }
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count == 0)
            {
                selectedImageIndex = -1;
                ImageCommandBar.Visibility = Visibility.Hidden;
            }
            else
            {
                selectedImageIndex = 0;
            }
            var result = DrawBackgroundImageOnCanvas();
            if (result != 0)
            {
                NavigationService.GoBack();
            }

            RealtimeApply();
        }

        /// <summary>
        /// Stores the toggle state in RelatimeApplyEdit and applies at once, so switching it on
        /// shows the current layout straight away.
        /// </summary>
        private void ApplyToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleSwitch)
            {
                Settings.Default.RelatimeApplyEdit = realtimeApplyToggle.IsOn;
                RealtimeApply();
            }
        }

        /// <summary>
        /// Stores the mode from the sender's Tag, parsed as a FitPos number. The FitMonitor range
        /// check depends on those enum values being next to each other: monitor modes get a target
        /// monitor (0 if it was -1) and an enabled picker, and every other mode gets -1 and a
        /// disabled picker. The layout is then recalculated, redrawn and applied.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                if (FitPos0.IsChecked == true || FitPos1.IsChecked == true || FitPos10.IsChecked == true || FitPos11.IsChecked == true || FitPos12.IsChecked == true || FitPos13.IsChecked == true || FitPos20.IsChecked == true || FitPos21.IsChecked == true || FitPos22.IsChecked == true || FitPos23.IsChecked == true)
                {
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition = (FitPos)int.Parse(((RadioButton)sender).Tag.ToString());

                    if (FitPos.FitMonitorFreeAspect <= MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition && MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition <= FitPos.FitMonitorFixAspectBottomOrRight)
                    {
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor == -1)
                        {
                            MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor = 0;
                        }
                        FitPosComboBoxTargetMonitor.IsEnabled = true;
                    }
                    else
                    {
                        MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor = -1;
                        FitPosComboBoxTargetMonitor.IsEnabled = false;
                    }
                    // Uses the frame as last drawn, since the new positions are not computed yet.
                    // This only updates which handles are visible.
                    SetFrameRect(Frame.Rect, MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFreeAspect || MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect);
                    SetFitPosComboBoxTargetMonitor();

                    // For fixed-aspect free placement, the larger side is cut down so the size
                    // matches the original ratio. Example: 1000 by 400 with an original 1920 by
                    // 1080 image has 2.5 >= 1.778, so the width becomes 400 * 1920 / 1080, about
                    // 711.1.
                    if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].fitPosition == FitPos.FreePositionFixAspect)
                    {
                        var aspectRatio = (double)MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight;
                        if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].width / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].height >= aspectRatio)
                        {
                            MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].width = MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].height * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight;
                        }
                        else
                        {
                            MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].height = MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].width * MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalHeight / MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].originalWidth;
                        }
                    }
                    //次の画像をセット
                    var (preBackgroundMonitorRect, _) = MakeBackgrounds.CalcMonitorPosition();

                    var result = MakeBackgrounds.CalcImagePosition(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex], preBackgroundMonitorRect);
                    // Only the first failure shown by this page also leaves it. Later failures
                    // just stop here with the layout unchanged on screen.
                    if (result != 0)
                    {
                        if (!shownErrorMessage)
                        {
                            NavigationService.GoBack();
                            MainWindow.ShowErrorMessage((int)MessageBoxError.CalcImagePositionError);
                            shownErrorMessage = true;
                        }
                        return;
                    }

                    result = DrawBackgroundImageOnCanvas();
                    if (result != 0)
                    {
                        NavigationService.GoBack();
                    }

                    RealtimeApply();
                }
            }
        }

        /// <summary>
        /// Does nothing while the toggle is off. Otherwise it records this layout as the last used
        /// one for the current monitor count, in slot count - 1 (slot 1 for two monitors), and sets
        /// the wallpaper. Apply failures are shown at most once per page.
        /// </summary>
        private void RealtimeApply()
        {
            if (realtimeApplyToggle.IsOn)
            {
                // Called before the LastUsedIndex slot is written, so the stored list is prepared
                // before it is indexed.
                MainWindow.CheckLastUsedIndex();
                Settings.Default.LastUsedIndex[SetBackgrounds.GetMonitorsRect().Count - 1] = MainWindow.selectedSettingsIndex;
                var result = MakeBackgrounds.SetBackgrandsImage(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex]);
                if (result != 0)
                {
                    if (!shownErrorMessage)
                    {
                        result = result switch
                        {
                            0 => (int)MessageBoxError.SetWallpaperError,
                            1 => (int)MessageBoxError.SetWallpaperSaveImageError,
                            2 => (int)MessageBoxError.SetWallpaperSaveSettingsError,
                            3 => (int)MessageBoxError.SetWallpaperCannotReadImageError,
                            _ => result
                        };
                        MainWindow.ShowErrorMessage(result);
                        shownErrorMessage = true;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Brings the selected image to the top by moving it to the end of both lists, then
        /// renumbers z-indices and Tags to match. The selection follows it to the last index.
        /// Example: with images A, B and C and A selected, the order becomes B, C, A. Positions are
        /// unchanged, so no redraw is needed.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count > 1)
            {
                // Adding to the end first leaves the earlier indices unchanged, so
                // RemoveAt(selectedImageIndex) still removes the original entry.
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Add(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex]);
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.RemoveAt(selectedImageIndex);

                imageCanvassList.Add(imageCanvassList[selectedImageIndex]);
                imageCanvassList.RemoveAt(selectedImageIndex);
                var count = 0;
                foreach (Canvas canvas in imageCanvassList)
                {
                    Panel.SetZIndex(canvas, 1000 + count);
                    ((ContentControl)imageCanvassList[count].Children[0]).Tag = count;
                    count++;
                }
                selectedImageIndex = MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count - 1;
                RealtimeApply();
            }
        }

        /// <summary>
        /// Sends the selected image to the bottom by moving it to index 0 of both lists. The
        /// selection follows it to 0.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Count > 1)
            {
                // Inserting at 0 moves the original entry up by one place, so it is removed at
                // selectedImageIndex + 1.
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.Insert(0, MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex]);
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles.RemoveAt(selectedImageIndex + 1);

                imageCanvassList.Insert(0, imageCanvassList[selectedImageIndex]);
                imageCanvassList.RemoveAt(selectedImageIndex + 1);
                var count = 0;
                foreach (Canvas canvas in imageCanvassList)
                {
                    Panel.SetZIndex(canvas, 1000 + count);
                    ((ContentControl)imageCanvassList[count].Children[0]).Tag = count;
                    count++;
                }
                selectedImageIndex = 0;
                RealtimeApply();
            }
        }

        /// <summary>
        /// Stores the picked monitor, taken from the item's Tag, as the image's target, then
        /// recalculates, redraws and applies. The page leaves on any positioning failure, but the
        /// message is shown only once.
        /// </summary>
        private void FitPosComboBoxTargetMonitor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].imageFiles[selectedImageIndex].targetMonitor = int.Parse(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag.ToString());

                //次の画像をセット
                var (preBackgroundMonitorRect, _) = MakeBackgrounds.CalcMonitorPosition();

                var result = MakeBackgrounds.CalcImagePosition(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex], preBackgroundMonitorRect);
                if (result != 0)
                {
                    NavigationService.GoBack();
                    if (!shownErrorMessage)
                    {
                        MainWindow.ShowErrorMessage((int)MessageBoxError.CalcImagePositionError);
                        shownErrorMessage = true;
                    }
                    return;
                }
                result = DrawBackgroundImageOnCanvas();
                if (result != 0)
                {
                    NavigationService.GoBack();
                }

                RealtimeApply();
            }
        }

        /// <summary>
        /// Replaces one channel of color entry 0 with the slider named by the sender's Tag ("R",
        /// "G" or "B"), saves it back as a string and repaints the monitor fills. The
        /// double-to-byte cast drops the fraction, so 128.7 becomes 128. Any exception while
        /// setting the channel is swallowed and the color is saved unchanged. The wallpaper is
        /// applied only when the mouse is released.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender is Slider)
            {
                if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString == null)
                {
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString = new List<string>();
                }
                if (MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Count == 0)
                {
                    MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString.Add(Colors.Black.ToString());
                }
                var color = (Color)(ColorConverter.ConvertFromString(MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString[0]) ?? Colors.Black);
                try
                {
                    switch (((Slider)sender).Tag as string)
                    {
                        case "R":
                            color.R = (byte)sliderR.Value;
                            break;
                        case "G":
                            color.G = (byte)sliderG.Value;
                            break;
                        case "B":
                            color.B = (byte)sliderB.Value;
                            break;
                    }
                }
                catch
                {

                }
                MainWindow.BackgroundsSettings.backgrounds[MainWindow.selectedSettingsIndex].backgroundColorsString[0] = color.ToString();

                DrawMonitorImage();
            }
        }
        /// <summary>
        /// Applies once, when a slider is released, instead of on every value change while
        /// dragging.
        /// </summary>
        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            RealtimeApply();
        }
    }
}
