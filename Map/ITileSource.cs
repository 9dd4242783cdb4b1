/*
 * Describes a tile provider: its identifiers, attributions, and the request it builds per tile.
 */
using System.Collections.Generic;

namespace WalkingSkeleton.Map
{
    public interface ITileSource
    {
        string Id { get; }
        string CacheNamespace { get; }
        IReadOnlyList<MapAttribution> Attributions { get; }
        MapTileRequest CreateRequest(MapTileId tile);
    }
}
