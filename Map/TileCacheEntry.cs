/*
 * Holds one cached tile body with its freshness flag and the entity tag and last-modified
 * validators for conditional revalidation. A null body throws at construction, while either
 * validator may be null.
 */
using System;

namespace WalkingSkeleton.Map
{
    /// <summary>A cached body and metadata needed for freshness and conditional revalidation.</summary>
    public readonly struct TileCacheEntry
    {
        public TileCacheEntry(byte[] data, bool isFresh, string entityTag, string lastModified)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            IsFresh = isFresh;
            EntityTag = entityTag;
            LastModified = lastModified;
        }

        public byte[] Data { get; }
        public bool IsFresh { get; }
        public string EntityTag { get; }
        public string LastModified { get; }
    }
}
