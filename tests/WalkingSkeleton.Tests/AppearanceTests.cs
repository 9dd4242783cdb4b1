/*
 * Checks Gear's value rules: Key joins the five slots with '|' and writes null as empty, so null
 * and "" slots compare and hash alike. Slot position matters, and the default Gear equals None and
 * is empty.
 */
using WalkingSkeleton.Appearance;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class AppearanceTests
    {
        [Fact]
        public void GearKeyEqualityHashAndEmptyOutfit()
        {
            var outfit = new Gear("a", null, "w", "", null);
            Assert.Equal("a||w||", outfit.Key);
            Assert.True(outfit == new Gear("a", "", "w", null, ""));
            Assert.Equal(outfit.GetHashCode(), new Gear("a", "", "w", "", "").GetHashCode());
            Assert.NotEqual(outfit, new Gear("a", "w", "", "", ""));
            Assert.True(default(Gear) == Gear.None);
            Assert.True(default(Gear).IsEmpty);
            Assert.False(outfit.IsEmpty);
        }
    }
}
