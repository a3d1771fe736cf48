// Stand-in for the engine's main loop (UnityEngine). RunFrame is the stand-in call that plays one
// frame: Start, FixedUpdate, the physics step and its contact messages, Update, the navmesh agents,
// coroutines, LateUpdate, then the objects destroyed during the frame go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        internal const float frameTime = 0.02f;

        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Stand-in call: plays one frame of 0.02 s.</summary>
        public static void RunFrame() {
            FlushDestroyed();
            frameCount++;
            Time.time += frameTime;
            foreach (Behaviour behaviour in Running()) {
                if (!behaviour.started) {
                    behaviour.started = true;
                    SendMessage(behaviour, "Start");
                }
            }
            Send("FixedUpdate");
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
                body.Step(frameTime);
            }
            Physics.SendContacts(_touching);
            Send("Update");
            foreach (NavMeshAgent agent in Running().OfType<NavMeshAgent>()) {
                agent.Step(frameTime);
            }
            foreach (Coroutine coroutine in coroutines.ToList()) {
                if (coroutines.Contains(coroutine) && Time.time >= coroutine.resumeTime && frameCount >= coroutine.resumeFrame) {
                    coroutine.Step();
                }
            }
            Send("LateUpdate");
            FlushDestroyed();
        }

        private static IEnumerable<Behaviour> Running() {
            return Object.FindObjectsOfType<Behaviour>().Where(b => b.enabled && !b.destroyed);
        }

        private static void Send(string message) {
            foreach (Behaviour behaviour in Running()) {
                if (behaviour.started && behaviour.gameObject.activeInHierarchy) {
                    SendMessage(behaviour, message);
                }
            }
        }

        private static void FlushDestroyed() {
            while (destroyQueue.Count > 0) {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (o is GameObject && !o.destroyed) {
                    ((GameObject) o).DestroyNow();
                }
            }
        }

        /// <summary>Every component of the object gets the message, enabled or not.</summary>
        internal static void SendMessage(GameObject target, string message, object argument) {
            foreach (Component component in target.components.ToList()) {
                SendMessage(component, message, argument);
            }
        }

        /// <summary>Calls the method of that name, private or public, declared by the component's
        /// class or a base class, with the argument when it takes one.</summary>
        internal static void SendMessage(Component component, string message, object argument = null) {
            Type type = component.GetType();
            MethodInfo method;
            if (!_methods.TryGetValue((type, message), out method)) {
                for (Type t = type; t != null && method == null; t = t.BaseType) {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                }
                _methods[(type, message)] = method;
            }
            if (method != null && !component.destroyed) {
                object[] arguments = method.GetParameters().Length == 1 ? new[] { argument } : null;
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
        }
    }
}
