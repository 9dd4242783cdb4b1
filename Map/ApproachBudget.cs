/*
 * Estimates seconds to cover a distance at a speed, adding fixed allowances and never returning
 * less than the floor.
 */
using System;

namespace WalkingSkeleton.Map
{
    public static class ApproachBudget
    {
        public const double FloorSeconds = 6.5;
        public const double RttAllowanceSeconds = 1.0;
        public const double MarginSeconds = 2.0;

        public static double Seconds(double distanceMeters, double speedMetersPerSecond)
        {
            // The negated comparisons also reject NaN, so NaN, zero, negative or infinite inputs
            // all yield the floor.
            if (!(distanceMeters > 0.0) ||
                !(speedMetersPerSecond > 0.0) ||
                double.IsInfinity(distanceMeters) ||
                double.IsInfinity(speedMetersPerSecond))
            {
                return FloorSeconds;
            }

            // Example: 20 m at 4 m/s gives 5 + 1 + 2 = 8 s.
            double estimate = (distanceMeters / speedMetersPerSecond) +
                              RttAllowanceSeconds +
                              MarginSeconds;
            return Math.Max(FloorSeconds, estimate);
        }
    }
}
