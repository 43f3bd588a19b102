// Stand-in for the engine's types that the mod uses (UnityEngine); the engine is not rebuilt.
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

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static float Distance(Vector2 a, Vector2 b)
        {
            Vector2 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y);
        }

        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public enum KeyCode
    {
        None
    }
}
