using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Remote entity motion predictor.
    /// Stateless current-target walking at publish-boundary "now", plus a decaying self-correction offset so a wrong
    /// guess bends into truth instead of snapping. Pure logic, no UnityEngine.
    ///
    /// <para><b>Per snapshot</b> (<see cref="OnSnapshot"/>): latch that sample's broadcast fields and mark the
    /// pre-snap output for folding into the decaying offset.</para>
    ///
    /// <para><b>Per frame</b> (<see cref="TrySample"/>, Unity-agnostic timing seam): evaluate the universal LED
    /// path, decay the self-correction offset.</para>
    /// </summary>
    public sealed class RemoteMotionPredictor
    {
        public const double OffsetDecayHalfLifeSeconds = 0.15;
        /// <summary>
        /// An offset larger than this is dropped rather than decayed, and it also marks a
        /// live-target jump as a seam crossing that forces a fold.
        /// </summary>
        public const double HardSnapOffsetMeters = 40.0;
        /// <summary>
        /// Once the decayed offset is shorter than this it is zeroed, so it never lingers at
        /// sub-centimetre size.
        /// </summary>
        public const double OffsetEpsilonMeters = 0.02;
        public const double DestinationEpsilonDegrees = 1e-9;
        /// <summary>
        /// Declared but not read by the shown code; the look-ahead is bounded by the eased ramp
        /// instead.
        /// </summary>
        public const double MaxPredictAheadSeconds = 3.0;
        // Eased-ramp length from the retired player-localization predictor, kept symmetric
        // across local and remote for this bounded blind-window path.
        public const double PredictEaseSeconds = 0.5;
        /// <summary>
        /// Upper bound on how long a moving-target walk continues past its destination along the
        /// approach heading.
        /// </summary>
        public const double MovingTargetOvershootSeconds = 1.5;
        public const double LeadMs = 250.0;
        public const double PlayerLeadMs = 250.0;
        /// <summary>
        /// Caps how far the lead may move the player's drawn point ahead of the unled path;
        /// TrySample passes infinity, which turns the cap off.
        /// </summary>
        public const double PlayerExtraLeadMeters = 20.0;

        private readonly MotionBuffer _track;

        /// <summary>
        /// The walking target's LIVE position resolver, normally a <see cref="RemoteTargetFrame"/>.
        /// While this is set and <see cref="IsTrackingTarget"/> is true, the predicted "walking to destination"
        /// endpoint follows the target's current smoothed marker, shifted by how far that marker moved since it
        /// was latched.
        /// </summary>
        public ITargetPositionSource TargetSource { get; set; }

        // Staleness: per-publish broadcast fields, snapped once per snapshot.
        private bool _hasIntent;
        private bool _hasDestination;
        private double _destLat;
        private double _destLon;
        private double _speedMps;
        private bool _tracksMovingTarget;
        private string _targetEntityId;
        private bool _targetDrawnLatched;
        private double _targetDrawnLat;
        private double _targetDrawnLon;

        /// <summary>Server time and truth coordinates this epoch's path starts from.</summary>
        private long _anchorMs;

        private double _anchorLat;
        private double _anchorLon;
        private bool _foldPending;

        // Frame state.
        private bool _hasDrawn;
        private double _lastDrawnLat;
        private double _lastDrawnLon;
        private double _lastLeadMs;
        /// <summary>
        /// Starts at infinity so a fold before any player sample evaluates the old frame with no
        /// lead cap.
        /// </summary>
        private double _lastExtraLeadMeters = double.PositiveInfinity;
        /// <summary>
        /// NaN means nothing has been drawn yet; the fold step checks for it and skips.
        /// </summary>
        private double _lastSampleMs = double.NaN;
        private TargetPosition _lastTarget;

        // Decaying self-correction offset in degrees (not cumulative).
        private double _offsetLat;
        private double _offsetLon;

        // Test seams / outcomes.
        public bool HasIntent => _hasIntent;
        public bool HasDestination => _hasIntent && _hasDestination;
        public double SpeedMps => _speedMps;
        public bool IsTrackingTarget => _targetEntityId != null;
        public bool IsPredicting { get; private set; }
        public double LastSampleMs => _lastSampleMs;

        /// <summary>Count of corrections beyond the hard-snap budget, dropped instead of decayed.</summary>
        public int RunawayCorrections { get; private set; }

        /// <summary>Size in meters of the latest folded correction (simulator signal).</summary>
        public double LastCorrectionMeters { get; private set; }

        /// <summary>
        /// Hands one folded correction to the caller and clears it, so each correction is reported
        /// at most once.
        /// </summary>
        public bool TakeCorrection(out double meters, out bool snapped)
        {
            meters = LastCorrectionMeters;
            snapped = _correctionSnapped;
            var had = _correctionPending;
            _correctionPending = false;
            _correctionSnapped = false;
            return had;
        }

        private bool _correctionPending;
        private bool _correctionSnapped;

        public RemoteMotionPredictor(MotionBuffer track)
        {
            _track = track ?? throw new ArgumentNullException(nameof(track));
        }

        /// <summary>Latch one snapshot's broadcast fields; older snapshots are ignored.</summary>
        /// <param name="serverMs">The publish's <c>server_now_unix_ms</c>.</param>
        /// <param name="truthLat">The entity's truth position, anchors a fresh epoch.</param>
        /// <param name="hasIntent">True when the entity reported intent of any kind.</param>
        /// <param name="hasDestination">True while a destination is currently known.</param>
        /// <param name="destLat">The destination's coordinates (ignored unless <paramref name="hasDestination" />).</param>
        /// <param name="speedMps">The frozen walk speed (ignored unless <paramref name="hasDestination" />).</param>
        public void OnSnapshot(
            long serverMs,
            double truthLat,
            double truthLon,
            bool hasIntent,
            bool hasDestination,
            double destLat,
            double destLon,
            double speedMps,
            double teleportMeters,
            bool tracksMovingTarget = false,
            string targetEntityId = null)
        {
            // Stale rule: older than the current anchor is ignored outright.
            if (serverMs < _anchorMs)
            {
                // Equal server times fall through, so a repeated publish re-latches the same
                // anchor and may still fold.
                return;
            }

            // A new anchor whose position jumps more than the teleport threshold from the prior anchor is a
            // teleport, no stale path can bridge it.
            var teleport = _anchorMs > 0 &&
                           MotionBuffer.ApproxMetersBetween(_anchorLat, _anchorLon, truthLat, truthLon) > teleportMeters;
            _anchorMs = serverMs;
            _anchorLat = truthLat;
            _anchorLon = truthLon;

            _hasIntent = hasIntent;
            if (hasIntent)
            {
                _hasIntent = true;
                _hasDestination = hasDestination;
                _destLat = hasDestination ? destLat : 0.0;
                _destLon = hasDestination ? destLon : 0.0;
                _speedMps = hasDestination ? Math.Max(0.0, speedMps) : 0.0;
                _tracksMovingTarget = hasDestination && tracksMovingTarget;
                // An empty id counts as no target, so IsTrackingTarget stays false.
                _targetEntityId = _tracksMovingTarget && !string.IsNullOrEmpty(targetEntityId)
                    ? targetEntityId
                    : null;
                // A new snapshot clears the latched target marker, so the next sample latches it
                // again as the baseline for target drift.
                _targetDrawnLatched = false;
            }
            else
            {
                _hasDestination = false;
                _destLat = _destLon = _speedMps = 0.0;
                _tracksMovingTarget = false;
                _targetEntityId = null;
                _targetDrawnLatched = false;
            }

            if (teleport)
            {
                // A real teleport invalidates the stale path, do not fold the teleport gap into the offset.
                _offsetLat = 0.0;
                _offsetLon = 0.0;
                _foldPending = false;
                _hasDrawn = false;
                // Returning here skips arming the fold, so the next frame starts fresh at the new
                // truth with no offset.
                return;
            }

            // Ordering: fold the pre-snap output into the offset, then draw the new path. The fold itself runs
            // in TrySample against the epoch (_lastSampleMs, _lastTarget) that produced _lastDrawnLat/Lon.
            _foldPending = _hasDrawn;
        }

        /// <summary>
        /// Draw position at <paramref name="renderServerMs" />, optionally led by <see cref="LeadMs"/>.
        /// Unity-agnostic timing seam: the caller owns the pacer, clock, and frame delta.
        /// </summary>
        public bool TrySample(double renderServerMs, bool applyLead, double deltaSeconds, out double latitude, out double longitude) =>
            TrySampleCore(
                renderServerMs,
                applyLead ? LeadMs : 0.0,
                double.PositiveInfinity,
                deltaSeconds,
                out latitude,
                out longitude);

        public bool TrySamplePlayer(double renderServerMs, double deltaSeconds, out double latitude, out double longitude) =>
            TrySampleCore(renderServerMs, PlayerLeadMs, PlayerExtraLeadMeters, deltaSeconds, out latitude, out longitude);

        private bool TrySampleCore(
            double renderServerMs,
            double leadMs,
            double extraLeadMeters,
            double deltaSeconds,
            out double latitude,
            out double longitude)
        {
            latitude = 0.0;
            longitude = 0.0;
            if (!_track.TryNewest(out var newestMs, out var newestLat, out var newestLon))
            {
                return false;
            }

            // The lead pushes the sampled time ahead of the render time; for example 1000 ms plus
            // a 250 ms lead samples the path at 1250 ms.
            var rawTime = renderServerMs + leadMs;
            var target = ReadTarget();

            // Source-switch fold and seam-crossing hard-snap: the target became
            // available or unavailable, OR the live target moved more than the hard-snap distance (>40m) since
            // the last frame; both reduce to "fold the last drawn frame into the offset". Only meaningful once
            // something has been drawn.
            var switchedSources = _hasDrawn && target.Available != _lastTarget.Available;
            var seamCrossing = _hasDrawn &&
                               target.Available &&
                               _lastTarget.Available &&
                               MotionBuffer.ApproxMetersBetween(_lastTarget.Latitude, _lastTarget.Longitude, target.Latitude, target.Longitude) >
                                   HardSnapOffsetMeters;
            if (switchedSources || seamCrossing)
            {
                _foldPending = true;
                _targetDrawnLatched = false;
            }

            if (_foldPending)
            {
                _foldPending = false;
                var oldT = _lastSampleMs;

                // Evaluate the old frame's baseline against the target it was drawn with (or the current one
                // when none was latched); with no live target now, against the plain destination path.
                TargetPosition effectiveTarget;
                if (!target.Available)
                {
                    // With no live target now, the old frame is re-evaluated on the plain
                    // destination path so the offset matches what will be drawn.
                    effectiveTarget = default;
                }
                else
                {
                    effectiveTarget = _lastTarget.Available ? _lastTarget : target;
                }

                // The fold needs the old sample time to still be inside the buffer; otherwise the
                // offset is left as it was instead of being measured against a missing path.
                if (!double.IsNaN(oldT) &&
                    _track.TryOldest(out var oldestMs) &&
                    oldT >= oldestMs &&
                    LedPathAt(oldT, _lastLeadMs, _lastExtraLeadMeters, effectiveTarget, out var oldBaseLat, out var oldBaseLon, out _))
                {
                    // The offset is the old drawn point minus the new path's value at the same
                    // time, so the first frame after a snapshot draws where the previous frame
                    // ended.
                    SetOffset(_lastDrawnLat - oldBaseLat, _lastDrawnLon - oldBaseLon, oldBaseLat);
                }
            }

            // The target marker is latched only once sampling runs past the newest sample, so
            // target drift is measured from the start of prediction.
            if (!_targetDrawnLatched && target.Available && _track.TryNewest(out var pastMs, out _, out _) && rawTime > pastMs)
            {
                _targetDrawnLatched = true;
                _targetDrawnLat = target.Latitude;
                _targetDrawnLon = target.Longitude;
            }

            // 1. The universal LED, destination-projection predictor.
            if (!LedPathAt(rawTime, leadMs, extraLeadMeters, target, out var outLat, out var outLon, out var predicting))
            {
                return false;
            }

            IsPredicting = predicting;
            // The offset decays before it is added, so a fresh fold already shrinks on its first
            // frame by the frame's share of the half-life.
            DecayOffset(deltaSeconds, outLat);

            latitude = outLat + _offsetLat;
            longitude = outLon + _offsetLon;

            _hasDrawn = true;
            _lastDrawnLat = latitude;
            _lastDrawnLon = longitude;
            _lastSampleMs = rawTime;
            _lastLeadMs = leadMs;
            _lastExtraLeadMeters = extraLeadMeters;
            _lastTarget = target;
            return true;
        }

        /// <summary>The targeted entity's live smoothed position, if tracking one and its marker is reachable.</summary>
        private TargetPosition ReadTarget()
        {
            if (_targetEntityId == null ||
                TargetSource == null ||
                !TargetSource.TryDrawn(_targetEntityId, out var lat, out var lon))
            {
                return default;
            }

            return new TargetPosition(lat, lon);
        }

        public void Reset()
        {
            _hasIntent = false;
            _hasDestination = false;
            _speedMps = 0.0;
            _tracksMovingTarget = false;
            _targetEntityId = null;
            _targetDrawnLatched = false;
            _anchorMs = 0L;
            _foldPending = false;
            _hasDrawn = false;
            _lastSampleMs = double.NaN;
            _lastLeadMs = 0.0;
            _lastExtraLeadMeters = double.PositiveInfinity;
            _lastTarget = default;
            _offsetLat = 0.0;
            _offsetLon = 0.0;
            IsPredicting = false;
            LastCorrectionMeters = 0.0;
            _correctionPending = false;
            _correctionSnapped = false;
        }

        /// <summary>
        /// The universal blind-window path: the path position at <paramref name="t" />,
        /// with the lead's displacement from the position at <c>t - leadMs</c> capped at
        /// <paramref name="extraLeadMeters" /> when both are finite and positive.
        /// </summary>
        private bool LedPathAt(double t, double leadMs, double extraLeadMeters, TargetPosition target, out double latitude,
            out double longitude, out bool predicting)
        {
            if (!PathAt(t, target, out latitude, out longitude, out predicting))
            {
                return false;
            }

            // No lead, or an infinite cap, returns the led point unchanged. If the unled time
            // cannot be sampled, the point is also left uncapped.
            if (leadMs <= 0.0 || double.IsPositiveInfinity(extraLeadMeters) || !PathAt(t - leadMs, target, out var previousLatitude, out var previousLongitude, out _))
            {
                return true;
            }

            var offset = GeoWalkMath.Meters(previousLatitude, previousLongitude, latitude, longitude);
            if (offset <= extraLeadMeters)
            {
                return true;
            }

            // The displacement is shortened along its own direction; for example a 30 m lead with
            // a 20 m cap scales by 2/3.
            var scale = extraLeadMeters / offset;
            latitude = previousLatitude + ((latitude - previousLatitude) * scale);
            longitude = previousLongitude + ((longitude - previousLongitude) * scale);
            return true;
        }

        /// <summary>
        /// Inside the buffer, the recorded path. Past the newest sample, a destination projection: from the newest
        /// sample, walk toward the destination at the frozen speed for the eased elapsed time.
        /// </summary>
        private bool PathAt(double t, TargetPosition target, out double latitude, out double longitude, out bool predicting)
        {
            predicting = false;
            if (!_track.TryNewest(out var newestMs, out var newestLat, out var newestLon))
            {
                latitude = 0.0;
                longitude = 0.0;
                return false;
            }

            // t at/before the newest sample is the exact recorded path.
            if (t <= newestMs)
            {
                // Inside the recorded span the buffer itself answers, and predicting stays false.
                return _track.TrySample(t, out latitude, out longitude);
            }

            predicting = true;
            if (!_hasIntent)
            {
                // No received intent for the entity: coast along the buffered track.
                return _track.TrySampleCoast(t, out latitude, out longitude);
            }

            latitude = newestLat;
            longitude = newestLon;
            if (!_hasDestination || _speedMps <= 0.0)
            {
                return true;
            }

            // The raw look-ahead goes through the ease, so the projected walk never advances more
            // than 2.75 s past the newest sample.
            var aheadSeconds = EasedElapsedSeconds((t - newestMs) / 1000.0);
            if (aheadSeconds <= 0.0)
            {
                return true;
            }

            if (_targetEntityId != null && target.Available)
            {
                // Target-walk destination projection: shift the snapshot destination by how far the target's
                // smoothed marker has moved since it was latched, then walk toward that point.
                var targetOffsetEast = 0.0;
                var targetOffsetNorth = 0.0;
                if (_targetDrawnLatched)
                {
                    GeoWalkMath.LocalOffsetMeters(
                        _targetDrawnLat,
                        _targetDrawnLon,
                        target.Latitude,
                        target.Longitude,
                        out targetOffsetEast,
                        out targetOffsetNorth);
                }

                GeoWalkMath.ApplyLocalOffset(
                    _destLat,
                    _destLon,
                    targetOffsetEast,
                    targetOffsetNorth,
                    out var effectiveDestLat,
                    out var effectiveDestLon);
                // The walk starts at the newest sample, not at the anchor truth.
                GeoWalkMath.AdvanceWalk(ref latitude, ref longitude, effectiveDestLat, effectiveDestLon, _speedMps, aheadSeconds);
                return true;
            }

            // Destination projection: walk toward the literal destination for the eased elapsed window.
            if (GeoWalkMath.AdvanceWalk(ref latitude, ref longitude, _destLat, _destLon, _speedMps, aheadSeconds) &&
                _tracksMovingTarget)
            {

                // Walk while following the target until aligned: distance and time to the destination
                // are measured against the newest snapshot, and the remaining projection window (at most
                // MovingTargetOvershootSeconds) is walked PAST it along the established approach heading.
                var distanceToDestinationAtNewest =
                    GeoWalkMath.Meters(newestLat, newestLon, _destLat, _destLon);
                // The 0.01 floor keeps this division finite; speed is already known to be positive
                // here.
                var secondsToDestination = distanceToDestinationAtNewest / Math.Max(0.01, _speedMps);
                var overshootSeconds = Math.Min(
                    MovingTargetOvershootSeconds,
                    aheadSeconds - secondsToDestination);
                var overshootMeters = Math.Max(0.01, _speedMps) * overshootSeconds;
                var headingBaseLat = newestLat;
                var headingBaseLon = newestLon;
                var headingPivotLat = _destLat;
                var headingPivotLon = _destLon;

                // At the destination the newest-minus-destination vector is zero, so use the prior
                // sample's leg for the heading when one exists, otherwise stay put.
                if (distanceToDestinationAtNewest <= 0.01 &&
                    _track.TryPrevious(out var priorMs, out var priorLat, out var priorLon) &&
                    GeoWalkMath.Meters(priorLat, priorLon, newestLat, newestLon) > 0.05)
                {
                    headingBaseLat = priorLat;
                    headingBaseLon = priorLon;
                    headingPivotLat = newestLat;
                    headingPivotLon = newestLon;
                }

                var headingLength = GeoWalkMath.Meters(headingBaseLat, headingBaseLon, headingPivotLat, headingPivotLon);
                if (headingLength > 0.01 && overshootMeters > 0.0)
                {
                    var headingScale = overshootMeters / headingLength;
                    // The point is extended past the pivot along base-to-pivot by overshootMeters;
                    // for example a 10 m heading with 5 m of overshoot scales by 0.5.
                    latitude = headingPivotLat + ((headingPivotLat - headingBaseLat) * headingScale);
                    longitude = headingPivotLon + ((headingPivotLon - headingBaseLon) * headingScale);
                }
            }

            return true;
        }

        /// <summary>
        /// Eased-ramp formula from the retired player-localization predictor: full rate up to the 2.5 s
        /// boundary (source <c>predictionBoundarySeconds=2.5, predictionEaseSeconds=0.5</c>), then a quadratic
        /// ease over <see cref="PredictEaseSeconds"/> that is continuous in value and slope at the boundary and
        /// levels off at <c>boundary + PredictEaseSeconds / 2</c>.
        /// </summary>
        private static double EasedElapsedSeconds(double aheadSeconds)
        {
            const double boundary = 2.5;
            if (aheadSeconds <= boundary)
            {
                // Example: 3.0 s ahead gives fraction 1 and returns 2.5 + 0.5*0.5 = 2.75 s; 2.75 s
                // ahead gives fraction 0.5 and returns 2.6875 s.
                return aheadSeconds;
            }

            var fraction = Math.Min(1.0, (aheadSeconds - boundary) / PredictEaseSeconds);
            return boundary + PredictEaseSeconds * (fraction - (fraction * fraction / 2.0));
        }

        private void SetOffset(double offsetLat, double offsetLon, double referenceLat)
        {
            // The offset is measured at the path's latitude but with longitude 0, because only the
            // delta matters, not where it sits.
            var offset = MotionBuffer.ApproxMetersBetween(referenceLat, 0.0, referenceLat + offsetLat, offsetLon);
            LastCorrectionMeters = offset;
            _correctionPending = true;
            _correctionSnapped = offset > HardSnapOffsetMeters;

            // An oversized correction is still reported through TakeCorrection with snapped set,
            // but the drawn point jumps to the path.
            if (offset > HardSnapOffsetMeters)
            {
                // A jump above the snap budget teleports instead of decaying.
                RunawayCorrections++;
                _offsetLat = 0.0;
                _offsetLon = 0.0;
                return;
            }

            _offsetLat = offsetLat;
            _offsetLon = offsetLon;
        }

        private void DecayOffset(double deltaSeconds, double referenceLat)
        {
            if (_offsetLat == 0.0 && _offsetLon == 0.0)
            {
                return;
            }

            if (deltaSeconds > 0.0)
            {
                const double ln2 = 0.69314718055994530942;
                // Example: a 16.7 ms frame keeps about 93% of the offset, and 0.15 s keeps exactly
                // half.
                var factor = Math.Exp(-deltaSeconds * ln2 / OffsetDecayHalfLifeSeconds);
                _offsetLat *= factor;
                _offsetLon *= factor;
            }

            if (MotionBuffer.ApproxMetersBetween(referenceLat, 0.0, referenceLat + _offsetLat, _offsetLon) <
                OffsetEpsilonMeters)
            {
                _offsetLat = 0.0;
                _offsetLon = 0.0;
            }
        }

        /// <summary>
        /// The default value has Available false, which stands for no live target.
        /// </summary>
        private readonly struct TargetPosition
        {
            public TargetPosition(double latitude, double longitude)
            {
                Available = true;
                Latitude = latitude;
                Longitude = longitude;
            }

            public bool Available { get; }
            public double Latitude { get; }
            public double Longitude { get; }
        }
    }
}
