/*
 * Builds raster tile requests for one fixed provider style by pairing each zoom/x/y address with a
 * URL under the configured base and the configured User-Agent. The constructor validates and
 * normalizes all four inputs once, then derives Id and CacheNamespace from them. After that,
 * CreateRequest only concatenates stored values, and Attributions always returns the same static
 * two-entry credit list.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Client provider bound to the reviewed raster generation.
    /// Style and generation are code constants, not a user-selectable provider.
    /// </summary>
    public sealed class RallavikRasterTileSource : ITileSource
    {
        public const string ProviderId = "rallavik";
        /// <summary>
        /// Static and wrapped read-only, so every instance shares one credit list that callers
        /// cannot modify.
        /// </summary>
        private static readonly IReadOnlyList<MapAttribution> RequiredAttributions = Array.AsReadOnly(new[]
        {
            new MapAttribution(
                "© OpenStreetMap contributors",
                "https://www.openstreetmap.org/copyright"),
            new MapAttribution(
                "© OpenMapTiles",
                "https://openmaptiles.org/")
        });
        private readonly string _baseUrl;
        private readonly string _styleId;
        private readonly string _styleRevision;
        private readonly string _userAgent;

        public RallavikRasterTileSource(
            string baseUrl,
            string styleId,
            string styleRevision,
            string userAgent)
        {
            // Only absolute http or https URLs pass; whitespace-only, relative or other-scheme
            // values throw before any field is set.
            if (string.IsNullOrWhiteSpace(baseUrl)
                || !Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out var parsedBaseUrl)
                || (parsedBaseUrl.Scheme != Uri.UriSchemeHttps
                    && parsedBaseUrl.Scheme != Uri.UriSchemeHttp))
            {
                throw new ArgumentException("A valid tile base URL is required.", nameof(baseUrl));
            }

            // Trailing slashes are stripped so that appending "/styles/" never yields a double
            // slash.
            _baseUrl = baseUrl.Trim().TrimEnd('/');
            _styleId = RequireIdentifier(styleId, nameof(styleId));
            _styleRevision = RequireIdentifier(styleRevision, nameof(styleRevision));
            if (string.IsNullOrWhiteSpace(userAgent))
            {
                throw new ArgumentException("A User-Agent is required.", nameof(userAgent));
            }
            _userAgent = userAgent;
            // Id leaves out the revision while CacheNamespace includes it along with tile size and
            // format, so a new revision gets its own cache space under the same Id; style s at
            // revision 3 gives Id rallavik:s and namespace rallavik:s:3:256-png.
            Id = ProviderId + ":" + _styleId;
            CacheNamespace = ProviderId + ":" + _styleId + ":" + _styleRevision + ":256-png";
        }

        public string Id { get; }
        public string CacheNamespace { get; }
        public IReadOnlyList<MapAttribution> Attributions => RequiredAttributions;

        public MapTileRequest CreateRequest(MapTileId tile)
        {
            // Tile (zoom 3, x 4, y 5) with style s gives base/styles/s/256/3/4/5.png.
            var url = _baseUrl + "/styles/" + _styleId + "/256/"
                + string.Format("{0}/{1}/{2}.png", tile.Zoom, tile.X, tile.Y);
            return new MapTileRequest(url, _userAgent);
        }

        private static string RequireIdentifier(string value, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("A non-empty identifier is required.", parameterName);
            }
            var identifier = value.Trim();
            // Length is checked after trimming, so surrounding whitespace does not count toward
            // the 128-character limit.
            if (identifier.Length > 128)
            {
                throw new ArgumentException("Identifier cannot exceed 128 characters.", parameterName);
            }
            foreach (var character in identifier)
            {
                // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII, while
                // slashes and spaces are rejected, so an accepted identifier never adds path
                // segments to the URL or cache namespace.
                if (!char.IsLetterOrDigit(character) && character != '-' && character != '_' && character != '.')
                {
                    throw new ArgumentException(
                        "Identifier may contain only letters, digits, dash, underscore, and period.",
                        parameterName);
                }
            }
            return identifier;
        }
    }
}
