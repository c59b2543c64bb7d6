// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.SceneManagement). It is not Unity: it
// holds only the members that the game's scripts and the start call, and the lifecycle that the scripts rely on.
// Nothing is drawn and no sound is played; PlayerLoop.RunFrame plays one frame of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Clones the object with its children and the types of their components under the parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent) =>
            original.Clone(parent, original.name + "(Clone)");

        /// <summary>
        /// Takes effect at once, and only for a GameObject; Unity delays destruction to the end of
        /// the frame and also destroys a component passed to it.
        /// </summary>
        public static void Destroy(Object obj) => (obj as GameObject)?.End();
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> live = new();

        /// <summary>Every object of the scene playing, for the host.</summary>
        public static IReadOnlyList<GameObject> All => live;

        internal readonly List<Component> components = new();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            live.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Searches inactive descendants too; Unity's GetComponentInChildren skips inactive objects
        /// unless includeInactive is true.
        /// </summary>
        public T GetComponentInChildren<T>() => SelfAndDescendants().SelectMany(g => g.components.OfType<T>()).FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) (component as MonoBehaviour)?.SetLive(true);
            return component;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy) Propagate(!wasActive);
        }

        // Awake, OnEnable or OnDisable down the hierarchy; a script may deactivate its own object in Awake.
        private void Propagate(bool active)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                if (activeInHierarchy == active) behaviour.SetLive(active);
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf && activeInHierarchy == active) child.gameObject.Propagate(active);
        }

        private IEnumerable<GameObject> SelfAndDescendants() =>
            transform.children.SelectMany(c => c.gameObject.SelfAndDescendants()).Prepend(this);

        /// <summary>
        /// Components are added by type only, with default fields; Unity's Instantiate copies the
        /// original's serialized field values.
        /// </summary>
        internal GameObject Clone(Transform parent, string cloneName)
        {
            var clone = new GameObject(cloneName, transform.GetType());
            clone.activeSelf = activeSelf;
            clone.transform.parent = parent;
            foreach (var component in components.Where(c => c is not Transform))
                clone.AddComponent(component.GetType());
            foreach (var child in transform.children.ToList())
                child.gameObject.Clone(clone.transform, child.name);
            return clone;
        }

        internal void End()
        {
            SetActive(false);
            foreach (var gameObject in SelfAndDescendants().ToList())
            {
                live.Remove(gameObject);
                foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>())
                    if (behaviour.awake) behaviour.Call("OnDestroy");
            }
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Only a direct child with that exact name; Unity's Transform.Find also follows paths such
        /// as a/b.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled calls no OnEnable or OnDisable here, unlike in Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private sealed class Routine
        {
            public IEnumerator body;
            public int frame;
            public float resumeAt;
        }

        private readonly List<Routine> routines = new();
        internal bool awake, live, started;

        /// <summary>
        /// Returns nothing here; Unity's StartCoroutine returns a Coroutine handle that
        /// StopCoroutine can take.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var entry = new Routine { body = routine };
            routines.Add(entry);
            Step(entry);
        }

        public void StopAllCoroutines() => routines.Clear();

        // Runs the routine to its next yield: null waits a frame, WaitForSeconds that much game time.
        private void Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = Time.frameCount;
            routine.resumeAt = Time.time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0f);
        }

        internal void RunCoroutines()
        {
            foreach (var routine in routines.ToList())
                if (routines.Contains(routine) && routine.frame < Time.frameCount && Time.time >= routine.resumeAt)
                    Step(routine);
        }

        internal void SetLive(bool active)
        {
            if (active)
            {
                if (!awake)
                {
                    awake = true;
                    Call("Awake");
                }
                if (!live && enabled && gameObject.activeInHierarchy)
                {
                    live = true;
                    Call("OnEnable");
                }
            }
            else if (live)
            {
                live = false;
                routines.Clear();
                Call("OnDisable");
            }
        }

        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class ScriptableObject : Object { }

    /// <summary>The host's side of the engine: one call plays one frame of the given length.</summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// Only Start, Update and coroutines run here; Unity also calls FixedUpdate and LateUpdate,
        /// which this stub never calls.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            var behaviours = Behaviours();
            StartPending(behaviours);
            foreach (var behaviour in behaviours)
                if (behaviour.started && behaviour.isActiveAndEnabled) behaviour.Call("Update");
            foreach (var behaviour in behaviours)
                behaviour.RunCoroutines();
            DG.Tweening.DOTween.Update(Time.deltaTime);
            StartPending(Behaviours());   // objects activated during the frame
            InputSystem.ButtonControl.ClearPresses();
        }

        private static List<MonoBehaviour> Behaviours() =>
            GameObject.All.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        // Start comes before a script's first Update, once its object is active.
        private static void StartPending(List<MonoBehaviour> behaviours)
        {
            foreach (var behaviour in behaviours)
            {
                if (behaviour.started || !behaviour.isActiveAndEnabled) continue;
                behaviour.started = true;
                behaviour.Call("Start");
            }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 up => new(0f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a * (1f - Mathf.Clamp01(t)) + b * Mathf.Clamp01(t);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        private static readonly System.Random source = new();

        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Range(int min, int max) => source.Next(min, max);
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    /// <summary>The sound device is a stand-in too: it logs what it would play.</summary>
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public void PlayOneShot(AudioClip clip) => Debug.Log($"[Audio] {name} plays {clip.name}");
        public void Pause() => Debug.Log($"[Audio] {name} paused");
        public void UnPause() => Debug.Log($"[Audio] {name} resumed");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>
    /// Does nothing here; Unity adds the required component when the script is added.
    /// </summary>
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    /// <summary>The host calls such static methods when the game starts.</summary>
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        protected readonly List<TAction> calls = new();
        public void AddListener(TAction call) => calls.Add(call);
        public void RemoveListener(TAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    /// <summary>Scenes are not written: loading one ends the objects of the scene playing and records its name.</summary>
    public static class SceneManager
    {
        private static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Destroys the old objects at once and creates none; Unity finishes loading in the next
        /// frame and builds the scene's saved objects.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var root in GameObject.All.Where(g => g.transform.parent == null).ToList())
                Object.Destroy(root);
            active = new Scene { name = sceneName };
            Debug.Log($"[SceneManager] Loaded scene {sceneName}");
        }
    }
}
