using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Smooth-companion drawn-motion math: all of it lives drawn-side.
    /// Pure and Unity-free. Distance is Earth-surface geodesic (haversine);
    /// local offsets use a flat east/north approximation around the anchor.
    /// </summary>
    public static class GeoWalkMath
    {
        private const double EarthRadiusMeters = 6371008.8;
        internal const double MetersPerDegree = 111320.0;

        public static double Meters(double latA, double lonA, double latB, double lonB)
        {
            double phi1 = ToRadians(latA);
            double phi2 = ToRadians(latB);
            double dPhi = ToRadians(latB - latA);
            double dLambda = ToRadians(lonB - lonA);
            double a = Math.Sin(dPhi / 2.0) * Math.Sin(dPhi / 2.0)
                + Math.Cos(phi1) * Math.Cos(phi2) * Math.Sin(dLambda / 2.0) * Math.Sin(dLambda / 2.0);
            // The Min clamp keeps rounding from pushing Asin past 1 and returning NaN for
            // near-antipodal points.
            return 2.0 * EarthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        /// <summary>
        /// Walk the drawn position toward the given point at the given pace
        /// (floored at 1 cm/s). Returns true when the point is reached.
        /// </summary>
        public static bool AdvanceWalk(
            ref double lat, ref double lon, double targetLat, double targetLon,
            double speedMetersPerSecond, double deltaSeconds)
        {
            if (deltaSeconds <= 0)
            {
                return false;
            }
            // The 1 cm/s floor keeps a zero or negative speed from stalling the walk for good.
            double step = Math.Max(0.01, speedMetersPerSecond) * deltaSeconds;
            double distance = Meters(lat, lon, targetLat, targetLon);
            if (distance <= step)
            {
                lat = targetLat;
                lon = targetLon;
                return true;
            }
            double fraction = step / distance;
            // Moves along a straight lat/lon line, which is close to the geodesic over the short
            // distances used here.
            lat += (targetLat - lat) * fraction;
            lon += (targetLon - lon) * fraction;
            return false;
        }

        /// <summary>Flat east/north meters from→to around the anchor (in-cell delta).</summary>
        public static void LocalOffsetMeters(
            double fromLat, double fromLon, double toLat, double toLon,
            out double east, out double north)
        {
            north = (toLat - fromLat) * MetersPerDegree;
            // The cosine is taken at the from point, so this is exact only near the anchor;
            // ApplyLocalOffset is its inverse at the same anchor.
            east = (toLon - fromLon) * MetersPerDegree * Math.Cos(ToRadians(fromLat));
        }

        public static void ApplyLocalOffset(double lat, double lon, double east, double north, out double latitude, out double longitude)
        {
            latitude = lat + north / MetersPerDegree;
            longitude = lon + east / (MetersPerDegree * Math.Cos(ToRadians(lat)));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
