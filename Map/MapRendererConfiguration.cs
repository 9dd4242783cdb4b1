using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// POD settings for a renderer instance. Providing concrete POCO/MonoBehaviour
    /// inputs is the room script's job; the contract stays small.
    /// </summary>
    public sealed class MapRendererConfiguration
    {
        public MapRendererConfiguration(ITileSource tileSource, long diskCacheLimitBytes)
        {
            TileSource = tileSource ?? throw new ArgumentNullException(nameof(tileSource));
            // Zero or negative limits are rejected; the cache must allow at least one byte.
            if (diskCacheLimitBytes < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(diskCacheLimitBytes));
            }
            DiskCacheLimitBytes = diskCacheLimitBytes;
        }

        public ITileSource TileSource { get; }

        public long DiskCacheLimitBytes { get; }
    }
}
