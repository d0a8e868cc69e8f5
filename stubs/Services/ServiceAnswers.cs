// Stand-in for the network round trip of the services (Play Games, billing, ads): their answers arrive on a later frame.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Answers the service stand-ins queue. Each runs in the Engine.Updating of the next frame
    /// (never in the frame of the call); a call made between two Steps is answered in the next Step.
    /// </summary>
    internal static class ServiceAnswers
    {
        private static readonly List<(int Frame, Action Answer)> s_queue = new List<(int, Action)>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += s_queue.Clear;
            Engine.Updating += Deliver;
        }

        public static void Later(Action _answer)
        {
            s_queue.Add((Time.frameCount, _answer));
        }

        private static void Deliver()
        {
            List<(int Frame, Action Answer)> due = s_queue.FindAll(_item => _item.Frame < Time.frameCount);
            s_queue.RemoveAll(_item => _item.Frame < Time.frameCount);
            foreach ((int _, Action answer) in due)
                answer();
        }
    }
}
