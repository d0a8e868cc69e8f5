// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle kept as position and size.
namespace UnityEngine
{
    public struct Rect
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;

        public float x
        {
            get => m_x;
            set => m_x = value;
        }

        public float y
        {
            get => m_y;
            set => m_y = value;
        }

        /// <summary>Setting it keeps x and changes the width.</summary>
        public float xMax
        {
            get => m_x + m_width;
            set => m_width = value - m_x;
        }

        /// <summary>Setting it keeps y and changes the height.</summary>
        public float yMax
        {
            get => m_y + m_height;
            set => m_height = value - m_y;
        }

        /// <summary>Inside when min &lt;= point &lt; max on both axes.</summary>
        public bool Contains(Vector2 _point)
        {
            return _point.x >= m_x && _point.x < xMax && _point.y >= m_y && _point.y < yMax;
        }
    }
}
