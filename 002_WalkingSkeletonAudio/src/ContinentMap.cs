using System;

namespace WalkingSkeleton.Audio
{
    /// <summary>
    /// A dedicated low-resolution continent map.
    /// </summary>
    public static class ContinentMap
    {
        /// <summary>
        /// The grid is row-major with row 0 at latitude -90, so a point's cell is row * Columns +
        /// column.
        /// </summary>
        const int Rows = 180;    // 1° of latitude per row
        const int Columns = 360; // 1° of longitude per column
        /// <summary>
        /// Order must match the byte values IndexOf returns; a decoded cell indexes straight into
        /// this array.
        /// </summary>
        static readonly string[] Codes = { "north_america", "south_america", "europe", "africa", "asia", "oceania", "antarctica", "ocean" };
        static readonly object Gate = new object();
        static byte[] _cells;

        /// <summary>Region code for a point. Constant time; no allocation once the grid has decoded.</summary>
        public static string RegionAt(double latitude, double longitude)
        {
            // NaN or infinite coordinates would make the floor-and-cast produce a meaningless
            // index, so they map to "ocean" before touching the grid.
            if (double.IsNaN(latitude) || double.IsNaN(longitude) || double.IsInfinity(latitude) || double.IsInfinity(longitude))
                return "ocean";
            var grid = Cells();
            // Latitude is clamped rather than wrapped, so +90 exactly, which would give row 180,
            // lands in the last row, and anything outside ±90 sticks to the nearest pole row.
            var row = (int)Math.Floor(latitude + 90.0); row = Math.Max(0, Math.Min(Rows - 1, row));
            // Longitude wraps instead: 180.0 gives 360 % 360 = 0, and -190.0 gives -10, which
            // becomes 350 after adding Columns.
            var column = (int)Math.Floor(longitude + 180.0) % Columns; if (column < 0) column += Columns;
            return Codes[grid[row * Columns + column]];
        }

        /// <summary>
        /// Decodes once on first use; later calls return the cached array without locking.
        /// </summary>
        static byte[] Cells()
        {
            if (_cells != null) return _cells;
            // Checked again under the lock so two threads racing past the first check decode only
            // once.
            lock (Gate) { if (_cells == null) _cells = Decode("360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360x|360w|107w9s25w5s214w|105w13s20w11s211w|104w15s18w13s210w|102w24s10w15s209w|102w26s8w15s209w|101w28s7w15s96w6o107w|100w29s8w13s95w10o105w|100w29s9w11s95w12o104w|101w28s10w8s96w14o89w5o9w|101w27s115w14o86w11o6w|101w26s116w14o85w14o4w|102w23s119w12o86w15o3w|101w19s125w10o69w7o11w15o3w|101w19s127w7o68w10o10w16o2w|100w21s201w11o10w16o1w|1o99w22s199w12o10w17o|1o99w24s196w13o12w15o|3o97w26s191w16o14w13o|3o97w27s189w17o14w13o|4o97w27s169w1o17w18o15w12o|4o97w28s68w9f88w7o14w20o13w12o|4o97w29s65w15f82w11o11w21o14w11o|3o98w30s63w17f80w12o10w23o13w11o|2o99w31s61w19f78w13o10w23o13w11o|1o101w30s61w21f76w14o8w25o12w11o|103w30s60w22f75w21o1w26o9w2o1w9o1w|103w31s59w22f75w48o7w13o2w|103w32s58w23f74w48o6w12o4w|103w33s57w24f73w48o5w10o7w|49w2o53w32s55w26f7w4f62w23o1w24o5w10o7w|47w6o51w32s55w26f4w9f60w23o2w10o1w13o4w10o7w|46w8o50w33s53w28f2w11f59w35o2w11o5w10o7w|45w10o49w37s49w42f58w9o1w25o2w11o6w8o8w|4w2o13w3o23w10o49w38s48w42f2w4f53w7o2w24o2w12o5w8o9w|2w6o9w7o21w10o50w38s47w50f53w30o3w12o4w9o9w|1w10o5w8o21w10o50w38s47w51f52w30o2w12o5w9o9w|13o3w9o21w8o51w39s46w52f50w45o5w9o5w4o|14o1w10o3w5o14w6o52w39s46w52f50w44o6w9o3w6o|25o2w7o71w40s45w53f49w42o8w10o1w7o|15o1w9o1w9o68w42s26w6f12w53f50w42o9w17o|15o1w8o2w9o67w43s25w8f10w54f51w16o1w23o11w16o|15o3w5o3w9o66w45s24w9f8w55f52w15o7w16o12w16o|14o12w9o65w46s24w9f8w54f35w2a17w6o1w6o1w4o5w13o13w16o|14o12w9o65w46s24w9f8w48f39w6a27w7o7w9o14w8o1w7o|14o13w7o65w47s24w9f8w48f38w8a3w4a14w3a2w8o7w8o15w7o2w6o|14o14w4o66w49s23w8f10w47f37w9a1w7a8w10a8o7w7o9w4o5w3o6w4o|14o84w50s23w6f11w47f37w9a1w8a1w16a9o2w3a10o6w6o14w3o|13o85w51s24w2f14w45f38w36a7o2w4a11o4w8o12w4o|12o85w52s40w45f39w36a6o1w5a11o2w10o11w5o|6o1w2o87w53s40w44f40w37a3o9a23o10w5o|4o92w54s39w43f1w5f36w5a3w40a23o10w5o|4o91w55s38w37f7w7f41w42a22o11w5o|3o92w55s38w36f7w9f39w42a23o11w5o|3o91w55s38w37f7w9f38w42a22o14w4o|1o93w55s37w39f6w9f38w42a20o5w4o8w3o|94w55s35w42f5w9f36w46a17o5w6o10w|95w53s35w44f4w8f36w47a16o5w12o5w|95w52s36w45f4w7f35w49a13o7w13o4w|95w50s37w47f5w3f36w50a4o3w5o7w15o3w|95w48s27w5f2w2f3w48f21w5a17w50a3o17w14o3w|95w46s27w63f19w7a3w1a11w51a20w14o3w|96w41s30w64f18w15a8w47a18w2o5w13o3w|97w37s32w66f17w16a6w42a4o18w6o4w12o3w|95w4n34s32w68f16w17a5w41a6o16w8o6w8o4w|94w6n32s31w71f15w17a5w40a8o15w8o5w9o4w|92w9n31s31w71f16w16a5w40a8o15w9o4w9o4w|91w11n29s31w72f16w16a5w40a8o15w9o4w9o4w|90w12n28s31w73f18w14a4w41a8o15w8o5w9o4w|88w14n16s3n8s31w75f16w15a3w42a8o4w4o7w8o6w7o5w|86w16n16s6n32w1f3w76f15w14a3w43a7o3w7o7w6o7w6o6w|82w15n3s2n9s2n4s8n29w82f14w15a3w42a3w4o4w8o21w2o8w|79w18n12s5n3s8n28w71f3a9f14w15a3w26a1w15a10w9o31w|77w21n10s6n2s9n27w71f8a3f3a13w15a3w26a1w15a10w10o30w|75w24n3s2n4s17n26w71f16a11w18a2w25a1w14a11w10o30w|23w4o46w26n1s24n27w70f18a10w19a1w25a1w14a12w9o30w|22w6o44w51n27w71f18a10w20a1w24a1w13a13w9o30w|19w10o42w52n27w70f19a8w48a1w11a15w8o30w|18w11o40w54n28w69f22a4w60a17w6o31w|18w12o37w55n29w68f24a2w61a18w3o33w|17w13o36w55n31w66f26a1w62a53w|17w12o36w55n38w60f91a51w|17w12o35w54n40w14f6w40f93a49w|18w10o36w49n46w15f3w40f95a48w|18w8o37w49n47w16f1w39f97a48w|20w5o38w48n47w3e54f98a47w|62w45n51w6e51f99a46w|60w47n50w9e49f100a45w|59w47n6w6n39w11e47f100a45w|59w46n6w8n38w11e46f104a42w|57w48n5w10n37w11e46f107a39w|56w51n3w10n38w9e47f109a37w|55w53n2w11n37w9e46f112a35w|54w54n2w10n32w4e2w9e38f1e5f3e112a34w|53w56n2w9n30w17e26f5e4f7e1a5e111a34w|53w56n2w8n30w23e5f1e15f16e3a3e111a34w|52w58n3w4n32w30e13f17e117a34w|51w61n37w11e5w16e11f17e118a33w|51w63n35w11e5w21e1f22e119a32w|50w65n34w11e5w44e120a31w|50w69n31w9e6w44e121a30w|50w71n30w7e7w44e122a29w|50w76n39w44e9a2e6a4e102a28w|50w80n35w64e103a28w|50w82n33w64e103a28w|50w83n33w65e100a29w|50w84n33w63e100a30w|49w85n35w59e101a31w|48w86n32w62e102a7w3a20w|48w85n32w66e3a1e6a2e87a4w9a17w|48w84n32w66e4a2e3a4e87a2w13a15w|46w85n32w67e4a7e89a1w15a14w|45w49n2w30n37w77e90a1w15a14w|44w46n19w10n44w77e106a14w|41w42n28w5n48w76e90a1w15a14w|39w42n83w76e105a15w|38w42n85w74e74a3w28a16w|25w10n2w40n88w74e75a5w22a19w|23w53n23w12n54w75e75a7w17a21w|22w53n22w16n52w74e78a5w18a20w|1a20w53n5w12n5w18n9w13n15w89e79a3w18a14w6a|4a17w54n2w16n3w18n6w18n11w89e81a4w16a12w9a|6a15w33n2w19n1w18n1w20n4w20n9w90e81a5w23a2w11a|7a14w32n3w39n1w18n4w24n5w94e28a1w49a7w34a|8a12w30n7w38n2w16n5w26n3w94e27a2w48a12w30a|8a11w24n13w18n1w20n4w12n7w28n1w92e77a13w31a|8a9w26n11w40n25w27n1w3n24e7w58e79a11w31a|6a9w26n12w24n1w14n29w36n15e11w56e81a9w31a|4a9w27n13w40n31w38n9e12w57e82a8w20a1w9a|12w26n15w43n29w43n16w56e83a10w14a13w|12w26n16w44n29w41n17w55e83a37w|12w26n19w42n27w42n18w39e1w15e82a37w|13w24n33w30n25w42n21w35e33w66a38w|16w18n37w33n20w40n28w26e42w59a41w|72w35n13w33n32w25e53w40a57w|72w36n9w36n27w34e48w38a60w|71w38n6w49n13w40e46w34a63w|71w43n1w54n5w45e45w32a64w|72w101n47e48w24a68w|70w104n46e140w|68w108n42e142w|68w109n1w36e146w|70w105n12w17e156w|75w99n186w|107w66n187w|113w54n193w|360w|360w|360w|360w"); return _cells; }
        }

        // "<count><letter>" repeats a letter that many times; rows separate with '|'.
        internal static byte[] Decode(string rle)
        {
            // Each row must expand to exactly Columns cells; a short or long row throws instead of
            // shifting later rows.
            var grid = new byte[Rows * Columns];
            var rows = rle.Split('|');
            // A row count other than Rows means the text is malformed, so this fails loudly rather
            // than reading past the data.
            if (rows.Length != Rows) throw new FormatException("continent grid has " + rows.Length + " rows, want " + Rows);
            for (var y = 0; y < Rows; y++)
            {
                var row = rows[y]; var x = 0; var count = 0;
                for (var i = 0; i < row.Length; i++)
                {
                    var ch = row[i];
                    // Digits accumulate into a multi-digit count, so "107w" writes 107 cells of
                    // 'w' before the count resets.
                    if (ch >= '0' && ch <= '9') { count = count * 10 + (ch - '0'); continue; }
                    var code = IndexOf(ch);
                    // A letter with no preceding digits has count 0 and writes nothing; a run that
                    // overruns the row throws IndexOutOfRange, or spills into the next row before
                    // the per-row check catches it.
                    for (var r = 0; r < count; r++) grid[y * Columns + x++] = code;
                    count = 0;
                }
                if (x != Columns) throw new FormatException("continent grid row " + y + " has " + x + " cells");
            }
            return grid;
        }

        /// <summary>
        /// Returns the index into Codes for a run letter; any other character throws.
        /// </summary>
        static byte IndexOf(char letter)
        {
            switch (letter)
            {
                case 'n': return 0; case 's': return 1; case 'e': return 2; case 'f': return 3;
                case 'a': return 4; case 'o': return 5; case 'x': return 6; case 'w': return 7;
                default: throw new FormatException("unknown continent letter '" + letter + "'");
            }
        }
    }
}
