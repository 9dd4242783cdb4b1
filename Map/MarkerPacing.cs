using System;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Drawn-marker pacing ("a received owner position
    /// glides the marker toward it — motion data absorbs the 500 ms tick"):
    /// converts the drawn gap into world-units/second for
    /// PlayerMarker.GlideToward. Unity-free.
    /// </summary>
    public static class MarkerPacing
    {
        /// <summary>
        /// A gap remaining when a snapshot lands closes over this window, unless
        /// the steady pace is already faster.
        /// </summary>
        public const float CatchupWindowSeconds = 0.3f;

        /// <summary>
        /// The blended catch-up speed never exceeds this multiple of the steady
        /// pace (or of the fallback pace when no pace is known).
        /// </summary>
        public const float CatchupCapMultiplier = 3f;

        /// <summary>
        /// Non-positive gaps move at the steady pace (never negative); otherwise
        /// the larger of the pace and the gap closed over the catch-up window.
        /// </summary>
        public static float SpeedUnitsPerSecond(float gapUnits, float paceUnitsPerSecond)
        {
            if (gapUnits <= 0)
            {
                return Math.Max(0f, paceUnitsPerSecond);
            }
            // For example, a 0.9-unit gap closes over 0.3 s at 3 units/s unless the pace is
            // faster.
            return Math.Max(paceUnitsPerSecond, gapUnits / CatchupWindowSeconds);
        }

        /// <summary>
        /// Catch-up speed capped at <see cref="CatchupCapMultiplier"/> × pace.
        /// <paramref name="paceUnitsPerSecond"/> may be 0 before the being is
        /// associated; the cap then uses the fallback pace.
        /// </summary>
        public static float BlendedSpeedUnitsPerSecond(float gapUnits, float paceUnitsPerSecond, float fallbackPaceUnitsPerSecond)
        {
            // Only the cap uses the fallback; the catch-up itself still uses the raw pace, so a 0
            // pace with a zero gap gives 0.
            float pace = paceUnitsPerSecond > 0f ? paceUnitsPerSecond : fallbackPaceUnitsPerSecond;
            float cap = Math.Max(0f, pace) * CatchupCapMultiplier;
            float catchup = SpeedUnitsPerSecond(gapUnits, paceUnitsPerSecond);
            return Math.Min(catchup, cap);
        }
    }
}
