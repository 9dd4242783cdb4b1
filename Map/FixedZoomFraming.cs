using System;
using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Framing: a fixed horizontal ground span on every map with a
    /// tall phone crop. Pure math (plus Mathf.Clamp); the viewport owns the
    /// desktop/phone layout decision.
    /// </summary>
    public static class FixedZoomFraming
    {
        public const double GroundWidthMeters = 275.0;
        public const double DesktopWalkCircleFraction = 0.92;
        public const float DefaultOrthoSize = 2.5f;
        public const float MinOrthoSize = 1f;
        public const float MaxOrthoSize = 12f;

        /// <summary>
        /// Desktop frames 92% of the walk circle's diameter; for example, a 150 m radius gives 276
        /// m. Phone, or a radius that is non-positive or NaN, uses the fixed 275 m.
        /// </summary>
        public static double GroundWidthMetersFor(bool desktopLayout, double walkRadiusMeters)
        {
            if (!desktopLayout
                || walkRadiusMeters <= 0
                || double.IsNaN(walkRadiusMeters))
            {
                return GroundWidthMeters;
            }
            return 2.0 * walkRadiusMeters * DesktopWalkCircleFraction;
        }

        /// <summary>
        /// orthoSize so the ground span fits the horizontal axis. With
        /// fitToHorizontal = aspect ≤ 1 the square of side ortho×2 is the
        /// inscribed circle of the camera rect (phone crop is square); wider
        /// viewports pin the horizontal axis and exceed the circle vertically.
        /// </summary>
        public static float OrthoSize(double groundWidthWorldUnits, float aspect)
        {
            // Capping the aspect at 1 makes portrait screens fit the width; for example, a
            // 275-unit width at aspect 0.5 gives 275, then clamped to 12.
            float fitToHorizontal = Math.Min(aspect, 1f);
            if (groundWidthWorldUnits <= 0 || fitToHorizontal <= 0f)
            {
                return DefaultOrthoSize;
            }
            return Mathf.Clamp(
                (float)(groundWidthWorldUnits / (2f * fitToHorizontal)),
                MinOrthoSize,
                MaxOrthoSize);
        }
    }
}
