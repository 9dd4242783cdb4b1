using System;

namespace WalkingSkeleton.Delve
{
    /// <summary>Pure rules for the Delve dungeon-run instance: room kinds from
    /// area codes, area names, interior art codes and HUD text. Deterministic —
    /// no Unity engine types.</summary>
    public static class DelveRooms
    {
        public const string DefinitionCode = "delve";
        public const string KindPassage = "passage";
        public const string KindChamber = "chamber";
        public const string KindBossHall = "boss_hall";

        public const string StageActive = "active";
        public const string StageCleared = "cleared";
        public const string StageWiped = "wiped";
        public const string StageAbandoned = "abandoned";

        public static bool IsDelve(string definitionCode)
        {
            return string.Equals(definitionCode, DefinitionCode, StringComparison.Ordinal);
        }

        /// <summary>Room kind from an area code: chamber_* / passage_* /
        /// boss_hall; a missing code is a passage, unknown codes map to "".</summary>
        public static string KindOf(string areaCode)
        {
            // A null or empty area code counts as a passage. This keeps the art lookup on the
            // passage art.
            if (string.IsNullOrEmpty(areaCode)) return KindPassage;
            // The boss hall must match exactly, with no prefix, unlike the other kinds.
            if (string.Equals(areaCode, KindBossHall, StringComparison.Ordinal)) return KindBossHall;
            if (areaCode.StartsWith("chamber_", StringComparison.Ordinal)) return KindChamber;
            if (areaCode.StartsWith("passage_", StringComparison.Ordinal)) return KindPassage;
            return "";
        }

        public static string AreaName(string kind)
        {
            switch (kind)
            {
                case KindPassage: return "Passage";
                case KindChamber: return "Chamber";
                case KindBossHall: return "Boss Hall";
                default: return "";
            }
        }

        /// <summary>Display-only interior scene art reference. Unknown kinds
        /// fall back to the passage art.</summary>
        public static string InteriorArtCode(string kind)
        {
            // AreaName returns "" only for kinds it does not know, so this treats any unrecognised
            // kind, null included, as a passage.
            string normalized = AreaName(kind).Length > 0 ? kind : KindPassage;
            return "delve_" + normalized;
        }

        /// <summary>The HUD status line: normal progress shows the live wave
        /// counter; the terminal stages carry their own wording.</summary>
        public static string HudLine(string stage, int waveIndex, int waveCount, bool bossAlive,
                                     long collapseAtUnixMs, long nowUnixMs)
        {
            switch (stage)
            {
                case StageCleared:
                    // A collapse time of zero or less means none is set, and the line reads just
                    // "Cleared!".
                    if (collapseAtUnixMs > 0)
                    {
                        // Rounds the remaining time up to whole seconds, so 1 ms left shows as 1
                        // s, not 0. For example, collapse 2500 ms ahead gives (2500 + 999) / 1000
                        // = 3. A past deadline clamps to 0.
                        int secondsLeft = (int)Math.Max(0L, (collapseAtUnixMs - nowUnixMs + 999L) / 1000L);
                        if (secondsLeft <= 0) return "Cleared! The cave is collapsing";
                        return "Cleared! The cave collapses in " + secondsLeft + " s";
                    }
                    return "Cleared!";
                case StageWiped:
                    return "Your party has fallen";
                case StageAbandoned:
                    return "The cave is collapsing";
            }

            // A living boss takes priority over the wave counter, and any stage that is not
            // terminal reaches this point.
            if (bossAlive) return "The Gravemaw has risen";
            // A zero index or count shows no counter and gives an empty line.
            if (waveCount > 0 && waveIndex > 0)
            {
                // Once the index reaches the count, or passes it, the counter is pinned at the
                // last wave, so it never reads "Wave 6 of 5".
                return waveIndex < waveCount
                    ? "Wave " + waveIndex + " of " + waveCount
                    : "Wave " + waveCount + " of " + waveCount + " — the ground heaves";
            }
            return "";
        }
    }
}
