/*
 * Checks GameEventView's formatting helpers: millisecond clocks and countdowns, rank and progress
 * text, clamped fractions, compact amounts, and reward, pinning and podium choices.
 */
using WalkingSkeleton.GameEvents;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class GameEventsTests
    {
        [Fact]
        public void ClockAndCountdownLine()
        {
            // 90061000 ms is one day plus 3661 s, so the day count leads and 01:01:01 follows;
            // partial seconds are dropped and negative times show zero.
            Assert.Equal("1d 01:01:01", GameEventView.Clock(90061000));
            Assert.Equal("00:59:59", GameEventView.Clock(3599999));
            Assert.Equal("00:00:00", GameEventView.Clock(-5000));
            // The arguments read as state, outcome, start, end and now: a scheduled event counts
            // to its start (60000 - 0), and a live one to its end (120000 - 90000 = 30 s).
            Assert.Equal("Starts in 00:01:00", GameEventView.CountdownLine("scheduled", null, 60000, 120000, 0));
            Assert.Equal("Ends in 00:00:30", GameEventView.CountdownLine("live", null, 0, 120000, 90000));
            Assert.Equal("Ended · rewards sent", GameEventView.CountdownLine("ended", "settled", 0, 1000, 1000));
            Assert.Equal("Cancelled", GameEventView.CountdownLine("ended", "cancelled", 0, 1000, 2000));
            // An ended event whose outcome is neither settled nor cancelled gets the counting
            // line.
            Assert.Equal("Ended · counting final points", GameEventView.CountdownLine("ended", "mystery", 0, 1000, 2000));
        }

        [Fact]
        public void RankProgressFractionAndBand()
        {
            Assert.Equal("1,234", GameEventView.Rank(1234));
            Assert.Equal("Unranked", GameEventView.Rank(0));
            // Progress clamps the amount into 0 to the goal before adding thousands separators.
            Assert.Equal("1,000/1,000", GameEventView.Progress(1500, 1000));
            Assert.Equal("0/1,000", GameEventView.Progress(-5, 1000));
            // A goal of 0 counts as complete, and fractions clamp into 0 to 1.
            Assert.Equal(1f, GameEventView.Fraction(5, 0));
            Assert.Equal(0f, GameEventView.Fraction(-1, 10));
            Assert.Equal(0.25f, GameEventView.Fraction(25, 100));
            Assert.Equal(1f, GameEventView.Fraction(200, 100));
            Assert.Equal("4-10", GameEventView.Band(4, 10));
            Assert.Equal("3", GameEventView.Band(3, 3));
        }

        [Fact]
        public void AmountsFloorToOneDecimal()
        {
            Assert.Equal("9,999", GameEventView.Amount(9999));
            // Large amounts are cut, not rounded, to one decimal with k or M, and a trailing .0 is
            // dropped: 150999 is 150k and 1999999 is 1.9M.
            Assert.Equal("12.3k", GameEventView.Amount(12345));
            Assert.Equal("12k", GameEventView.Amount(12000));
            Assert.Equal("150k", GameEventView.Amount(150999));
            Assert.Equal("1.9M", GameEventView.Amount(1999999));
        }

        [Fact]
        public void RewardTextsPinAndPodium()
        {
            Assert.Equal(10, GameEventView.PaidPlaces(new[] { 3, 10, 5 }));
            Assert.Equal(0, GameEventView.PaidPlaces(null));
            Assert.Equal("This event has no ranking rewards.", GameEventView.RewardsIntro(0, 100));
            Assert.Equal("Ranking rewards go to the top player.", GameEventView.RewardsIntro(1, 1));
            Assert.Equal("Ranking rewards go to the top 1,000 players with at least 500 points.",
                GameEventView.RewardsIntro(1000, 500));
            Assert.False(GameEventView.PinMine(3, new[] { 1, 2, 3 }));
            Assert.True(GameEventView.PinMine(4, new[] { 1, 2, 3 }));
            // A rank of 0 is pinned even when 0 is in the shown list.
            Assert.True(GameEventView.PinMine(0, new[] { 0 }));
            Assert.Equal(2, GameEventView.Podium(2));
            Assert.Equal(0, GameEventView.Podium(4));
        }
    }
}
