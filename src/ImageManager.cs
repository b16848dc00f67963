using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static MultiBackgrounds.Properties.Settings;

namespace MultiBackgrounds
{
    /// <summary>
    /// What is remembered about one image file; saved in the JSON list.
    /// </summary>
    public class ImageRecord
    {
        public string FilePath { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// File name of the kept thumbnail in the tmp folder, or null when none was made.
        /// </summary>
        public string? ThumbnailFile { get; set; }
        /// <summary>
        /// The file's last write time (UTC) when its size or thumbnail was read.
        /// </summary>
        public DateTime LastWriteTimeUtc { get; set; }
    }

    public static class ImageManager
    {
        static readonly string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MultiBackgrounds");
        static readonly string tmpFolder = Path.Combine(appFolder, "tmp");
        static readonly string jsonFile = Path.Combine(appFolder, "ImageList.json");

        // Windows paths are case-insensitive, so one file is one record whatever its spelling.
        static Dictionary<string, ImageRecord> records = new(StringComparer.OrdinalIgnoreCase);

        public static void LoadJSON()
        {
            var loaded = new Dictionary<string, ImageRecord>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (ImageRecord record in JsonSerializer.Deserialize<List<ImageRecord>>(File.ReadAllText(jsonFile)))
                {
                    loaded[record.FilePath] = record;
                }
            }
            catch
            {
                // A missing or unreadable file is an empty list.
                loaded.Clear();
            }
            records = loaded;
        }

        public static void SaveJSON()
        {
            try
            {
                Directory.CreateDirectory(appFolder);
                File.WriteAllText(jsonFile, JsonSerializer.Serialize(records.Values.ToList()));
            }
            catch
            {
                MainWindow.ShowErrorMessage((int)ErrorMessage.ErrorFailedSaveSettingsFile);
            }
        }

        /// <summary>
        /// Gives the pixel size of an image, from the list when it is known and still current, and
        /// otherwise from the file's header.
        /// </summary>
        public static (int result, int width, int height) GetImageSize(string filePath)
        {
            ImageRecord? record = GetKeptRecord(filePath);
            if (record != null && record.Width != 0 && record.Height != 0)
            {
                return (0, record.Width, record.Height);
            }
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                    record = GetRecord(filePath);
                    record.Width = frame.PixelWidth;
                    record.Height = frame.PixelHeight;
                }
                return (0, record.Width, record.Height);
            }
            catch
            {
                // No size is known here, so both are 0.
                return ((int)ErrorMessage.ErrorFailedOpenImageFile, 0, 0);
            }
        }

        /// <summary>
        /// Loads an image as Pbgra32. A thumbnail is made once from the file, kept as a PNG in the
        /// tmp folder and read from there afterwards until the file is written again, also when the
        /// file has gone.
        /// </summary>
        public static (int result, WriteableBitmap image) GetImage(string filePath, bool isThumbnail)
        {
            if (isThumbnail)
            {
                ImageRecord? record = GetKeptRecord(filePath);
                if (record != null && record.ThumbnailFile != null)
                {
                    try
                    {
                        return (0, ToPbgra32(OpenImage(Path.Combine(tmpFolder, record.ThumbnailFile))));
                    }
                    catch
                    {
                        // The kept copy is unreadable, so it is made again from the file.
                    }
                }
            }

            WriteableBitmap image;
            try
            {
                BitmapSource source = OpenImage(filePath);
                if (isThumbnail)
                {
                    double scale = Math.Min(1.0, (double)Default.ThumbnailWidth / source.PixelWidth);
                    source = new TransformedBitmap(source, new ScaleTransform(scale, scale));
                }
                image = ToPbgra32(source);
            }
            catch
            {
                return ((int)ErrorMessage.ErrorFailedOpenImageFile, null);
            }
            if (!isThumbnail)
            {
                return (0, image);
            }

            try
            {
                Directory.CreateDirectory(tmpFolder);
                string name = Guid.NewGuid().ToString("N") + ".png";
                using (var stream = new FileStream(Path.Combine(tmpFolder, name), FileMode.Create, FileAccess.Write))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }
                GetRecord(filePath).ThumbnailFile = name;
            }
            catch
            {
                return ((int)ErrorMessage.ErrorFailedSaveImageFile, image);
            }
            return (0, image);
        }

        /// <summary>
        /// Drops the records of files that no layout uses, and deletes their thumbnails.
        /// </summary>
        public static void CleanCacheFile()
        {
            var usedPaths = new HashSet<string>(
                MainWindow.BackgroundsSettings.backgrounds.SelectMany(b => b.imageFiles).Select(i => i.filePath),
                StringComparer.OrdinalIgnoreCase);
            foreach (ImageRecord record in records.Values.Where(r => !usedPaths.Contains(r.FilePath)).ToList())
            {
                try
                {
                    if (record.ThumbnailFile != null)
                    {
                        File.Delete(Path.Combine(tmpFolder, record.ThumbnailFile));
                    }
                    records.Remove(record.FilePath);
                }
                catch
                {
                    // Kept in the list so that the next close tries again.
                }
            }
        }

        /// <summary>
        /// The record of a file. While the file exists and has been written since the record was
        /// made, the record and its thumbnail are dropped, so that both are read again from the file.
        /// </summary>
        static ImageRecord? GetKeptRecord(string filePath)
        {
            if (records.TryGetValue(filePath, out ImageRecord? record) && File.Exists(filePath) && File.GetLastWriteTimeUtc(filePath) != record.LastWriteTimeUtc)
            {
                records.Remove(filePath);
                try
                {
                    if (record.ThumbnailFile != null)
                    {
                        File.Delete(Path.Combine(tmpFolder, record.ThumbnailFile));
                    }
                }
                catch
                {
                    // The old copy stays in the tmp folder unused.
                }
                return null;
            }
            return record;
        }

        static ImageRecord GetRecord(string filePath)
        {
            if (!records.TryGetValue(filePath, out ImageRecord? record))
            {
                record = new ImageRecord { FilePath = filePath, LastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath) };
                records[filePath] = record;
            }
            return record;
        }

        /// <summary>
        /// Decodes the whole file and closes it again.
        /// </summary>
        static BitmapSource OpenImage(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        static WriteableBitmap ToPbgra32(BitmapSource source)
        {
            return new WriteableBitmap(new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0));
        }
    }
}
