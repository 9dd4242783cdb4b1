// A stand-in for the Unity engine's Mathf: only the members the library uses.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
