// Stand-in for UnityEngine.Color: an RGBA colour with float components, 0..1 for displayable colours.
namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public Color(float _r, float _g, float _b)
            : this(_r, _g, _b, 1f)
        {
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);

        public static Color LerpUnclamped(Color _a, Color _b, float _t)
        {
            return new Color(
                _a.r + (_b.r - _a.r) * _t,
                _a.g + (_b.g - _a.g) * _t,
                _a.b + (_b.b - _a.b) * _t,
                _a.a + (_b.a - _a.a) * _t);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }
}
