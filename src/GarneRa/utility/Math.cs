using System.Collections.Generic;
using UnityEngine;

namespace GarneRa.utility
{
    /// <summary>
    /// Game maths. Inside namespace GarneRa.utility the name Math means this class, so it also
    /// carries the System.Math members that code there calls.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Largest difference at which two float positions or factors count as equal.
        /// </summary>
        public const float TOLERANCE = 0.01f;

        public const double PI = System.Math.PI;

        public static double Sqrt(double _value)
        {
            return System.Math.Sqrt(_value);
        }

        public static double Cos(double _value)
        {
            return System.Math.Cos(_value);
        }

        /// <summary>
        /// Fills _points with _maxPoints positions of a shot from the cannon over _maxTime seconds
        /// (the first is the cannon's position), the way Player.OnShoot launches the player: the
        /// cannon's up vector turned by its z angle, pushed by _force for one physics step
        /// (ForceMode.Force on a rigidbody of mass 1 without drag), then falling under gravity.
        /// Positions follow the physics steps: after n steps the player has moved
        /// n*dt*v0 + n(n+1)/2*dt*dt*g.
        /// </summary>
        public static void CalculateTrajectoryPoints(Transform _cannon, float _maxTime, float _force, int _maxPoints, ref List<Vector3> _points)
        {
            _points.Clear();

            float angle = _cannon.eulerAngles.z * Mathf.Deg2Rad;
            Vector3 direction = new Vector3(-Mathf.Sin(angle), Mathf.Cos(angle), 0f);

            float step = Time.fixedDeltaTime;
            Vector3 velocity = direction * (_force * step);
            Vector3 gravity = Physics.gravity;
            Vector3 start = _cannon.position;

            float timeBetweenPoints = _maxTime / _maxPoints;
            for (int i = 0; i < _maxPoints; i++)
            {
                float time = i * timeBetweenPoints;
                _points.Add(start + velocity * time + gravity * (0.5f * time * (time + step)));
            }
        }
    }
}
