/*
 * Decides which music track should play and returns one command per Tick for the host to carry
 * out: play, preload, stop, or nothing. Each Tick first settles the region and boss sighting from
 * the inputs, then picks a context (login, region, boss or silent). It rebuilds a shuffled queue
 * whenever the context, the settled region or the library changes. Tracks leave the queue only
 * when the ready callback accepts their hash. Near the end of a track the next one is preloaded
 * and crossfaded in once the host reports it prepared.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Audio
{
    public readonly struct MusicCommand
    {
        /// <summary>
        /// The default value has the enum's zero Kind and a null Track; Tick returns it when the
        /// host should do nothing.
        /// </summary>
        public static MusicCommand None { get { return default(MusicCommand); } }
        public MusicCommandKind Kind { get; }
        public MusicTrack Track { get; }
        public float FadeSeconds { get; }
        public bool Loop { get; }
        public MusicCommand(MusicCommandKind kind, MusicTrack track, float fadeSeconds, bool loop = false)
        { Kind = kind; Track = track; FadeSeconds = fadeSeconds; Loop = loop; }
    }

    public sealed class MusicDirector
    {
        enum Context { Silent, Login, Region, Boss }
        enum Stage { Region, World }
        readonly Func<double> _random;
        readonly Dictionary<string, List<MusicTrack>> _byPlaylist = new Dictionary<string, List<MusicTrack>>(StringComparer.Ordinal);
        Context _context;
        string _region = "";
        /// <summary>
        /// A region that has been reported but not yet adopted, together with the time it was first
        /// seen; SettleRegion uses both.
        /// </summary>
        string _candidateRegion = "";
        double _candidateSince;
        /// <summary>
        /// Negative infinity means no boss has been seen yet, so the boss window starts closed.
        /// </summary>
        double _bossSeenAt = double.NegativeInfinity;
        Stage _stage;
        readonly List<MusicTrack> _queue = new List<MusicTrack>();
        int _queuedLibraryVersion = -1;
        string _queuedRegion = "";
        MusicTrack _playing;
        /// <summary>
        /// The last track started; AddShuffled reads it so the same track does not play twice in a
        /// row.
        /// </summary>
        MusicTrack _lastPlayed;
        MusicTrack _upcoming;
        bool _looping;
        int _libraryVersion;
        public MusicDirector(Func<double> random) { _random = random ?? throw new ArgumentNullException(nameof(random)); }
        public MusicTrack Playing { get { return _playing; } }
        public MusicTrack Upcoming { get { return _upcoming; } }
        public string Region { get { return _region; } }
        public bool BossMusic { get { return _context == Context.Boss; } }
        /// <summary>
        /// Groups tracks by playlist, skipping nulls, unknown playlists and empty hashes. Bumping
        /// the version makes the next Tick rebuild the queue, and any pending preload is dropped.
        /// </summary>
        public void SetLibrary(IEnumerable<MusicTrack> tracks)
        {
            _byPlaylist.Clear();
            if (tracks != null) foreach (var track in tracks)
            {
                if (track == null || !MusicPlaylists.IsKnown(track.Playlist) || string.IsNullOrEmpty(track.Hash)) continue;
                if (!_byPlaylist.TryGetValue(track.Playlist, out var bucket)) _byPlaylist[track.Playlist] = bucket = new List<MusicTrack>();
                bucket.Add(track);
            }
            _libraryVersion++; _upcoming = null;
        }
        public IReadOnlyList<MusicTrack> TracksIn(string playlist)
        { return playlist != null && _byPlaylist.TryGetValue(playlist, out var list) ? list : Array.Empty<MusicTrack>(); }
        /// <summary>
        /// Clears the track only if it is still the current one, so the next Tick starts another
        /// track instead of waiting on a dead one.
        /// </summary>
        public void NotePlaybackFailed(MusicTrack track)
        { if (track != null && ReferenceEquals(track, _playing)) _playing = null; }
        /// <summary>
        /// Clearing the preload lets the next tick inside the preload window choose and preload a
        /// track again.
        /// </summary>
        public void NotePreloadFailed(MusicTrack track) { if (ReferenceEquals(track, _upcoming)) _upcoming = null; }

        public MusicCommand Tick(MusicInputs inputs)
        {
            // Without a readiness callback, every track counts as ready.
            var ready = inputs.IsReady ?? (_ => true);
            var now = inputs.Now;
            // Outside the world scene the boss time and region are cleared, so on returning to the
            // world the first reported region is adopted at once.
            if (inputs.Scene == MusicScene.World)
            {
                SettleRegion(inputs.Region, now);
                if (inputs.BossInCircle) _bossSeenAt = now;
            }
            else { _bossSeenAt = double.NegativeInfinity; _region = ""; _candidateRegion = ""; }
            var context = WantedContext(inputs.Scene, now, ready);
            // Staying in Region context with a newly settled region also forces a rebuild.
            var regionChanged = context == Context.Region && _context == Context.Region && _queuedRegion != _region;
            if (context != _context || regionChanged)
            {
                // A Stop is sent only if something was playing; otherwise there is nothing to fade
                // out.
                var wasSilent = _playing == null;
                _context = context; RebuildQueue();
                if (context == Context.Silent) { _playing = null; return wasSilent ? MusicCommand.None : new MusicCommand(MusicCommandKind.Stop, null, MusicTiming.CrossfadeSeconds); }
                var first = NextReady(ready);
                if (first == null) { _playing = null; return wasSilent ? MusicCommand.None : new MusicCommand(MusicCommandKind.Stop, null, MusicTiming.CrossfadeSeconds); }
                return Start(first, MusicTiming.CrossfadeSeconds);
            }
            if (_context == Context.Silent) return MusicCommand.None;
            // A replaced library rebuilds the queue without interrupting the current track.
            if (_queuedLibraryVersion != _libraryVersion) RebuildQueue();
            if (_playing != null)
            {
                if (!inputs.CurrentFinished)
                {
                    var remaining = inputs.CurrentRemainingSeconds;
                    // Looping tracks never advance. Otherwise nothing happens until the host
                    // reports a valid remaining time inside the preload window.
                    if (_looping || !remaining.HasValue || double.IsNaN(remaining.Value) || remaining.Value < 0 || remaining.Value > MusicTiming.PreloadSeconds) return MusicCommand.None;
                    if (_upcoming == null)
                    {
                        // The first tick inside the window picks the next track and asks for a
                        // zero-fade preload; if none is ready, later ticks try again.
                        _upcoming = NextReady(ready);
                        return _upcoming == null ? MusicCommand.None : new MusicCommand(MusicCommandKind.Preload, _upcoming, 0f);
                    }
                    // The crossfade starts only inside the crossfade window and once the host
                    // confirms the preloaded hash. Without IsPrepared, it waits until the track
                    // finishes.
                    if (remaining.Value <= MusicTiming.CrossfadeSeconds && (inputs.IsPrepared?.Invoke(_upcoming.Hash) ?? false)) return Start(_upcoming, MusicTiming.CrossfadeSeconds);
                    return MusicCommand.None;
                }
                _playing = null;
            }
            // A finished or failed track is followed by the preloaded one if there is one; if
            // nothing is ready, each later tick retries.
            var next = _upcoming ?? NextReady(ready);
            return next == null ? MusicCommand.None : Start(next, MusicTiming.CrossfadeSeconds);
        }

        bool AnyReady(string playlist, Func<string, bool> isReady)
        {
            var tracks = TracksIn(playlist);
            for (var i = 0; i < tracks.Count; i++) if (isReady(tracks[i].Hash)) return true;
            return false;
        }
        Context WantedContext(MusicScene scene, double now, Func<string, bool> isReady)
        {
            switch (scene)
            {
                case MusicScene.Login: return Context.Login;
                case MusicScene.World:
                    // Boss music takes priority for BossReleaseSeconds after the last boss
                    // sighting, but only while some Cinderroc track is ready.
                    if (now - _bossSeenAt <= MusicTiming.BossReleaseSeconds && AnyReady(MusicPlaylists.Cinderroc, isReady)) return Context.Boss;
                    return string.IsNullOrEmpty(_region) ? Context.Silent : Context.Region;
                default: return Context.Silent;
            }
        }
        /// <summary>
        /// Unknown regions count as ocean, and the first region is adopted immediately. After that,
        /// a differing report restarts the timer and is adopted only after staying unchanged for
        /// RegionSettleSeconds, so brief crossings do not switch the music.
        /// </summary>
        void SettleRegion(string region, double now)
        {
            region = MusicPlaylists.IsRegion(region) ? region : "ocean";
            if (string.IsNullOrEmpty(_region)) { _region = region; _candidateRegion = region; _candidateSince = now; return; }
            if (!string.Equals(region, _candidateRegion, StringComparison.Ordinal)) { _candidateRegion = region; _candidateSince = now; }
            if (!string.Equals(_candidateRegion, _region, StringComparison.Ordinal) && now - _candidateSince >= MusicTiming.RegionSettleSeconds)
                _region = _candidateRegion;
        }
        MusicCommand Start(MusicTrack track, float fadeSeconds)
        {
            _playing = track; _lastPlayed = track; _upcoming = null;
            // Loops only a login or boss playlist that holds exactly one track; && binds tighter
            // than ||.
            _looping = _context == Context.Login && TracksIn(MusicPlaylists.Login).Count == 1 || _context == Context.Boss && TracksIn(MusicPlaylists.Cinderroc).Count == 1;
            return new MusicCommand(MusicCommandKind.Play, track, fadeSeconds, _looping);
        }
        void RebuildQueue()
        {
            _queue.Clear(); _upcoming = null; _queuedLibraryVersion = _libraryVersion; _queuedRegion = _region;
            switch (_context)
            {
                case Context.Login: AddShuffled(TracksIn(MusicPlaylists.Login)); break;
                case Context.Boss: AddShuffled(TracksIn(MusicPlaylists.Cinderroc)); break;
                case Context.Region:
                    // Region context starts with the region's own playlist, or with World when the
                    // region has none.
                    _stage = TracksIn(_region).Count > 0 ? Stage.Region : Stage.World;
                    AddShuffled(_stage == Stage.Region ? TracksIn(_region) : TracksIn(MusicPlaylists.World)); break;
            }
        }
        MusicTrack NextReady(Func<string, bool> isReady)
        {
            // Takes and removes the first ready track in the queue. If none is ready, the queue is
            // refilled at most three times, and each refill drops the unready tracks.
            for (var refills = 0; refills < 3; refills++)
            {
                for (var i = 0; i < _queue.Count; i++)
                {
                    var track = _queue[i];
                    if (isReady(track.Hash)) { _queue.RemoveAt(i); return track; }
                }
                if (!Refill()) return null;
            }
            return null;
        }
        /// <summary>
        /// In Region context, refills alternate between the region playlist and World, falling back
        /// to the region when World is empty. Returns false in silent context or when the refill
        /// comes out empty.
        /// </summary>
        bool Refill()
        {
            _queue.Clear(); _queuedLibraryVersion = _libraryVersion;
            switch (_context)
            {
                case Context.Login: AddShuffled(TracksIn(MusicPlaylists.Login)); break;
                case Context.Boss: AddShuffled(TracksIn(MusicPlaylists.Cinderroc)); break;
                case Context.Region:
                    var region = TracksIn(_region);
                    if (_stage == Stage.Region) { _stage = Stage.World; AddShuffled(TracksIn(MusicPlaylists.World)); if (_queue.Count == 0) { _stage = Stage.Region; AddShuffled(region); } }
                    else { _stage = region.Count > 0 ? Stage.Region : Stage.World; AddShuffled(_stage == Stage.Region ? region : TracksIn(MusicPlaylists.World)); }
                    break;
                default: return false;
            }
            return _queue.Count > 0;
        }
        void AddShuffled(IReadOnlyList<MusicTrack> tracks)
        {
            var first = _queue.Count;
            for (var i = 0; i < tracks.Count; i++) _queue.Add(tracks[i]);
            // A Fisher–Yates shuffle over the newly appended tracks only; the pick is clamped in
            // case the random source returns 1.
            for (var i = _queue.Count - 1; i > first; i--)
            {
                var pick = first + (int)Math.Floor(_random() * (i - first + 1)); if (pick > i) pick = i;
                var swap = _queue[i]; _queue[i] = _queue[pick]; _queue[pick] = swap;
            }
            // If the shuffled batch would open with the track just played, its first two entries
            // are swapped.
            if (_queue.Count - first > 1 && ReferenceEquals(_queue[first], _lastPlayed))
            { var swap = _queue[first]; _queue[first] = _queue[first + 1]; _queue[first + 1] = swap; }
        }
    }
}
