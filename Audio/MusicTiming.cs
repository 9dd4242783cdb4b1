namespace WalkingSkeleton.Audio
{
    // Fade and timing constants referenced by both platforms' managers.
    public static class MusicTiming
    {
        /// <summary>
        /// Preloading starts 10 s before the track ends. That leaves 7.5 s of slack before a 2.5 s
        /// crossfade would have to begin.
        /// </summary>
        public const float CrossfadeSeconds = 2.5f;

        // PreloadCacheService handles production of assets; the director simply requests the
        // cache a comfortable margin before the current track ends so the switch isn't on a
        // cold extraction.
        public const double PreloadSeconds = 10.0;

        // How long a boss-release request waits to end its crossfade cleanly at a track
        // boundary before forcing the switch and silencing.
        public const double BossReleaseSeconds = 8.0;

        // How long the listener must stay in a region before the director starts downloading
        // that region's playlist - so sweeping through the globe doesn't queue every region
        // on the way. Nearly imperceptible versus the needed-region-to-music delay it buys
        // back on the wire; finalising/extraction still only happens at end-of-track.
        public const double RegionSettleSeconds = 3.0;
    }
}
