namespace CannonRun.Tests
{
    using System;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Starts each test on a fresh stand-in engine with its own persistent-data folder.
    /// </summary>
    static class Host
    {
        public static string Fresh()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cannonrun-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Engine.Reset();
            Engine.PersistentDataPath = folder;
            return folder;
        }
    }
}
