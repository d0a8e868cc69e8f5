// Stand-in for UnityEngine.Plane: a plane as unit normal and distance, dot(normal, p) + distance = 0 on it.
namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 m_normal;
        private float m_distance;

        public Plane(Vector3 _inNormal, Vector3 _inPoint)
        {
            m_normal = _inNormal.normalized;
            m_distance = -Vector3.Dot(m_normal, _inPoint);
        }

        public Plane(Vector3 _inNormal, float _d)
        {
            m_normal = _inNormal.normalized;
            m_distance = _d;
        }

        public Vector3 normal => m_normal;

        public float distance => m_distance;

        /// <summary>Signed: positive on the side the normal points to.</summary>
        public float GetDistanceToPoint(Vector3 _point)
        {
            return Vector3.Dot(m_normal, _point) + m_distance;
        }
    }
}
