/*
 * Unit tests that pin down the map-rule helpers with exact values: planting checks and growth
 * text, territory pixel painting, camera leash and framing, geodesic walking, approach timing,
 * marker pacing, fog hysteresis and touch scaling. Each fact calls the helpers with hand-picked
 * inputs and compares the results against fixed numbers or strings, so these values define what
 * the helpers must keep returning. AuthoritativeEntryCameraState is the only type used as an
 * instance. Every other helper is called statically, and data passes only through arguments, ref
 * parameters and output arrays.
 */
using System;
using UnityEngine;
using WalkingSkeleton.Map;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class PlantingTests
    {
        [Fact]
        public void BlockerNodeIdProgressAndTimeLeft()
        {
            // Three obstacles are placed due north at offsets 30, 15 and 5, so the creature is
            // nearest and the node is farthest.
            var things = new[]
            {
                new Planting.Nearby(Geo.North(30), 0, Planting.Obstacle.Node),
                new Planting.Nearby(Geo.North(15), 0, Planting.Obstacle.Building),
                new Planting.Nearby(Geo.North(5), 0, Planting.Obstacle.Creature),
            };
            // The two calls differ only in the last argument: 0 yields the building message and 40
            // the tree-or-resource one. That argument therefore changes which obstacle is
            // reported. In none of the cases does the creature, the nearest obstacle, produce a
            // message.
            Assert.Equal("Too close to a building.", Planting.Blocker(things, 0, 0, 0));
            Assert.Equal("Too close to another tree or resource.", Planting.Blocker(things, 0, 0, 40));
            // A null result means no obstacle is reported for these inputs.
            Assert.Null(Planting.Blocker(things, 0, 0.01, 20));

            // NodeIdFor must be deterministic and sensitive to every character. The same input
            // gives the same id, a one-letter change gives a different id, and the result parses
            // as a Guid.
            var id = Planting.NodeIdFor("abc");
            Assert.Equal(id, Planting.NodeIdFor("abc"));
            Assert.NotEqual(id, Planting.NodeIdFor("abd"));
            Assert.True(Guid.TryParse(id, out _));

            // Traced as elapsed over span: (2000 − 1000) / (5000 − 1000) = 0.25. At the end value
            // the result is 1. An end before the start also gives 1. A start of 0 gives 0 rather
            // than 2000 / 5000 = 0.4.
            Assert.Equal(0.25, Planting.Progress(1000, 5000, 2000));
            Assert.Equal(1.0, Planting.Progress(1000, 5000, 5000));
            Assert.Equal(1.0, Planting.Progress(1000, 0, 2000));
            Assert.Equal(0.0, Planting.Progress(0, 5000, 2000));

            // Inputs are milliseconds. 7,500,000 ms is 7,500 s, which is 2h 5m. 200,000 ms is 3m
            // 20s, shown as "3m" because seconds are dropped once minutes appear. 59,999 ms
            // truncates down to 59s. Anything under one second gives the ready text.
            Assert.Equal("Grows in 2h 5m", Planting.TimeLeftText(7500000, 0));
            Assert.Equal("Grows in 3m", Planting.TimeLeftText(200000, 0));
            Assert.Equal("Grows in 59s", Planting.TimeLeftText(59999, 0));
            Assert.Equal("Ready any moment", Planting.TimeLeftText(999, 0));
        }
    }

    public class TerritoryFieldTests
    {
        [Fact]
        public void DeriveTripletLiftsTheBorderTowardWhite()
        {
            // Fill keeps the colour with alpha 34. Border and seam move each channel about a sixth
            // of the way to 255: 64 gains 30 of 191, 128 gains 20 of 127, and 255 stays. Border
            // alpha is 180 and seam alpha is 90.
            TerritoryField.DeriveTriplet(new Color32(64, 128, 255, 255), out var fill, out var border, out var seam);
            Assert.Equal((64, 128, 255, 34), (fill.r, fill.g, fill.b, fill.a));
            Assert.Equal((94, 148, 255, 180), (border.r, border.g, border.b, border.a));
            Assert.Equal((94, 148, 255, 90), (seam.r, seam.g, seam.b, seam.a));
        }

        [Fact]
        public void PaintDrawsFillBorderAndSeam()
        {
            // Owners 1 and 2 are ours, 3 is another side's; the 4x4 grid is ringed by owner 1.
            var owners = new byte[]
            {
                1, 1, 1, 1,
                1, 1, 2, 1,
                1, 1, 1, 1,
                1, 1, 3, 0,
            };
            // The lookup tables have 256 slots, indexed by the owner byte, so any byte value has
            // an entry.
            var mine = new bool[256];
            mine[1] = mine[2] = true;
            var colors = new Color32[256];
            colors[1] = new Color32(100, 0, 0, 255);
            colors[2] = new Color32(0, 100, 0, 255);
            colors[3] = new Color32(0, 0, 100, 255);
            // Pixels are row-major with one per cell, so cell (row r, column c) is index r*4 + c.
            var pixels = new Color32[16];
            TerritoryField.Paint(owners, mine, colors, 4, pixels);

            // Expected pixels traced through the grid. Index 0 touches the grid edge, so it gets a
            // border. Index 9 has only owner-1 side neighbours and gets fill. Its diagonal contact
            // with owner 3 at 14 does not make it a border. Index 5 meets owner 2, also ours, and
            // gets a seam. Index 10 meets owner 3 and gets a border. Index 13 is on the bottom row
            // and gets a border. Index 15 has owner 0 and stays clear.
            TerritoryField.DeriveTriplet(colors[1], out var fill, out var border, out var seam);
            Assert.Equal(border, pixels[0]);
            Assert.Equal(fill, pixels[9]);
            Assert.Equal(seam, pixels[5]);
            Assert.Equal(border, pixels[10]);
            Assert.Equal(border, pixels[13]);
            Assert.Equal(TerritoryField.Clear, pixels[15]);
            // Owner 2's cell at index 6 is surrounded by owner 1 yet gets plain fill. So the 1–2
            // boundary draws a seam only on owner 1's side here.
            TerritoryField.DeriveTriplet(colors[2], out var fill2, out _, out _);
            Assert.Equal(fill2, pixels[6]);
            // Owner 3's cell at index 14 gets its own border colour, not owner 1's.
            TerritoryField.DeriveTriplet(colors[3], out _, out var border3, out _);
            Assert.Equal(border3, pixels[14]);

            // A lone cell of another side's owner meets only the grid edge, and still draws its border.
            TerritoryField.Paint(new byte[] { 3 }, mine, colors, 1, pixels);
            // With side length 1, only slot 0 is written and checked.
            Assert.Equal(border3, pixels[0]);
        }
    }

    public class CameraTests
    {
        [Fact]
        public void LeashClampsToCircleOrBoxAndRebaseRules()
        {
            // The point (6,8) sits exactly 10 from the centre, so a point on the circle is kept.
            // The limit is inclusive.
            var onCircle = CameraLeashPolicy.ClampToRadius(new Vector2(6, 8), new Vector2(0, 0), 10);
            Assert.Equal((6f, 8f), (onCircle.x, onCircle.y));
            // The offset (6,8) from (1,1) has length 10. With radius 5 it is halved to (3,4), then
            // added back to give (4,5).
            var pulled = CameraLeashPolicy.ClampToRadius(new Vector2(7, 9), new Vector2(1, 1), 5);
            Assert.Equal(4f, pulled.x, 5);
            Assert.Equal(5f, pulled.y, 5);
            // The clamp is per axis around the centre, with half-extents 3 and 2, so (10, −10)
            // becomes (3, −2).
            var boxed = CameraLeashPolicy.ClampToBox(new Vector2(10, -10), new Vector2(0, 0), 3, 2);
            Assert.Equal((3f, -2f), (boxed.x, boxed.y));

            // Equal values are refused and only a strictly larger first value passes.
            Assert.False(CameraLeashPolicy.CanApplyAfterRebase(5, 5));
            Assert.True(CameraLeashPolicy.CanApplyAfterRebase(6, 5));
            // A gap of 51 against a limit of 50 triggers a rebase. A gap of 0 does not. A NaN
            // first value returns false, and equal values with a limit of 0 also return false.
            Assert.True(CameraLeashPolicy.ShouldRebaseForAuthoritativeDiscontinuity(0, 51, 50));
            Assert.False(CameraLeashPolicy.ShouldRebaseForAuthoritativeDiscontinuity(50, 50, 50));
            Assert.False(CameraLeashPolicy.ShouldRebaseForAuthoritativeDiscontinuity(double.NaN, 100, 50));
            Assert.False(CameraLeashPolicy.ShouldRebaseForAuthoritativeDiscontinuity(100, 100, 0));
        }

        [Fact]
        public void FixedZoomFramingWidthAndOrthoSize()
        {
            // The result is 275 when the flag is off or the value is NaN. With the flag on and 150
            // it becomes 276.
            Assert.Equal(276.0, FixedZoomFraming.GroundWidthMetersFor(true, 150), 9);
            Assert.Equal(275.0, FixedZoomFraming.GroundWidthMetersFor(false, 150));
            Assert.Equal(275.0, FixedZoomFraming.GroundWidthMetersFor(true, double.NaN));
            // Traced outputs: 5 with 2 gives 2.5, 5 with 0.5 gives 5, and 275 with 0.5 gives only
            // 12. A size of 0.5 with 1 gives 1. A zero size falls back to DefaultOrthoSize.
            Assert.Equal(2.5f, FixedZoomFraming.OrthoSize(5, 2f));
            Assert.Equal(5f, FixedZoomFraming.OrthoSize(5, 0.5f));
            Assert.Equal(12f, FixedZoomFraming.OrthoSize(275, 0.5f));
            Assert.Equal(1f, FixedZoomFraming.OrthoSize(0.5, 1f));
            Assert.Equal(FixedZoomFraming.DefaultOrthoSize, FixedZoomFraming.OrthoSize(0, 1f));
        }

        [Fact]
        public void AuthoritativeAlignmentHappensOncePerEntry()
        {
            // TryAlign succeeds once, then returns false until Reset allows one more alignment.
            var state = new AuthoritativeEntryCameraState();
            Assert.True(state.TryAlign());
            Assert.False(state.TryAlign());
            Assert.True(state.IsAligned);
            state.Reset();
            Assert.True(state.TryAlign());
        }
    }

    public class MapMathTests
    {
        [Fact]
        public void GeodesicDistanceWalkAndLocalOffsets()
        {
            // The distances use a mean Earth radius of 6,371,008.8 m. One degree along the equator
            // is about 111,195.08 m, and 180 degrees of longitude is half the circumference, π·R.
            Assert.Equal(111195.08, GeoWalkMath.Meters(0, 0, 1, 0), 1);
            Assert.Equal(Math.PI * 6371008.8, GeoWalkMath.Meters(0, 0, 0, 180), 3);

            // Starting at the origin and heading for latitude 0.001 (about 111 m away), arguments
            // 10 and 1 move the point exactly 10 m and return false because it has not arrived. A
            // last argument of 0 leaves it short again.
            double lat = 0, lon = 0;
            Assert.False(GeoWalkMath.AdvanceWalk(ref lat, ref lon, 0.001, 0, 10, 1));
            Assert.Equal(10.0, GeoWalkMath.Meters(0, 0, lat, lon), 6);
            Assert.False(GeoWalkMath.AdvanceWalk(ref lat, ref lon, 0.001, 0, 10, 0));
            // With 1000 and 1 the step overshoots the remaining distance of about 101 m. The walk
            // lands exactly on the target latitude and returns true.
            Assert.True(GeoWalkMath.AdvanceWalk(ref lat, ref lon, 0.001, 0, 1000, 1));
            Assert.Equal(0.001, lat);

            // At latitude 60, 0.001° north is 111.32 m, using 111,320 m per degree. 0.002° east is
            // scaled by cos 60° = 0.5 and also comes to 111.32 m. ApplyLocalOffset must invert
            // this to 12 decimals.
            GeoWalkMath.LocalOffsetMeters(60, 10, 60.001, 10.002, out var east, out var north);
            Assert.Equal(111.32, north, 6);
            Assert.Equal(111.32, east, 6);
            GeoWalkMath.ApplyLocalOffset(60, 10, east, north, out var backLat, out var backLon);
            Assert.Equal(60.001, backLat, 12);
            Assert.Equal(10.002, backLon, 12);
        }

        [Fact]
        public void ApproachBudgetAddsAllowancesAboveTheFloor()
        {
            // 6.5 seconds is the floor. It is returned for the small input 2, for NaN and for an
            // infinite second argument. The inputs 20 and 2 raise it to 13.
            Assert.Equal(13.0, ApproachBudget.Seconds(20, 2));
            Assert.Equal(6.5, ApproachBudget.Seconds(2, 2));
            Assert.Equal(6.5, ApproachBudget.Seconds(double.NaN, 2));
            Assert.Equal(6.5, ApproachBudget.Seconds(20, double.PositiveInfinity));
        }

        [Fact]
        public void MarkerCatchUpIsCappedByPace()
        {
            // Negative inputs yield 0 rather than a negative speed, for both the plain and the
            // blended forms.
            Assert.Equal(3f, MarkerPacing.SpeedUnitsPerSecond(0.9f, 1f), 5);
            Assert.Equal(4f, MarkerPacing.SpeedUnitsPerSecond(0.9f, 4f));
            Assert.Equal(0f, MarkerPacing.SpeedUnitsPerSecond(-1f, -2f));
            Assert.Equal(3f, MarkerPacing.BlendedSpeedUnitsPerSecond(9f, 1f, 5f));
            Assert.Equal(15f, MarkerPacing.BlendedSpeedUnitsPerSecond(9f, 0f, 5f));
            Assert.Equal(0f, MarkerPacing.BlendedSpeedUnitsPerSecond(0f, 0f, 5f));
        }

        [Fact]
        public void FogKeepsVisibleBeingsOutToTheExitMargin()
        {
            // The radius is 100. A hidden being appears at exactly 100 but not at 104. A visible
            // one stays at 108 and disappears at 108.5, so the exit margin is wider than the entry
            // one.
            Assert.True(FogGate.NextVisible(false, 100, 100));
            Assert.False(FogGate.NextVisible(false, 104, 100));
            Assert.True(FogGate.NextVisible(true, 108, 100));
            Assert.False(FogGate.NextVisible(true, 108.5, 100));
        }

        [Fact]
        public void TouchScaleFollowsDpiAndNeverShrinks()
        {
            // 320 DPI gives 2. Lower or zero DPI gives 1, never less.
            Assert.Equal(2f, TouchMetrics.Scale(320));
            Assert.Equal(1f, TouchMetrics.Scale(120));
            Assert.Equal(1f, TouchMetrics.Scale(0));
        }
    }
}
