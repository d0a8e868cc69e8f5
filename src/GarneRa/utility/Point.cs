namespace GarneRa.utility
{
    /// <summary>
    /// Integer cell coordinates in a grid.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int _x, int _y)
        {
            X = _x;
            Y = _y;
        }
    }
}
