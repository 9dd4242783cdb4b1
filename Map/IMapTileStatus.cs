namespace WalkingSkeleton.Map
{
    public interface IMapTileStatus
    {
        /// <summary>
        /// Tiles requested but not yet loaded.
        /// </summary>
        int OutstandingTiles { get; }

        // First useful viewport: every tile requested for the current camera has
        // reached an appearance and at least one terrain mesh exists.
        bool ViewportDiscovered { get; }

        // Final viewport: current discovery window, no tile readiness, and a
        // complete or lower-detail mesh for its terrain revision.
        bool ViewportSettled { get; }
    }
}
