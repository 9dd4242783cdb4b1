/*
 * Tests for PartyRoster.Apply, which takes a party id, an account id, a version and members.
 * Lookups by name ignore case. A lower version for the same party id is refused, while an equal
 * version or a different party id is accepted. An empty id with null members clears the roster.
 * Members builds the list with "acc-" account ids and marks the named leader.
 */
using WalkingSkeleton.Party;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class PartyTests
    {
        static PartyMember[] Members(string leader, params string[] names)
        {
            var members = new PartyMember[names.Length];
            for (var i = 0; i < names.Length; i++)
                members[i] = new PartyMember { AccountId = "acc-" + names[i], Username = names[i], IsLeader = names[i] == leader };
            return members;
        }

        [Fact]
        public void RosterAppliesFindsAndNamesTheLeader()
        {
            var roster = new PartyRoster();
            Assert.True(roster.Apply("p1", "acc-Bo", 3, Members("Bo", "Ann", "Bo")));
            Assert.True(roster.InParty);
            Assert.Equal(3, roster.Version);
            // Find and IsLeader match usernames regardless of case. An unknown name gives null.
            Assert.Equal("Ann", roster.Find("ANN").Username);
            Assert.Null(roster.Find("Cy"));
            Assert.Equal("Bo", roster.Leader.Username);
            Assert.True(roster.IsLeader("bo"));
            Assert.False(roster.IsLeader("Ann"));
        }

        [Fact]
        public void StalePushHopAndClearSentinel()
        {
            var roster = new PartyRoster();
            roster.Apply("p1", "acc-Ann", 5, Members("Ann", "Ann"));
            // "P1" counts as the same party as "p1", so version 4 after 5 is refused and the
            // roster keeps one member. Version 5 again is accepted.
            Assert.False(roster.Apply("P1", "acc-Ann", 4, Members("Ann", "Ann", "Bo")));
            Assert.Single(roster.Members);
            Assert.True(roster.Apply("p1", "acc-Ann", 5, Members("Ann", "Ann", "Bo")));
            Assert.Equal(2, roster.Members.Count);

            // A different party id is taken even though its version 1 is lower than 5.
            Assert.True(roster.Apply("p2", "acc-Cy", 1, Members("Cy", "Cy")));
            Assert.Equal("p2", roster.PartyId);
            Assert.Equal(1, roster.Version);

            // Clearing resets the version to 0. A following apply with a null id returns false.
            Assert.True(roster.Apply("", "", 9, null));
            Assert.False(roster.InParty);
            Assert.Empty(roster.Members);
            Assert.Equal(0, roster.Version);
            Assert.False(roster.Apply(null, "", 9, null));
        }
    }
}
