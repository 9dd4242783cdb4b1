/*
 * Orders tracks for downloading. It skips nulls, empty hashes, hashes already on the device and
 * repeated hashes. It then emits login tracks, the current region's tracks, World, Cinderroc and
 * everything else, keeping input order within each group.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Audio
{
    /// <summary>
    /// Download-time, not play-time, sequencing for the offline library: orders the downloads
    /// so the immediately listenable music is gathered first.
    /// </summary>
    public static class MusicDownloadPlan
    {
        public static List<MusicTrack> Order(IEnumerable<MusicTrack> tracks, string currentRegion, Func<string, bool> alreadyOnDevice)
        {
            var planned = new List<MusicTrack>();
            if (tracks == null) return planned;
            var already = alreadyOnDevice ?? (_ => false);
            var pending = new HashSet<string>(StringComparer.Ordinal);
            var remaining = new List<MusicTrack>();
            foreach (var track in tracks)
            {
                // pending.Add returns false for a hash already taken, so only the first track with
                // a given hash is kept.
                if (track == null || string.IsNullOrEmpty(track.Hash) || already(track.Hash) || !pending.Add(track.Hash)) continue;
                remaining.Add(track);
            }
            Take(remaining, planned, track => track.Playlist == MusicPlaylists.Login);
            // With no current region this group is skipped, and those tracks fall through to the
            // final catch-all.
            if (!string.IsNullOrEmpty(currentRegion)) Take(remaining, planned, track => track.Playlist == currentRegion);
            Take(remaining, planned, track => track.Playlist == MusicPlaylists.World);
            Take(remaining, planned, track => track.Playlist == MusicPlaylists.Cinderroc);
            Take(remaining, planned, _ => true);
            return planned;
        }
        static void Take(List<MusicTrack> pending, List<MusicTrack> into, Func<MusicTrack, bool> match)
        {
            // Moves matching tracks in their input order; i-- rechecks the index that RemoveAt has
            // just shifted a track into.
            for (var i = 0; i < pending.Count; i++) if (match(pending[i])) { into.Add(pending[i]); pending.RemoveAt(i); i--; }
        }
    }
}
