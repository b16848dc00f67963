using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace MultiBackgrounds
{
    /// <summary>
    /// The monitors attached to the desktop and each monitor's wallpaper, through Windows'
    /// IDesktopWallpaper COM interface (Windows 8 and later).
    /// </summary>
    static class SetBackgrounds
    {
        /// <summary>
        /// The attached monitors' rectangles in desktop pixels, and their device paths in the same
        /// order, as last found.
        /// </summary>
        static List<Rect> monitorsRect = new();
        static List<string> monitorIds = new();

        /// <summary>
        /// DESKTOP_WALLPAPER_POSITION's DWPOS_STRETCH
        /// </summary>
        const int DWPOS_STRETCH = 2;

        [ComImport]
        [Guid("B92B56A9-8B55-4E14-9A89-0199BBB6F93B")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDesktopWallpaper
        {
            void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID, [MarshalAs(UnmanagedType.LPWStr)] string wallpaper);
            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID);
            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetMonitorDevicePathAt(uint monitorIndex);
            uint GetMonitorDevicePathCount();
            [PreserveSig]
            int GetMonitorRECT([MarshalAs(UnmanagedType.LPWStr)] string monitorID, out RECT displayRect);
            void SetBackgroundColor(uint color);
            uint GetBackgroundColor();
            void SetPosition(int position);
        }

        [ComImport]
        [Guid("C2CF3110-460E-4FC1-B9D0-8A1C0C9CC4BD")]
        class DesktopWallpaper
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// One rectangle per monitor attached to the desktop, in desktop pixels, in the order that
        /// <see cref="SetBackground(uint, string)"/> numbers them.
        /// </summary>
        /// <param name="reCalc">true to find the monitors again; false to return what was found last</param>
        /// <returns></returns>
        public static List<Rect> GetMonitorsRect(bool reCalc = false)
        {
            if (reCalc || monitorsRect.Count == 0)
            {
                monitorsRect = new List<Rect>();
                monitorIds = new List<string>();
                var wallpaper = (IDesktopWallpaper)new DesktopWallpaper();
                uint count = wallpaper.GetMonitorDevicePathCount();
                for (uint i = 0; i < count; i++)
                {
                    string monitorId = wallpaper.GetMonitorDevicePathAt(i);
                    // A monitor that is not attached now (S_FALSE or an error) has no rectangle and is left out.
                    if (wallpaper.GetMonitorRECT(monitorId, out RECT rect) == 0)
                    {
                        monitorsRect.Add(new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top));
                        monitorIds.Add(monitorId);
                    }
                }
            }
            return monitorsRect;
        }

        /// <summary>
        /// Makes the image file the wallpaper of one monitor alone, stretched over it.
        /// </summary>
        /// <param name="monitorIndex">the monitor's index in <see cref="GetMonitorsRect(bool)"/></param>
        /// <param name="path">the image file</param>
        public static void SetBackground(uint monitorIndex, string path)
        {
            GetMonitorsRect();
            var wallpaper = (IDesktopWallpaper)new DesktopWallpaper();
            wallpaper.SetPosition(DWPOS_STRETCH);
            wallpaper.SetWallpaper(monitorIds[(int)monitorIndex], path);
        }
    }
}
