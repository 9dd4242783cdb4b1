namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Visibility-window hysteresis: a being leaving the
    /// fog bubble is held visible for ExitMarginMeters of extra world before
    /// its marker hides, so noisy edge walks don't flicker.
    /// </summary>
    public static class FogGate
    {
        public const double ExitMarginMeters = 8.0;

        /// <summary>New visibility given the current one and the being's distance from the bubble center.</summary>
        public static bool NextVisible(bool currentlyVisible, double distanceMeters, double radiusMeters)
        {
            // Hysteresis: a marker becomes visible at the radius but stays visible out to radius+8
            // m, so a being at 104 m with a 100 m radius keeps its current state.
            double threshold = currentlyVisible ? radiusMeters + ExitMarginMeters : radiusMeters;
            return distanceMeters <= threshold;
        }
    }
}
