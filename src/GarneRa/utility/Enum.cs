/*
 * A shared static counter: Init(n) sets and returns n, and each Inc() returns the next value, e.g.
 * Init(0) then Inc() gives 1.
 */
namespace GarneRa.utility
{
    public class Enum
    {
        private static int m_currentIncrement = 0;

        public static int Init(int _v)
        {
            m_currentIncrement = _v;
            return m_currentIncrement;
        }

        public static int Inc()
        {
            return m_currentIncrement += 1;
        }
    }
}
