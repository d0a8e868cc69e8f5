// The host program: plays Unity's part for CannonRun, building the scene, loading it and stepping the player loop.
namespace CannonRun.Example
{
    using System;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// <c>dotnet run --project example [frames] [--data folder]</c>: runs the scene for the frames given (default 300,
    /// five seconds at 60 frames a second), the game's log going to the console. The persistent-data folder
    /// (PlayerPrefs and save files) is --data, else the CANNONRUN_DATA environment variable, else CannonRun under
    /// the user's local application data (the temp folder when there is none).
    /// </summary>
    public static class Program
    {
        public const int DefaultFrames = 300;

        public static int Main(string[] _args)
        {
            int frames = DefaultFrames;
            string folder = Environment.GetEnvironmentVariable("CANNONRUN_DATA");
            for (int i = 0; i < _args.Length; i++)
            {
                if (_args[i] == "--data" && i + 1 < _args.Length)
                {
                    folder = _args[++i];
                }
                else if (!int.TryParse(_args[i], out frames) || frames < 0)
                {
                    Console.Error.WriteLine("usage: Example [frames] [--data folder]");
                    return 2;
                }
            }
            if (string.IsNullOrEmpty(folder))
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                folder = Path.Combine(string.IsNullOrEmpty(appData) ? Path.GetTempPath() : appData, "CannonRun");
            }
            Directory.CreateDirectory(folder);
            Console.WriteLine("CannonRun example: " + frames + " frames, persistent data in " + folder);

            Engine.Reset();
            Engine.PersistentDataPath = folder;
            SceneBuilder.Build();
            Engine.LoadScene();
            Engine.Step(frames);

            Console.WriteLine("CannonRun example: ran " + frames + " frames (" + (frames * Engine.FrameTime).ToString("0.##") + " s of game time)");
            return 0;
        }
    }
}
