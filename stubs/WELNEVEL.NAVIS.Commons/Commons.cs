// Stand-in for NAVIS's WELNEVEL.NAVIS.Commons (not served): the host's common types that the GPS plug-in uses.
using System;
using System.Windows;
using System.Windows.Controls;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.NAVIS.Commons
{
    /// <summary>The GPS service of NAVIS.</summary>
    public interface IGps
    {
    }

    public interface IOptionsWindow
    {
        bool IsOkCancelEnabled { get; set; }
    }

    /// <summary>The host's main window.</summary>
    public interface IMainWindow
    {
        Window OptionsWindowsWindow { get; }
        IOptionsWindow OptionsWindow { get; }
    }

    /// <summary>A position on the earth (a sphere of the mean radius), in degrees.</summary>
    public class Coordinate
    {
        private const double EARTH_RADIUS = 6371008.8; // metres

        public Coordinate()
        {
        }

        public Coordinate(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public Coordinate(Coordinate other)
            : this(other.Longitude, other.Latitude)
        {
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Great-circle distance in metres.</summary>
        public double Distance(Coordinate other)
        {
            double dLat = ToRadians(other.Latitude - Latitude), dLon = ToRadians(other.Longitude - Longitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EARTH_RADIUS * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>Initial bearing to the other position, in degrees from north (0..360).</summary>
        public double Bearing(Coordinate other)
        {
            double lat1 = ToRadians(Latitude), lat2 = ToRadians(other.Latitude), dLon = ToRadians(other.Longitude - Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (ToDegrees(Math.Atan2(y, x)) + 360) % 360;
        }

        /// <summary>The position the given metres away along the bearing in degrees.</summary>
        public Coordinate TranslateByDegree(double distance, double bearing)
        {
            double d = distance / EARTH_RADIUS, b = ToRadians(bearing), lat1 = ToRadians(Latitude), lon1 = ToRadians(Longitude);
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(b));
            double lon2 = lon1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new Coordinate((ToDegrees(lon2) + 540) % 360 - 180, ToDegrees(lat2));
        }

        private static double ToRadians(double degrees) { return degrees * Math.PI / 180; }
        private static double ToDegrees(double radians) { return radians * 180 / Math.PI; }
    }

    /// <summary>NAVIS's general settings; the Redmine ones are empty until the host sets them.</summary>
    public class GeneralProperties : APluginProperties<GeneralProperties>
    {
        public string RedmineUri { get; set; }
        public string RedmineProjectIdentifier { get; set; }
        public string RedmineBBReporter { get; set; }
        public string RedminePasswd { get; set; }

        public override IPluginInfo GetPluginInfo()
        {
            return null;
        }

        public override UserControl GetControl()
        {
            return null;
        }
    }
}
