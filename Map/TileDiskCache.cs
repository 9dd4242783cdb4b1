/*
 * Keeps map tiles on disk as PNG files with JSON metadata sidecars, under a directory named by a
 * hash of the namespace, and tracks their total size in a ledger file. The constructor creates
 * that directory and reads the ledger, then starts a background warm-up exposed as Ready. The
 * warm-up deletes integer-named directories under the cache root, measures the disk if the ledger
 * was unusable, trims, and writes the ledger. Public reads and writes do their core work under
 * _gate, and Store trims afterwards outside it. Trimming deletes least-recently-accessed entries
 * once the total exceeds the limit, stopping at 90% of it. Size changes made while a disk scan is
 * running are recorded so that they override the scan's stale figures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace WalkingSkeleton.Map
{
    public sealed class TileDiskCache
    {
        /// <summary>
        /// An entry stored longer ago than this is deleted on read, whatever expiry its metadata
        /// carries.
        /// </summary>
        public static readonly TimeSpan MaximumRetention = TimeSpan.FromDays(60);

        private readonly string _namespaceRoot;
        private readonly long _limitBytes;
        /// <summary>
        /// Trimming starts above _limitBytes but stops at this lower target, so one trim leaves
        /// headroom for later stores. For example, a limit of 1000 gives a target of 900.
        /// </summary>
        private readonly long _trimTargetBytes;
        /// <summary>
        /// Guards _currentBytes, _ledgerKnown, _measurementChanges and _trimTouched. Disk scans run
        /// outside it, so stores can proceed while a scan is in progress.
        /// </summary>
        private readonly object _gate = new object();
        private readonly Func<DateTime> _utcNow;
        /// <summary>
        /// False when the directory could not be created, or after any access error during a store.
        /// Every core operation then returns without touching the disk.
        /// </summary>
        private bool _storageAvailable;
        private long _currentBytes;
        /// <summary>
        /// Whether _currentBytes can be relied on. While it is false, trimming and ledger writes
        /// are skipped.
        /// </summary>
        private bool _ledgerKnown;
        /// <summary>
        /// Invoked after a measurement scan has enumerated the disk and before its result is merged
        /// under the lock.
        /// </summary>
        private readonly Action _measurementScanned;
        /// <summary>
        /// Invoked after a trim has enumerated and sorted entries and before any of them is
        /// deleted.
        /// </summary>
        private readonly Action _trimScanned;
        /// <summary>
        /// Non-null from the moment a measurement is requested until the scan finishes or fails.
        /// Maps each data path to the size last recorded for it, so changes made during the scan
        /// win over what the scan saw.
        /// </summary>
        private Dictionary<string, long> _measurementChanges;
        /// <summary>
        /// Non-null only while a trim runs. It holds paths that were read, stored, refreshed or
        /// removed during the trim, and the trim skips those paths.
        /// </summary>
        private HashSet<string> _trimTouched;

        public const double TrimTargetFraction = 0.9;

        public TileDiskCache(
            string cacheRoot,
            string cacheNamespace,
            long limitBytes,
            Func<DateTime> utcNow = null)
            : this(cacheRoot, cacheNamespace, limitBytes, utcNow, null)
        {
        }

        /// <summary>
        /// Validates the arguments, then either marks storage unavailable with an already completed
        /// Ready or starts the warm-up. A limit below 1 byte is rejected.
        /// </summary>
        internal TileDiskCache(
            string cacheRoot,
            string cacheNamespace,
            long limitBytes,
            Func<DateTime> utcNow,
            Action measurementScanned,
            Action trimScanned = null)
        {
            if (string.IsNullOrWhiteSpace(cacheRoot))
            {
                throw new ArgumentException("A cache root is required.", nameof(cacheRoot));
            }

            if (string.IsNullOrWhiteSpace(cacheNamespace))
            {
                throw new ArgumentException("A cache namespace is required.", nameof(cacheNamespace));
            }

            if (limitBytes < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(limitBytes));
            }

            _namespaceRoot = Path.Combine(cacheRoot, HashNamespace(cacheNamespace));
            _limitBytes = limitBytes;
            // The cast truncates, so a limit of 1 gives a target of 0. Math.Max keeps the target
            // from going negative.
            _trimTargetBytes = Math.Max(0, (long)(limitBytes * TrimTargetFraction));
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
            _measurementScanned = measurementScanned;
            _trimScanned = trimScanned;
            try
            {
                Directory.CreateDirectory(_namespaceRoot);
                _storageAvailable = true;
            }
            catch (IOException)
            {
                _storageAvailable = false;
            }
            catch (UnauthorizedAccessException)
            {
                _storageAvailable = false;
            }

            // With no usable directory there is nothing to warm up, and every later operation is a
            // no-op.
            if (!_storageAvailable)
            {
                Ready = Task.CompletedTask;
                return;
            }

            // A missing, unparsable or negative ledger leaves _ledgerKnown false, which forces a
            // full measurement.
            _ledgerKnown = TryReadLedger(out _currentBytes);
            var needsMeasurement = !_ledgerKnown;
            if (needsMeasurement)
            {
                // Created before the warm-up task starts, so a Store arriving before the scan
                // completes still has its size captured.
                _measurementChanges = new Dictionary<string, long>(StringComparer.Ordinal);
            }

            Ready = Task.Run(() => WarmUp(cacheRoot, needsMeasurement));
        }

        public Task Ready { get; }

        /// <summary>
        /// Runs on a thread-pool thread. IO and access errors are swallowed so Ready completes
        /// normally; other exceptions, such as ones rethrown by ReconcileSize, fault Ready.
        /// </summary>
        private void WarmUp(string cacheRoot, bool needsMeasurement)
        {
            try
            {
                RemoveLegacyFlatCache(cacheRoot);
                if (needsMeasurement)
                {
                    ReconcileSize();
                }

                bool overSoftLimit;
                lock (_gate)
                {
                    // Only a quick check under the lock. TrimToLimit checks the state again itself
                    // before doing any work.
                    overSoftLimit = _currentBytes > _limitBytes;
                }

                if (overSoftLimit)
                {
                    TrimToLimit();
                }

                // Persists the total only if it is known by now, that is, if the ledger read or
                // the measurement succeeded.
                WriteLedger();
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Scans all entries without holding the lock, then overlays the sizes recorded during the
        /// scan. Example: the scan sees tile A at 100 bytes, then a concurrent Store rewrites A and
        /// records 300, so A counts as 300. A concurrent removal records 0, so the deleted entry
        /// counts as nothing. On failure the change map is cleared so that a later request can
        /// start a new scan.
        /// </summary>
        private void ReconcileSize()
        {
            try
            {
                var measured = EnumerateEntries().ToDictionary(
                    entry => entry.DataPath,
                    entry => entry.Size,
                    StringComparer.Ordinal);
                _measurementScanned?.Invoke();
                lock (_gate)
                {
                    foreach (var change in _measurementChanges)
                    {
                        measured[change.Key] = change.Value;
                    }

                    _currentBytes = measured.Values.Sum();
                    _ledgerKnown = true;
                    _measurementChanges = null;
                }
            }
            catch
            {
                lock (_gate)
                {
                    _measurementChanges = null;
                }

                throw;
            }
        }

        /// <summary>
        /// Called with _gate held. It marks the total as unknown. If a scan is already pending, it
        /// returns, because that scan will pick up the new changes. Otherwise it creates the change
        /// map and starts a background measure, trim and ledger write.
        /// </summary>
        private void RequestMeasurement()
        {
            _ledgerKnown = false;
            if (_measurementChanges != null)
            {
                return;
            }

            _measurementChanges = new Dictionary<string, long>(StringComparer.Ordinal);
            Task.Run(() =>
            {
                try
                {
                    ReconcileSize();
                    TrimToLimit();
                    WriteLedger();
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            });
        }

        /// <summary>
        /// Called with _gate held after a file change. It re-measures the entry on disk and applies
        /// the difference. Example: total 1000, old size 200, new size 0 gives a total of 800. The
        /// clamp at zero stops drift from producing a negative total. The new size also goes into a
        /// running scan's change map and the path into a running trim's touched set.
        /// </summary>
        private void RecordEntrySize(string dataPath, long oldSize)
        {
            var metadataPath = MetadataPath(dataPath);
            var newSize = EntrySize(dataPath, metadataPath);
            _currentBytes = Math.Max(0, _currentBytes - oldSize + newSize);
            if (_measurementChanges != null)
            {
                _measurementChanges[dataPath] = newSize;
            }

            _trimTouched?.Add(dataPath);
        }

        /// <summary>
        /// Lives inside the namespace directory but is not a .png file, so entry enumeration never
        /// counts it.
        /// </summary>
        private string LedgerPath => Path.Combine(_namespaceRoot, "size.ledger");

        private bool TryReadLedger(out long bytes)
        {
            bytes = 0;
            try
            {
                return File.Exists(LedgerPath)
                    && long.TryParse(
                        File.ReadAllText(LedgerPath),
                        NumberStyles.Integer,
                        CultureInfo.InvariantCulture,
                        out bytes)
                    && bytes >= 0;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The write happens under the lock, so the persisted number matches a consistent state.
        /// Failed writes are ignored, and the next write retries.
        /// </summary>
        private void WriteLedger()
        {
            if (!_storageAvailable)
            {
                return;
            }

            lock (_gate)
            {
                if (!_ledgerKnown)
                {
                    return;
                }

                try
                {
                    File.WriteAllText(LedgerPath, _currentBytes.ToString(CultureInfo.InvariantCulture));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public long CurrentBytes
        {
            get
            {
                lock (_gate)
                {
                    return _currentBytes;
                }
            }
        }

        public bool TryRead(MapTileId tile, out TileCacheEntry entry)
        {
            lock (_gate)
            {
                return TryReadCore(tile, out entry);
            }
        }

        /// <summary>
        /// A missing data file or unreadable metadata removes both files, so orphans do not linger.
        /// Remove is the public method: it enters _gate again, which Monitor allows, and writes the
        /// ledger.
        /// </summary>
        private bool TryReadCore(MapTileId tile, out TileCacheEntry entry)
        {
            entry = default;
            if (!_storageAvailable)
            {
                return false;
            }

            var dataPath = DataPath(tile);
            var metadataPath = MetadataPath(dataPath);
            if (!File.Exists(dataPath) || !TryReadMetadata(metadataPath, out var metadata))
            {
                Remove(tile);
                return false;
            }

            var now = AsUtc(_utcNow());
            var expiresUtc = metadata.expiresUtcTicks;
            // Rejects tick values that would throw when turned into a DateTime, as well as entries
            // past MaximumRetention. For example, an entry stored 61 days ago is removed even if
            // its expiry lies years ahead.
            if (metadata.storedUtcTicks <= 0
                || metadata.storedUtcTicks > DateTime.MaxValue.Ticks
                || expiresUtc < 0
                || expiresUtc > DateTime.MaxValue.Ticks
                || now - new DateTime(metadata.storedUtcTicks, DateTimeKind.Utc) > MaximumRetention)
            {
                Remove(tile);
                return false;
            }

            try
            {
                var data = File.ReadAllBytes(dataPath);
                // A zero-length data file is treated as corrupt.
                if (data.Length == 0)
                {
                    Remove(tile);
                    return false;
                }

                // Updating the last-access time moves this entry to the back of the trim order.
                // Adding it to the touched set keeps a trim that is already running from deleting
                // it.
                TryTouch(dataPath, now);
                _trimTouched?.Add(dataPath);
                // Expired entries are still returned. The freshness argument is true only while
                // the stored expiry lies after the current time.
                entry = new TileCacheEntry(
                    data,
                    expiresUtc > now.Ticks,
                    metadata.entityTag,
                    metadata.lastModified);
                return true;
            }
            catch (IOException)
            {
                Remove(tile);
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // On an access error the files are left in place and the read simply misses.
                return false;
            }
        }

        /// <summary>
        /// Writes under the lock, then trims and writes the ledger outside it. TrimToLimit takes
        /// the lock once per deletion rather than holding it for the whole scan.
        /// </summary>
        public void Store(
            MapTileId tile,
            byte[] data,
            DateTime expiresUtc,
            string entityTag,
            string lastModified)
        {
            lock (_gate)
            {
                StoreCore(tile, data, expiresUtc, entityTag, lastModified);
            }

            TrimToLimit();
            WriteLedger();
        }

        private void StoreCore(
            MapTileId tile,
            byte[] data,
            DateTime expiresUtc,
            string entityTag,
            string lastModified)
        {
            // This check comes before the storage check, so null or empty bytes throw even when
            // storage is unavailable.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Tile bytes are required.", nameof(data));
            }

            if (!_storageAvailable)
            {
                return;
            }

            var dataPath = DataPath(tile);
            var metadataPath = MetadataPath(dataPath);
            // Measured before overwriting, so RecordEntrySize can apply only the difference.
            var oldSize = EntrySize(dataPath, metadataPath);
            var metadata = new CacheMetadata
            {
                expiresUtcTicks = AsUtc(expiresUtc).Ticks,
                storedUtcTicks = AsUtc(_utcNow()).Ticks,
                entityTag = entityTag ?? string.Empty,
                lastModified = lastModified ?? string.Empty
            };

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dataPath));
                AtomicWrite(dataPath, data);
                AtomicWrite(metadataPath, Encoding.UTF8.GetBytes(JsonUtility.ToJson(metadata)));
                TryTouch(dataPath, _utcNow());
            }
            catch (IOException)
            {
                // A failed store may have left partial files behind; a requested exact
                // measurement brings them into the ledger.
                RequestMeasurement();
                return;
            }
            catch (UnauthorizedAccessException)
            {
                // From here on the whole instance stops touching the disk.
                _storageAvailable = false;
                return;
            }
            finally
            {
                // Runs on success and on failure, so whatever size the files ended up with is
                // recorded.
                RecordEntrySize(dataPath, oldSize);
                // Covers a total that is unknown with no scan pending, for example after an
                // earlier scan failed and cleared its change map.
                if (!_ledgerKnown && _measurementChanges == null)
                {
                    RequestMeasurement();
                }
            }
        }

        public void Refresh(
            MapTileId tile,
            DateTime expiresUtc,
            string entityTag,
            string lastModified)
        {
            lock (_gate)
            {
                RefreshCore(tile, expiresUtc, entityTag, lastModified);
            }

            WriteLedger();
        }

        /// <summary>
        /// Rewrites only the metadata of an existing entry. A missing entry is never created here,
        /// and no trim follows.
        /// </summary>
        private void RefreshCore(
            MapTileId tile,
            DateTime expiresUtc,
            string entityTag,
            string lastModified)
        {
            if (!_storageAvailable)
            {
                return;
            }

            var dataPath = DataPath(tile);
            var metadataPath = MetadataPath(dataPath);
            if (!File.Exists(dataPath) || !TryReadMetadata(metadataPath, out var metadata))
            {
                return;
            }

            var oldSize = EntrySize(dataPath, metadataPath);
            metadata.expiresUtcTicks = AsUtc(expiresUtc).Ticks;
            // A blank validator keeps the stored one rather than erasing it.
            metadata.entityTag = string.IsNullOrWhiteSpace(entityTag) ? metadata.entityTag : entityTag;
            metadata.lastModified = string.IsNullOrWhiteSpace(lastModified)
                ? metadata.lastModified
                : lastModified;

            try
            {
                AtomicWrite(metadataPath, Encoding.UTF8.GetBytes(JsonUtility.ToJson(metadata)));
                TryTouch(dataPath, _utcNow());
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                // The metadata file's length can change, so its size is recorded even when the
                // write fails.
                RecordEntrySize(dataPath, oldSize);
            }
        }

        public void Remove(MapTileId tile)
        {
            lock (_gate)
            {
                RemoveCore(tile);
            }

            WriteLedger();
        }

        /// <summary>
        /// The size is taken before deleting. Once both deletes succeed, RecordEntrySize measures 0
        /// and subtracts the full old size.
        /// </summary>
        private void RemoveCore(MapTileId tile)
        {
            if (!_storageAvailable)
            {
                return;
            }

            var dataPath = DataPath(tile);
            var metadataPath = MetadataPath(dataPath);
            var oldSize = EntrySize(dataPath, metadataPath);
            TryDelete(dataPath);
            TryDelete(metadataPath);
            RecordEntrySize(dataPath, oldSize);
        }

        /// <summary>
        /// Returns early when the total is unknown, is at or under the limit, or another trim is
        /// already running. Entries are enumerated and sorted oldest-access first without the lock.
        /// Each deletion then takes the lock and rechecks against the target, because stores may
        /// interleave. Example: limit 1000, target 900, total 1100, oldest entries 150 and 100: the
        /// first deletion leaves 950, the second leaves 850, and the loop stops.
        /// </summary>
        private void TrimToLimit()
        {
            lock (_gate)
            {
                if (!_ledgerKnown || _currentBytes <= _limitBytes || _trimTouched != null)
                {
                    return;
                }

                _trimTouched = new HashSet<string>(StringComparer.Ordinal);
            }

            try
            {
                var entries = EnumerateEntries().OrderBy(entry => entry.LastAccessUtc).ToArray();
                _trimScanned?.Invoke();
                foreach (var entry in entries)
                {
                    lock (_gate)
                    {
                        if (!_ledgerKnown || _currentBytes <= _trimTargetBytes)
                        {
                            break;
                        }

                        // Entries used since the trim began have stale snapshot data and were just
                        // used, so they are kept.
                        if (_trimTouched.Contains(entry.DataPath))
                        {
                            continue;
                        }

                        TryDelete(entry.DataPath);
                        TryDelete(entry.MetadataPath);
                        // The snapshot size serves as the old size. If a delete failed, the
                        // re-measured size corrects the total.
                        RecordEntrySize(entry.DataPath, entry.Size);
                    }
                }
            }
            finally
            {
                // Cleared even after an exception, so that a later trim can start.
                lock (_gate)
                {
                    _trimTouched = null;
                }
            }
        }

        /// <summary>
        /// Lazily yields one entry per .png file, sized as data plus metadata, with the data file's
        /// last-access time. An error listing the directory yields nothing, and an error on one
        /// file skips only that file.
        /// </summary>
        private IEnumerable<DiskEntry> EnumerateEntries()
        {
            if (!Directory.Exists(_namespaceRoot))
            {
                yield break;
            }

            string[] dataPaths;
            try
            {
                dataPaths = Directory.GetFiles(_namespaceRoot, "*.png", SearchOption.AllDirectories);
            }
            catch (IOException)
            {
                yield break;
            }
            catch (UnauthorizedAccessException)
            {
                yield break;
            }

            foreach (var dataPath in dataPaths)
            {
                var metadataPath = MetadataPath(dataPath);
                long size;
                DateTime lastAccessUtc;
                try
                {
                    var dataInfo = new FileInfo(dataPath);
                    size = dataInfo.Length;
                    lastAccessUtc = dataInfo.LastAccessTimeUtc;
                    if (File.Exists(metadataPath))
                    {
                        size += new FileInfo(metadataPath).Length;
                    }
                }
                catch (IOException)
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }

                yield return new DiskEntry(dataPath, metadataPath, size, lastAccessUtc);
            }
        }

        /// <summary>
        /// For example, zoom 3 with X 2 and Y 5 maps to "3/2_5.png" under the namespace directory.
        /// </summary>
        private string DataPath(MapTileId tile)
        {
            return Path.Combine(
                _namespaceRoot,
                tile.Zoom.ToString(CultureInfo.InvariantCulture),
                $"{tile.X}_{tile.Y}.png");
        }

        private static string MetadataPath(string dataPath)
        {
            return dataPath + ".meta.json";
        }

        /// <summary>
        /// A missing file contributes 0. If an error occurs partway through, the sum gathered so
        /// far is returned.
        /// </summary>
        private static long EntrySize(string dataPath, string metadataPath)
        {
            long size = 0;
            try
            {
                if (File.Exists(dataPath))
                {
                    size += new FileInfo(dataPath).Length;
                }

                if (File.Exists(metadataPath))
                {
                    size += new FileInfo(metadataPath).Length;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return size;
        }

        /// <summary>
        /// Argument errors are caught along with IO and access errors, so any of them yields false
        /// rather than throwing.
        /// </summary>
        private static bool TryReadMetadata(string path, out CacheMetadata metadata)
        {
            metadata = null;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                metadata = JsonUtility.FromJson<CacheMetadata>(File.ReadAllText(path));
                return metadata != null;
            }
            catch (Exception exception) when (
                exception is IOException
                || exception is UnauthorizedAccessException
                || exception is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a uniquely named temporary file, deletes any existing target, and moves the
        /// temporary file into place. If writing the temporary file fails, the previous file is
        /// untouched, and the finally block removes a temporary file that was never moved.
        /// </summary>
        private static void AtomicWrite(string path, byte[] data)
        {
            var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllBytes(temporaryPath, data);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                File.Move(temporaryPath, path);
            }
            finally
            {
                TryDelete(temporaryPath);
            }
        }

        /// <summary>
        /// The last-access time is the recency key trimming sorts by. A failure to set it is
        /// ignored.
        /// </summary>
        private static void TryTouch(string path, DateTime utcNow)
        {
            try
            {
                File.SetLastAccessTimeUtc(path, AsUtc(utcNow));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (NotSupportedException)
            {
            }
            catch (ArgumentException)
            {
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Values of Local or Unspecified kind are converted as local time.
        /// </summary>
        private static DateTime AsUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
        }

        /// <summary>
        /// Takes the first 12 bytes of the SHA-256 hash of the namespace as 24 lowercase hex
        /// characters. This gives a stable directory name for any namespace string.
        /// </summary>
        private static string HashNamespace(string value)
        {
            using var sha = SHA256.Create();
            var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
            var builder = new StringBuilder(24);
            for (var index = 0; index < 12; ++index)
            {
                builder.Append(bytes[index].ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Recursively deletes each subdirectory of cacheRoot whose name parses as an int. The
        /// 24-character hex namespace directories never parse, so they are kept.
        /// </summary>
        private static void RemoveLegacyFlatCache(string cacheRoot)
        {
            if (!Directory.Exists(cacheRoot))
            {
                return;
            }

            string[] directories;
            try
            {
                directories = Directory.GetDirectories(cacheRoot);
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }

            foreach (var directory in directories)
            {
                var name = Path.GetFileName(directory);
                if (!int.TryParse(name, out _))
                {
                    continue;
                }

                try
                {
                    Directory.Delete(directory, true);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Serialized with JsonUtility through its public fields. Times are stored as UTC ticks,
        /// and absent validators as empty strings.
        /// </summary>
        [Serializable]
        private sealed class CacheMetadata
        {
            public long expiresUtcTicks;
            public long storedUtcTicks;
            public string entityTag;
            public string lastModified;
        }

        /// <summary>
        /// A snapshot of one entry taken during enumeration. Its size and access time can be stale
        /// by the time a trim uses them.
        /// </summary>
        private readonly struct DiskEntry
        {
            public DiskEntry(
                string dataPath,
                string metadataPath,
                long size,
                DateTime lastAccessUtc)
            {
                DataPath = dataPath;
                MetadataPath = metadataPath;
                Size = size;
                LastAccessUtc = lastAccessUtc;
            }

            public string DataPath { get; }
            public string MetadataPath { get; }
            public long Size { get; }
            public DateTime LastAccessUtc { get; }
        }
    }
}
