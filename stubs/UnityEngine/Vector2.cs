// A stand-in for the Unity engine's Vector2: only the members the library uses.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float sqrMagnitude => x * x + y * y;

        public Vector2 normalized
        {
            get
            {
                var length = (float)Math.Sqrt(sqrMagnitude);
                // Any nonzero length is normalized here; Unity returns zero at lengths of 1e-5 or
                // less.
                return length > 0f ? new Vector2(x / length, y / length) : new Vector2(0f, 0f);
            }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    }
}
