/*
 * Turns a Backgrounds layout into one bitmap per monitor, either to save and apply as wallpapers
 * or to compose into a scaled thumbnail of the whole desktop. Monitor rectangles are first shifted
 * so no coordinate is negative. The layout's bounding size and the thumbnail scale are kept in
 * static fields. Image files are then placed in that same space according to their fit mode, and
 * each monitor's bitmap is cut out of every image that overlaps it. CalcImagePosition reads
 * allMonitorsWidth and allMonitorsHeight, so CalcMonitorPosition must run before it, which
 * MakeImage does itself on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static MultiBackgrounds.Properties.Settings;

namespace MultiBackgrounds
{
    /// <summary>
    /// Every member is static, so the monitor layout computed by one call is what the next call
    /// sees unless it recomputes.
    /// </summary>
    class MakeBackgrounds
    {
        /// <summary>
        /// Monitor rectangles in layout space, shifted by any negative minimum X or Y, indexed by
        /// monitor number; that index is what ImageFile.targetMonitor and the result arrays use.
        /// </summary>
        public static List<Rect> allMonitorsPosition = new();
        /// <summary>
        /// Factor from layout pixels to thumbnail pixels, ThumbnailWidth divided by
        /// allMonitorsWidth; it is updated only when CalcMonitorPosition recomputes.
        /// </summary>
        static double shrink = 1;
        /// <summary>
        /// Right-most edge over all shifted monitor rectangles, i.e. the width of the whole layout;
        /// the all-monitor fit modes stretch or cover to this and allMonitorsHeight.
        /// </summary>
        public static double allMonitorsWidth = 0;
        public static double allMonitorsHeight = 0;

        /// <summary>
        /// Draws the preview: each monitor becomes a filled rectangle of monitorColor, its image
        /// scaled by shrink is blitted on top, and a frameColor outline goes over the edge, giving
        /// the inset look.
        /// </summary>
        public static (int, BitmapSource) MakeThumbnailImage(Properties.Backgrounds backgrounds, Color frameColor, Color monitorColor)
        {
            int thumbnailWidth = Default.ThumbnailWidth;
            (List<Rect> previewAllMonitorsPosition, int thumbnailHeight) = CalcMonitorPosition(false);
            allMonitorsPosition = previewAllMonitorsPosition;
            // CalcImagePosition overwrites the files' positions; its code is non-zero only when an
            // image size could not be read.
            int imageListErrorIndex = CalcImagePosition(backgrounds, allMonitorsPosition);

            // MakeImage recomputes the layout and positions again; images is null when it returns
            // an error code, which the null check in the loop handles.
            var (result, images) = MakeImage(backgrounds, true);

            // Example: a ThumbnailWidth of 320 over a 3200x1280 layout gives shrink 0.1 and a
            // 320x128 bitmap.
            var thumbnail = new WriteableBitmap(thumbnailWidth, thumbnailHeight, 96, 96, PixelFormats.Pbgra32, null);

            using (var context = thumbnail.GetBitmapContext())
            {
                thumbnail.Clear(Colors.Transparent);
                int monitorNumber = 0;
                foreach (var position in allMonitorsPosition)
                {
                    //アスペクト比が崩れないように少し大きめの枠を描画して、画像を表示した上から線を描いて凹んでいるように見せる
                    thumbnail.FillRectangle((int)(position.X * shrink), (int)(position.Y * shrink), (int)((position.Width + position.X) * shrink), (int)((position.Height + position.Y) * shrink), monitorColor);
                    // images uses the same monitor numbering as allMonitorsPosition; a null entry
                    // leaves only the monitor colour visible.
                    if (images != null && images[monitorNumber] != null)
                    {
                        // Resizing to the scaled monitor size means the 1x1 placeholder bitmaps
                        // MakeImage creates for empty monitors are stretched across the whole
                        // rectangle.
                        var image = images[monitorNumber].Resize((int)(position.Width * shrink), (int)(position.Height * shrink), WriteableBitmapExtensions.Interpolation.Bilinear);
                        thumbnail.Blit(new System.Windows.Rect((position.X) * shrink, (position.Y) * shrink, (position.Width) * shrink, (position.Height) * shrink), image, new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), WriteableBitmapExtensions.BlendMode.None);
                    }
                    // FillRectangle and DrawRectangle take two corner points, not a width and
                    // height, hence X + Width and Y + Height. Example: a 1920x1080 monitor at
                    // (1280,200) with shrink 0.1 spans 128,20 to 320,128.
                    thumbnail.DrawRectangle((int)(position.X * shrink), (int)(position.Y * shrink), (int)((position.Width + position.X) * shrink), (int)((position.Height + position.Y) * shrink), frameColor);
                    monitorNumber++;
                }
            }
            // A positioning error takes priority; MakeImage's code is used only when positioning
            // returned 0.
            int imageResult = imageListErrorIndex;
            if (imageResult == 0)
            {
                imageResult = result;
            }
            return (imageResult, thumbnail);
        }

        /// <summary>
        /// 各モニターの位置と、サムネイルの大きさを計算して算出します。
        /// </summary>
        /// <param name="reCalc">再計算する場合はtrue<br/>現在設定されている背景がサムネイルの場合はfalse</param>
        /// <returns></returns>
        public static (List<Rect> allMonitorsPosition, int thumbnailHeight) CalcMonitorPosition(bool reCalc = false)
        {
            // The thumbnail width from settings is the fixed side; the height follows from the
            // layout's aspect ratio.
            int width = Default.ThumbnailWidth;
            // Cached positions are reused only when reCalc is false and a non-empty list exists;
            // that branch returns them with the stored width and height and leaves shrink
            // unchanged.
            if (reCalc || allMonitorsPosition == null || allMonitorsPosition.Count == 0)
            {
                allMonitorsPosition = new List<Rect>();
                // Starting at 0 means only negative coordinates cause a shift; a layout whose
                // monitors all start right of or below the origin is not moved to 0.
                double minX = 0;
                double minY = 0;
                var monitorsRect = SetBackgrounds.GetMonitorsRect(false);
                //各モニターの座標・大きさを取得して一番左上にあるモニターのx・y座標を求める
                foreach (var point in monitorsRect)
                {
                    allMonitorsPosition.Add(new Rect(point.X, point.Y, point.Width, point.Height));
                    if (point.X < minX)
                    {
                        minX = point.X;
                    }
                    if (point.Y < minY)
                    {
                        minY = point.Y;
                    }
                }
                // Reset before taking the maximum, so the size of a previous, larger layout does
                // not remain.
                allMonitorsWidth = 0;
                allMonitorsHeight = 0;
                //求まったx・y座標を各モニターから引くことでモニター位置をサムネイル用に変換
                int monitorNumber = 0;
                foreach (var point in monitorsRect)
                {
                    // Example: a primary 1920x1080 at (0,0) and a 1280x1024 monitor at
                    // (-1280,-200) give minX -1280 and minY -200, so they move to (1280,200) and
                    // (0,0); the layout becomes 3200 wide and 1280 high.
                    allMonitorsPosition[monitorNumber] = new Rect(allMonitorsPosition[monitorNumber].X - minX, allMonitorsPosition[monitorNumber].Y - minY, allMonitorsPosition[monitorNumber].Width, allMonitorsPosition[monitorNumber].Height);
                    //サムネイル全体の大きさを求める
                    if (allMonitorsWidth < allMonitorsPosition[monitorNumber].X + allMonitorsPosition[monitorNumber].Width)
                    {
                        allMonitorsWidth = allMonitorsPosition[monitorNumber].X + allMonitorsPosition[monitorNumber].Width;
                    }
                    if (allMonitorsHeight < allMonitorsPosition[monitorNumber].Y + allMonitorsPosition[monitorNumber].Height)
                    {
                        allMonitorsHeight = allMonitorsPosition[monitorNumber].Y + allMonitorsPosition[monitorNumber].Height;
                    }
                    ++monitorNumber;
                }
                // With the example above and a ThumbnailWidth of 320, shrink is 0.1 and the
                // returned height is 320 * 1280 / 3200 = 128.
                shrink = width / allMonitorsWidth;

                return (allMonitorsPosition, (int)(width * allMonitorsHeight / allMonitorsWidth));
            }
            else
            {
                return (allMonitorsPosition, (int)(width * allMonitorsHeight / allMonitorsWidth));
            }
        }

        /// <summary>
        /// Backgrounds内の各ImageFileの位置を計算します。
        /// </summary>
        /// <param name="backgrounds"></param>
        /// <returns></returns>
        public static int CalcImagePosition(Properties.Backgrounds backgrounds, List<Rect> allMonitorsPositon)
        {
            int result = 0;
            // Each file's X, Y, width and height are overwritten in place in layout coordinates;
            // MakeImage reads them back for cropping.
            foreach (Properties.ImageFile i in backgrounds.imageFiles)
            {
                (result, i.originalWidth, i.originalHeight) = ImageManager.GetImageSize(i.filePath);
                // A failure code stops the loop only when no usable size came back, and files
                // after that early return keep their previous positions. A non-zero code with a
                // usable size is not reported, because the method ends by returning 0.
                if (result != 0)
                {
                    if (i.originalWidth == 0 || i.originalHeight == 0)
                    {
                        return result;
                    }
                }

                //それぞれに合わせて画像の位置と大きさを設定
                switch (i.fitPosition)
                {
                    // The single-monitor modes index allMonitorsPositon by targetMonitor, so it
                    // must be a valid monitor number here; this mode stretches to the monitor
                    // rectangle and ignores the image's aspect ratio.
                    case FitPos.FitMonitorFreeAspect:
                        i.X = allMonitorsPositon[i.targetMonitor].X;
                        i.Y = allMonitorsPositon[i.targetMonitor].Y;
                        i.width = allMonitorsPositon[i.targetMonitor].Width;
                        i.height = allMonitorsPositon[i.targetMonitor].Height;
                        break;
                    // Cover scaling: the larger of the two ratios makes the image fill the monitor
                    // in both directions, with the overflow past the right or bottom edge.
                    // Example: a 1000x1000 image on a 1920x1080 monitor takes 1.92 and becomes
                    // 1920x1920, with 840 hanging below.
                    case FitPos.FitMonitorFixAspectTopOrLeft:
                        i.X = allMonitorsPositon[i.targetMonitor].X;
                        i.Y = allMonitorsPositon[i.targetMonitor].Y;
                        double scaleA = allMonitorsPositon[i.targetMonitor].Width / i.originalWidth;
                        double scaleB = allMonitorsPositon[i.targetMonitor].Height / i.originalHeight;
                        double scale = Math.Max(scaleA, scaleB);
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    case FitPos.FitMonitorFixAspectCenter:
                        //モニターの中央に配置
                        double scaleC = allMonitorsPositon[i.targetMonitor].Width / i.originalWidth;
                        scaleB = allMonitorsPositon[i.targetMonitor].Height / i.originalHeight;
                        scale = Math.Max(scaleC, scaleB);
                        // scaleC >= scaleB means width decides the scale, so the overflow is
                        // vertical and Y moves up by half of it; with the example above Y becomes
                        // the monitor's Y - 420.
                        if (scaleC >= scaleB)
                        {
                            i.X = allMonitorsPositon[i.targetMonitor].X;
                            i.Y = allMonitorsPositon[i.targetMonitor].Y - (i.originalHeight * scale - allMonitorsPositon[i.targetMonitor].Height) / 2;
                        }
                        else
                        {
                            i.X = allMonitorsPositon[i.targetMonitor].X - (i.originalWidth * scale - allMonitorsPositon[i.targetMonitor].Width) / 2;
                            i.Y = allMonitorsPositon[i.targetMonitor].Y;
                        }
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    case FitPos.FitMonitorFixAspectBottomOrRight:
                        i.X = allMonitorsPositon[i.targetMonitor].X;
                        i.Y = allMonitorsPositon[i.targetMonitor].Y;
                        scaleC = allMonitorsPositon[i.targetMonitor].Width / i.originalWidth;
                        scaleB = allMonitorsPositon[i.targetMonitor].Height / i.originalHeight;
                        scale = Math.Max(scaleC, scaleB);
                        // Same choice as the centred case, but shifting by the whole overflow so
                        // the image's bottom or right edge lines up with the monitor's; the
                        // example gives Y - 840.
                        if (scaleC >= scaleB)
                        {
                            i.X = allMonitorsPositon[i.targetMonitor].X;
                            i.Y = allMonitorsPositon[i.targetMonitor].Y - (i.originalHeight * scale - allMonitorsPositon[i.targetMonitor].Height);
                        }
                        else
                        {
                            i.X = allMonitorsPositon[i.targetMonitor].X - (i.originalWidth * scale - allMonitorsPositon[i.targetMonitor].Width);
                            i.Y = allMonitorsPositon[i.targetMonitor].Y;
                        }
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    // The all-monitor modes work on the whole layout from (0,0) using
                    // allMonitorsWidth and allMonitorsHeight, so CalcMonitorPosition must have
                    // filled those first; targetMonitor is not read.
                    case FitPos.FitAllMonitorFreeAspect:
                        i.X = 0;
                        i.Y = 0;
                        i.width = allMonitorsWidth;
                        i.height = allMonitorsHeight;
                        break;
                    case FitPos.FitAllMonitorFixAspectTopOrLeft:
                        i.X = 0;
                        i.Y = 0;
                        scaleA = allMonitorsWidth / i.originalWidth;
                        scaleB = allMonitorsHeight / i.originalHeight;
                        scale = Math.Max(scaleA, scaleB);
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    // Same centring as the single-monitor case, against the whole layout: a
                    // 1000x1000 image over 3200x1280 scales by 3.2 to 3200x3200 and gets Y = -960.
                    case FitPos.FitAllMonitorFixAspectCenter:
                        scaleC = allMonitorsWidth / i.originalWidth;
                        scaleB = allMonitorsHeight / i.originalHeight;
                        scale = Math.Max(scaleC, scaleB);
                        if (scaleC >= scaleB)
                        {
                            i.X = 0;
                            i.Y = -(i.originalHeight * scale - allMonitorsHeight) / 2;
                        }
                        else
                        {
                            i.X = -(i.originalWidth * scale - allMonitorsWidth) / 2;
                            i.Y = 0;
                        }
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    case FitPos.FitAllMonitorFixAspectBottomOrRight:
                        scaleC = allMonitorsWidth / i.originalWidth;
                        scaleB = allMonitorsHeight / i.originalHeight;
                        scale = Math.Max(scaleC, scaleB);
                        if (scaleC >= scaleB)
                        {
                            i.X = 0;
                            i.Y = -(i.originalHeight * scale - allMonitorsHeight);
                        }
                        else
                        {
                            i.X = -(i.originalWidth * scale - allMonitorsWidth);
                            i.Y = 0;
                        }
                        i.width = i.originalWidth * scale;
                        i.height = i.originalHeight * scale;
                        break;
                    // An unmatched fit mode keeps whatever position and size the file already had.
                    default:
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// 各モニターに配置する壁紙を生成します。
        /// </summary>
        /// <param name="backgrounds">現在配置されている背景情報</param>
        /// <param name="isThumbnail">現在配置されている背景がサムネイルの場合はtrue</param>
        /// <returns>画像の読み込み時にエラーが発生した場合は<see cref="Properties.Resources"/>内のerrorMessageに記載されているエラーコードを、<br/>それ以外の場合は0を返します。</returns>
        public static (int result, WriteableBitmap[] images) MakeImage(Properties.Backgrounds backgrounds, bool isThumbnail)
        {
            int thumbnailWidth = Default.ThumbnailWidth;
            (List<Rect> subAllMonitorsPosition, int _) = CalcMonitorPosition(true);
            allMonitorsPosition = subAllMonitorsPosition;
            int imageListErrorIndex = CalcImagePosition(backgrounds, allMonitorsPosition);
            if (imageListErrorIndex != 0)
            {
                return (imageListErrorIndex, null);
            }
            //背景画像を与えられたモニターの個数設置する
            WriteableBitmap[] results = new WriteableBitmap[allMonitorsPosition.Count];
            // Limits the error dialog to one per call even when several files or monitors fail to
            // load.
            bool isErrorNotified = false;
            int monitorNumber = 0;
            // Files are handled in list order, so later files paint over earlier ones on the same
            // monitor.
            foreach (Properties.ImageFile imageFile in backgrounds.imageFiles)
            {
                monitorNumber = 0;
                foreach (Rect monitorPosition in allMonitorsPosition)
                {
                    //6/16 Rectの値が変わらないように新しく変数を作ることで対策
                    Rect oldMonitorPosition = new(monitorPosition.X, monitorPosition.Y, monitorPosition.Width, monitorPosition.Height);
                    Rect oldImageposition = new(imageFile.X, imageFile.Y, imageFile.width, imageFile.height);
                    // Rect.Intersect returns Rect.Empty when the two do not overlap.
                    Rect intersectRect = Rect.Intersect(oldMonitorPosition, oldImageposition);
                    //画像とモニターが重なっていない場合は次のループへ
                    // An image fitted to one monitor is drawn on that monitor alone, cut at its edges as in the editor.
                    if (intersectRect.IsEmpty || (imageFile.targetMonitor != -1 && imageFile.targetMonitor != monitorNumber))
                    {
                        ++monitorNumber;
                        continue;
                    }
                    // An overlap under one layout pixel in either direction is skipped and leaves
                    // the monitor untouched.
                    if (intersectRect.Width < 1 || intersectRect.Height < 1)
                    {
                        ++monitorNumber;
                        continue;
                    }
                    //このループでそのモニターに入る画像を表示し終えたら終了
                    if (oldImageposition.Contains(oldMonitorPosition))
                    {
                        // When the image covers the whole monitor, the crop of its pixels becomes
                        // that monitor's bitmap outright, replacing anything earlier files drew
                        // there and skipping the background colour.
                        if (imageFile.targetMonitor == -1 || imageFile.targetMonitor == monitorNumber)
                        {
                            // isThumbnail selects the preview-sized load; the crop scale below
                            // adapts to whatever pixel size comes back.
                            var (imageLoadResult, image) = ImageManager.GetImage(imageFile.filePath, isThumbnail);
                            double cropScaleX = 1, cropScaleY = 1;
                            if (imageLoadResult != 0)
                            {
                                if (!isErrorNotified)
                                {
                                    MainWindow.ShowErrorMessage(imageLoadResult);
                                    isErrorNotified = true;
                                }
                                // On a load error the thumbnail-sized load of the same file is
                                // tried; if that is also null, a grey bitmap at the file's
                                // original size stands in.
                                var errorImage = ImageManager.GetImage(imageFile.filePath, true).Item2;
                                if (errorImage == null)//6/6 サムネ画像生成エラーにより生成に失敗した場合にもエラー出力にグレーを用いるよう変更
                                {
                                    image = new WriteableBitmap(imageFile.originalWidth, imageFile.originalHeight, 96, 96, PixelFormats.Pbgra32, null);
                                    image.FillRectangle(0, 0, image.PixelWidth, image.PixelHeight, Colors.Gray);
                                }
                                else
                                {
                                    image = errorImage;
                                    var errorTmp = new WriteableBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32, null);
                                    image.Blit(new Rect(0, 0, image.PixelWidth, image.PixelHeight), errorTmp, new Rect(0, 0, errorTmp.PixelWidth, errorTmp.PixelHeight), WriteableBitmapExtensions.BlendMode.Mask);
                                }
                            }
                            // cropScale converts layout units to source pixels. Example: a
                            // 4000-pixel-wide image laid out 3200 wide gives 1.25, so a monitor at
                            // X 1280 and 1920 wide cuts source pixels 1600 to 4000.
                            cropScaleX = image.PixelWidth / imageFile.width;
                            cropScaleY = image.PixelHeight / imageFile.height;

                            var cropRect = new Rect
                                (
                                    (intersectRect.X - imageFile.X) * cropScaleX,
                                    (intersectRect.Y - imageFile.Y) * cropScaleY,
                                    intersectRect.Width * cropScaleX,
                                    intersectRect.Height * cropScaleY
                                );
                            // The crop keeps the source's resolution, so this bitmap's size
                            // follows the image rather than the monitor.
                            results[monitorNumber] = image.Crop(cropRect);
                            ++monitorNumber;
                            continue;
                        }
                    }
                    // Partial coverage: the monitor's canvas is created once, by the first image
                    // that reaches it, and later partial images draw onto that same canvas.
                    if (results[monitorNumber] == null)
                    {

                        // The thumbnail canvas is ThumbnailWidth wide with the monitor's aspect
                        // ratio, e.g. 320x180 for a 1920x1080 monitor; the full-size canvas
                        // matches the monitor's size.
                        if (isThumbnail)
                        {
                            //6/29 サムネイルでアスペクト比が崩れないよう変更
                            results[monitorNumber] = new WriteableBitmap(thumbnailWidth, (int)(thumbnailWidth * monitorPosition.Height / monitorPosition.Width), 96, 96, PixelFormats.Pbgra32, null);
                        }
                        else
                        {
                            results[monitorNumber] = new WriteableBitmap((int)monitorPosition.Width, (int)monitorPosition.Height, 96, 96, PixelFormats.Pbgra32, null);

                        }
                        // Only the first background colour string is used, for every monitor;
                        // ColorConverter throws on a string it cannot parse.
                        if (backgrounds.backgroundColorsString != null && backgrounds.backgroundColorsString.Count != 0)
                        {
                            //6/16 背景色設定バグ修正
                            Color rectColor = (Color)ColorConverter.ConvertFromString(backgrounds.backgroundColorsString[0]);
                            results[monitorNumber].Clear(rectColor);
                        }
                        else
                        {
                            results[monitorNumber].Clear(Colors.Transparent);
                        }
                    }
                    // The bitmap context is held across the whole crop, resize and blit sequence
                    // and released by the using block.
                    using (var context = results[monitorNumber].GetBitmapContext())
                    {
                        var (imageLoadResult, image) = ImageManager.GetImage(imageFile.filePath, isThumbnail);
                        // Same fallback as the covering branch: one dialog per call, then the
                        // thumbnail-sized load, then a grey bitmap.
                        if (imageLoadResult != 0)
                        {
                            if (!isErrorNotified)
                            {
                                MainWindow.ShowErrorMessage(imageLoadResult);
                                isErrorNotified = true;
                            }
                            var errorImage = ImageManager.GetImage(imageFile.filePath, true).Item2;
                            if (errorImage == null)//6/6 サムネ画像生成エラーにより生成に失敗した場合にもエラー出力にグレーを用いるよう変更
                            {
                                image = new WriteableBitmap(imageFile.originalWidth, imageFile.originalHeight, 96, 96, PixelFormats.Pbgra32, null);
                                image.FillRectangle(0, 0, image.PixelWidth, image.PixelHeight, Colors.Gray);
                            }
                            else
                            {
                                image = errorImage;
                                var errorTmp = new WriteableBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32, null);
                                image.Blit(new Rect(0, 0, image.PixelWidth, image.PixelHeight), errorTmp, new Rect(0, 0, errorTmp.PixelWidth, errorTmp.PixelHeight), WriteableBitmapExtensions.BlendMode.Mask);
                            }
                        }
                        double cropScaleX = 1, cropScaleY = 1;
                        //modified2 2020/11/30 クロップ位置サイズが間違っていたので修正
                        cropScaleX = image.PixelWidth / imageFile.width;
                        cropScaleY = image.PixelHeight / imageFile.height;
                        // Canvas-to-layout factor: 1 for full-size output, or e.g. 320/1920 for a
                        // thumbnail canvas; it scales both the resized crop and its destination
                        // rectangle.
                        double resizeX = results[monitorNumber].Width / monitorPosition.Width;
                        double resizeY = results[monitorNumber].Height / monitorPosition.Height;
                        //6/16 切り抜きバグに対応
                        double offsetX = imageFile.X < monitorPosition.X ? (monitorPosition.X - imageFile.X) * cropScaleX : 0;
                        double offsetY = imageFile.Y < monitorPosition.Y ? (monitorPosition.Y - imageFile.Y) * cropScaleY : 0;
                        double width = image.PixelWidth;
                        if (imageFile.X < monitorPosition.X)
                        {
                            width -= (monitorPosition.X - imageFile.X) * cropScaleX;
                        }
                        if ((imageFile.X + imageFile.width) > (monitorPosition.X + monitorPosition.Width))
                        {
                            width -= ((imageFile.X + imageFile.width) - (monitorPosition.X + monitorPosition.Width)) * cropScaleX;
                        }
                        double height = image.PixelHeight;
                        if (imageFile.Y < monitorPosition.Y)
                        {
                            height -= (monitorPosition.Y - imageFile.Y) * cropScaleY;
                        }
                        if ((imageFile.Y + imageFile.height) > (monitorPosition.Y + monitorPosition.Height))
                        {
                            height -= ((imageFile.Y + imageFile.height) - (monitorPosition.Y + monitorPosition.Height)) * cropScaleY;
                        }

                        Rect cropRect = default;
                        try
                        {
                            // Width and height are clamped so the crop does not run past the
                            // source edge. A negative result makes the Rect constructor throw,
                            // which is reported as error 1 and leaves cropRect at its default.
                            cropRect = new Rect
                                (
                                    offsetX,
                                    offsetY,
                                    offsetX + width > image.PixelWidth ? image.PixelWidth - offsetX : width,
                                    offsetY + height > image.PixelHeight ? image.PixelHeight - offsetY : height
                                );
                        }
                        catch
                        {
                            MessageBox.Show("その位置に画像を配置することはできません(エラー1)");
                        }

                        try
                        {
                            // The crop is resized to the overlap's size on the canvas and blitted
                            // at the overlap's position relative to the monitor, overwriting those
                            // pixels with BlendMode.None.
                            var cropImage = image.Crop(cropRect);
                            var resizeImage = cropImage.Resize
                                (
                                    (int)(intersectRect.Width * resizeX),
                                    (int)(intersectRect.Height * resizeY),
                                    WriteableBitmapExtensions.Interpolation.Bilinear
                                );

                            //描画モードをつなぎ目を目立たなくする
                            results[monitorNumber].Blit
                                (
                                    new Rect((intersectRect.X - monitorPosition.X) * resizeX, (intersectRect.Y - monitorPosition.Y) * resizeY, intersectRect.Width * resizeX, intersectRect.Height * resizeY),
                                         resizeImage,
                                    new Rect(0, 0, resizeImage.Width, resizeImage.Height),
                                    WriteableBitmapExtensions.BlendMode.None
                                );
                        }
                        catch
                        {
                            MessageBox.Show("その位置に画像を配置することはできません(エラー2)");
                        }
                    }
                    // Every path that falls through advances here, keeping monitorNumber equal to
                    // the list index.
                    ++monitorNumber;
                }
            }
            // Monitors that no image reached get a 1x1 bitmap, filled with the first background
            // colour if one is set and otherwise left as created.
            for (int i = 0; i < results.Length; i++)
            {
                //画像が無い部分を置く
                if (results[i] == null)
                {
                    results[i] = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Pbgra32, null);
                    if (backgrounds.backgroundColorsString != null && backgrounds.backgroundColorsString.Count != 0)//6/16 背景色設定バグ修正
                    {
                        //modified4 2020/11/30 存在しない場合のエラー対策
                        Color rectColor = (Color)ColorConverter.ConvertFromString(backgrounds.backgroundColorsString[0]);
                        results[i].Clear(rectColor);
                    }
                }
            }
            return (0, results);
        }

        /// <summary>
        /// Renders full-size images, writes each as a JPEG and applies it to the monitor with the
        /// same index. When positioning failed, MakeImage's error code is returned and nothing is
        /// written.
        /// </summary>
        public static int SetBackgrandsImage(Properties.Backgrounds backgrounds)
        {
            var (imageListResult, result) = MakeImage(backgrounds, false);
            if (imageListResult != 0)
            {
                return imageListResult;
            }
            {
                int count = 0;
                foreach (WriteableBitmap image in result)
                {
                    // Creating the tmp subfolder also creates the MultiBackgrounds folder above
                    // it, which is where the JPEGs are written.
                    if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MultiBackgrounds\\tmp\\"))
                    {
                        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MultiBackgrounds\\tmp\\");
                    }
                    // With one monitor the file is background.jpg; with two or more the files are
                    // background1.jpg, background2.jpg and so on, numbered from 1.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MultiBackgrounds\\background"
                        + (result.Length >= 2 ? (count + 1).ToString() : "")
                        + ".jpg";


                    //JPEGとして保存
                    bool saveFailed = false;
                    int saveFailedCount = 0;
                    //Imageの解放が遅いので、解放されるまで繰り返す(約3秒で終了)
                    while (saveFailed == false)
                    {
                        // The counter grows by 100 on each failed attempt and the loop gives up
                        // once it passes 3000, i.e. after 31 failures about 100 ms apart, roughly
                        // 3.1 seconds.
                        if (saveFailedCount > 3000)
                        {
                            MessageBox.Show(Properties.Resources.ErrorFailedSaveImageFile);
                            break;
                        }
                        try
                        {
                            using (FileStream imageStreamSource = new(path, FileMode.Create, FileAccess.Write))
                            {
                                JpegBitmapEncoder encoder = new();
                                encoder.Frames.Add(BitmapFrame.Create(image));
                                encoder.Save(imageStreamSource);
                                // Despite its name, saveFailed becomes true only after the encoder
                                // has written the file, which ends the loop.
                                saveFailed = true;
                            }
                        }
                        catch
                        {
                            // Any exception from opening or encoding leads to a 100 ms wait and
                            // another attempt.
                            System.Threading.Thread.Sleep(100);
                            saveFailedCount += 100;
                        }
                    }
                    // A file that was never written is not applied; count still advances, so later
                    // images keep their monitor index.
                    if (saveFailed)
                    {
                        //保存した壁紙を適用
                        SetBackgrounds.SetBackground((uint)count, path);
                    }
                    ++count;
                }
            }
            return 0;
        }
    }
}
