using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Drawn-side companion follow controller. The server keeps
    /// truth; this only decides what gets drawn. Each snapshot captures the
    /// owner-relative stream rel = truthBeing − truthOwner; while following,
    /// the sim point walks toward the ring slot around the predicted self and
    /// the drawn point is sim + offset, with the offset decaying at half-life
    /// 0.15 s. No lead extrapolation here — honest latency, no invented future.
    /// </summary>
    public sealed class CompanionFollowMirror
    {
        public const double OffsetDecayHalfLifeSeconds = 0.15;
        public const double HardSnapOffsetMeters = 40.0;
        public const double ArrivalEpsilonMeters = 2.0;
        public const double OffsetEpsilonMeters = 0.02;

        private enum Mode { Playback, Follow }

        private Mode _mode = Mode.Playback;
        private double _simLat, _simLon;       // advanced follow position
        private double _offsetLat, _offsetLon; // drawn − sim, exponentially decays
        private double _ringMeters, _bearingDegrees, _speedMps;
        private bool _hasRel;
        private double _relLat, _relLon;
        private bool _hasPrevTruth;
        private double _prevTruthLat, _prevTruthLon;
        private bool _entryRequested;
        private bool _exitRequested;

        public bool IsFollowing => _mode == Mode.Follow;

        /// <summary>
        /// Debug sanity bound: corrections that exceeded the hard snap (zeroed).
        /// Should stay 0; >0 means a teleport slipped past the snap gate.
        /// </summary>
        public int RunawayCorrections { get; private set; }

        /// <summary>
        /// New truth for both participants. The actual controller snapshot
        /// filter (newer-seq / reentry) has already been applied by the caller;
        /// this only absorbs drawn-vs-truth discontinuity (hard snap) and
        /// captures the relative stream. When not associated, the caller must
        /// still forward playback's applied snapshots through here so the
        /// break/teleport history (and the exit path) stays current.
        /// </summary>
        public void OnSnapshot(
            double beingTruthLat, double beingTruthLon, double ownerTruthLat, double ownerTruthLon,
            double predictedSelfLat, double predictedSelfLon, bool hasContext, bool following,
            double ringMeters, double slotBearingDegrees, double speedMps, double teleportMeters)
        {
            // A jump is judged only against the previous truth of the being itself, so the first
            // snapshot after Reset never counts as a jump.
            bool beingJumped = _hasPrevTruth
                && GeoWalkMath.Meters(_prevTruthLat, _prevTruthLon, beingTruthLat, beingTruthLon) > teleportMeters;
            _prevTruthLat = beingTruthLat;
            _prevTruthLon = beingTruthLon;
            _hasPrevTruth = true;

            // The relative stream is captured on every snapshot, even when not following, so a
            // later entry can place the sim point at once.
            _relLat = beingTruthLat - ownerTruthLat;
            _relLon = beingTruthLon - ownerTruthLon;
            _hasRel = true;

            // Leaving follow only sets a flag; the actual hand-back to playback happens in Step,
            // where the playback position is known.
            if (!hasContext || !following)
            {
                _entryRequested = false;
                if (_mode == Mode.Follow)
                {
                    _exitRequested = true;
                }
                return;
            }

            _ringMeters = ringMeters;
            _bearingDegrees = slotBearingDegrees;
            _speedMps = speedMps;

            // Entry is deferred to the next Step for the same reason: the playback position needed
            // for the offset arrives there.
            if (_mode == Mode.Playback)
            {
                _exitRequested = false;
                _entryRequested = true;
                return;
            }

            if (beingJumped)
            {
                // Truth jumped past the teleport distance: snap sim to
                // predicted+rel and zero the offset.
                _simLat = predictedSelfLat + _relLat;
                _simLon = predictedSelfLon + _relLon;
                _offsetLat = 0;
                _offsetLon = 0;
                return;
            }

            // Re-anchoring sim to predicted+rel would make the marker jump; the old drawn point is
            // kept as an offset and then decayed away.
            double oldDrawnLat = _simLat + _offsetLat;
            double oldDrawnLon = _simLon + _offsetLon;
            _simLat = predictedSelfLat + _relLat;
            _simLon = predictedSelfLon + _relLon;
            SetOffset(oldDrawnLat - _simLat, oldDrawnLon - _simLon);
        }

        /// <summary>
        /// Engagement (re)start: drops a pending entry request and, when
        /// currently following, hands the drawn position back to playback with
        /// the gap captured as a decaying offset.
        /// </summary>
        public void OnEngagementStarted(double playbackLat, double playbackLon, bool hasPlayback)
        {
            _entryRequested = false;
            if (_mode != Mode.Follow)
            {
                return;
            }
            ExitToPlayback(playbackLat, playbackLon, hasPlayback);
        }

        /// <summary>
        /// Fresh session / proactive-delete reset: drop follow state and the
        /// relative stream. The caller clears associations separately.
        /// </summary>
        public void Reset()
        {
            _mode = Mode.Playback;
            _offsetLat = 0;
            _offsetLon = 0;
            _hasRel = false;
            _hasPrevTruth = false;
            _entryRequested = false;
            _exitRequested = false;
        }

        /// <summary>
        /// Advance one tick. Returns the being's drawn position; the caller
        /// still gates visibility against its existing marker fog (the offset
        /// can carry it in/out of the bubble, which is the intended behavior).
        /// </summary>
        public (double lat, double lon, bool followingDrawn) Step(
            double deltaSeconds,
            double predictedSelfLat, double predictedSelfLon,
            double playbackLat, double playbackLon, bool hasPlayback)
        {
            // Entry needs a relative stream; without one the request stays pending until a
            // snapshot supplies it.
            if (_entryRequested && _hasRel)
            {
                _entryRequested = false;
                _simLat = predictedSelfLat + _relLat;
                _simLon = predictedSelfLon + _relLon;
                if (hasPlayback)
                {
                    SetOffset(playbackLat - _simLat, playbackLon - _simLon);
                }
                else
                {
                    _offsetLat = 0;
                    _offsetLon = 0;
                }
                _mode = Mode.Follow;
            }

            // Exit is handled after entry, so an entry and an exit requested before the same tick
            // still end in playback.
            if (_exitRequested)
            {
                _exitRequested = false;
                if (_mode == Mode.Follow)
                {
                    ExitToPlayback(playbackLat, playbackLon, hasPlayback);
                }
            }

            if (_mode == Mode.Follow)
            {
                // The slot follows the predicted self every tick, so the sim point keeps walking
                // as the owner moves, not only on snapshots.
                var slot = SlotFor(predictedSelfLat, predictedSelfLon, _ringMeters, _bearingDegrees);
                if (GeoWalkMath.Meters(_simLat, _simLon, slot.lat, slot.lon) > ArrivalEpsilonMeters)
                {
                    GeoWalkMath.AdvanceWalk(ref _simLat, ref _simLon, slot.lat, slot.lon, _speedMps, deltaSeconds);
                }
                DecayOffset(deltaSeconds);
                return (_simLat + _offsetLat, _simLon + _offsetLon, true);
            }

            DecayOffset(deltaSeconds);
            // With no playback, or once the offset has decayed to zero, the plain playback point
            // is returned and followingDrawn is false.
            if (!hasPlayback || (_offsetLat == 0 && _offsetLon == 0))
            {
                return (playbackLat, playbackLon, false);
            }
            return (playbackLat + _offsetLat, playbackLon + _offsetLon, true);
        }

        /// <summary>
        /// A fixed ring point off the owner along the committed bearing; the
        /// owner itself when the ring is not positive.
        /// </summary>
        public static (double lat, double lon) SlotFor(double ownerLat, double ownerLon, double ringMeters, double bearingDegrees)
        {
            if (ringMeters <= 0)
            {
                return (ownerLat, ownerLon);
            }
            double bearing = bearingDegrees * Math.PI / 180.0;
            // Flat approximation at 111320 m per degree; for example, ring 10 m at bearing 0 adds
            // about 0.0000898 degrees of latitude.
            double lat = ownerLat + ringMeters * Math.Cos(bearing) / GeoWalkMath.MetersPerDegree;
            // The cosine is floored at 0.1 so longitude steps stay finite near the poles.
            double lon = ownerLon + ringMeters * Math.Sin(bearing) / (GeoWalkMath.MetersPerDegree * Math.Max(0.1, Math.Cos(ownerLat * Math.PI / 180.0)));
            return (lat, lon);
        }

        private void ExitToPlayback(double playbackLat, double playbackLon, bool hasPlayback)
        {
            if (hasPlayback)
            {
                // Capture the drawn-position gap so playback starts where the
                // being stood, then decay it away.
                double drawnLat = _simLat + _offsetLat;
                double drawnLon = _simLon + _offsetLon;
                SetOffset(drawnLat - playbackLat, drawnLon - playbackLon);
            }
            else
            {
                _offsetLat = 0;
                _offsetLon = 0;
            }
            _mode = Mode.Playback;
        }

        private void DecayOffset(double deltaSeconds)
        {
            if (_offsetLat == 0 && _offsetLon == 0)
            {
                return;
            }
            // Half-life decay: after 0.15 s the offset is halved, and after 0.3 s a quarter
            // remains.
            double factor = Math.Exp(-deltaSeconds * Math.Log(2.0) / OffsetDecayHalfLifeSeconds);
            _offsetLat *= factor;
            _offsetLon *= factor;
            // Once below 2 cm the offset is zeroed, so the fast path in DecayOffset and the
            // playback check in Step can end.
            if (OffsetMeters() < OffsetEpsilonMeters)
            {
                _offsetLat = 0;
                _offsetLon = 0;
            }
        }

        private void SetOffset(double offsetLat, double offsetLon)
        {
            _offsetLat = offsetLat;
            _offsetLon = offsetLon;
            // An offset over 40 m is dropped rather than glided, and counted as a runaway
            // correction.
            if (OffsetMeters() > HardSnapOffsetMeters)
            {
                RunawayCorrections++;
                _offsetLat = 0;
                _offsetLon = 0;
            }
        }

        private double OffsetMeters()
        {
            // The offset is measured at the last truth point because meters per degree of
            // longitude depend on latitude; before any truth that point is whatever the fields
            // hold.
            return GeoWalkMath.Meters(_prevTruthLat, _prevTruthLon, _prevTruthLat + _offsetLat, _prevTruthLon + _offsetLon);
        }
    }
}
