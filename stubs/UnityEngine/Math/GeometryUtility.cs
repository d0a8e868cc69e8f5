// Stand-in for UnityEngine.GeometryUtility: the plane/box test (CalculateFrustumPlanes lives with Camera).
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        /// <summary>
        /// True unless the box lies wholly behind one of the planes (the side opposite the normal),
        /// so a box inside or across a frustum built of inward-facing planes passes.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] _planes, Bounds _bounds)
        {
            Vector3 c = _bounds.center;
            Vector3 e = _bounds.extents;
            foreach (Plane plane in _planes)
            {
                Vector3 n = plane.normal;
                float reach = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (plane.GetDistanceToPoint(c) + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
