// Stand-in for the Unity engine's core (not Unity's code): GameObjects with components, their
// Awake/OnEnable/Start/Update/OnDisable calls, coroutines, Destroy, Instantiate and scene loading,
// written from what the game's scripts call. Engine.Frame runs one frame; the game's start runs the loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        /// <summary>
        /// In this stub only a GameObject can be destroyed; Unity's Destroy takes any Object,
        /// including a single component.
        /// </summary>
        public static void Destroy(GameObject gameObject) => Engine.destroyQueue.Add(gameObject);

        public static void DontDestroyOnLoad(GameObject gameObject) => gameObject.keep = true;

        // Clones the original's object tree with fresh components; references inside the tree point at the clone's parts.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var clones = new Dictionary<Object, Object>();
            GameObject copy = Copy(original.gameObject, clones);
            foreach (var pair in clones.Where(p => p.Key is Component))
            {
                foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    object value = f.GetValue(pair.Key);
                    f.SetValue(pair.Value, value is Object o && clones.ContainsKey(o) ? clones[o] : value);
                }
            }
            copy.transform.SetParent(parent);
            return (T)clones[original];
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            clones[original] = copy;
            clones[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                clones[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, clones).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.roots.Add(this);
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = (T)Add(new T());
            Engine.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Refresh(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Here enabled is a plain field: clearing it neither calls OnDisable nor stops Update,
        /// unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this };
            coroutine.stack.Push(routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;

        // Calls a script's message (Awake, Start, Update...), logging what it throws as Unity does.
        internal void Call(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; private set; }
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;

        public Vector3 position
        {
            // World position only adds the parents' positions and ignores their rotation and
            // scale, unlike Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        Vector3 eulerAngles => parent == null ? localEulerAngles : parent.eulerAngles + localEulerAngles;

        public Vector3 forward
        {
            get
            {
                float yaw = eulerAngles.y * Mathf.Deg2Rad, pitch = eulerAngles.x * Mathf.Deg2Rad;
                return new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), -Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
            }
            // Setting forward writes the local angles directly, with roll 0, even under a rotated
            // parent, whereas Unity sets the world rotation.
            set => localEulerAngles = new Vector3(-Mathf.Asin(value.y) * Mathf.Rad2Deg, Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg, 0);
        }

        public Vector3 right
        {
            get
            {
                float yaw = eulerAngles.y * Mathf.Deg2Rad;
                return new Vector3(Mathf.Cos(yaw), 0, -Mathf.Sin(yaw));
            }
        }

        /// <summary>
        /// The angle is added to the Euler angles instead of being composed as a rotation, as Unity
        /// does.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => localEulerAngles = localEulerAngles + axis * angle;

        public Transform GetChild(int index) => children[index];

        public int childCount => children.Count;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// The local position is kept, so the world position changes; Unity's SetParent keeps the
        /// world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parent == null) Engine.roots.Remove(gameObject); else parent.children.Remove(this);
            parent = newParent;
            if (parent == null) Engine.roots.Add(gameObject); else parent.children.Add(this);
            Engine.Refresh(gameObject);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waiting;
        float until;
        int frame = -1;

        // Runs the routine on to its next yield, once a frame, when what it waits for is over.
        internal void Step()
        {
            if (done || frame == Engine.frameCount) return;
            if (waiting is Coroutine c && !c.done || waiting is AsyncOperation o && !o.isDone || Time.time < until) return;
            frame = Engine.frameCount;
            while (stack.Count > 0)
            {
                bool more;
                try
                {
                    more = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                waiting = stack.Peek().Current;
                if (waiting is IEnumerator nested) stack.Push(nested);
                else
                {
                    if (waiting is WaitForSeconds w) until = Time.time + w.seconds;
                    return;
                }
            }
            done = true;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static bool isPlaying { get; private set; } = true;

        public static void Quit() => isPlaying = false;
    }

    // The stand-in's own frame loop: not part of Unity's API.
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<GameObject> destroyQueue = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static bool loading;
        internal static int frameCount;
        internal static Action pendingLoad;

        public static IEnumerable<GameObject> Roots => roots.ToList();

        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (b.on && !b.started)
                {
                    b.started = true;
                    b.Call("Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (b.on) b.Call("Update");
            }
            foreach (Coroutine c in coroutines.ToList()) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (GameObject g in destroyQueue.ToList()) DestroyNow(g);
            destroyQueue.Clear();
            Action load = pendingLoad;
            pendingLoad = null;
            load?.Invoke();
        }

        // Replaces the scene's objects, all but the DontDestroyOnLoad ones, by those that build makes.
        internal static void Load(Action build)
        {
            foreach (GameObject g in roots.Where(g => !g.keep).ToList()) DestroyNow(g);
            loading = true;
            build();
            loading = false;
            foreach (GameObject g in roots.ToList()) Refresh(g);
        }

        static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            Mark(g);
            Refresh(g);
            if (g.transform.parent == null) roots.Remove(g); else g.transform.parent.children.Remove(g.transform);
        }

        static void Mark(GameObject g)
        {
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
            foreach (Transform child in g.transform) Mark(child.gameObject);
        }

        // Brings each behaviour of the tree in line with its object's state: Awake and OnEnable, or OnDisable.
        internal static void Refresh(GameObject g)
        {
            bool active = !loading && g.activeInHierarchy;
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (active && !b.on)
                {
                    b.on = true;
                    behaviours.Add(b);
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        b.Call("Awake");
                    }
                    b.Call("OnEnable");
                }
                else if (!active && b.on)
                {
                    b.on = false;
                    behaviours.Remove(b);
                    coroutines.Where(c => c.owner == b).ToList().ForEach(c => c.done = true);
                    b.Call("OnDisable");
                }
            }
            foreach (Transform child in g.transform) Refresh(child.gameObject);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scenes' contents, built in code by the game's start.
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            // The scene is built whole at the end of the next Engine.Frame, and a name missing
            // from scenes throws there; Unity logs an error and returns null instead.
            Engine.pendingLoad = () =>
            {
                Engine.Load(scenes[sceneName]);
                operation.isDone = true;
            };
            return operation;
        }
    }
}
