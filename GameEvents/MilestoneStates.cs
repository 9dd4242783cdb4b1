/*
 * Holds milestone reward state strings as named constants, so comparisons can use one spelling
 * instead of repeated literals.
 */
namespace WalkingSkeleton.GameEvents
{
    public static class MilestoneStates
    {
        public const string NotReached = "not_reached";
        public const string Claimable = "claimable";
        public const string LockedUntilEnd = "locked_until_end";
        public const string Claimed = "claimed";
        public const string Mailed = "mailed";
    }
}
