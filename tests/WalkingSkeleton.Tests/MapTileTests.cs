/*
 * Tests for the tile-map plumbing: Web Mercator projection math, URL-template and raster tile
 * sources with their credits and cache namespaces, renderer configuration checks, an on-disk tile
 * cache, and coordinate overloads on IMapRenderer. The cache tests drive TileDiskCache through a
 * clock delegate that reads the _now field, so advancing that field moves time for expiry, age
 * removal and access order. Each test instance gets its own temporary root, which Dispose deletes.
 * Every cache is constructed and then Ready is awaited before any other call. A later cache over
 * the same root picks up the size ledger left by an earlier one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WalkingSkeleton.Map;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class WebMercatorProjectionTests
    {
        [Fact]
        public void ProjectUnprojectMetersAndTileCount()
        {
            var projection = new WebMercatorProjection();
            // At zoom 1 the world is 2 tiles wide, so (0,0) projects to (1,1), the middle in tile
            // units.
            var center = projection.Project(new GeoCoordinate(0, 0), 1);
            Assert.Equal(1.0, center.X, 9);
            Assert.Equal(1.0, center.Y, 9);
            // Latitude 90 with longitude 180 at zoom 3 lands on the right edge, x = 8 = 2³, and on
            // the top edge, y = 0, within 6 decimals.
            var north = projection.Project(new GeoCoordinate(90, 180), 3);
            Assert.Equal(8.0, north.X, 9);
            Assert.Equal(0.0, north.Y, 6);
            // A round trip through zoom 12 must return the input to 9 decimals.
            var back = projection.Unproject(projection.Project(new GeoCoordinate(59.33, 18.07), 12), 12);
            Assert.Equal(59.33, back.Latitude, 9);
            Assert.Equal(18.07, back.Longitude, 9);
            // The equatorial circumference of 40,075,016.686 m is one unit at zoom 0. At latitude
            // 60 the same distance is two units, because cos 60° = 0.5.
            Assert.Equal(1.0, projection.MetersToProjectedUnits(40075016.686, 0, 0), 9);
            Assert.Equal(2.0, projection.MetersToProjectedUnits(40075016.686, 60, 0), 9);
            // Zoom 3 has 2³ = 8 tiles per side. Zoom 23 is out of range and throws, as do latitude
            // 91 and a NaN distance.
            Assert.Equal(8, projection.TileCount(3));
            Assert.Throws<ArgumentOutOfRangeException>(() => projection.TileCount(23));
            Assert.Throws<ArgumentOutOfRangeException>(() => projection.MetersToProjectedUnits(1, 91, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => projection.MetersToProjectedUnits(double.NaN, 0, 0));
        }
    }

    public class TileSourceTests
    {
        [Fact]
        public void RequestsCreditsAndRendererSettings()
        {
            var template = new TemplateTileSource("osm", "https://t.test/{z}/{x}/{y}.png",
                new MapAttribution("© Test", "https://t.test/"), "agent/1");
            // MapTileId(3,4,2) fills {z}=3, {x}=4 and {y}=2. The cache namespace is the source id.
            var request = template.CreateRequest(new MapTileId(3, 4, 2));
            Assert.Equal("https://t.test/3/4/2.png", request.Url);
            Assert.Equal("agent/1", request.UserAgent);
            Assert.Equal("osm", template.CacheNamespace);

            // The base URL is trimmed and its trailing slash dropped before
            // /styles/{style}/256/z/x/y.png is appended. The cache namespace adds the revision and
            // "256-png" to the id, so a new revision gets a separate namespace.
            var raster = new RallavikRasterTileSource(" https://tiles.test/ ", "base", "r7", "agent/2");
            Assert.Equal("https://tiles.test/styles/base/256/5/6/7.png", raster.CreateRequest(new MapTileId(5, 6, 7)).Url);
            Assert.Equal("rallavik:base", raster.Id);
            Assert.Equal("rallavik:base:r7:256-png", raster.CacheNamespace);
            // The compact label joins the attribution texts with " · ". Expanded keeps their URLs
            // in the same order. An empty list gives an empty string.
            Assert.Equal("© OpenStreetMap contributors · © OpenMapTiles", MapCreditPresentation.CompactLabel(raster.Attributions));
            var expanded = MapCreditPresentation.Expanded(raster.Attributions);
            Assert.Equal(raster.Attributions.Select(a => a.Url), expanded.Select(a => a.Url));
            Assert.Equal("", MapCreditPresentation.CompactLabel(Array.Empty<MapAttribution>()));

            // A disk limit of 1 byte is accepted. A limit of 0 and a null source both throw.
            Assert.Equal(1, new MapRendererConfiguration(raster, 1).DiskCacheLimitBytes);
            Assert.Throws<ArgumentOutOfRangeException>(() => new MapRendererConfiguration(raster, 0));
            Assert.Throws<ArgumentNullException>(() => new MapRendererConfiguration(null, 10));
        }

        [Fact]
        public void TileSourcesRefuseBadArguments()
        {
            var credit = new MapAttribution("c", "u");
            // Rejected inputs: a blank id, a placeholder in the wrong case ({Y}), a non-https or
            // scheme-less base URL, a style containing a slash, a 129-character revision and a
            // blank user agent. A null attribution list throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new TemplateTileSource(" ", "https://t/{z}/{x}/{y}", credit));
            Assert.Throws<ArgumentException>(() => new TemplateTileSource("id", "https://t/{z}/{x}/{Y}", credit));
            Assert.Throws<ArgumentException>(() => new RallavikRasterTileSource("ftp://tiles.test", "base", "r1", "ua"));
            Assert.Throws<ArgumentException>(() => new RallavikRasterTileSource("tiles.test", "base", "r1", "ua"));
            Assert.Throws<ArgumentException>(() => new RallavikRasterTileSource("https://tiles.test", "a/b", "r1", "ua"));
            Assert.Throws<ArgumentException>(() => new RallavikRasterTileSource("https://tiles.test", "base", new string('r', 129), "ua"));
            Assert.Throws<ArgumentException>(() => new RallavikRasterTileSource("https://tiles.test", "base", "r1", " "));
            Assert.Throws<ArgumentNullException>(() => MapCreditPresentation.CompactLabel(null));
        }
    }

    public sealed class TileDiskCacheTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so every test writes under its own unique
        /// temp folder.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "tile-cache-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is the mutable clock the cache reads through its delegate, and tests advance it to
        /// age entries.
        /// </summary>
        DateTime _now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        static readonly MapTileId Tile = new MapTileId(3, 4, 2);

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        TileDiskCache Cache(long limit = 1000000)
        {
            // The lambda captures the field, not its value, so later changes to _now are seen by
            // the cache.
            var cache = new TileDiskCache(_root, "test", limit, () => _now);
            cache.Ready.Wait();
            return cache;
        }

        static byte[] Bytes(int count) => Enumerable.Repeat((byte)7, count).ToArray();

        [Fact]
        public void StoreReadAndRemoveKeepTheLedger()
        {
            var cache = Cache();
            // Store takes the tile, its data, the expiry and two validators. An expiry an hour
            // ahead reads back as fresh.
            cache.Store(Tile, Bytes(10), _now.AddHours(1), "\"e1\"", "Mon");
            Assert.True(cache.TryRead(Tile, out var entry));
            Assert.Equal(Bytes(10), entry.Data);
            Assert.True(entry.IsFresh);
            Assert.Equal("\"e1\"", entry.EntityTag);
            Assert.Equal("Mon", entry.LastModified);
            // CurrentBytes must equal the size of every cache file except the ledger, so sidecar
            // files count toward the total.
            var files = Directory.GetFiles(_root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("size.ledger"));
            Assert.Equal(files.Sum(f => new FileInfo(f).Length), cache.CurrentBytes);

            cache.Remove(Tile);
            Assert.False(cache.TryRead(Tile, out _));
            Assert.Equal(0, cache.CurrentBytes);
            // Empty tile data is refused.
            Assert.Throws<ArgumentException>(() => cache.Store(Tile, new byte[0], _now, "", ""));
        }

        [Fact]
        public void ExpiredEntriesReadStaleAndOldOnesAreRemoved()
        {
            var cache = Cache();
            cache.Store(Tile, Bytes(10), _now.AddHours(1), "", "");
            _now = _now.AddHours(2);
            // Two hours later the expiry has passed, but the read still succeeds and returns the
            // entry marked stale.
            Assert.True(cache.TryRead(Tile, out var stale));
            Assert.False(stale.IsFresh);

            // After 61 days the entry is gone and its files deleted, even though the refreshed
            // expiry is still 39 days off. Removal here goes by age rather than by expiry.
            cache.Refresh(Tile, _now.AddDays(100), "", "");
            _now = _now.AddDays(61);
            Assert.False(cache.TryRead(Tile, out _));
            Assert.Empty(Directory.GetFiles(_root, "*.png*", SearchOption.AllDirectories));
            Assert.Equal(0, cache.CurrentBytes);
        }

        [Fact]
        public void CorruptSidecarRemovesTheEntry()
        {
            var cache = Cache();
            cache.Store(Tile, Bytes(10), _now.AddHours(1), "", "");
            // Overwriting the single sidecar with invalid JSON makes the read fail and removes the
            // entry's files as well.
            var sidecar = Directory.GetFiles(_root, "*.meta.json", SearchOption.AllDirectories).Single();
            File.WriteAllText(sidecar, "not json");
            Assert.False(cache.TryRead(Tile, out _));
            Assert.Empty(Directory.GetFiles(_root, "*.png*", SearchOption.AllDirectories));
        }

        [Fact]
        public void RefreshKeepsValidatorsThatComeBlank()
        {
            var cache = Cache();
            cache.Store(Tile, Bytes(10), _now.AddHours(-1), "\"e1\"", "Mon");
            // A blank entity tag and a null last-modified keep the stored "e1" and "Mon". Later,
            // "e2" replaces the tag while an empty last-modified still keeps "Mon". The expired
            // entry becomes fresh after the refresh.
            cache.Refresh(Tile, _now.AddHours(1), " ", null);
            Assert.True(cache.TryRead(Tile, out var kept));
            Assert.True(kept.IsFresh);
            Assert.Equal("\"e1\"", kept.EntityTag);
            Assert.Equal("Mon", kept.LastModified);
            cache.Refresh(Tile, _now.AddHours(1), "\"e2\"", "");
            Assert.True(cache.TryRead(Tile, out var replaced));
            Assert.Equal("\"e2\"", replaced.EntityTag);
            Assert.Equal("Mon", replaced.LastModified);
        }

        [Fact]
        public void EvictsLeastRecentlyAccessedDownToNinetyPercent()
        {
            // A probe store measures the real on-disk size of one 1000-byte entry, sidecar
            // included, so the limit below is in true bytes.
            var probe = Cache();
            probe.Store(new MapTileId(9, 9, 9), Bytes(1000), _now.AddDays(1), "", "");
            var entryBytes = probe.CurrentBytes;
            probe.Remove(new MapTileId(9, 9, 9));

            // Four entries pass a limit of 3.2 entries; trimming to 90% of it takes two of them.
            var cache = Cache((long)(entryBytes * 3.2));
            // Traced: tiles x=0, 1 and 2 are stored at minutes 1, 2 and 3. Reading x=0 at minute 4
            // makes it the most recent. Storing x=3 at minute 5 gives 4 entries over the 3.2
            // limit. Trimming to 2.88 drops the least recently accessed, x=1 and then x=2.
            for (var x = 0; x < 3; x++)
            {
                _now = _now.AddMinutes(1);
                cache.Store(new MapTileId(1, x, 0), Bytes(1000), _now.AddDays(1), "", "");
            }
            _now = _now.AddMinutes(1);
            Assert.True(cache.TryRead(new MapTileId(1, 0, 0), out _));
            _now = _now.AddMinutes(1);
            cache.Store(new MapTileId(1, 3, 0), Bytes(1000), _now.AddDays(1), "", "");

            Assert.Equal(2 * entryBytes, cache.CurrentBytes);
            Assert.False(cache.TryRead(new MapTileId(1, 1, 0), out _));
            Assert.False(cache.TryRead(new MapTileId(1, 2, 0), out _));
            Assert.True(cache.TryRead(new MapTileId(1, 0, 0), out _));
            Assert.True(cache.TryRead(new MapTileId(1, 3, 0), out _));
        }

        [Fact]
        public async Task ASecondInstanceReadsTheLedgerAndMeasuresWhenItIsBad()
        {
            var first = Cache();
            first.Store(Tile, Bytes(10), _now.AddHours(1), "", "");
            var measured = false;
            // The fifth argument is called when the cache measures the directory. A valid ledger
            // from the first cache means no measuring.
            var second = new TileDiskCache(_root, "test", 1000000, () => _now, () => measured = true);
            await second.Ready;
            Assert.False(measured);
            Assert.Equal(first.CurrentBytes, second.CurrentBytes);

            var ledger = Directory.GetFiles(_root, "size.ledger", SearchOption.AllDirectories).Single();
            // A negative ledger value is invalid, so the third cache measures instead. It gets the
            // same total and rewrites the ledger with it.
            File.WriteAllText(ledger, "-4");
            var third = new TileDiskCache(_root, "test", 1000000, () => _now, () => measured = true);
            await third.Ready;
            Assert.True(measured);
            Assert.Equal(first.CurrentBytes, third.CurrentBytes);
            Assert.Equal(first.CurrentBytes.ToString(), File.ReadAllText(ledger));
        }
    }

    public class MapRendererExtensionsTests
    {
        /// <summary>
        /// Minimal renderer that maps longitude to x and latitude to z. Its other members do
        /// nothing, which leaves only the coordinate overloads under test.
        /// </summary>
        sealed class FakeRenderer : IMapRenderer
        {
            public GeoCoordinate Center { get; private set; }
            public void CenterOn(GeoCoordinate coordinate) => Center = coordinate;
            public Vector3 GeoToWorldPosition(GeoCoordinate coordinate) =>
                new Vector3((float)coordinate.Longitude, 0f, (float)coordinate.Latitude);
            public GeoCoordinate WorldToGeoCoordinate(Vector3 worldPosition) => new GeoCoordinate(worldPosition.z, worldPosition.x);
            public int OutstandingTiles => 0;
            public bool ViewportDiscovered => true;
            public bool ViewportSettled => true;
            public event Action<GeoCoordinate> TapPerformed { add { } remove { } }
            public Func<Vector2, bool> PointerBlocked { set { } }
            public bool OverlayHidden { set { } }
            public bool TilesHidden { set { } }
            public void Configure(MapRendererConfiguration configuration) { }
            public double MetersToWorldUnits(double meters, double latitude) => meters;
            public void ApplyFixedFraming(double latitudeDegrees, double groundWidthMeters) { }
        }

        [Fact]
        public void CenterOnAndGeoToWorldPositionWrapTheCoordinates()
        {
            var renderer = new FakeRenderer();
            // The two-double calls take latitude first and then longitude.
            renderer.CenterOn(59.5, 18.25);
            Assert.Equal(59.5, renderer.Center.Latitude);
            Assert.Equal(18.25, renderer.Center.Longitude);
            var world = renderer.GeoToWorldPosition(10.5, -20.25);
            Assert.Equal(-20.25f, world.x);
            Assert.Equal(10.5f, world.z);
        }
    }
}
