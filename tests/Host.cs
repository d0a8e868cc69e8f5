namespace CannonRun.Tests
{
    using System;
    using System.IO;
    using CannonRun.Example;
    using UnityEngine;

    /// <summary>
    /// Starts each test on a fresh stand-in engine with its own persistent-data folder, and the example scene
    /// behind the licence check for the job tests.
    /// </summary>
    static class Host
    {
        public static string Fresh()
        {
            string folder = NewFolder();
            Engine.Reset();
            Engine.PersistentDataPath = folder;
            return folder;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cannonrun-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Resets the engine on _folder (a new one when null), builds the example scene and loads it; the first
        /// frame runs Game.Start, which the licence check stops.
        /// </summary>
        public static BuiltScene LoadScene(string _folder = null)
        {
            Engine.Reset();
            Engine.PersistentDataPath = _folder ?? NewFolder();
            BuiltScene scene = SceneBuilder.Build();
            Engine.LoadScene();
            Engine.Step();
            return scene;
        }

        /// <summary>
        /// The scene loaded on _folder (a new one when null), then the step Start takes after the licence check,
        /// SetState(STATE_INIT), and frames until the game is in the main menu.
        /// </summary>
        public static BuiltScene StartBehindTheCheck(string _folder = null)
        {
            BuiltScene scene = LoadScene(_folder);
            scene.Game.GameFsm.SetState(Game.STATE_INIT);
            StepUntil(() => scene.Game.GameFsm.GetState() == Game.STATE_MAIN_MENU);
            return scene;
        }

        /// <summary>Steps frames until _done holds; fails after _maxFrames.</summary>
        public static void StepUntil(Func<bool> _done, int _maxFrames = 600)
        {
            for (int i = 0; i < _maxFrames; i++)
            {
                if (_done())
                {
                    return;
                }
                Engine.Step();
            }
            if (!_done())
            {
                throw new TimeoutException("not reached within " + _maxFrames + " frames");
            }
        }

        /// <summary>Steps the frames of _seconds of unscaled time.</summary>
        public static void Seconds(float _seconds)
        {
            Engine.Step((int)System.Math.Ceiling(_seconds / Engine.FrameTime - 0.001f));
        }
    }
}
