// Stand-in for UnityEngine.Quaternion: unit quaternions with Unity's Euler convention (Z, then X, then Y).
namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Degrees about X, Y and Z, each in [0, 360), read back as Unity does.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                // Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from, in the
                // homogeneous form (w^2 - x^2 ... over the norm), which loses less to float rounding.
                double qx = x, qy = y, qz = z, qw = w;
                double xx = qx * qx, yy = qy * qy, zz = qz * qz, ww = qw * qw;
                double m02 = 2.0 * (qx * qz + qy * qw);
                double m12 = 2.0 * (qy * qz - qx * qw) / (xx + yy + zz + ww);
                double m22 = ww - xx - yy + zz;
                double m10 = 2.0 * (qx * qy + qz * qw);
                double m11 = ww - xx + yy - zz;
                double ex;
                double ey;
                double ez;
                if (m12 < -0.99999 || m12 > 0.99999)
                {
                    // Gimbal lock: X is +-90, the Z turn folds into Y.
                    double m00 = ww + xx - yy - zz;
                    double m20 = 2.0 * (qx * qz - qy * qw);
                    ex = m12 < 0.0 ? System.Math.PI * 0.5 : -System.Math.PI * 0.5;
                    ey = System.Math.Atan2(-m20, m00);
                    ez = 0.0;
                }
                else
                {
                    ex = System.Math.Asin(-m12);
                    ey = System.Math.Atan2(m02, m22);
                    ez = System.Math.Atan2(m10, m11);
                }
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
            set
            {
                this = Euler(value);
            }
        }

        /// <summary>Radians to degrees in [0, 360).</summary>
        private static float Wrap(double _radians)
        {
            float a = (float)(_radians * (180.0 / System.Math.PI)) % 360f;
            if (a < 0f)
            {
                a += 360f;
            }
            return a >= 360f || a == 0f ? 0f : a;
        }

        /// <summary>Turns _z degrees about Z, then _x about X, then _y about Y.</summary>
        public static Quaternion Euler(float _x, float _y, float _z)
        {
            return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 _euler)
        {
            return Euler(_euler.x, _euler.y, _euler.z);
        }

        public static Quaternion AngleAxis(float _angle, Vector3 _axis)
        {
            Vector3 n = _axis.normalized;
            double half = _angle * (System.Math.PI / 360.0);
            float s = (float)System.Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)System.Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion _q)
        {
            return new Quaternion(-_q.x, -_q.y, -_q.z, _q.w);
        }

        /// <summary>Applies _b first, then _a.</summary>
        public static Quaternion operator *(Quaternion _a, Quaternion _b)
        {
            return new Quaternion(
                _a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
                _a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
                _a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
                _a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
        }

        public static Vector3 operator *(Quaternion _q, Vector3 _v)
        {
            // v' = v + w t + q x t, with t = 2 (q x v).
            Vector3 u = new Vector3(_q.x, _q.y, _q.z);
            Vector3 t = 2f * Vector3.Cross(u, _v);
            return _v + _q.w * t + Vector3.Cross(u, t);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}
