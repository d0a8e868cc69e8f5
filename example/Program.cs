namespace CannonRun.Example
{
    public static class Program
    {
        public static void Main(string[] _args)
        {
        }
    }
}
