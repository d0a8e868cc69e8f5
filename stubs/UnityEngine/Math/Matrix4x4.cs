// Stand-in for UnityEngine.Matrix4x4: 4x4 transform matrices acting on column vectors (mRC = row R, column C).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public float this[int _row, int _column]
        {
            get
            {
                // Only row * 4 + column is checked, so a pair such as (0, 4) reads m10 here. Unity
                // indexes row + column * 4 and throws for that pair.
                switch (_row * 4 + _column)
                {
                    case 0: return m00;
                    case 1: return m01;
                    case 2: return m02;
                    case 3: return m03;
                    case 4: return m10;
                    case 5: return m11;
                    case 6: return m12;
                    case 7: return m13;
                    case 8: return m20;
                    case 9: return m21;
                    case 10: return m22;
                    case 11: return m23;
                    case 12: return m30;
                    case 13: return m31;
                    case 14: return m32;
                    case 15: return m33;
                    default: throw new System.IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                // Writes work the same way: (0, 4) sets m10 here instead of throwing.
                switch (_row * 4 + _column)
                {
                    case 0: m00 = value; break;
                    case 1: m01 = value; break;
                    case 2: m02 = value; break;
                    case 3: m03 = value; break;
                    case 4: m10 = value; break;
                    case 5: m11 = value; break;
                    case 6: m12 = value; break;
                    case 7: m13 = value; break;
                    case 8: m20 = value; break;
                    case 9: m21 = value; break;
                    case 10: m22 = value; break;
                    case 11: m23 = value; break;
                    case 12: m30 = value; break;
                    case 13: m31 = value; break;
                    case 14: m32 = value; break;
                    case 15: m33 = value; break;
                    default: throw new System.IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        /// <summary>Scales, then rotates, then translates: T * R * S.</summary>
        public static Matrix4x4 TRS(Vector3 _pos, Quaternion _q, Vector3 _s)
        {
            float xx = _q.x * _q.x, yy = _q.y * _q.y, zz = _q.z * _q.z;
            float xy = _q.x * _q.y, xz = _q.x * _q.z, yz = _q.y * _q.z;
            float wx = _q.w * _q.x, wy = _q.w * _q.y, wz = _q.w * _q.z;
            Matrix4x4 m;
            m.m00 = (1f - 2f * (yy + zz)) * _s.x;
            m.m10 = 2f * (xy + wz) * _s.x;
            m.m20 = 2f * (xz - wy) * _s.x;
            m.m30 = 0f;
            m.m01 = 2f * (xy - wz) * _s.y;
            m.m11 = (1f - 2f * (xx + zz)) * _s.y;
            m.m21 = 2f * (yz + wx) * _s.y;
            m.m31 = 0f;
            m.m02 = 2f * (xz + wy) * _s.z;
            m.m12 = 2f * (yz - wx) * _s.z;
            m.m22 = (1f - 2f * (xx + yy)) * _s.z;
            m.m32 = 0f;
            m.m03 = _pos.x;
            m.m13 = _pos.y;
            m.m23 = _pos.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>Applies _b first, then _a.</summary>
        public static Matrix4x4 operator *(Matrix4x4 _a, Matrix4x4 _b)
        {
            Matrix4x4 m = default;
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = _a[r, 0] * _b[0, c] + _a[r, 1] * _b[1, c] + _a[r, 2] * _b[2, c] + _a[r, 3] * _b[3, c];
                }
            }
            return m;
        }
    }
}
