// Stand-in for UnityEngine.Camera and GeometryUtility.CalculateFrustumPlanes: the view volume of an orthographic camera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>Width over height of the view; a portrait phone screen unless the host sets another.</summary>
        public float aspect = 9f / 16f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }
    }

    public static partial class GeometryUtility
    {
        /// <summary>
        /// The six planes of an orthographic camera's view box (left, right, bottom, top, near, far), their
        /// normals pointing inwards.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera _camera)
        {
            Transform t = _camera.transform;
            Vector3 p = t.position;
            Quaternion r = t.rotation;
            Vector3 right = r * Vector3.right;
            Vector3 up = r * Vector3.up;
            Vector3 forward = r * Vector3.forward;
            float halfHeight = _camera.orthographicSize;
            float halfWidth = halfHeight * _camera.aspect;
            return new[]
            {
                new Plane(right, p - right * halfWidth),
                new Plane(-right, p + right * halfWidth),
                new Plane(up, p - up * halfHeight),
                new Plane(-up, p + up * halfHeight),
                new Plane(forward, p + forward * _camera.nearClipPlane),
                new Plane(-forward, p + forward * _camera.farClipPlane)
            };
        }
    }
}
