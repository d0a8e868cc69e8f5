/*
 * Drives the game's tween-based components frame by frame and checks their positions, angles,
 * scales and sizes at chosen moments. Run turns seconds into whole frames and rounds up. Each test
 * resets the host, builds its objects and loads the scene, then calls Init or lets the components
 * start on their own.
 */
namespace CannonRun.Tests
{
    using System;
    using System.Collections.Generic;
    using GarneRa.Effects;
    using TMPro;
    using UnityEngine;
    using Xunit;

    /// <summary>
    /// The game's tweened parts on the player loop: moving and rotating platforms, punches,
    /// pulsing and growing UI, the heart that drops in.
    /// </summary>
    public class TweenTests
    {
        private static void Run(float _seconds)
        {
            // Rounding up, for example 20.4 frames to 21, means the stepped time always covers at
            // least _seconds.
            Engine.Step((int)Math.Ceiling(_seconds / Engine.FrameTime));
        }

        [Fact]
        public void MovingPlatform_YoyosBetweenStartAndTarget_ResetReturnsToStart()
        {
            Host.Fresh();
            GameObject go = new GameObject("Platform");
            go.transform.localPosition = new Vector3(1f, 2f, 0f);
            Rotateable platform = go.AddComponent<Rotateable>();
            // The target acts as an offset from the start: from (1, 2) the platform reaches x = 1
            // + 3 = 4, while y stays at 2.
            platform.MoveToPosition = new Vector2(3f, 0f);
            platform.MoveDuration = 1f;
            Engine.LoadScene();
            platform.Init(1f);

            float min = float.MaxValue, max = float.MinValue, last = 1f;
            for (int i = 0; i < 150; i++)
            {
                Engine.Step();
                float x = go.transform.localPosition.x;
                // Yoyo: back and forth without jumps.
                Assert.InRange(x - last, -0.2f, 0.2f);
                Assert.Equal(2f, go.transform.localPosition.y);
                min = Math.Min(min, x);
                max = Math.Max(max, x);
                last = x;
            }
            Assert.True(platform.IsMoving());
            // Both ends, 1 and 4, are reached to three decimals.
            Assert.Equal(1f, min, 3);
            Assert.Equal(4f, max, 3);

            // Reset stops the movement and returns x exactly to the start value of 1 within half a
            // second.
            platform.Reset();
            Run(0.5f);
            Assert.False(platform.IsMoving());
            Assert.Equal(1f, go.transform.localPosition.x);
        }

        [Fact]
        public void SteppedRotation_ReportsEachStep_ResetRestoresStartPose()
        {
            Host.Fresh();
            GameObject go = new GameObject("Rotator");
            go.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
            Rotateable rotator = go.AddComponent<Rotateable>();
            rotator.RotateDirection = Rotateable.RotateDirectionType.ROTATE_TO;
            // Three whole steps fit into the 100 degrees; the way back starts where they end.
            rotator.RotateTo = 130f;
            rotator.RotationStep = 30f;
            rotator.RotateTime = 0.25f;
            Engine.LoadScene();
            rotator.Init(1f);
            // LastRotationPos starts at the initial angle of 30.
            Assert.Equal(30, rotator.LastRotationPos);

            // Each step waits 0.25 s and turns for 0.1 s: three steps there, three back.
            List<int> positions = new List<int>();
            // The first sample at 0.4 s and each later one 0.35 s apart fall just after one more
            // step has ended. The angle goes 60, 90, 120, where the next step to 150 would pass
            // 130, then back through 90 and 60 to 30.
            Run(0.4f);
            positions.Add(rotator.LastRotationPos);
            for (int i = 0; i < 5; i++)
            {
                Run(0.35f);
                positions.Add(rotator.LastRotationPos);
            }
            Assert.Equal(new[] { 60, 90, 120, 90, 60, 30 }, positions);

            // Half a second later the rotator is moving away from 30 again, and Reset must bring
            // it back to exactly 30 within a second and stop it.
            Run(0.5f);
            Assert.True(rotator.IsMoving());
            Assert.NotEqual(30f, go.transform.localEulerAngles.z, 1);
            rotator.Reset();
            Run(1f);
            Assert.False(rotator.IsMoving());
            Assert.Equal(30f, go.transform.localEulerAngles.z, 3);
        }

        [Fact]
        public void EndlessRotation_RightTurnsClockwiseAndLeftAnticlockwise_SteppedOrNot()
        {
            Host.Fresh();
            Rotateable Rotator(Rotateable.RotateDirectionType _direction, float _step, float _time)
            {
                Rotateable rotator = new GameObject("Rotator").AddComponent<Rotateable>();
                rotator.RotateDirection = _direction;
                rotator.RotationStep = _step;
                rotator.RotateTime = _time;
                return rotator;
            }
            // One stepped rotator turns 45 degrees per step, and two smooth rotators with no step
            // take 4 s per turn, one to each side.
            Rotateable steppedRight = Rotator(Rotateable.RotateDirectionType.ENDLESS_RIGHT, 45f, 0.25f);
            Rotateable right = Rotator(Rotateable.RotateDirectionType.ENDLESS_RIGHT, 0f, 4f);
            Rotateable left = Rotator(Rotateable.RotateDirectionType.ENDLESS_LEFT, 0f, 4f);
            Engine.LoadScene();
            steppedRight.Init(1f);
            right.Init(1f);
            left.Init(1f);

            // Clockwise lowers the angle, as Rotate() turns ENDLESS_RIGHT: one 45 degree step, or a tenth of a turn.
            Run(0.4f);
            Assert.Equal(315, steppedRight.LastRotationPos);
            // In 0.4 s the smooth rotators turn 0.4 / 4 of 360 = 36 degrees. Right ends near 360 -
            // 36 = 324 and left near 36. The stepped one makes a single step, to 0 - 45 = 315.
            Assert.InRange(right.transform.localEulerAngles.z, 320f, 330f);
            Assert.InRange(left.transform.localEulerAngles.z, 30f, 40f);
        }

        [Fact]
        public void PunchScale_EndsAtOne_IgnoresCallsWhilePunching()
        {
            Host.Fresh();
            GameObject go = new GameObject("Button");
            // The starting scale of 2 is not kept, because the punch ends at a scale of one.
            go.transform.localScale = new Vector3(2f, 2f, 2f);
            PunchScale punch = go.AddComponent<PunchScale>();
            Engine.LoadScene();
            Engine.Step();

            punch.Punchscale();
            Run(0.1f);
            Assert.NotEqual(1f, go.transform.localScale.x);
            // This call lands mid-punch and is ignored, so the first punch still ends at a scale
            // of one by 0.25 s.
            punch.Punchscale();
            Run(0.15f);
            Assert.Equal(Vector3.one, go.transform.localScale);

            // Once the punch has finished, a new call starts another punch.
            punch.Punchscale();
            Run(0.05f);
            Assert.NotEqual(1f, go.transform.localScale.x);
        }

        [Fact]
        public void TurnCannonCogwheel_ShownAgainWhileShrinking_StaysShown()
        {
            Host.Fresh();
            TurnCannonVisual visual = new GameObject("TurnCannonVisual").AddComponent<TurnCannonVisual>();
            visual.TurnCannonButton = new GameObject("Button");
            GameObject wheel = visual.TurnCannonWheel = new GameObject("Wheel");
            Engine.LoadScene();
            visual.Init();

            // Off, then on again before the quarter-second shrink has ended.
            visual.ToggleCogwheel(true);
            Run(0.5f);
            visual.ToggleCogwheel(false);
            Run(0.1f);
            // Showing the wheel again 0.1 s into the shrink must cancel the pending hide, leaving
            // the wheel active at full scale.
            visual.ToggleCogwheel(true);
            Run(0.5f);
            Assert.True(wheel.activeSelf);
            Assert.Equal(Vector3.one, wheel.transform.localScale);
        }

        [Fact]
        public void LoopScaling_PopsInAndPulsesWhilePaused_DisableRestoresSize()
        {
            Host.Fresh();
            GameObject go = new GameObject("Badge", typeof(RectTransform));
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(100f, 50f);
            LoopScaling scaling = go.AddComponent<LoopScaling>();
            scaling.ScaleTo = 2f;
            scaling.ScaleTime = 0.5f;
            scaling.Loop = true;
            scaling.PopIn = true;
            scaling.PopInTime = 0.25f;
            scaling.PopInDelay = 0.1f;
            // timeScale is 0, so the scaling has to run on unscaled time to move at all.
            Time.timeScale = 0f;
            Engine.LoadScene();
            // Before the first step, the pop-in has already collapsed the width to 0.
            Assert.Equal(0f, rect.sizeDelta.x);

            Run(0.4f);
            // After the 0.1 s delay and the 0.25 s pop-in, 0.35 s in all, the width at 0.4 s is
            // back near 100 and at most 10% into the pulse.
            Assert.InRange(rect.sizeDelta.x, 100f, 110f);
            float max = 0f;
            for (int i = 0; i < 60; i++)
            {
                Engine.Step();
                max = Math.Max(max, rect.sizeDelta.y);
            }
            // The peak height over the next 60 frames lies between 97 and 100, close to 50 ×
            // ScaleTo of 2.
            Assert.InRange(max, 97f, 100f);

            // Disabling the object restores the authored size of 100 by 50.
            go.SetActive(false);
            Run(0.5f);
            Assert.Equal(100f, rect.sizeDelta.x);
            Assert.Equal(50f, rect.sizeDelta.y);
        }

        [Fact]
        public void ScaleOverTime_GrowsBackToTheAuthoredScale()
        {
            Host.Fresh();
            GameObject both = new GameObject("Both", typeof(RectTransform));
            both.transform.localScale = new Vector3(2f, 3f, 1f);
            ScaleOverTime growBoth = both.AddComponent<ScaleOverTime>();
            // growBoth scales both axes after a 0.2 s delay, and the other object scales only x
            // with no delay.
            growBoth.ScaleY = true;
            growBoth.Duration = 0.5f;
            growBoth.Delay = 0.2f;
            GameObject wide = new GameObject("Wide", typeof(RectTransform));
            wide.transform.localScale = new Vector3(2f, 3f, 1f);
            wide.AddComponent<ScaleOverTime>().Duration = 0.5f;
            Engine.LoadScene();
            Engine.Step();
            // After one step the scaled axes start at 0, while z and the unscaled y keep their
            // values.
            Assert.Equal(new Vector3(0f, 0f, 1f), both.transform.localScale);
            Assert.Equal(new Vector3(0f, 3f, 1f), wide.transform.localScale);

            // At 0.1 s the delay still holds growBoth at 0. By 0.8 s both objects have reached the
            // authored (2, 3, 1).
            Run(0.1f);
            Assert.Equal(new Vector3(0f, 0f, 1f), both.transform.localScale);
            Run(0.7f);
            Assert.Equal(new Vector3(2f, 3f, 1f), both.transform.localScale);
            Assert.Equal(new Vector3(2f, 3f, 1f), wide.transform.localScale);
        }

        [Fact]
        public void HeartAnimation_DropsIn_StopsAfterItsTime_HidesAndCallsBackOnce()
        {
            Host.Fresh();
            GameObject heart = new GameObject("HeartAnimation");
            GameObject asset = new GameObject("HeartAsset");
            asset.transform.SetParent(heart.transform);
            GameObject text = new GameObject("Text");
            text.transform.SetParent(heart.transform);
            HeartAnimation animation = heart.AddComponent<HeartAnimation>();
            animation.HeartAsset = asset;
            animation.HeartParticles = asset.AddComponent<ParticleSystem>();
            animation.Text = text.AddComponent<TextMeshProUGUI>();
            Engine.LoadScene();
            Assert.False(heart.activeSelf);

            int calls = 0;
            animation.PlayAnimation(() => ++calls, 1f, false);
            // At 0.6 s the heart is shown, has dropped to y = 0 and keeps its text hidden.
            Run(0.6f);
            Assert.True(heart.activeSelf);
            Assert.False(text.activeSelf);
            Assert.Equal(0f, heart.transform.localPosition.y);
            // By 0.9 s the asset has turned around y, and the callback has not yet fired.
            Run(0.3f);
            float angle = asset.transform.localEulerAngles.y;
            Assert.NotEqual(0f, angle, 1);
            Assert.Equal(0, calls);

            // By 2.2 s the heart is hidden, back at y = 1250, and has called back once. Another
            // second changes neither the angle nor the count, so the spin has stopped.
            Run(1.3f);
            Assert.False(heart.activeSelf);
            Assert.Equal(1250f, heart.transform.localPosition.y);
            Assert.Equal(1, calls);
            angle = asset.transform.localEulerAngles.y;
            Run(1f);
            Assert.Equal(angle, asset.transform.localEulerAngles.y);
            Assert.Equal(1, calls);
        }
    }
}
