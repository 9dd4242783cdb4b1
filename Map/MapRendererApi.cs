/*
 * Defines the immutable value types passed between map renderers, tile sources and downloaders:
 * projected and geographic coordinates, zoom/x/y tile addresses, tile requests carrying a URL and
 * User-Agent, and provider credits. Each is a readonly struct whose constructor only stores its
 * arguments, with no validation or normalization.
 */
using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>Immutable provider-neutral projection snapshot.</summary>
    public readonly struct ProjectedCoordinate
    {
        public ProjectedCoordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>Immutable latitude/longitude pair in degrees.</summary>
    public readonly struct GeoCoordinate
    {
        /// <summary>
        /// Values are stored as given, with no range checks, so callers must already supply
        /// degrees.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    /// <summary>Immutable tile address in the zoom/x/y pyramid.</summary>
    public readonly struct MapTileId
    {
        /// <summary>
        /// Zoom, X and Y are not checked against each other here; CreateRequest formats them
        /// verbatim into the URL path.
        /// </summary>
        public MapTileId(int zoom, int x, int y)
        {
            Zoom = zoom;
            X = x;
            Y = y;
        }

        public int Zoom { get; }
        public int X { get; }
        public int Y { get; }
    }

    /// <summary>POD tile request owned by the low-level downloader.</summary>
    public readonly struct MapTileRequest
    {
        /// <summary>
        /// Null or blank strings are accepted here; RallavikRasterTileSource rejects a blank
        /// User-Agent before it builds any request.
        /// </summary>
        public MapTileRequest(string url, string userAgent)
        {
            Url = url;
            UserAgent = userAgent;
        }

        public string Url { get; }
        public string UserAgent { get; }
    }

    /// <summary>POD visible provider credit.</summary>
    public readonly struct MapAttribution
    {
        public MapAttribution(string label, string url)
        {
            Label = label;
            Url = url;
        }

        public string Label { get; }
        public string Url { get; }
    }
}
