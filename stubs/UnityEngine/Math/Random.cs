// Stand-in for UnityEngine.Random: a seedable xorshift128 generator shared by the whole game.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>The seed after every Engine.Reset, so runs repeat unless the host seeds otherwise.</summary>
        private const int DefaultSeed = 12345;

        private static uint s_x;
        private static uint s_y;
        private static uint s_z;
        private static uint s_w;

        static Random()
        {
            InitState(DefaultSeed);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () => InitState(DefaultSeed);
        }

        public static void InitState(int _seed)
        {
            unchecked
            {
                s_x = (uint)_seed;
                s_y = s_x * 1812433253u + 1u;
                s_z = s_y * 1812433253u + 1u;
                s_w = s_z * 1812433253u + 1u;
            }
        }

        private static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y;
            s_y = s_z;
            s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        /// <summary>A float in [_min, _max], both ends included.</summary>
        public static float Range(float _min, float _max)
        {
            return _min + (_max - _min) * value;
        }

        /// <summary>An int in [_min, _max): _max is excluded; _min when the range is empty.</summary>
        public static int Range(int _min, int _max)
        {
            if (_max <= _min)
            {
                return _min;
            }
            return unchecked(_min + (int)(Next() % (uint)(_max - _min)));
        }
    }
}
