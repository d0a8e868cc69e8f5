namespace CannonRun.Tests
{
    using System;
    using System.Linq;
    using CannonRun.Example;
    using HedgehogTeam.EasyTouch;
    using UnityEngine;
    using Xunit;
    using Xunit.Abstractions;

    public class GameplayTests
    {
        private readonly ITestOutputHelper m_out;
        public GameplayTests(ITestOutputHelper _out) { m_out = _out; }

        static void Touch() { EasyTouch.RaiseTouchStart(new Gesture(Vector2.zero)); EasyTouch.RaiseTouchUp(new Gesture(Vector2.zero)); }

        [Fact]
        public void Scratch()
        {
            for (int d = 0; d < 16; d++)
            {
                BuiltScene scene = Host.StartBehindTheCheck();
                Player p = scene.Player;
                p.PersistentData.TutorialPartsPlayed = 6;
                p.PersistentData.MaxHeight = 200; p.PersistentData.TutorialHelmet = true;
                Engine.Seed(5);
                scene.MainMenu.PlayButton.Click();
                for (int k = 0; k < 300; k++) { Engine.Step(); if (k % 10 == 0 && false) m_out.WriteLine(k + " y=" + p.transform.position + " in=" + p.InCannon + " c=" + p.CurrentCannon.name + p.CurrentCannon.transform.position + " dying=" + p.Dying + " dead=" + p.Dead + " st=" + scene.Game.GameFsm.GetState() + " ts=" + Time.timeScale + " sleep=" + p.Rigidbody.IsSleeping() + " v=" + p.Rigidbody.velocity + " paused=" + DoozyUI.UIManager.gamePaused + " notes=" + string.Join(",", scene.UI.GetComponentsInChildren<DoozyUI.UINotification>().Select(n => n.name))); if (p.InCannon && p.CurrentCannon.transform.position.y > 39) break; }
                Touch();
                Host.StepUntil(() => p.InCannon && p.CurrentCannon.transform.position.y > 44);
                for (int k = 0; k < 240; k++) { Engine.Step(); if (k % 5 == 0) m_out.WriteLine(k + " y=" + p.transform.position.y + " in=" + p.InCannon + " c=" + p.CurrentCannon.name + p.CurrentCannon.transform.position + " dying=" + p.Dying + " dead=" + p.Dead + " " + string.Join(",", scene.Level.GetComponentsInChildren<Obstacle>().Select(o => o.transform.position.ToString()))); }
                return;
                Engine.Step(d * 15);
                Obstacle[] obs = scene.Level.GetComponentsInChildren<Obstacle>();
                string s = "d=" + d + " obs:" + string.Join(",", obs.Select(o => o.transform.position.x.ToString("0.0") + "/" + o.transform.position.y.ToString("0.0")));
                Touch();
                int f = 0;
                for (; f < 120; f++) { Engine.Step(); if (p.Dying || (p.InCannon && p.CurrentCannon.transform.position.y > 49)) break; }
                m_out.WriteLine(s + " -> dying=" + p.Dying + " in=" + p.InCannon + " f=" + f + " y=" + p.transform.position.y + " bottles=" + (int)p.NumBottles);
            }
        }
    }
}
