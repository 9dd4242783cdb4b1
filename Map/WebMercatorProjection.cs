/*
 * Defines a tile-pyramid projection and implements it as Web Mercator. Zoom z spans 2^z tile units
 * on each axis, with x growing east from −180° and y growing south from the northern edge. Project
 * and Unproject invert each other within the clamped ranges.
 */
using System;

namespace WalkingSkeleton.Map
{
    // Tile row increases toward the south in this pyramid.
    public interface IGeoProjection
    {
        ProjectedCoordinate Project(GeoCoordinate coordinate, int zoom);
        GeoCoordinate Unproject(ProjectedCoordinate coordinate, int zoom);

        // Converts a ground distance at a latitude into tile units of this
        // projection. Web Mercator scales by 1 / cos(latitude).
        double MetersToProjectedUnits(double meters, double latitude, int zoom);
        int TileCount(int zoom);
    }

    public sealed class WebMercatorProjection : IGeoProjection
    {
        /// <summary>
        /// At this latitude the projected y reaches 0 or the tile count, so points nearer the poles
        /// are clamped to the edge.
        /// </summary>
        public const double MaximumLatitude = 85.05112878;
        private const double EarthCircumferenceMeters = 40075016.686;

        public ProjectedCoordinate Project(GeoCoordinate coordinate, int zoom)
        {
            var count = TileCount(zoom);
            var latitude = Math.Clamp(coordinate.Latitude, -MaximumLatitude, MaximumLatitude);
            var radians = latitude * Math.PI / 180.0;
            var x = (coordinate.Longitude + 180.0) / 360.0 * count;
            // Example: latitude 0 gives tan 0 + 1/cos 0 = 1, and log 1 = 0, so y is count/2.
            // Longitude 0 likewise gives x = count/2.
            var y = (1.0 - Math.Log(Math.Tan(radians) + 1.0 / Math.Cos(radians)) / Math.PI) / 2.0
                * count;
            return new ProjectedCoordinate(Math.Clamp(x, 0, count), Math.Clamp(y, 0, count));
        }

        public GeoCoordinate Unproject(ProjectedCoordinate coordinate, int zoom)
        {
            var count = TileCount(zoom);
            var longitude = coordinate.X / count * 360.0 - 180.0;
            // y = count/2 gives 0°, and y = 0 gives about 85.05°. Latitude is not clamped, so y
            // outside 0..count maps beyond that limit.
            var latitude = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * coordinate.Y / count)))
                * 180.0 / Math.PI;
            return new GeoCoordinate(latitude, Math.Clamp(longitude, -180.0, 180.0));
        }

        public double MetersToProjectedUnits(double meters, double latitude, int zoom)
        {
            if (!double.IsFinite(meters))
            {
                throw new ArgumentOutOfRangeException(nameof(meters));
            }

            if (!double.IsFinite(latitude) || latitude < -90.0 || latitude > 90.0)
            {
                throw new ArgumentOutOfRangeException(nameof(latitude));
            }

            var clampedLatitude = Math.Clamp(latitude, -MaximumLatitude, MaximumLatitude);
            // At zoom 0 on the equator one unit is the full circumference. At 60° it is half that,
            // so the same distance spans twice the units.
            var metersPerUnit = EarthCircumferenceMeters * Math.Cos(clampedLatitude * Math.PI / 180.0)
                / TileCount(zoom);
            return meters / metersPerUnit;
        }

        public int TileCount(int zoom)
        {
            // Limiting zoom to 0..22 keeps 1 << zoom well within int range.
            if (zoom < 0 || zoom > 22)
            {
                throw new ArgumentOutOfRangeException(nameof(zoom));
            }

            return 1 << zoom;
        }
    }
}
