using System;
using UnityEngine;

namespace WalkingSkeleton.Map
{
    public interface IMapRenderer : IMapCameraController, IMapTileStatus
    {
        event Action<GeoCoordinate> TapPerformed;

        // Invoked with a prospective pointer-down position before map state changes.
        // Return true when that pointer belongs to a shell-owned UI gesture.
        Func<Vector2, bool> PointerBlocked { set; }

        // The shell owns these flags from map-detail suspension preferences.
        // Neither berth geometry nor the tile material is needed while hidden.
        bool OverlayHidden { set; }
        bool TilesHidden { set; }

        /// <summary>
        /// Rendering settings come in through Configure.
        /// </summary>
        void Configure(MapRendererConfiguration configuration);
        Vector3 GeoToWorldPosition(GeoCoordinate coordinate);
        GeoCoordinate WorldToGeoCoordinate(Vector3 worldPosition);
        /// <summary>
        /// Meters at a latitude, so the same distance grows toward the poles.
        /// </summary>
        double MetersToWorldUnits(double meters, double latitude);

        // Uses the same fixed terrain frame as the adaptive debug viewport:
        // latitude fills the authored vertical extent and longitude follows the
        // active screen's aspect ratio.
        void ApplyFixedFraming(double latitudeDegrees, double groundWidthMeters);
    }
}
