/*
 * Carries whether a tile response may be stored and when it expires, along with freshness bounds.
 * Its helper raises short freshness lifetimes to a 30-day floor.
 */
using System;

namespace WalkingSkeleton.Map
{
    public readonly struct TileHttpCachePolicy
    {
        public static readonly TimeSpan FallbackFreshness = TimeSpan.FromHours(4);
        private static readonly TimeSpan MaximumFreshness = TimeSpan.FromDays(45);

        public static readonly TimeSpan MinimumFreshness = TimeSpan.FromDays(30);

        private TileHttpCachePolicy(bool canStore, DateTime expiresUtc)
        {
            CanStore = canStore;
            ExpiresUtc = expiresUtc;
        }

        public bool CanStore { get; }
        public DateTime ExpiresUtc { get; }

        /// <summary>
        /// For example, 4 hours becomes 30 days, while 40 days is returned unchanged.
        /// </summary>
        internal static TimeSpan EnforceMinimumFreshness(TimeSpan freshness)
        {
            return freshness < MinimumFreshness ? MinimumFreshness : freshness;
        }
    }
}
