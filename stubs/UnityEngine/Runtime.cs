// Stand-in for Unity: time, input, 2D physics, logging and quitting.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime;
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    // The host sets the mouse; Down and Up hold for the next frame only
    public static class Input
    {
        private static readonly bool[] _held = new bool[3];
        private static readonly bool[] _down = new bool[3];
        private static readonly bool[] _up = new bool[3];

        public static Vector3 mousePosition;

        // A press and release between two frames still count as held in the next one
        public static bool GetMouseButton(int button) => _held[button] || _down[button];

        public static bool GetMouseButtonDown(int button) => _down[button];

        public static bool GetMouseButtonUp(int button) => _up[button];

        public static void SetMouseButton(int button, bool held)
        {
            if (_held[button] != held)
            {
                _held[button] = held;
                (held ? _down : _up)[button] = true;
            }
        }

        internal static void EndFrame()
        {
            Array.Clear(_down);
            Array.Clear(_up);
        }

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            Array.Clear(_held);
            EndFrame();
        }
    }

    public class Collider2D : Component
    {
    }

    // Its radius scales with its object
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public Transform transform => collider?.transform;
    }

    public static class Physics2D
    {
        // The game casts with a zero direction: a test of the point under the cursor
        public static RaycastHit2D Raycast(Vector3 origin, Vector3 direction)
        {
            foreach (GameObject obj in Engine.ActiveObjects())
            {
                Vector3 offset = obj.transform.position - origin;
                if (obj.TryGetComponent(out CircleCollider2D circle)
                    && new Vector3(offset.x, offset.y).magnitude <= circle.radius * obj.transform.localScale.x)
                {
                    return new RaycastHit2D { collider = circle };
                }
            }
            return new RaycastHit2D();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
