using UnityEngine;

namespace WalkingSkeleton.Map
{
    /// <summary>
    /// Optional convenience wrappers for room scripts. The abstract contract stays
    /// on POD and value-type arguments, while Unity side can write natural
    /// <c>CenterOn(lat, lon)</c> and <c>renderer.GeoToWorldPosition(lat, lon)</c>.
    /// </summary>
    public static class MapRendererExtensions
    {
        /// <summary>
        /// Wraps the raw coordinates in a GeoCoordinate for the interface method.
        /// </summary>
        public static void CenterOn(this IMapRenderer renderer, double latitude, double longitude)
        {
            renderer.CenterOn(new GeoCoordinate(latitude, longitude));
        }

        public static Vector3 GeoToWorldPosition(this IMapRenderer renderer, double latitude, double longitude)
        {
            return renderer.GeoToWorldPosition(new GeoCoordinate(latitude, longitude));
        }
    }
}
