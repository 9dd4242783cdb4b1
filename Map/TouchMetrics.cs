/*
 * Returns dpi/160 as a touch scale, at least 1; a dpi of zero or below gives 1.
 */
using System;

namespace WalkingSkeleton.Map
{
    public static class TouchMetrics
    {
        public const float BaselineDpi = 160f;

        public static float Scale(float dpi)
        {
            return dpi <= 0 ? 1f : Math.Max(1f, dpi / BaselineDpi);
        }
    }
}
