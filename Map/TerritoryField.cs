using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Pure-logic contract for the server-seeded district region field.
    ///
    /// <para>Each owned pixel is painted as fill, border or seam from its owner's color. A pixel next to an
    /// unowned or other-side pixel (or the grid edge) gets the border-lifted stroke; a pixel next to a different
    /// same-side claimant gets the recessive seam stroke.</para>
    /// </summary>
    public static class TerritoryField
    {
        /// <summary>PNG alpha, a tuned premultiplied-alpha output floor.</summary>
        private const byte FillAlpha = 34;
        /// <summary>PNG alpha of the border stroke, unscaled by pulse intensity.</summary>
        private const byte BorderAlpha = 180;
        /// <summary>
        /// Interior claimant-to-claimant adjacency: half of <see cref="BorderAlpha"/>, recessive but still
        /// present.
        /// </summary>
        private const byte SeamAlpha = 90;

        private const float BorderLift = 0.16f;

        /// <summary>Color for pixels with no owner (slot 0).</summary>
        public static readonly Color32 Clear = new Color32(0, 0, 0, 0);
        private static readonly Color32[] FillBySlot = new Color32[256];
        private static readonly Color32[] BorderBySlot = new Color32[256];
        private static readonly Color32[] SeamBySlot = new Color32[256];
        public static readonly Color32 MineFallbackBase = new Color32(64, 128, 255, 255);
        public static readonly Color32 OtherFallbackBase = new Color32(217, 51, 64, 255);

        /// <summary>Static terrain-city ink, distinct from either claimant fallback color.</summary>
        public static readonly Color32 CityBase = new Color32(154, 160, 166, 255);

        /// <summary>
        /// Derives a claimant's colors from its base color: fill is the base at <see cref="FillAlpha"/>, border
        /// is the base lifted by <see cref="BorderLift"/> toward white at <see cref="BorderAlpha"/>, and seam is
        /// the lifted color at <see cref="SeamAlpha"/>.
        /// </summary>
        public static void DeriveTriplet(Color32 baseColor, out Color32 fill, out Color32 border, out Color32 seam)
        {
            fill = new Color32(baseColor.r, baseColor.g, baseColor.b, FillAlpha);
            // Example: base red 64 lifted by 0.16 gives 64 + 191*0.16 = 94 after truncation.
            var liftedBorder = new Color32(
                (byte) (baseColor.r + ((255 - baseColor.r) * BorderLift)),
                (byte) (baseColor.g + ((255 - baseColor.g) * BorderLift)),
                (byte) (baseColor.b + ((255 - baseColor.b) * BorderLift)),
                BorderAlpha);
            border = liftedBorder;
            seam = new Color32(liftedBorder.r, liftedBorder.g, liftedBorder.b, SeamAlpha);
        }

        /// <summary>
        /// Paints the RGBA output color for every pixel of a row-major <paramref name="resolution" />-square owner
        /// grid (row <c>y * resolution + x</c>), inspecting each pixel's 4-neighbours for
        /// a different owner. The per-slot color tables are reused across calls to avoid per-bake allocation.
        /// </summary>
        public static void Paint(byte[] owners, bool[] ownerIsMine, Color32[] ownerColors, int resolution, Color32[] pixels)
        {
            // All 256 slots are derived on every call, so ownerColors and ownerIsMine must each
            // have at least 256 entries.
            for (var slot = 0; slot < 256; slot++)
            {
                DeriveTriplet(ownerColors[slot], out FillBySlot[slot], out BorderBySlot[slot], out SeamBySlot[slot]);
            }

            for (var y = 0; y < resolution; y++)
            {
                var rowBase = y * resolution;
                for (var x = 0; x < resolution; x++)
                {
                    var index = rowBase + x;
                    var owner = owners[index];
                    if (owner == 0)
                    {
                        pixels[index] = Clear;
                        continue;
                    }

                    var ownerIsOurs = ownerIsMine[owner];

                    // 4-connectivity exposed edge: stop scanning once a boundary is found.
                    var exposedBoundary = false;
                    var interiorSeam = false;
                    for (var direction = 0; direction < 4 && !exposedBoundary; direction++)
                    {
                        var neighbourX = x + direction switch { 0 => -1, 1 => 1, _ => 0 };
                        var neighbourY = y + direction switch { 2 => -1, 3 => 1, _ => 0 };

                        // Cells outside the grid read as owner 0, so the grid edge always draws a
                        // border.
                        var neighbour = neighbourX < 0 || neighbourX >= resolution ||
                            neighbourY < 0 || neighbourY >= resolution
                                ? (byte) 0
                                : owners[(neighbourY * resolution) + neighbourX];

                        // Out-of-bounds and no-owner neighbours are exposed, as are other-side claimants.
                        if (neighbour != owner && (neighbour == 0 || ownerIsMine[neighbour] != ownerIsOurs))
                        {
                            exposedBoundary = true;
                        }
                        else if (neighbour != 0 && neighbour != owner && owner < neighbour)
                        {
                            // Same-side claimant-to-claimant adjacency seen from the lower slot:
                            // the seam is drawn once per such pair.
                            interiorSeam = true;
                        }
                    }

                    // Border wins over seam: the scan stops at the first exposed side, and a seam
                    // only shows when no side is exposed.
                    pixels[index] = exposedBoundary
                        ? BorderBySlot[owner]
                        : interiorSeam
                            ? SeamBySlot[owner]
                            : FillBySlot[owner];
                }
            }
        }
    }
}
