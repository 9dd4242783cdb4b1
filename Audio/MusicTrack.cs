namespace WalkingSkeleton.Audio
{
    // One servable audio track, with a duration the platform can actually trust.
    public sealed class MusicTrack
    {
        public MusicTrack(
            string trackId, string playlist, string title, string hash, long bytes, int durationMs)
        {
            // Null strings become empty, so ToString never prints "null". A track with a "world"
            // playlist and track id "a1" prints as "world/a1".
            TrackId = trackId ?? "";
            Playlist = playlist ?? "";
            Title = title ?? "";
            Hash = hash ?? "";
            // Bytes and the duration are stored unchecked. Negative values are kept as they are.
            Bytes = bytes;
            DurationMs = durationMs;
        }

        public string TrackId { get; }
        public string Playlist { get; }
        public string Title { get; }
        public string Hash { get; }
        public long Bytes { get; }

        // Zero = unknown, and the platform must then decode to find out.
        public int DurationMs { get; }

        /// <summary>
        /// Intended for display and logging. Identity is not guaranteed, because two tracks with
        /// empty fields both print "/".
        /// </summary>
        public override string ToString() => Playlist + "/" + TrackId;
    }
}
