// Stand-in for the engine's object model (UnityEngine): objects, components, messages and
// coroutines, with only the members that the game's scripts and its example call. No engine runs
// here; Engine.RunFrame plays the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        private static bool IsNull(Object o) {
            return (object) o == null || o.destroyed;
        }

        /// <summary>A destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) {
            if (IsNull(a) || IsNull(b)) {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return other is Object && this == (Object) other;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>The object goes at the end of the frame.</summary>
        public static void Destroy(Object o) {
            Engine.destroyQueue.Add(o);
        }

        /// <summary>Copies a game object with its components' values.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            // Only a GameObject can be copied here, since a component throws InvalidCastException,
            // and child objects are not copied; Unity accepts any Object and copies the whole
            // hierarchy.
            GameObject copy = ((GameObject) original).Copy();
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Activate();
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>Components on active game objects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object {
            // Only components are searched, so asking for GameObject returns an empty array here,
            // unlike Unity.
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public int layer;

        public GameObject(string name) {
            this.name = name;
            Engine.objects.Add(this);
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform { get { return (Transform) components[0]; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy {
            get { return _activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : Component {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() where T : Component {
            // Inactive children are included here, while Unity's GetComponentsInChildren without
            // includeInactive skips components on inactive objects.
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public T AddComponent<T>() where T : Component, new() {
            return (T) AddComponent(typeof(T));
        }

        /// <summary>Adds what [RequireComponent] asks for first; Awake and OnEnable run now when the
        /// object is active.</summary>
        public Component AddComponent(Type type) {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true)) {
                if (!components.Any(c => require.type.IsInstanceOfType(c)) && !require.type.IsAbstract) {
                    AddComponent(require.type);
                }
            }
            Component component = (Component) Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) {
                component.Wake();
            }
            return component;
        }

        public void SetActive(bool value) {
            if (value == _activeSelf) {
                return;
            }
            bool wasActive = activeInHierarchy;
            if (!value) {
                ForEachInHierarchy(g => g.activeInHierarchy, g => g.components.ForEach(c => c.Sleep()));
            }
            _activeSelf = value;
            if (value && !wasActive) {
                Activate();
            }
        }

        internal void Activate() {
            ForEachInHierarchy(g => g.activeInHierarchy, g => g.components.ToList().ForEach(c => c.Wake()));
        }

        private void ForEachInHierarchy(Func<GameObject, bool> filter, Action<GameObject> action) {
            if (!filter(this)) {
                return;
            }
            action(this);
            foreach (Transform child in transform.children.ToList()) {
                child.gameObject.ForEachInHierarchy(filter, action);
            }
        }

        internal GameObject Copy() {
            GameObject copy = new GameObject(name) { layer = layer, _activeSelf = _activeSelf };
            copy.components.Clear();
            foreach (Component component in components) {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        internal void DestroyNow() {
            if (activeInHierarchy) {
                components.ForEach(c => c.Sleep());
            }
            foreach (Transform child in transform.children.ToList()) {
                child.gameObject.DestroyNow();
            }
            transform.SetParentOnly(null);
            components.ForEach(c => c.destroyed = true);
            destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        /// <summary>
        /// Only the getter is overridden, so setting a component's name changes nothing visible
        /// here, while in Unity it renames the game object.
        /// </summary>
        public override string name { get { return gameObject.name; } }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
        public Collider collider { get { return gameObject.GetComponent<Collider>(); } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T GetComponentInParent<T>() where T : Component {
            for (Transform t = transform; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        internal virtual Component Clone() {
            Component clone = (Component) MemberwiseClone();
            clone.awoken = false;
            clone.started = false;
            return clone;
        }

        internal virtual void Wake() {
            if (!awoken) {
                awoken = true;
                Engine.SendMessage(this, "Awake");
            }
        }

        internal virtual void Sleep() {
        }
    }

    public class Behaviour : Component {
        private bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (value == _enabled) {
                    return;
                }
                _enabled = value;
                if (gameObject.activeInHierarchy) {
                    Engine.SendMessage(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal override void Wake() {
            base.Wake();
            if (_enabled && !destroyed) {
                Engine.SendMessage(this, "OnEnable");
            }
        }

        internal override void Sleep() {
            if (_enabled) {
                Engine.SendMessage(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        /// <summary>Runs the routine to its first yield now; the engine resumes it each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines() {
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }

        /// <summary>Deactivating or destroying the object stops its coroutines.</summary>
        internal override void Sleep() {
            base.Sleep();
            StopAllCoroutines();
        }
    }

    public class WaitForSeconds {
        internal float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeTime;
        internal int resumeFrame;

        internal void Step() {
            if (!routine.MoveNext()) {
                Engine.coroutines.Remove(this);
                return;
            }
            // Any yielded value other than WaitForSeconds, including a Coroutine, waits one frame
            // here; Unity waits for a yielded Coroutine to finish.
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            resumeTime = Time.time + (wait != null ? wait.seconds : 0f);
            resumeFrame = Engine.frameCount + 1;
        }
    }

    public class Transform : Component {
        internal List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent {
            get { return _parent; }
            set {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                SetParentOnly(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal void SetParentOnly(Transform value) {
            if (_parent != null) {
                _parent.children.Remove(this);
            }
            _parent = value;
            if (value != null) {
                value.children.Add(this);
            }
        }

        internal override Component Clone() {
            Transform clone = (Transform) base.Clone();
            clone.children = new List<Transform>();
            clone._parent = null;
            return clone;
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }

        public Vector3 position {
            // The parent's scale is left out of the world position, while Unity scales
            // localPosition by the parent's scale.
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>Turns about an axis of its own.</summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }
    }

    public enum Space {
        Self = 1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type type;

        public RequireComponent(Type type) {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute {
        public TooltipAttribute(string tooltip) {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute {
    }

    public static class Debug {
        public static void Log(object message) {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message) {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get { return Engine.frameTime; } }
        /// <summary>
        /// This equals deltaTime here, while in Unity it is its own fixed step setting, 0.02
        /// seconds by default.
        /// </summary>
        public static float fixedDeltaTime { get { return Engine.frameTime; } }
    }

    public enum KeyCode {
        Space = 32,
        A = 97,
        D = 100,
        S = 115,
        W = 119
    }

    public static class Input {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) {
            return _held.Contains(key);
        }

        /// <summary>Stand-in call: holds or releases a key, as a player at the keyboard would.</summary>
        public static void SetKey(KeyCode key, bool held) {
            if (held) {
                _held.Add(key);
            } else {
                _held.Remove(key);
            }
        }
    }

    public class AudioSource : Behaviour {
        public bool isPlaying { get; private set; }

        public void Play() {
            // No sound plays, and isPlaying stays true until Stop, while Unity clears it when the
            // clip ends.
            isPlaying = true;
        }

        public void Stop() {
            isPlaying = false;
        }
    }

    public class Camera : Behaviour {
    }

    /// <summary>Editor drawing: nothing is drawn here.</summary>
    public static class Gizmos {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius) {
        }
    }
}
