/*
 * Static helpers deciding when a position jump warrants a rebase, when clamping may resume
 * afterward, and how to pull a camera back inside a circle or box.
 */
using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Geometry and rebase policy for keeping the follow camera on its leash.
    /// </summary>
    public static class CameraLeashPolicy
    {
        /// <summary>
        /// The comparison is strict, so nothing applies on the resume frame itself; a resume frame
        /// of 10 first allows frame 11.
        /// </summary>
        public static bool CanApplyAfterRebase(int currentFrame, int resumeAfterFrame)
        {
            return currentFrame > resumeAfterFrame;
        }

        public static bool ShouldRebaseForAuthoritativeDiscontinuity(
            double selfDeltaMeters,
            double roamDeltaMeters,
            double thresholdMeters)
        {
            // Any non-finite or negative delta, or a non-positive threshold, vetoes a rebase
            // rather than forcing one.
            if (!double.IsFinite(selfDeltaMeters) || selfDeltaMeters < 0.0)
            {
                return false;
            }

            if (!double.IsFinite(roamDeltaMeters) || roamDeltaMeters < 0.0)
            {
                return false;
            }

            if (!double.IsFinite(thresholdMeters) || thresholdMeters <= 0.0)
            {
                return false;
            }

            // Either delta exceeding the threshold triggers a rebase; a delta equal to it does
            // not.
            return selfDeltaMeters > thresholdMeters ||
                   roamDeltaMeters > thresholdMeters;
        }

        public static Vector2 ClampToRadius(
            Vector2 cameraPosition,
            Vector2 center,
            float radius)
        {
            Vector2 offset = cameraPosition - center;
            // The squared comparison skips a square root; points inside or on the circle return
            // unchanged.
            if (offset.sqrMagnitude <= radius * radius)
            {
                return cameraPosition;
            }

            // Example: center (0,0), radius 5, camera (6,8) has length 10 and becomes (3,4).
            return center + (offset.normalized * radius);
        }

        public static Vector2 ClampToBox(
            Vector2 cameraPosition,
            Vector2 center,
            float halfWidth,
            float halfHeight)
        {
            return new Vector2(
                Mathf.Clamp(cameraPosition.x, center.x - halfWidth, center.x + halfWidth),
                Mathf.Clamp(cameraPosition.y, center.y - halfHeight, center.y + halfHeight));
        }
    }
}
