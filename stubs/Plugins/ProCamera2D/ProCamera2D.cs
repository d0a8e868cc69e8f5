// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): the camera follows its targets in x/y each LateUpdate, with offset and shake.
namespace Com.LuisPedroFonseca.ProCamera2D
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// On the camera's object. Each LateUpdate the camera moves in x and y to the average of its targets plus
    /// OverallOffset (world units), then adds the shake offset of a ProCamera2DShake beside it; z stays.
    /// </summary>
    public class ProCamera2D : MonoBehaviour
    {
        /// <summary>The transforms followed; the host adds them with AddCameraTarget.</summary>
        public List<Transform> CameraTargets = new List<Transform>();
        public bool FollowHorizontal = true;
        public bool FollowVertical = true;
        public Vector2 OverallOffset;

        /// <summary>The shake offset added last frame, taken off before the next follow.</summary>
        private Vector2 m_shakeApplied;

        /// <summary>Width and height the camera sees, in world units.</summary>
        public Vector2 ScreenSizeInWorldCoordinates
        {
            get
            {
                Camera view = GetComponent<Camera>();
                float height = 2f * view.orthographicSize;
                return new Vector2(height * view.aspect, height);
            }
        }

        public void AddCameraTarget(Transform _target)
        {
            CameraTargets.Add(_target);
        }

        /// <summary>Stops the shake; with _centerOnTargets the camera jumps onto its targets at once.</summary>
        public void Reset(bool _centerOnTargets)
        {
            Vector3 position = transform.position;
            position.x -= m_shakeApplied.x;
            position.y -= m_shakeApplied.y;
            m_shakeApplied = Vector2.zero;
            ProCamera2DShake shake = GetComponent<ProCamera2DShake>();
            if (shake != null)
            {
                shake.StopShaking();
            }
            if (_centerOnTargets)
            {
                position = Follow(position);
            }
            transform.position = position;
        }

        private void LateUpdate()
        {
            Vector3 position = transform.position;
            position.x -= m_shakeApplied.x;
            position.y -= m_shakeApplied.y;
            position = Follow(position);
            ProCamera2DShake shake = GetComponent<ProCamera2DShake>();
            m_shakeApplied = shake != null ? shake.Advance(Time.deltaTime) : Vector2.zero;
            position.x += m_shakeApplied.x;
            position.y += m_shakeApplied.y;
            transform.position = position;
        }

        private Vector3 Follow(Vector3 _position)
        {
            int count = 0;
            Vector2 sum = Vector2.zero;
            foreach (Transform target in CameraTargets)
            {
                if (target != null)
                {
                    sum += (Vector2)target.position;
                    count++;
                }
            }
            if (count == 0)
            {
                return _position;
            }
            Vector2 centre = sum / count + OverallOffset;
            if (FollowHorizontal)
            {
                _position.x = centre.x;
            }
            if (FollowVertical)
            {
                _position.y = centre.y;
            }
            return _position;
        }
    }

    /// <summary>How far ahead of the movement the camera looks; the values are kept for the game to set.</summary>
    public class ProCamera2DForwardFocus : MonoBehaviour
    {
        /// <summary>Share of the screen height kept ahead when moving up.</summary>
        public float TopFocus = 0.3f;
        public bool MaintainInfluenceOnStop = true;
    }

    /// <summary>
    /// Shake() moves the camera about its followed position for Duration seconds (scaled time), with an
    /// amplitude that dies away to nothing, so the camera ends where it would be without the shake.
    /// </summary>
    public class ProCamera2DShake : MonoBehaviour
    {
        /// <summary>Largest offset, in world units.</summary>
        public Vector2 Strength = new Vector2(0.3f, 0.3f);
        public float Duration = 0.5f;
        /// <summary>Swings per second.</summary>
        public float Vibrato = 15f;

        private float m_elapsed;
        private bool m_shaking;

        /// <summary>Number of shakes started.</summary>
        public int ShakeCount { get; private set; }

        public void Shake()
        {
            m_elapsed = 0f;
            m_shaking = true;
            ShakeCount++;
        }

        public void StopShaking()
        {
            m_shaking = false;
        }

        /// <summary>Moves the shake on by _deltaTime and gives the offset for this frame.</summary>
        internal Vector2 Advance(float _deltaTime)
        {
            if (!m_shaking)
            {
                return Vector2.zero;
            }
            m_elapsed += _deltaTime;
            if (m_elapsed >= Duration)
            {
                m_shaking = false;
                return Vector2.zero;
            }
            float fade = 1f - m_elapsed / Duration;
            float phase = m_elapsed * Vibrato * 2f * Mathf.PI;
            return new Vector2(Strength.x * fade * Mathf.Sin(phase), Strength.y * fade * Mathf.Cos(phase * 1.3f));
        }
    }
}
