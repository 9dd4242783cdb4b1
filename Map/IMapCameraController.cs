/*
 * Exposes the camera's geographic center and recenters it on a coordinate.
 */
namespace WalkingSkeleton.Map
{
    public interface IMapCameraController
    {
        GeoCoordinate Center { get; }
        void CenterOn(GeoCoordinate coordinate);
    }
}
