/*
 * Exercises the audio code in three groups. ContinentMap turns latitude and longitude into a
 * region code from a grid text of count-and-letter runs. MusicDirector turns one MusicInputs per
 * tick into a play, preload, stop or no-op command. MusicDownloadPlan and MusicPlaylists rank
 * tracks for download and check names. Each director test drives one instance through Tick calls
 * with rising Now, so every assertion depends on what earlier ticks and failure notes left behind:
 * the playing and upcoming tracks, the settled region and the boss timer.
 */
using System;
using System.Linq;
using WalkingSkeleton.Audio;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class ContinentMapTests
    {
        [Fact]
        public void RegionAtDecodesTheContinentGrid()
        {
            Assert.Equal("europe", ContinentMap.RegionAt(48.8566, 2.3522));
            Assert.Equal("antarctica", ContinentMap.RegionAt(-90.0, 0.0));
            Assert.Equal("north_america", ContinentMap.RegionAt(39.0, -98.0));
            Assert.Equal("south_america", ContinentMap.RegionAt(-15.0, -55.0));
            Assert.Equal("asia", ContinentMap.RegionAt(45.0, 90.0));
            Assert.Equal("oceania", ContinentMap.RegionAt(-25.0, 135.0));
        }

        [Fact]
        public void NonFiniteCoordinatesAreOcean()
        {
            // A non-finite value in either coordinate gives "ocean" rather than an exception.
            Assert.Equal("ocean", ContinentMap.RegionAt(double.NaN, 2.0));
            Assert.Equal("ocean", ContinentMap.RegionAt(48.0, double.PositiveInfinity));
        }

        [Fact]
        public void LatitudeClampsToThePoleRowsAndLongitudeWraps()
        {
            // Latitude is clamped, not wrapped: -120 reads the southern pole row (antarctica), and
            // both 90 and 135 read the same row as 89.5.
            Assert.Equal("antarctica", ContinentMap.RegionAt(-120.0, 0.0));
            Assert.Equal(ContinentMap.RegionAt(89.5, 10.0), ContinentMap.RegionAt(90.0, 10.0));
            Assert.Equal(ContinentMap.RegionAt(89.5, 10.0), ContinentMap.RegionAt(135.0, 10.0));
            // Longitude wraps by 360, so Paris shifted a full turn lands in the same cell, and
            // -180 and 180 below share one cell.
            Assert.Equal("europe", ContinentMap.RegionAt(48.8566, 2.3522 + 360.0));
            // The cell south of (-38.5, 18.5) is ocean, so a wrap into the previous row would show.
            Assert.Equal("africa", ContinentMap.RegionAt(-38.5, 18.5 - 360.0));
            Assert.Equal(ContinentMap.RegionAt(10.0, -180.0), ContinentMap.RegionAt(10.0, 180.0));
        }

        /// <summary>
        /// Joins count copies of a row with '|', which Decode takes as the row separator, so
        /// Rows(r, 180) gives a full-height grid.
        /// </summary>
        static string Rows(string row, int count) => string.Join("|", Enumerable.Repeat(row, count));

        [Fact]
        public void MalformedGridsThrowFormatException()
        {
            // 180 rows of one 360-cell run decode, while 179 rows, or a last row covering 359
            // cells, are rejected.
            Assert.Equal(6, ContinentMap.Decode(Rows("360x", 180))[0]);
            Assert.Throws<FormatException>(() => ContinentMap.Decode(Rows("360w", 179)));
            Assert.Throws<FormatException>(() => ContinentMap.Decode(Rows("360w", 179) + "|359w"));
            // Here the last row's runs do add up to 360 cells, so this rejection comes from the
            // row's content, not its width.
            Assert.Throws<FormatException>(() => ContinentMap.Decode(Rows("360w", 179) + "|100w260q"));
        }
    }

    public class MusicDirectorTests
    {
        /// <summary>
        /// Each test track uses its id as title and "h-" plus the id as hash, so no two test tracks
        /// share a hash.
        /// </summary>
        static MusicTrack Track(string playlist, string id) => new MusicTrack(id, playlist, id, "h-" + id, 100, 60000);

        // A random of 0.999 leaves every shuffle in input order.
        static MusicDirector Director(params MusicTrack[] tracks)
        {
            var director = new MusicDirector(() => 0.999);
            director.SetLibrary(tracks);
            return director;
        }

        /// <summary>
        /// IsPrepared answers the fixed prepared flag for every track and IsReady always answers
        /// true, so only time, region, boss flag and remaining seconds vary between ticks.
        /// </summary>
        static MusicInputs World(double now, string region = "europe", bool boss = false, double? remaining = null, bool prepared = false) =>
            new MusicInputs { Scene = MusicScene.World, Region = region, BossInCircle = boss, Now = now,
                CurrentRemainingSeconds = remaining, IsPrepared = _ => prepared, IsReady = _ => true };

        [Fact]
        public void TickPlaysPreloadsCrossfadesAndStops()
        {
            var e1 = Track("europe", "e1");
            var e2 = Track("europe", "e2");
            var director = Director(e1, e2);

            var play = director.Tick(World(0));
            Assert.Equal(MusicCommandKind.Play, play.Kind);
            Assert.Same(e1, play.Track);
            // The first play fades in over 2.5 s and does not loop while its playlist has a second
            // track, unlike the lone login track below.
            Assert.Equal(2.5f, play.FadeSeconds);
            Assert.False(play.Loop);

            // Preloading starts once 10 s or less remain: 10.5 s gives no command, and 10 s
            // preloads the next playlist track, e2.
            Assert.Equal(MusicCommandKind.None, director.Tick(World(1, remaining: 10.5)).Kind);
            var preload = director.Tick(World(2, remaining: 10));
            Assert.Equal(MusicCommandKind.Preload, preload.Kind);
            Assert.Same(e2, preload.Track);
            // The crossfade needs both 2.5 s or less remaining and a prepared upcoming track: 2.6
            // s prepared and 2.5 s unprepared both wait, and 2.5 s prepared plays e2.
            Assert.Equal(MusicCommandKind.None, director.Tick(World(3, remaining: 2.6, prepared: true)).Kind);
            Assert.Equal(MusicCommandKind.None, director.Tick(World(4, remaining: 2.5, prepared: false)).Kind);
            var crossfade = director.Tick(World(5, remaining: 2.5, prepared: true));
            Assert.Equal(MusicCommandKind.Play, crossfade.Kind);
            Assert.Same(e2, crossfade.Track);
            Assert.Equal(MusicTiming.CrossfadeSeconds, crossfade.FadeSeconds);

            // A silent scene stops and clears Playing once; the next silent tick has nothing to
            // stop and returns None.
            var stop = director.Tick(new MusicInputs { Scene = MusicScene.Silent, Now = 6 });
            Assert.Equal(MusicCommandKind.Stop, stop.Kind);
            Assert.Null(director.Playing);
            Assert.Equal(MusicCommandKind.None, director.Tick(new MusicInputs { Scene = MusicScene.Silent, Now = 7 }).Kind);
        }

        [Fact]
        public void LoneLoginTrackLoopsAndNeverPreloads()
        {
            var login = Track("login", "l1");
            var director = Director(login, Track("world", "w1"));
            // Now stays at its default of 0 here; a one-track playlist loops, and a looping track
            // is not preloaded even with 5 s remaining.
            var play = director.Tick(new MusicInputs { Scene = MusicScene.Login });
            Assert.Same(login, play.Track);
            Assert.True(play.Loop);
            var later = director.Tick(new MusicInputs { Scene = MusicScene.Login, Now = 1, CurrentRemainingSeconds = 5 });
            Assert.Equal(MusicCommandKind.None, later.Kind);
        }

        [Fact]
        public void NewRegionMustSettleForThreeSeconds()
        {
            var e1 = Track("europe", "e1");
            var a1 = Track("asia", "a1");
            var director = Director(e1, a1);
            Assert.Same(e1, director.Tick(World(0)).Track);
            // A region change takes effect only after 3 s: asia, first seen at 1, is still pending
            // at 3.9 (2.9 s) and switches at 4, when a1 plays.
            Assert.Equal(MusicCommandKind.None, director.Tick(World(1, "asia")).Kind);
            Assert.Equal(MusicCommandKind.None, director.Tick(World(3.9, "asia")).Kind);
            Assert.Equal("europe", director.Region);
            var switched = director.Tick(World(4, "asia"));
            Assert.Equal("asia", director.Region);
            Assert.Same(a1, switched.Track);
        }

        [Fact]
        public void RegionWithoutTracksFallsBackToWorldAndUnknownCodesAreOcean()
        {
            var w1 = Track("world", "w1");
            var director = Director(w1, Track("europe", "e1"));
            // An unknown code is stored as "ocean", and with no ocean tracks in the library the
            // world playlist fills in.
            Assert.Same(w1, director.Tick(World(0, "atlantis")).Track);
            Assert.Equal("ocean", director.Region);
        }

        [Fact]
        public void BossMusicHoldsEightSecondsAfterTheBossWasLastSeen()
        {
            var e1 = Track("europe", "e1");
            var boss = Track("cinderroc", "b1");
            var director = Director(e1, boss);
            director.Tick(World(0));
            // The boss flag switches to the cinderroc track at once and loops it; last seen at 10,
            // it holds through 18 (8 s) and gives way at 18.5, back to e1.
            var bossPlay = director.Tick(World(10, boss: true));
            Assert.Same(boss, bossPlay.Track);
            Assert.True(bossPlay.Loop);
            Assert.True(director.BossMusic);
            Assert.Equal(MusicCommandKind.None, director.Tick(World(18)).Kind);
            var back = director.Tick(World(18.5));
            Assert.False(director.BossMusic);
            Assert.Same(e1, back.Track);
        }

        [Fact]
        public void FailureNotesMoveOnOrRetry()
        {
            var e1 = Track("europe", "e1");
            var e2 = Track("europe", "e2");
            var director = Director(e1, e2);
            director.Tick(World(0));
            // A playback failure clears Playing, and the next tick plays the following track, e2.
            director.NotePlaybackFailed(e1);
            Assert.Null(director.Playing);
            Assert.Same(e2, director.Tick(World(1)).Track);

            Assert.Equal(MusicCommandKind.Preload, director.Tick(World(2, remaining: 9)).Kind);
            Assert.Same(e1, director.Upcoming);
            // A preload failure clears Upcoming, and the next tick under 10 s preloads again.
            director.NotePreloadFailed(e1);
            Assert.Null(director.Upcoming);
            var retry = director.Tick(World(3, remaining: 8));
            Assert.Equal(MusicCommandKind.Preload, retry.Kind);
            Assert.NotNull(director.Upcoming);
        }
    }

    public class MusicPlanTests
    {
        [Fact]
        public void DownloadOrderIsLoginRegionWorldBossThenTheRest()
        {
            var tracks = new[]
            {
                new MusicTrack("x", "asia", "", "h-asia", 1, 1),
                new MusicTrack("b", "cinderroc", "", "h-boss", 1, 1),
                new MusicTrack("w", "world", "", "h-world", 1, 1),
                new MusicTrack("e", "europe", "", "h-eu", 1, 1),
                new MusicTrack("l", "login", "", "h-login", 1, 1),
            };
            // Download order is login, then the player's region, then world, then the cinderroc
            // boss playlist, then other regions, whatever the input order.
            var order = MusicDownloadPlan.Order(tracks, "europe", null).Select(t => t.TrackId);
            Assert.Equal(new[] { "l", "e", "w", "b", "x" }, order);
        }

        [Fact]
        public void DuplicateHashesAndTracksOnTheDeviceAreSkipped()
        {
            var tracks = new[]
            {
                new MusicTrack("w1", "world", "", "same", 1, 1),
                new MusicTrack("l1", "login", "", "same", 1, 1),
                new MusicTrack("w2", "world", "", "have", 1, 1),
                new MusicTrack("w3", "world", "", "", 1, 1),
            };
            // Only w1 survives: l1 shares its hash and is dropped though its login playlist would
            // sort first, w2's hash is reported as already on the device, and w3's hash is empty.
            var order = MusicDownloadPlan.Order(tracks, null, hash => hash == "have").Select(t => t.TrackId);
            Assert.Equal(new[] { "w1" }, order);
        }

        [Fact]
        public void PlaylistAndRegionChecks()
        {
            // Names compare case-sensitively; ocean counts as a region, while login and the empty
            // string do not.
            Assert.True(MusicPlaylists.IsKnown("world"));
            Assert.False(MusicPlaylists.IsKnown("World"));
            Assert.False(MusicPlaylists.IsKnown(null));
            Assert.True(MusicPlaylists.IsRegion("ocean"));
            Assert.True(MusicPlaylists.IsRegion("europe"));
            Assert.False(MusicPlaylists.IsRegion("Europe"));
            Assert.False(MusicPlaylists.IsRegion("login"));
            Assert.False(MusicPlaylists.IsRegion(""));
        }
    }
}
