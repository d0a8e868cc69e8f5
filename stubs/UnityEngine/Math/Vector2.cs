// Stand-in for UnityEngine.Vector2: a 2D vector with the operators and conversions the game uses.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Vector2, this stub defines no == or != operator, so there is no tolerant
    /// comparison of two vectors.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);

        public static Vector2 LerpUnclamped(Vector2 _a, Vector2 _b, float _t)
        {
            return new Vector2(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t);
        }

        public static Vector2 operator +(Vector2 _a, Vector2 _b) => new Vector2(_a.x + _b.x, _a.y + _b.y);
        public static Vector2 operator -(Vector2 _a, Vector2 _b) => new Vector2(_a.x - _b.x, _a.y - _b.y);
        public static Vector2 operator -(Vector2 _a) => new Vector2(-_a.x, -_a.y);
        public static Vector2 operator *(Vector2 _a, float _d) => new Vector2(_a.x * _d, _a.y * _d);
        public static Vector2 operator *(float _d, Vector2 _a) => new Vector2(_a.x * _d, _a.y * _d);
        public static Vector2 operator /(Vector2 _a, float _d) => new Vector2(_a.x / _d, _a.y / _d);

        public static implicit operator Vector2(Vector3 _v) => new Vector2(_v.x, _v.y);
        public static implicit operator Vector3(Vector2 _v) => new Vector3(_v.x, _v.y, 0f);

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
        }
    }
}
