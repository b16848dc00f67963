using System.Collections.Generic;

namespace MultiBackgrounds.Properties
{
    /// <summary>
    /// Every saved layout; kept by the settings as XML, so all members are public fields.
    /// </summary>
    public class BackgroundsSettingsClass
    {
        public List<Backgrounds> backgrounds;
    }

    /// <summary>
    /// One layout: the images laid out across the monitors it was made for.
    /// </summary>
    public class Backgrounds
    {
        public int monitorCount;
        public List<ImageFile> imageFiles;
        public System.Drawing.Color[] backgroundColors;
        public List<string> backgroundColorsString;
    }

    /// <summary>
    /// One image of a layout, its fit and its place in desktop units.
    /// </summary>
    public class ImageFile
    {
        public string filePath;
        public FitPos fitPosition;
        public int targetMonitor;
        public double X;
        public double Y;
        public double width;
        public double height;
        public int originalWidth;
        public int originalHeight;
    }
}
