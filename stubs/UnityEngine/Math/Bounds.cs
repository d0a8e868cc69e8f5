// Stand-in for UnityEngine.Bounds: an axis-aligned box kept as center and extents.
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 _center, Vector3 _size)
        {
            m_center = _center;
            m_extents = _size * 0.5f;
        }

        public Vector3 center
        {
            get => m_center;
            set => m_center = value;
        }

        public Vector3 size
        {
            get => m_extents * 2f;
            set => m_extents = value * 0.5f;
        }

        /// <summary>Half the size.</summary>
        public Vector3 extents
        {
            get => m_extents;
            set => m_extents = value;
        }

        public Vector3 min => m_center - m_extents;

        public Vector3 max => m_center + m_extents;

        /// <summary>True when the boxes overlap or touch.</summary>
        public bool Intersects(Bounds _other)
        {
            Vector3 aMin = min, aMax = max, bMin = _other.min, bMax = _other.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x
                && aMin.y <= bMax.y && aMax.y >= bMin.y
                && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }
    }
}
