/*
 * Maps a latitude/longitude point to one of eight region codes by looking it up in a 180-by-360
 * grid of one-degree cells. The grid is decoded from a run-length string on the first lookup and
 * cached for every later call.
 */
using System;

namespace WalkingSkeleton.Audio
{
    /// <summary>
    /// A dedicated low-resolution continent map.
    /// </summary>
    public static class ContinentMap
    {
        const int Rows = 180;    // 1° of latitude per row
        const int Columns = 360; // 1° of longitude per column
        static readonly string[] Codes = { "north_america", "south_america", "europe", "africa", "asia", "oceania", "antarctica", "ocean" };
        static readonly object Gate = new object();
        /// <summary>
        /// Row-major cells, one byte each, holding an index into Codes; null until a decode
        /// succeeds.
        /// </summary>
        static byte[] _cells;

        /// <summary>Region code for a point. Constant time; no allocation once the grid has decoded.</summary>
        public static string RegionAt(double latitude, double longitude)
        {
            // NaN or infinite coordinates cannot index the grid, so they are answered as ocean
            // without decoding anything.
            if (double.IsNaN(latitude) || double.IsNaN(longitude) || double.IsInfinity(latitude) || double.IsInfinity(longitude))
                return "ocean";
            var grid = Cells();
            // Latitude -90 maps to row 0, while latitude 90 gives 180 and is clamped to row 179.
            var row = (int)Math.Floor(latitude + 90.0); row = Math.Max(0, Math.Min(Rows - 1, row));
            // Longitude wraps around: 180 gives 360 % 360 = 0, and -181 gives -1, which becomes
            // 359.
            var column = (int)Math.Floor(longitude + 180.0) % Columns; if (column < 0) column += Columns;
            return Codes[grid[row * Columns + column]];
        }

        static byte[] Cells()
        {
            if (_cells != null) return _cells;
            // The second null check inside the lock lets only one thread decode; if Decode throws,
            // _cells stays null and a later call tries again.
            lock (Gate) { if (_cells == null) _cells = Decode(ContinentGridData.Rle); return _cells; }
        }

        // "<count><letter>" repeats a letter that many times; rows separate with '|'.
        internal static byte[] Decode(string rle)
        {
            var grid = new byte[Rows * Columns];
            var rows = rle.Split('|');
            if (rows.Length != Rows) throw new FormatException("continent grid has " + rows.Length + " rows, want " + Rows);
            for (var y = 0; y < Rows; y++)
            {
                var row = rows[y]; var x = 0; var count = 0;
                for (var i = 0; i < row.Length; i++)
                {
                    var ch = row[i];
                    // Digits accumulate into a multi-digit count, so "12n" writes twelve cells,
                    // and a letter with no count before it writes none.
                    if (ch >= '0' && ch <= '9') { count = count * 10 + (ch - '0'); continue; }
                    var code = IndexOf(ch);
                    for (var r = 0; r < count; r++) grid[y * Columns + x++] = code;
                    count = 0;
                }
                // Each row must add up to exactly 360 cells, or the whole grid is rejected.
                if (x != Columns) throw new FormatException("continent grid row " + y + " has " + x + " cells");
            }
            return grid;
        }

        static byte IndexOf(char letter)
        {
            switch (letter)
            {
                // Each letter returns its position in Codes, so 'w' gives 7, which is "ocean".
                case 'n': return 0; case 's': return 1; case 'e': return 2; case 'f': return 3;
                case 'a': return 4; case 'o': return 5; case 'x': return 6; case 'w': return 7;
                default: throw new FormatException("unknown continent letter '" + letter + "'");
            }
        }
    }
}
