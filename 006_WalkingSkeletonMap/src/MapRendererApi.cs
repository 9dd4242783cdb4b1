using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>Immutable provider-neutral projection snapshot.</summary>
    public readonly struct ProjectedCoordinate
    {
        /// <summary>
        /// Stored as double, not a Unity type, so projections keep geographic precision.
        /// </summary>
        public ProjectedCoordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>POD tile request owned by the low-level downloader.</summary>
    public readonly struct MapTileRequest
    {
        public string Url { get; }
        public string UserAgent { get; }
    }

    /// <summary>POD visible provider credit.</summary>
    public readonly struct MapAttribution
    {
        public string Label { get; }
        public string Url { get; }
    }
}
