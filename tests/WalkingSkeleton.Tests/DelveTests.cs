/*
 * Checks DelveRooms' text helpers: area codes map to a room kind, display name and interior art
 * code, and HudLine builds the run's status line from stage, wave, wave count, boss flag and two
 * millisecond times.
 */
using WalkingSkeleton.Delve;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class DelveTests
    {
        [Fact]
        public void RoomKindAreaNameAndArtFromAreaCodes()
        {
            Assert.True(DelveRooms.IsDelve("delve"));
            Assert.False(DelveRooms.IsDelve("Delve"));
            Assert.Equal("chamber", DelveRooms.KindOf("chamber_3"));
            Assert.Equal("passage", DelveRooms.KindOf("passage_1"));
            Assert.Equal("passage", DelveRooms.KindOf(null));
            Assert.Equal("boss_hall", DelveRooms.KindOf("boss_hall"));
            // A numbered boss_hall_2 gives an empty kind, while chamber_3 keeps its base kind and
            // null counts as passage.
            Assert.Equal("", DelveRooms.KindOf("boss_hall_2"));
            Assert.Equal("Boss Hall", DelveRooms.AreaName("boss_hall"));
            Assert.Equal("", DelveRooms.AreaName("vault"));
            Assert.Equal("delve_chamber", DelveRooms.InteriorArtCode("chamber"));
            Assert.Equal("delve_passage", DelveRooms.InteriorArtCode(""));
        }

        [Fact]
        public void HudLineShowsWavesBossAndTerminalStages()
        {
            Assert.Equal("Wave 2 of 5", DelveRooms.HudLine("active", 2, 5, false, 0, 0));
            // A wave past the total shows as the last wave with the extra text; wave 0 shows
            // nothing.
            Assert.Equal("Wave 5 of 5 — the ground heaves", DelveRooms.HudLine("active", 6, 5, false, 0, 0));
            Assert.Equal("", DelveRooms.HudLine("active", 0, 5, false, 0, 0));
            Assert.Equal("The Gravemaw has risen", DelveRooms.HudLine("active", 2, 5, true, 0, 0));
            // The countdown is the fifth argument minus the sixth, rounded up: 2500 ms shows 3 s,
            // 1 ms shows 1 s, and a negative gap shows collapsing.
            Assert.Equal("Cleared! The cave collapses in 3 s", DelveRooms.HudLine("cleared", 5, 5, false, 12500, 10000));
            Assert.Equal("Cleared! The cave collapses in 1 s", DelveRooms.HudLine("cleared", 5, 5, false, 10001, 10000));
            Assert.Equal("Cleared! The cave is collapsing", DelveRooms.HudLine("cleared", 5, 5, false, 9000, 10000));
            Assert.Equal("Cleared!", DelveRooms.HudLine("cleared", 5, 5, true, 0, 10000));
            Assert.Equal("Your party has fallen", DelveRooms.HudLine("wiped", 2, 5, true, 0, 0));
            Assert.Equal("The cave is collapsing", DelveRooms.HudLine("abandoned", 2, 5, false, 0, 0));
        }
    }
}
