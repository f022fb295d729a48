// Stand-in for the Unity engine's player loop (UnityEngine): Engine.RunFrame is what the host
// calls for one frame; Time, Input, WaitUntil and DefaultExecutionOrder are the engine's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<Component> notStarted = new List<Component>();
        private static readonly List<(MonoBehaviour owner, Stack<IEnumerator> routine)> coroutines =
            new List<(MonoBehaviour owner, Stack<IEnumerator> routine)>();

        internal static void Added(Component component)
        {
            components.Add(component);
            notStarted.Add(component);
            Call(component, "Awake");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            if (Step(stack))
            {
                coroutines.Add((owner, stack));
            }
        }

        /// <summary>
        /// One frame: Start for new components, Update, the coroutines, LateUpdate, then OnGUI.
        /// </summary>
        public static void RunFrame()
        {
            List<Component> starting = notStarted.ToList();
            notStarted.Clear();
            // A behaviour that is disabled at this point never gets Start, because it has already
            // been removed from notStarted. Unity calls Start when such a behaviour is first
            // enabled.
            starting.ForEach(c => Call(c, "Start"));

            components.ToList().ForEach(c => Call(c, "Update"));
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.owner == null || !Step(coroutine.routine))
                {
                    coroutines.Remove(coroutine);
                }
            }
            components.ToList().ForEach(c => Call(c, "LateUpdate"));

            GUI.BeginFrame();
            // OnGUI runs once per frame here, while Unity calls it once for each GUI event, Layout
            // and Repaint at the least.
            components.ToList().ForEach(c => Call(c, "OnGUI"));
            Input.keysDown.Clear();
            GUI.EndFrame();
            components.RemoveAll(c => c.destroyed);
        }

        // Runs a coroutine to its next wait; false once it has ended.
        private static bool Step(Stack<IEnumerator> routine)
        {
            while (routine.Count > 0)
            {
                IEnumerator top = routine.Peek();
                if (top.Current is WaitUntil wait && !wait.predicate())
                {
                    return true;
                }
                if (!top.MoveNext())
                {
                    routine.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    routine.Push(nested);
                    continue;
                }
                if (!(top.Current is WaitUntil))
                {
                    return true;
                }
            }
            return false;
        }

        private static void Call(Component component, string message)
        {
            if (component.destroyed || (component is Behaviour b && !b.enabled && message != "Awake"))
            {
                return;
            }
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The frame time is fixed here, while Unity's deltaTime varies with each real frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>
        /// The player presses a key: GetKeyDown is true for it in the next frame.
        /// </summary>
        public static void Press(KeyCode key) => keysDown.Add(key);
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        /// <summary>
        /// The order is ignored, so components run in the order they were added, unlike Unity,
        /// which sorts them by it.
        /// </summary>
        public DefaultExecutionOrder(int order)
        {
        }
    }
}
