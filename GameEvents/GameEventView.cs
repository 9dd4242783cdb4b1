/*
 * Turns raw event numbers from the caller into display text for an event screen, such as clocks,
 * countdown lines, ranks, progress, reward bands, amounts and reward intro sentences. All methods
 * are static and keep no state, and numbers use the invariant culture so output does not change
 * with the device locale. CountdownLine builds on Clock, Amount builds on the private Trim, and
 * PaidPlaces produces the count that RewardsIntro takes.
 */
using System;
using System.Globalization;

namespace WalkingSkeleton.GameEvents
{
    /// Presentation-only helpers. These only format values they are given.
    public static class GameEventView
    {
        public static string Clock(long milliseconds)
        {
            // Negative inputs clamp to zero and leftover milliseconds are dropped; for example
            // 90061000 ms gives 90061 s, which is 1 day, 1 hour, 1 minute and 1 second, shown as
            // "1d 01:01:01".
            long seconds = Math.Max(0, milliseconds) / 1000;
            long days = seconds / 86400;
            long hours = (seconds % 86400) / 3600;
            long minutes = (seconds % 3600) / 60;
            long secs = seconds % 60;
            string clock = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secs);
            return days > 0 ? string.Format("{0}d {1}", days, clock) : clock;
        }

        /// Settlement states are server-owned; an unknown state never promises a payout.
        public static string CountdownLine(string status, string settlementState,
            long startsAtUnixMs, long endsAtUnixMs, long nowUnixMs)
        {
            // Phases are checked in time order, and once the end time has passed the text depends
            // only on the settlement state, so the status argument never changes the result.
            if (nowUnixMs < startsAtUnixMs) return "Starts in " + Clock(startsAtUnixMs - nowUnixMs);
            if (nowUnixMs < endsAtUnixMs) return "Ends in " + Clock(endsAtUnixMs - nowUnixMs);
            switch (settlementState)
            {
                case "settled": return "Ended · rewards sent";
                case "paying": return "Ended · sending rewards";
                case "review": return "Ended · results being checked";
                case "cancelled": return "Cancelled";
                default: return "Ended · counting final points";
            }
        }

        public static string Rank(int rank)
        {
            // Zero and negative ranks read as "Unranked", while positive ranks get thousands
            // separators, so 1234 becomes "1,234".
            return rank > 0 ? rank.ToString("N0", CultureInfo.InvariantCulture) : "Unranked";
        }

        public static string Progress(long points, long target)
        {
            // Shown points are clamped between 0 and the target, so 1500 of 1000 reads
            // "1,000/1,000".
            return Math.Max(0L, Math.Min(points, target)).ToString("N0", CultureInfo.InvariantCulture)
                + "/" + target.ToString("N0", CultureInfo.InvariantCulture);
        }

        public static float Fraction(long points, long target)
        {
            // A zero or negative target counts as complete, which also avoids dividing by zero.
            if (target <= 0) return 1f;
            if (points <= 0) return 0f;
            return points >= target ? 1f : (float)points / target;
        }

        public static string Band(int fromRank, int toRank)
        {
            // A band whose ends are equal or reversed shows only its start rank.
            return fromRank < toRank
                ? fromRank.ToString(CultureInfo.InvariantCulture) + "-"
                  + toRank.ToString(CultureInfo.InvariantCulture)
                : fromRank.ToString(CultureInfo.InvariantCulture);
        }

        public static string Amount(long amount)
        {
            // Below 10,000 the full number is shown; 12345 goes to Trim(12.345) and gives "12.3k",
            // and 2500000 gives "2.5M".
            if (amount < 10000) return amount.ToString("N0", CultureInfo.InvariantCulture);
            if (amount < 1000000) return Trim(amount / 1000d) + "k";
            return Trim(amount / 1000000d) + "M";
        }

        /// How far down the board the rewards reach. The client never invents a cutoff.
        public static int PaidPlaces(int[] bandEnds)
        {
            // A null or empty array gives 0, which RewardsIntro treats as no rewards.
            int deepest = 0;
            if (bandEnds == null) return deepest;
            foreach (int end in bandEnds)
            {
                if (end > deepest) deepest = end;
            }
            return deepest;
        }

        public static string RewardsIntro(int paidPlaces, long minPoints)
        {
            if (paidPlaces <= 0) return "This event has no ranking rewards.";
            string who = paidPlaces == 1
                ? "the top player"
                : "the top " + paidPlaces.ToString("N0", CultureInfo.InvariantCulture) + " players";
            // A minimum of 1 point or less adds no points clause.
            if (minPoints <= 1) return "Ranking rewards go to " + who + ".";
            return "Ranking rewards go to " + who + " with at least "
                + minPoints.ToString("N0", CultureInfo.InvariantCulture) + " points.";
        }

        public static bool PinMine(int myRank, int[] shownRanks)
        {
            // True means the player's rank is not among the shown ranks, and an unranked player
            // (rank 0 or below) never matches, so the result is true.
            if (shownRanks == null) return true;
            foreach (var rank in shownRanks)
            {
                if (rank == myRank && myRank > 0) return false;
            }
            return true;
        }

        /// Places 1 to 3 only; every other rank gives 0.
        public static int Podium(int rank)
        {
            return rank >= 1 && rank <= 3 ? rank : 0;
        }

        /// One decimal, floored; whole numbers and values from 100 up drop the decimal.
        private static string Trim(double value)
        {
            // Flooring keeps values from rounding up, and from 100 up only the floored whole part
            // prints, so 999999 reads "999k" rather than "1000k"; likewise 12.04 floors to 12.0
            // and prints "12".
            double floored = Math.Floor(value * 10) / 10;
            return floored >= 100 || Math.Abs(floored - Math.Round(floored)) < 0.05
                ? Math.Floor(value).ToString("0", CultureInfo.InvariantCulture)
                : floored.ToString("0.0", CultureInfo.InvariantCulture);
        }
    }
}
