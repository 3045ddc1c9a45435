/*
 * Stand-ins for the host's small helpers: WinPositions (window places, kept in memory),
 * General_Library (time stamp, shared folder) and RegionAndLanguageHelper (machine location).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace SharedCode
{
    public class WinPositions
    {
        private static readonly Dictionary<Type, Rect> positions = new Dictionary<Type, Rect>();

        /// <summary>Puts the window where the last window of its type was saved.</summary>
        public static void LoadWindowPosition(Window window)
        {
            if (positions.TryGetValue(window.GetType(), out Rect place))
            {
                window.Left = place.Left;
                window.Top = place.Top;
                window.Width = place.Width;
                window.Height = place.Height;
            }
        }

        /// <summary>Remembers the window's place and size for its type.</summary>
        public static void SaveWindowPosition(Window window)
        {
            positions[window.GetType()] = new Rect(window.Left, window.Top, window.Width, window.Height);
        }
    }

    public class General_Library
    {
        /// <summary>Now as yyyyMMddHHmmss.</summary>
        public static string GetDateAndTimeString()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>The host's shared program folder (setting SHARED_FOLDER).</summary>
        public static string GetDaldeRioSharedFolder()
        {
            return MyMwPdmApi.Setting("SHARED_FOLDER");
        }
    }

    public class RegionAndLanguageHelper
    {
        /// <summary>The machine's country; the add-in asks for geoType 9, the official name.</summary>
        public static string GetMachineCurrentLocation(int geoType)
        {
            return RegionInfo.CurrentRegion.EnglishName;
        }
    }
}
