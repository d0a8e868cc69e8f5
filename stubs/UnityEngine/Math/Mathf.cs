// Stand-in for UnityEngine.Mathf: float maths helpers.
namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)System.Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Abs(float _f) => System.Math.Abs(_f);
        public static float Min(float _a, float _b) => _a < _b ? _a : _b;
        public static float Max(float _a, float _b) => _a > _b ? _a : _b;
        public static float Sin(float _f) => (float)System.Math.Sin(_f);
        public static float Cos(float _f) => (float)System.Math.Cos(_f);
        public static float Sqrt(float _f) => (float)System.Math.Sqrt(_f);

        public static float Clamp(float _value, float _min, float _max)
        {
            return _value < _min ? _min : (_value > _max ? _max : _value);
        }

        public static float Clamp01(float _value)
        {
            return Clamp(_value, 0f, 1f);
        }

        public static float Lerp(float _a, float _b, float _t)
        {
            return _a + (_b - _a) * Clamp01(_t);
        }
    }
}
