/*
 * Holds the string tokens that name each music context, and checks whether a given code is one of
 * them. All lists every token, while Regions is the subset used for places in the world. IsKnown
 * and IsRegion both do a linear, case-sensitive scan over their list and return false for null or
 * empty input.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Audio
{
    // One token per music context.
    public static class MusicPlaylists
    {
        public const string Login = "login";
        public const string Cinderroc = "cinderroc";
        public const string World = "world";
        public const string Ocean = "ocean";
        public const string NorthAmerica = "north_america";
        public const string SouthAmerica = "south_america";
        public const string Europe = "europe";
        public const string Africa = "africa";
        public const string Asia = "asia";
        public const string Oceania = "oceania";
        public const string Antarctica = "antarctica";

        public static readonly IReadOnlyList<string> All = new[]
        {
            Login, Cinderroc, World, Ocean,
            NorthAmerica, SouthAmerica, Europe, Africa, Asia, Oceania, Antarctica,
        };

        /// <summary>
        /// Ocean counts as a region, but Login, Cinderroc and World do not.
        /// </summary>
        public static readonly IReadOnlyList<string> Regions = new[]
        {
            NorthAmerica, SouthAmerica, Europe, Africa, Asia, Oceania, Antarctica, Ocean,
        };

        public static bool IsKnown(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            for (var i = 0; i < All.Count; i++)
                if (string.Equals(All[i], code, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// For example, "login" returns true from IsKnown but false here.
        /// </summary>
        public static bool IsRegion(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            for (var i = 0; i < Regions.Count; i++)
                if (string.Equals(Regions[i], code, StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
