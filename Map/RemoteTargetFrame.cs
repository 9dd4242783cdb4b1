using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Per-render-frame target-position cache: the presentation
    /// render loop captures each drawn being/player marker's geo position once
    /// per drawn-position pass (BeginCapture → Add for every drawn marker →
    /// Seal), and readers query that same frame. An Add after Seal throws —
    /// a gate assertion, not a silent adjustment.
    /// </summary>
    public sealed class RemoteTargetFrame : ITargetPositionSource
    {
        private readonly Dictionary<string, (double lat, double lon)> _positions =
            new Dictionary<string, (double, double)>();
        private bool _sealed;

        /// <summary>
        /// Clears last frame's values (stale ids must return false, never the
        /// live frame — the dict is per-frame, not global). Reopens capture.
        /// </summary>
        public void BeginCapture()
        {
            // Clearing at the start keeps ids from an earlier frame from being read as current.
            _sealed = false;
            _positions.Clear();
        }

        /// <summary>Record one live instance's drawn position. Throws after Seal.</summary>
        public void Add(string entityId, double latitude, double longitude)
        {
            if (_sealed)
            {
                throw new InvalidOperationException("The remote target frame is sealed.");
            }
            // Null or empty ids are skipped silently; a duplicate id keeps the last position
            // added.
            if (string.IsNullOrEmpty(entityId))
            {
                return;
            }
            _positions[entityId] = (latitude, longitude);
        }

        /// <summary>Freeze the frame; subsequent Add calls throw (assertion).</summary>
        public void Seal()
        {
            _sealed = true;
        }

        /// <summary>
        /// Drawn position for an id captured this frame; false (and zeros) when
        /// the id is null or was not captured.
        /// </summary>
        public bool TryDrawn(string entityId, out double latitude, out double longitude)
        {
            if (entityId != null && _positions.TryGetValue(entityId, out var p))
            {
                latitude = p.lat;
                longitude = p.lon;
                return true;
            }
            latitude = 0.0;
            longitude = 0.0;
            return false;
        }
    }
}
