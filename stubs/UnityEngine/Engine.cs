// Stand-in for the Unity engine's player loop: the host (the Player start and the tests) calls
// Engine.Frame once per frame. Not a Unity API; Unity runs this loop itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Object> Destroying = new List<Object>();
        internal static readonly List<KeyValuePair<Animator, string>> Triggers = new List<KeyValuePair<Animator, string>>();
        private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// Exceptions thrown by the scripts; as in Unity they are logged and the frame goes on.
        /// </summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>
        /// The scene's root objects in the order they were made.
        /// </summary>
        public static IEnumerable<GameObject> Scene { get { return Roots.ToList(); } }

        /// <summary>
        /// True while a coroutine or an animation event is still pending.
        /// </summary>
        public static bool Busy { get { return Coroutines.Count > 0 || Triggers.Count > 0; } }

        public static void Frame()
        {
            Time.Advance();
            var triggers = Triggers.ToList();
            Triggers.Clear();
            foreach (var trigger in triggers.Where(t => t.Key != null && t.Key.gameObject.activeInHierarchy))
            {
                if (trigger.Key.Events.TryGetValue(trigger.Value, out var animationEvent))
                {
                    trigger.Key.gameObject.SendMessage(animationEvent);
                }
            }
            foreach (var behaviour in Behaviours.ToList().Where(b => b.enabledState && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Behaviours.ToList().Where(b => b.enabledState && b.started))
            {
                Call(behaviour, "Update");
            }
            StepCoroutines(false);
            StepCoroutines(true);
            foreach (var obj in Destroying.ToList())
            {
                DestroyNow(obj);
            }
            Destroying.Clear();
            Input.EndFrame();
        }

        /// <summary>
        /// Takes a prefab asset out of the scene: it stays active, but is neither updated nor shown.
        /// </summary>
        public static void MakeAsset(GameObject gameObject)
        {
            Roots.Remove(gameObject);
            gameObject.inScene = false;
            gameObject.Refresh();
        }

        /// <summary>
        /// Destroys the whole scene, so every awakened behaviour gets OnDestroy.
        /// </summary>
        public static void Shutdown()
        {
            foreach (var root in Roots.ToList())
            {
                DestroyNow(root);
            }
            Coroutines.Clear();
            Triggers.Clear();
            Destroying.Clear();
        }

        internal static void Call(Behaviour behaviour, string methodName, object argument = null)
        {
            var key = behaviour.GetType().FullName + "." + methodName;
            if (!Methods.TryGetValue(key, out var method))
            {
                for (var type = behaviour.GetType(); method == null && type != typeof(Behaviour); type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && !m.IsAbstract && m.GetParameters().Length <= 1);
                }
                Methods[key] = method;
            }
            if (method != null)
            {
                try
                {
                    method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
                }
                catch (TargetInvocationException e)
                {
                    Fail(e.InnerException);
                }
            }
        }

        internal static void Fail(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e);
        }

        // Runs the coroutine until its next yield.
        internal static void Step(Coroutine coroutine)
        {
            coroutine.LastFrame = Time.frameCount;
            while (coroutine.Routines.Count > 0)
            {
                var routine = coroutine.Routines.Peek();
                try
                {
                    if (!routine.MoveNext())
                    {
                        coroutine.Routines.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Fail(e);
                    break;
                }
                if (routine.Current is IEnumerator nested)
                {
                    coroutine.Routines.Push(nested);
                    continue;
                }
                coroutine.Waiting = routine.Current;
                if (routine.Current is WaitForSeconds wait)
                {
                    coroutine.ResumeAt = Time.time + wait.Seconds;
                }
                return;
            }
            Coroutines.Remove(coroutine);
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in Coroutines.ToList())
            {
                if (coroutine.Owner == null || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    Coroutines.Remove(coroutine);
                    continue;
                }
                if (endOfFrame != coroutine.Waiting is WaitForEndOfFrame)
                {
                    continue;
                }
                bool ready;
                if (coroutine.Waiting is WaitForSeconds)
                {
                    ready = Time.time >= coroutine.ResumeAt;
                }
                else if (coroutine.Waiting is CustomYieldInstruction instruction)
                {
                    ready = !instruction.keepWaiting;
                }
                else
                {
                    ready = endOfFrame || coroutine.LastFrame < Time.frameCount;
                }
                if (ready)
                {
                    Step(coroutine);
                }
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                if (gameObject.destroyed)
                {
                    return;
                }
                foreach (var child in gameObject.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in gameObject.components.ToList())
                {
                    DestroyNow(component);
                }
                var parent = gameObject.transform.parentTransform;
                if (parent != null)
                {
                    parent.children.Remove(gameObject.transform);
                }
                Roots.Remove(gameObject);
                gameObject.destroyed = true;
            }
            else if (obj is Component component && !component.destroyed)
            {
                if (component is Behaviour behaviour)
                {
                    if (behaviour.enabledState)
                    {
                        behaviour.enabledState = false;
                        Call(behaviour, "OnDisable");
                    }
                    if (behaviour.awakened)
                    {
                        Call(behaviour, "OnDestroy");
                    }
                    Behaviours.Remove(behaviour);
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Routines = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeAt;
        internal int LastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routines.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
