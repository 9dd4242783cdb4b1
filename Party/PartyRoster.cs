using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Party
{
    /// <summary>
    /// One member of the party as carried on a roster: account, username, health,
    /// combat and online state, and whether the member holds the leader seat.
    /// </summary>
    public sealed class PartyMember
    {
        public string AccountId = "";
        public string Username = "";
        public int Hp;
        public int MaxHp;
        public bool InCombat;
        public bool Online;
        public bool IsLeader;
    }

    /// <summary>
    /// A game's local view of its party. Apply replaces this wholesale — a roster payload
    /// is the authoritative whole, never a diff.
    ///
    /// Version is monotonic per partyId: pushes older than the last-seen version for the
    /// same party are discarded. partyId:"" is the not-engaged sentinel — apply it and the
    /// party is cleared.
    /// </summary>
    public sealed class PartyRoster
    {
        public string PartyId { get; private set; } = "";
        public string LeaderAccountId { get; private set; } = "";
        public long Version { get; private set; }
        private readonly List<PartyMember> _members = new List<PartyMember>();
        public IReadOnlyList<PartyMember> Members => _members;

        /// <summary>True when this section is engaged in a party.</summary>
        public bool InParty => PartyId.Length > 0;

        /// <summary>
        /// Apply a new authoritative roster. Returns false (no change) for a stale
        /// same-party push; a different partyId always wins (the user hopped parties).
        /// </summary>
        public bool Apply(string partyId, string leaderAccountId, long version,
            IEnumerable<PartyMember> members)
        {
            // A null partyId is treated like "", so it clears the party rather than throwing.
            if (partyId == null) partyId = "";
            if (partyId.Length == 0)
            {
                if (!InParty) return false; // already clear — not a state change
                Clear();
                return true;
            }
            // Party ids match ignoring case, so "ABC" and "abc" count as one party for the stale
            // check. An equal version is not stale and is applied again, so a repeated push still
            // returns true.
            if (string.Equals(partyId, PartyId, StringComparison.OrdinalIgnoreCase) && version < Version)
                return false; // stale for the same party
            PartyId = partyId;
            LeaderAccountId = leaderAccountId ?? "";
            Version = version;
            _members.Clear();
            // The roster keeps the member objects it is given, not copies, and keeps duplicates
            // and their order as sent. Null members leave an empty roster.
            if (members != null) _members.AddRange(members);
            return true;
        }

        public void Clear()
        {
            PartyId = "";
            LeaderAccountId = "";
            // Resetting to 0 means the next party, even one with the same id, accepts any version
            // of 0 or more.
            Version = 0;
            _members.Clear();
        }

        /// <summary>Member by username, null if absent.</summary>
        public PartyMember Find(string username)
        {
            if (string.IsNullOrEmpty(username)) return null;
            foreach (PartyMember m in _members)
                if (string.Equals(m.Username, username, StringComparison.OrdinalIgnoreCase)) return m;
            return null;
        }

        public bool Contains(string username) => Find(username) != null;
        /// <summary>True when the given username is on the roster and holds the leader seat.</summary>
        public bool IsLeader(string selfUsername)
        {
            // An unknown, null or empty username yields false, never an exception.
            PartyMember me = Find(selfUsername);
            return me != null && me.IsLeader;
        }
        public PartyMember Leader
        {
            get
            {
                // Leader follows the members' IsLeader flags, not LeaderAccountId. It returns the
                // first flagged member, or null when none is flagged.
                foreach (PartyMember m in _members)
                    if (m.IsLeader) return m;
                return null;
            }
        }
    }
}
