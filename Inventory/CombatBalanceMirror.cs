/*
 * Looks up a flat modifier for an armor family against a weapon class, and turns armor weight in
 * grams into a move-penalty percentage. The modifier comes from a nested ordinal-keyed table, and
 * any unknown or empty input yields zero. The penalty interpolates linearly between points of a
 * weight curve, extends the last segment past its end, and is clamped to
 * ArmorMovePenaltyCapPercent.
 */
using System;
using System.Collections.Generic;

namespace WalkingSkeleton.Inventory
{
    /// Armor–weapon matrix and armor move-penalty curve.
    public static class CombatBalanceMirror
    {
        public const double ArmorStepFraction = 0.04;
        public const double VestUntrainedDefenseAdjust = -2.0;
        public const double NonProficientHeavyMoveFactor = 1.5;
        /// <summary>
        /// Upper bound applied to every nonzero result of ArmorMovePenaltyPercent.
        /// </summary>
        public const double ArmorMovePenaltyCapPercent = 15.0;

        public const string Vest = "vest";
        public const string Leather = "leather";
        public const string Scalemail = "scalemail";
        public const string Breastplate = "breastplate";

        public static readonly IReadOnlyList<string> ArmorFamilyOrder =
            new[] { Vest, Leather, Scalemail, Breastplate };

        /// <summary>
        /// Same eight names and order as the inner keys of every Matrix row.
        /// </summary>
        public static readonly IReadOnlyList<string> WeaponClassOrder =
            new[] { "crossbow", "axe", "sword", "spear", "staff", "revolver", "shuriken", "dagger" };

        /// <summary>
        /// Outer keys are the four family constants, and each row holds all eight weapon classes.
        /// Ordinal comparers make lookups case-sensitive, so "Vest" finds no row.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, double>> Matrix =
            new Dictionary<string, Dictionary<string, double>>(StringComparer.Ordinal)
            {
                [Vest] = new Dictionary<string, double>(StringComparer.Ordinal)
                {
                    ["crossbow"] = -1.0,
                    ["axe"] = -1.0,
                    ["sword"] = -1.0,
                    ["spear"] = -1.0,
                    ["staff"] = 0.0,
                    ["revolver"] = -1.0,
                    ["shuriken"] = 0.0,
                    ["dagger"] = 0.0,
                },
                [Leather] = new Dictionary<string, double>(StringComparer.Ordinal)
                {
                    ["crossbow"] = -1.0,
                    ["axe"] = -1.0,
                    ["sword"] = 0.0,
                    ["spear"] = -1.0,
                    ["staff"] = 0.0,
                    ["revolver"] = -1.0,
                    ["shuriken"] = 1.0,
                    ["dagger"] = 1.0,
                },
                [Scalemail] = new Dictionary<string, double>(StringComparer.Ordinal)
                {
                    ["crossbow"] = 2.0,
                    ["axe"] = -1.0,
                    ["sword"] = 1.0,
                    ["spear"] = 0.0,
                    ["staff"] = 2.0,
                    ["revolver"] = 1.0,
                    ["shuriken"] = 2.0,
                    ["dagger"] = 2.0,
                },
                [Breastplate] = new Dictionary<string, double>(StringComparer.Ordinal)
                {
                    ["crossbow"] = -2.0,
                    ["axe"] = 3.0,
                    ["sword"] = 3.0,
                    ["spear"] = -2.0,
                    ["staff"] = -2.0,
                    ["revolver"] = -1.0,
                    ["shuriken"] = 3.0,
                    ["dagger"] = 3.0,
                },
            };

        /// <summary>
        /// Points of (weight in grams, penalty percent) sorted by ascending weight; the method
        /// relies on this order to find the enclosing segment.
        /// </summary>
        private static readonly (int W, double V)[] MoveCurve =
        {
            (0, 0.0), (2500, 1.0), (3000, 2.0), (7500, 6.0), (9000, 8.0),
        };

        /// <summary>
        /// For example, ("breastplate", "axe") returns 3.0, while an unknown family or weapon
        /// returns 0.0 rather than throwing.
        /// </summary>
        public static double ArmorMatrixModifier(string family, string weaponClass)
        {
            if (string.IsNullOrEmpty(family) || string.IsNullOrEmpty(weaponClass))
                return 0.0;
            if (!Matrix.TryGetValue(family, out var row))
                return 0.0;
            return row.TryGetValue(weaponClass, out var v) ? v : 0.0;
        }

        /// <summary>
        /// Plain ordinal string equality, so null or differently cased input is not heavy.
        /// </summary>
        public static bool IsHeavyFamily(string family) =>
            family == Scalemail || family == Breastplate;

        public static double ArmorMovePenaltyPercent(int weightGrams)
        {
            // Zero or negative weight gives no penalty, and the length check keeps the indexing
            // below in range.
            if (MoveCurve.Length == 0 || weightGrams <= 0)
                return 0.0;
            // Handles weights at or below the first point when the curve does not start at zero.
            if (weightGrams <= MoveCurve[0].W)
                return Math.Min(MoveCurve[0].V, ArmorMovePenaltyCapPercent);
            for (int i = 1; i < MoveCurve.Length; i++)
            {
                if (weightGrams <= MoveCurve[i].W)
                {
                    // Example: 2750 g lies between 2500 and 3000, so t = 250 / 500 = 0.5 and the
                    // value is 1.0 + 0.5 × 1.0 = 1.5.
                    int span = MoveCurve[i].W - MoveCurve[i - 1].W;
                    // A zero span from duplicate weights would divide by zero, so the upper
                    // point's value is used directly.
                    double t = span <= 0
                        ? 1.0
                        : (double)(weightGrams - MoveCurve[i - 1].W) / span;
                    double val = MoveCurve[i - 1].V
                                 + (t * (MoveCurve[i].V - MoveCurve[i - 1].V));
                    return Math.Min(val, ArmorMovePenaltyCapPercent);
                }
            }

            // Past 9000 g the last segment's slope, (8 − 6) / 1500 per gram, continues; 9750 g
            // gives 9.0, and the cap of 15 is reached at 14250 g.
            var last = MoveCurve[MoveCurve.Length - 1];
            var prev = MoveCurve.Length > 1 ? MoveCurve[MoveCurve.Length - 2] : last;
            double slope = last.W > prev.W ? (last.V - prev.V) / (last.W - prev.W) : 0.0;
            double extrapolated = last.V + (slope * (weightGrams - last.W));
            return Math.Min(extrapolated, ArmorMovePenaltyCapPercent);
        }
    }
}
