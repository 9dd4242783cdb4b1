/*
 * Builds tile requests by substituting a tile's zoom, x and y into a configured URL template,
 * paired with an optional user agent. The constructor validates the id and template once, so
 * CreateRequest can assume all three placeholders are present.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Map
{
    /// <summary>A configurable HTTP(S) raster source. Templates are configuration, not implicit provider defaults.</summary>
    public sealed class TemplateTileSource : ITileSource
    {
        private readonly string _urlTemplate;
        private readonly string _userAgent;
        private readonly MapAttribution[] _attributions;

        public TemplateTileSource(string id, string urlTemplate, MapAttribution attribution, string userAgent = null)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("A tile-source id is required.", nameof(id));
            // The placeholder checks are ordinal and case-sensitive, so a template using "{Z}" is
            // rejected here instead of yielding URLs with literal braces.
            if (string.IsNullOrWhiteSpace(urlTemplate) ||
                urlTemplate.IndexOf("{z}", StringComparison.Ordinal) < 0 ||
                urlTemplate.IndexOf("{x}", StringComparison.Ordinal) < 0 ||
                urlTemplate.IndexOf("{y}", StringComparison.Ordinal) < 0)
            {
                throw new ArgumentException("Tile template must contain {z}, {x}, and {y}.", nameof(urlTemplate));
            }

            Id = id;
            // The id doubles as the cache namespace.
            CacheNamespace = id;
            _urlTemplate = urlTemplate;
            _attributions = new[] { attribution };
            _userAgent = userAgent;
        }

        public string Id { get; }
        public string CacheNamespace { get; }
        public IReadOnlyList<MapAttribution> Attributions => _attributions;

        /// <summary>
        /// Replace substitutes every occurrence; for zoom 3, x 5, y 2 the template
        /// ".../{z}/{x}/{y}.png" becomes ".../3/5/2.png".
        /// </summary>
        public MapTileRequest CreateRequest(MapTileId tile) =>
            new MapTileRequest(
                _urlTemplate
                    .Replace("{z}", tile.Zoom.ToString())
                    .Replace("{x}", tile.X.ToString())
                    .Replace("{y}", tile.Y.ToString()),
                _userAgent);
    }
}
