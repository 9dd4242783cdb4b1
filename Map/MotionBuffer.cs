using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Presentation-side motion buffer: a 24-sample ring of timestamped
    /// lat/lon that the presentation clock samples at an interpolated render
    /// time.
    ///
    /// Drawn motion only: older times are dropped, equal times overwrite,
    /// jumps beyond a teleport distance clear the ring first, and sampling
    /// past the newest point either holds there or applies a bounded lead /
    /// coast along the last segment.
    /// </summary>
    public sealed class MotionBuffer
    {
        public const int Capacity = 24;

        private readonly long[] _timesMs = new long[Capacity];
        private readonly double[] _latitudes = new double[Capacity];
        private readonly double[] _longitudes = new double[Capacity];
        private int _start;
        private int _count;

        // Bounded airborne feed-forward (drawn motion only).
        public const double MaxLeadMs = 250.0;
        public const double MaxLeadMeters = 20.0;
        public const double MaxLeadSegmentAgeMs = 1000.0;
        public const double MinLeadSegmentMeters = 0.05;

        // Hold-then-ease past the bounded lead.
        public const double CoastMaxMs = 1000.0;
        public const double CoastEaseMs = 500.0;
        public const double CoastMaxMeters = 30.0;

        // Teleport gate.
        public const double TeleportPaceMultiple = 2.5;
        public const double TeleportFallbackPaceMps = 60.0;

        public int Count => _count;

        public void Clear()
        {
            _start = 0;
            _count = 0;
        }

        /// <summary>
        /// Append a server-time sample. Equal serverTimeMs overwrites the newest
        /// sample; older times are dropped. A jump beyond teleportMeters from
        /// the newest sample clears first — spawn/respawn otherwise slides
        /// forward from an old start.
        /// </summary>
        public void Add(long serverTimeMs, double latitude, double longitude, double teleportMeters)
        {
            // Samples must arrive in time order: older ones are ignored, and an equal time
            // replaces the position without adding a slot.
            if (_count > 0)
            {
                int newest = Index(_count - 1);
                if (serverTimeMs < _timesMs[newest])
                {
                    return;
                }
                if (serverTimeMs == _timesMs[newest])
                {
                    _latitudes[newest] = latitude;
                    _longitudes[newest] = longitude;
                    return;
                }
                // A clear on teleport restarts the timeline at the new point, so interpolation
                // never slides across the jump.
                if (ApproxMetersBetween(_latitudes[newest], _longitudes[newest], latitude, longitude) > teleportMeters)
                {
                    Clear();
                }
            }

            // When full, the oldest sample is dropped to make room.
            if (_count == Capacity)
            {
                _start = (_start + 1) % Capacity;
                _count--;
            }
            int slot = Index(_count);
            _timesMs[slot] = serverTimeMs;
            _latitudes[slot] = latitude;
            _longitudes[slot] = longitude;
            _count++;
        }

        /// <summary>
        /// Position at renderServerTimeMs: clamps to the oldest sample for
        /// early renders, holds at the newest (no extrapolation) otherwise.
        /// False when empty — callers hold their current drawn position.
        /// </summary>
        public bool TrySample(double renderServerTimeMs, out double latitude, out double longitude)
        {
            latitude = 0;
            longitude = 0;
            if (_count == 0)
            {
                return false;
            }

            int oldest = Index(0);
            int newest = Index(_count - 1);
            if (renderServerTimeMs <= _timesMs[oldest])
            {
                latitude = _latitudes[oldest];
                longitude = _longitudes[oldest];
                return true;
            }
            if (renderServerTimeMs >= _timesMs[newest])
            {
                latitude = _latitudes[newest];
                longitude = _longitudes[newest];
                return true;
            }

            // Searches from newest backward, since render times usually sit near the newest end.
            for (int i = _count - 2; i >= 0; i--)
            {
                int a = Index(i);
                if (renderServerTimeMs < _timesMs[a])
                {
                    continue;
                }
                int b = Index(i + 1);
                double t = (renderServerTimeMs - _timesMs[a]) / (_timesMs[b] - _timesMs[a]);
                latitude = _latitudes[a] + (_latitudes[b] - _latitudes[a]) * t;
                longitude = _longitudes[a] + (_longitudes[b] - _longitudes[a]) * t;
                return true;
            }
            return false; // unreachable: oldest <= render < newest is bracketed above
        }

        /// <summary>
        /// Bounded feed-forward: samples at renderServerTimeMs + min(leadMs,
        /// MaxLeadMs). Past the newest sample the position continues FROM the
        /// newest along the preceding segment's direction, hard-capped at
        /// MaxLeadMeters, and only from a segment younger than 1 s with at
        /// least 5 cm of travel; otherwise it holds at the newest.
        /// </summary>
        public bool TrySampleLead(double renderServerTimeMs, double leadMs, out double latitude, out double longitude)
        {
            if (leadMs <= 0)
            {
                return TrySample(renderServerTimeMs, out latitude, out longitude);
            }

            // The lead beyond MaxLeadMs is ignored; for example, 400 ms asks for render+250 ms.
            double target = renderServerTimeMs + Math.Min(leadMs, MaxLeadMs);
            if (_count == 0)
            {
                latitude = 0;
                longitude = 0;
                return false;
            }

            int newest = Index(_count - 1);
            if (target <= _timesMs[newest])
            {
                // Bracketed or newest-held: TrySample is already bounded to the newest sample.
                return TrySample(target, out latitude, out longitude);
            }

            latitude = _latitudes[newest];
            longitude = _longitudes[newest];
            if (_count < 2)
            {
                return true;
            }

            int priorIndex = Index(_count - 2);
            long segmentAge = _timesMs[newest] - _timesMs[priorIndex];
            double segmentMeters = ApproxMetersBetween(
                _latitudes[priorIndex], _longitudes[priorIndex],
                _latitudes[newest], _longitudes[newest]);
            // Extrapolating from a stale, zero-time or nearly motionless segment would invent
            // motion, so these hold at the newest.
            if (segmentAge <= 0 || segmentAge > MaxLeadSegmentAgeMs || segmentMeters < MinLeadSegmentMeters)
            {
                return true; // stop→go / micro-step / stale: hold at newest
            }

            // Ratio of lead time to segment time; for example, 250 ms ahead on a 500 ms, 4 m
            // segment gives 0.5 and 2 m, within the 20 m cap.
            double leadRatio = Math.Min(target - _timesMs[newest], MaxLeadMs) / segmentAge;
            double leadMetersAtRatio = segmentMeters * leadRatio;
            if (leadMetersAtRatio > MaxLeadMeters)
            {
                leadRatio *= MaxLeadMeters / leadMetersAtRatio;
            }

            latitude += (_latitudes[newest] - _latitudes[priorIndex]) * leadRatio;
            longitude += (_longitudes[newest] - _longitudes[priorIndex]) * leadRatio;
            return true;
        }

        /// <summary>The newest buffered sample (closest correction anchor to drawn).</summary>
        public bool TryNewest(out long serverTimeMs, out double latitude, out double longitude)
        {
            if (_count == 0)
            {
                serverTimeMs = 0;
                latitude = 0;
                longitude = 0;
                return false;
            }

            int newest = Index(_count - 1);
            serverTimeMs = _timesMs[newest];
            latitude = _latitudes[newest];
            longitude = _longitudes[newest];
            return true;
        }

        /// <summary>The sample before newest (segment prior for airborne FF), not an empty-buffer guard.</summary>
        public bool TryPrevious(out long serverTimeMs, out double latitude, out double longitude)
        {
            if (_count < 2)
            {
                serverTimeMs = 0;
                latitude = 0;
                longitude = 0;
                return false;
            }

            int previous = Index(_count - 2);
            serverTimeMs = _timesMs[previous];
            latitude = _latitudes[previous];
            longitude = _longitudes[previous];
            return true;
        }

        public bool TryOldest(out long serverTimeMs)
        {
            if (_count == 0)
            {
                serverTimeMs = 0;
                return false;
            }
            serverTimeMs = _timesMs[Index(0)];
            return true;
        }

        /// <summary>
        /// Teleport gate threshold: the larger of the base distance and
        /// TeleportPaceMultiple × pace × elapsed gap. The pace falls back to
        /// TeleportFallbackPaceMps when unknown; a non-positive gap returns the
        /// base distance.
        /// </summary>
        public static double TeleportThresholdMeters(double baseMeters, double paceMetersPerSecond, double gapSeconds)
        {
            // Written as !(gap > 0) so NaN also returns the base.
            if (!(gapSeconds > 0))
            {
                return baseMeters;
            }
            double pace = paceMetersPerSecond > 0 ? paceMetersPerSecond : TeleportFallbackPaceMps;
            // For example, an unknown pace over a 2 s gap gives 2.5×60×2 = 300 m unless the base
            // is larger.
            return Math.Max(baseMeters, TeleportPaceMultiple * pace * gapSeconds);
        }

        /// <summary>
        /// Coast past the newest sample: the drawn position continues FROM the
        /// newest along the preceding segment, linearly for CoastEaseMs and then
        /// easing out (quadratic) until CoastMaxMs, capped at CoastMaxMeters.
        /// Stale, zero-length or micro segments hold at the newest; any new
        /// sample restarts from the buffered timeline.
        /// </summary>
        public bool TrySampleCoast(double renderServerTimeMs, out double latitude, out double longitude)
        {
            if (_count == 0)
            {
                latitude = 0;
                longitude = 0;
                return false;
            }

            int newest = Index(_count - 1);
            if (renderServerTimeMs <= _timesMs[newest])
            {
                return TrySample(renderServerTimeMs, out latitude, out longitude);
            }

            latitude = _latitudes[newest];
            longitude = _longitudes[newest];
            if (_count < 2)
            {
                return true;
            }

            int priorIndex = Index(_count - 2);
            long segmentAge = _timesMs[newest] - _timesMs[priorIndex];
            double segmentMeters = ApproxMetersBetween(
                _latitudes[priorIndex], _longitudes[priorIndex],
                _latitudes[newest], _longitudes[newest]);
            if (segmentAge <= 0 || segmentAge > MaxLeadSegmentAgeMs || segmentMeters < MinLeadSegmentMeters)
            {
                return true;
            }

            double coastElapsedMs = Math.Min(renderServerTimeMs - _timesMs[newest], CoastMaxMs);
            double easedElapsedMs;
            // Linear until 500 ms, then quadratic ease-out; at the 1000 ms cap the eased time is
            // 500+250 = 750 ms, so motion stops smoothly.
            if (coastElapsedMs <= CoastEaseMs)
            {
                easedElapsedMs = coastElapsedMs;
            }
            else
            {
                double remainder = (coastElapsedMs - CoastEaseMs) / CoastEaseMs;
                easedElapsedMs = CoastEaseMs + CoastEaseMs * (remainder - remainder * remainder / 2.0);
            }

            // For example, a 500 ms, 4 m segment at the 1000 ms cap gives a ratio of 1.5 and 6 m,
            // under the 30 m cap.
            double coastRatio = easedElapsedMs / segmentAge;
            double coastMeters = segmentMeters * coastRatio;
            if (coastMeters > CoastMaxMeters)
            {
                coastRatio *= CoastMaxMeters / coastMeters;
            }

            latitude += (_latitudes[newest] - _latitudes[priorIndex]) * coastRatio;
            longitude += (_longitudes[newest] - _longitudes[priorIndex]) * coastRatio;
            return true;
        }

        private int Index(int logical)
        {
            return (_start + logical) % Capacity;
        }

        public static double ApproxMetersBetween(double latA, double lonA, double latB, double lonB)
        {
            // The longitude scale is taken at the mean latitude; this is a flat approximation for
            // short spans.
            double meanLat = (latA + latB) * 0.5 * Math.PI / 180.0;
            double dLat = (latB - latA) * GeoWalkMath.MetersPerDegree;
            double dLon = (lonB - lonA) * GeoWalkMath.MetersPerDegree * Math.Cos(meanLat);
            return Math.Sqrt(dLat * dLat + dLon * dLon);
        }
    }
}
