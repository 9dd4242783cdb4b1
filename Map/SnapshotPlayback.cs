using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// A scalar adaptive snapshot playback clock: each remote entity plays out at its
    /// own measured snapshot interval instead of a fixed global publish rate.
    ///
    /// <para><see cref="OnSnapshot(long)" /> feeds the snapshot's <c>server_now_unix_ms</c>; the owner passes its
    /// per-frame <c>deltaSeconds</c> to <see cref="Advance(double)" />, which returns the entity's current draw time.</para>
    ///
    /// <para><b>Delay:</b> <c>delay = clamp(1.25 * interval_ms + jitter_margin_ms, 280, 600)</c> where
    /// <c>interval_ms</c> is an EMA (alpha 1/8) of the measured gap between server ticks (gaps above 2000 ms are
    /// ignored), <c>jitter_margin_ms = 80</c>.</para>
    ///
    /// <para><b>Adaptive playback rate:</b> every frame advances by <c>deltaMs * rate</c> (frame delta capped at
    /// 0.1 s) where <c>rate = clamp(1 + error / 500, 0.9, 1.5)</c> and the error is the delayed target time minus
    /// the current draw time. An error beyond 2000 ms hard-snaps the draw time to the target.</para>
    /// </summary>
    public sealed class SnapshotPlayback
    {
        // Starting constants plus the adaptive playback-rate controller's constants.
        public const double MinDelayMs = 280.0;
        public const double MaxDelayMs = 600.0;
        public const double DelayIntervalMultiplier = 1.25;
        public const double JitterMarginMs = 80.0;
        public const double DefaultIntervalMs = 250.0;
        public const double MaxCredibleIntervalMs = 2000.0;
        public const double ResyncTauMs = 500.0;
        public const double MaxFrameDeltaSeconds = 0.1;
        public const double MaxPlaybackRate = 1.5;
        public const double MinPlaybackRate = 0.9;
        /// <summary>Stall detection: no new server tick for this long means the entity is stalled.</summary>
        public const double StallMs = 500.0;
        /// <summary>
        /// Hard-snap cap: an error beyond this is a genuine timebase desync or teleport-class jump,
        /// <c>renderServerMs</c> snaps to the delay target instead of crawling.
        /// </summary>
        public const double HardSnapErrorMs = 2000.0;

        /// <summary>EMA of the measured server-tick interval (ms), negative until the second tick arrives.</summary>
        private double _intervalEmaMs = -1.0;

        /// <summary>The current draw time in the entity's server clock, NaN until the first advance.</summary>
        private double _renderServerMs = double.NaN;

        /// <summary>The newest snapshot's <c>server_now_unix_ms</c>, 0 until the first snapshot.</summary>
        private long _newestServerMs;

        /// <summary>
        /// The local clock is driven only by Advance, so the one-argument OnSnapshot stamps
        /// arrivals with the last advanced time.
        /// </summary>
        private double _localMs;

        /// <summary>Local time the newest snapshot arrived, NaN until the first snapshot.</summary>
        private double _lastArrivalLocalMs = double.NaN;

        public bool HasTime => _newestServerMs > 0;

        /// <summary>Newest snapshot boundary in the entity's server clock.</summary>
        public long NewestServerMs => _newestServerMs;

        /// <summary>The playback delay behind the newest tick.</summary>
        public double DelayMs
        {
            get
            {
                // Example: with no interval yet, 1.25*250+80 = 392.5 ms; a 100 ms interval gives
                // 205, which is clamped up to 280.
                var intervalMs = _intervalEmaMs > 0.0 ? _intervalEmaMs : DefaultIntervalMs;
                var delayMs = DelayIntervalMultiplier * intervalMs + JitterMarginMs;
                return Math.Min(MaxDelayMs, Math.Max(MinDelayMs, delayMs));
            }
        }

        /// <summary>The last frame's error between target time and draw time (ms).</summary>
        public double LastErrorMs { get; private set; }

        /// <summary>True when no server tick arrived for longer than <see cref="StallMs"/>.</summary>
        public bool IsStalled => !double.IsNaN(_lastArrivalLocalMs) && _localMs - _lastArrivalLocalMs > StallMs;

        /// <summary>The last frame's playback rate.</summary>
        public double LastRate { get; private set; } = 1.0;

        /// <summary>Record a snapshot arriving at the current local time.</summary>
        public void OnSnapshot(long serverNowUnixMs) => OnSnapshot(serverNowUnixMs, _localMs);

        /// <summary>
        /// Record a snapshot and its local arrival time; older or repeated server times are ignored.
        /// </summary>
        public void OnSnapshot(long serverNowUnixMs, double arrivalLocalMs)
        {
            // Zero or negative server times never register, because _newestServerMs starts at 0.
            if (serverNowUnixMs <= _newestServerMs)
            {
                return;
            }

            if (_newestServerMs > 0)
            {
                var intervalMs = serverNowUnixMs - _newestServerMs;
                // Long gaps such as a pause still advance the newest tick but are kept out of the
                // average.
                if (intervalMs <= MaxCredibleIntervalMs)
                {
                    // Example: EMA 250 and gap 330 gives (1750+330)/8 = 260 ms.
                    _intervalEmaMs = _intervalEmaMs < 0
                        ? intervalMs
                        : ((_intervalEmaMs * 7.0) + intervalMs) / 8.0;
                }
            }

            _newestServerMs = serverNowUnixMs;
            _lastArrivalLocalMs = arrivalLocalMs;
        }

        /// <summary>
        /// Local time since the last arrival is added, so the target keeps moving between snapshots
        /// instead of freezing.
        /// </summary>
        private double TargetMs =>
            _newestServerMs - DelayMs + (double.IsNaN(_lastArrivalLocalMs) ? 0.0 : _localMs - _lastArrivalLocalMs);

        /// <summary>
        /// Advance the draw time by one frame, deriving local time from the frame delta.
        /// </summary>
        public double Advance(double deltaSeconds) => Advance(deltaSeconds, _localMs + (Math.Max(0.0, deltaSeconds) * 1000.0));

        /// <summary>
        /// Advance the draw time on one known local timebase: the first call and errors beyond
        /// <see cref="HardSnapErrorMs"/> snap to the target, otherwise the rate controller closes the error.
        /// </summary>
        public double Advance(double deltaSeconds, double localNowMs)
        {
            if (deltaSeconds < 0)
            {
                deltaSeconds = 0;
            }

            _localMs = localNowMs;
            // Capping the frame delta stops a long hitch from jumping the draw time forward.
            var deltaMs = Math.Min(deltaSeconds, MaxFrameDeltaSeconds) * 1000.0;
            var targetMs = TargetMs;
            if (double.IsNaN(_renderServerMs))
            {
                _renderServerMs = targetMs;
                LastRate = 1.0;
                LastErrorMs = 0.0;
                return _renderServerMs;
            }

            var errorMs = targetMs - _renderServerMs;
            LastErrorMs = errorMs;
            if (Math.Abs(errorMs) > HardSnapErrorMs)
            {
                _renderServerMs = targetMs;
                LastRate = 1.0;
                return _renderServerMs;
            }

            // Example: +100 ms of error gives rate 1.2; -100 ms gives 0.8, which is floored at
            // 0.9, so catching up is faster than slowing down.
            var rate = errorMs > 0.0
                ? Math.Min(MaxPlaybackRate, 1.0 + (errorMs / ResyncTauMs))
                : Math.Max(MinPlaybackRate, 1.0 + (errorMs / ResyncTauMs));
            LastRate = rate;
            _renderServerMs += deltaMs * rate;
            return _renderServerMs;
        }

        /// <summary>
        /// Drop all sync state (zone crossing).
        /// </summary>
        public void Reset()
        {
            _intervalEmaMs = -1.0;
            _newestServerMs = 0;
            _renderServerMs = double.NaN;
            _localMs = 0.0;
            _lastArrivalLocalMs = double.NaN;
            LastRate = 1.0;
            LastErrorMs = 0.0;
        }
    }
}
