using System;

namespace WalkingSkeleton.Audio
{
    /// <summary>
    /// Silent comes first, so a default MusicInputs has Scene set to Silent.
    /// </summary>
    public enum MusicScene { Silent, Login, World }

    /// <summary>
    /// None comes first, so a default command does nothing.
    /// </summary>
    public enum MusicCommandKind { None, Play, Preload, Stop }

    public struct MusicInputs
    {
        public MusicScene Scene;
        public string Region;            // only meaningful in World
        public bool BossInCircle;        // only meaningful in World
        public double Now;               // clock seconds; drives a boss release's timeout
        public bool CurrentFinished;     // the playing track reached its natural end
        /// <summary>
        /// Null means the remaining time is unknown, not zero.
        /// </summary>
        public double? CurrentRemainingSeconds;
        /// <summary>
        /// Both delegates are null in a default MusicInputs, so callers must set them.
        /// </summary>
        public Func<string, bool> IsPrepared;   // decoded and buffered, ready to start at gain 0
        public Func<string, bool> IsReady;      // durable on disk (prepared, or fully downloaded)
    }
}
