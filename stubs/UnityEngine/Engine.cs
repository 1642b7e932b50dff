// Stand-in for Unity: the host's side of the engine, the scene, its frames and coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Enumerator;
            public int Frame;
            public double WakeTime;
        }

        internal static readonly List<Transform> Roots = new List<Transform>();
        private static readonly List<Routine> _routines = new List<Routine>();
        private static readonly List<GameObject> _destroyed = new List<GameObject>();
        private static int _frame;
        private static double _time;

        // Set by Application.Quit
        public static bool QuitRequested { get; internal set; }

        // Empties the scene, as loading a new one does
        public static void NewScene()
        {
            Roots.Clear();
            _routines.Clear();
            _destroyed.Clear();
            QuitRequested = false;
            Input.Reset();
        }

        // Takes an object out of the scene, to be copied by Instantiate
        public static GameObject MakePrefab(GameObject obj)
        {
            obj.transform.Detach();
            return obj;
        }

        // Each object of the scene whose parents are all active, parents first
        public static IEnumerable<GameObject> ActiveObjects() => Active(Roots.ToArray());

        private static IEnumerable<GameObject> Active(IEnumerable level)
        {
            foreach (Transform transform in level)
            {
                if (!transform.gameObject.activeSelf)
                {
                    continue;
                }
                yield return transform.gameObject;
                foreach (GameObject child in Active(transform))
                {
                    yield return child;
                }
            }
        }

        // Plays one frame: Start where not yet called, Update, coroutines, then what was destroyed
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            _time += deltaTime;
            _frame++;

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject obj in ActiveObjects())
            {
                behaviours.AddRange(obj.GetComponents<MonoBehaviour>());
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.Started && IsActive(behaviour))
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (IsActive(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }

            foreach (Routine routine in _routines.ToArray())
            {
                if (!routine.Owner)
                {
                    _routines.Remove(routine);
                }
                // A few microseconds of slack keep float waits on whole frames
                else if (_routines.Contains(routine) && routine.Frame != _frame && routine.WakeTime <= _time + 1e-5)
                {
                    Advance(routine);
                }
            }

            foreach (GameObject obj in _destroyed)
            {
                obj.transform.Detach();
                MarkDestroyed(obj);
            }
            _destroyed.Clear();
            Input.EndFrame();
        }

        private static bool IsActive(MonoBehaviour behaviour) => behaviour && behaviour.gameObject.activeInHierarchy;

        // Start and Update are found by name, private or not
        private static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType()
                .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, null);
        }

        private static void MarkDestroyed(GameObject obj)
        {
            obj.Destroyed = true;
            foreach (Transform child in obj.transform)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        internal static void Destroy(GameObject obj)
        {
            if (obj)
            {
                _destroyed.Add(obj);
            }
        }

        // Runs the routine at once up to its first yield
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator enumerator)
        {
            Routine routine = new Routine { Owner = owner, Enumerator = enumerator };
            _routines.Add(routine);
            Advance(routine);
        }

        // The enumerator keeps its place, so starting it again resumes it
        internal static void StopCoroutine(IEnumerator enumerator)
        {
            _routines.RemoveAll(routine => routine.Enumerator == enumerator);
        }

        private static void Advance(Routine routine)
        {
            routine.Frame = _frame;
            if (!routine.Enumerator.MoveNext())
            {
                _routines.Remove(routine);
                return;
            }
            // null and anything else wait for the next frame
            routine.WakeTime = routine.Enumerator.Current is WaitForSeconds wait ? _time + wait.Seconds : 0;
        }
    }
}
