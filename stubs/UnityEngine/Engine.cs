// Stand-in for the Unity engine's player loop, scene loading and object copying: the engine can't be
// had here. Not a Unity type: the game's part drives the stand-in through it (RunFrame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        internal static string sceneName = "MainMenu";
        private static readonly Dictionary<(Type, string), MethodInfo> magicMethods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// One frame: Start for new behaviours, then FixedUpdate, Update, coroutines, LateUpdate, and
        /// the destroys asked for during the frame.
        /// </summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            // Time.deltaTime is the value passed in rather than measured time, and FixedUpdate
            // below runs exactly once per frame, where Unity runs it zero or more times per frame
            // to keep a fixed step.
            Time.deltaTime = deltaTime;
            foreach (Behaviour behaviour in Running(false))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (Behaviour behaviour in Running(true))
            {
                Call(behaviour, "FixedUpdate");
            }
            foreach (Behaviour behaviour in Running(true))
            {
                Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in Running(true).OfType<MonoBehaviour>())
            {
                // Each coroutine moves one step every frame whatever it yielded, so a
                // WaitForSeconds or a nested IEnumerator does not hold it back as it would in
                // Unity.
                foreach (IEnumerator routine in behaviour.coroutines.ToArray())
                {
                    if (!behaviour.destroyed && !Step(behaviour, routine))
                    {
                        behaviour.coroutines.Remove(routine);
                    }
                }
            }
            foreach (Behaviour behaviour in Running(true))
            {
                Call(behaviour, "LateUpdate");
            }
            FlushDestroys();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        private static List<Behaviour> Running(bool started) =>
            objects.Where(g => !g.asset && g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>()
                .Where(b => b.enabled && b.awoken && b.started == started).ToList();

        /// <summary>Destroys every object of the scene left, except the loader's, and makes sceneName the active scene.</summary>
        internal static void LoadScene(string name)
        {
            // The old scene is torn down at once inside this call, where Unity's
            // SceneManager.LoadScene finishes loading in the next frame.
            foreach (GameObject gameObject in objects.Where(g => !g.asset && !g.keepOnLoad && g.transform.parent is null).ToList())
            {
                DestroyNow(gameObject);
            }
            FlushDestroys();
            sceneName = name;
        }

        internal static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                GameObject gameObject = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(gameObject);
            }
        }

        private static void DestroyNow(GameObject gameObject)
        {
            if (gameObject.destroyed)
            {
                return;
            }
            if (gameObject.activeInHierarchy)
            {
                Propagate(gameObject, false);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            foreach (Behaviour behaviour in gameObject.components.OfType<Behaviour>().Where(b => b.awoken))
            {
                Call(behaviour, "OnDestroy");
            }
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            gameObject.destroyed = true;
            gameObject.components.ForEach(c => c.destroyed = true);
            objects.Remove(gameObject);
        }

        /// <summary>Awake (once) and OnEnable when a component starts life on an active GameObject.</summary>
        internal static void Wake(Component component)
        {
            if (component is Behaviour behaviour && !behaviour.destroyed)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
                if (behaviour.enabled)
                {
                    Call(behaviour, "OnEnable");
                }
            }
        }

        /// <summary>A GameObject and its active children were activated or deactivated.</summary>
        internal static void Propagate(GameObject gameObject, bool nowActive)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (nowActive)
                {
                    Wake(component);
                }
                else if (component is Behaviour behaviour && behaviour.awoken)
                {
                    (behaviour as MonoBehaviour)?.coroutines.Clear();
                    if (behaviour.enabled)
                    {
                        Call(behaviour, "OnDisable");
                    }
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    Propagate(child.gameObject, nowActive);
                }
            }
        }

        /// <summary>
        /// Copies the GameObject with its children and their components' public fields, pointing
        /// references inside the copy at the copy, names it NAME(Clone) and wakes it.
        /// </summary>
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, copies);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                // Only public instance fields are copied, where Unity's Instantiate also copies
                // private fields marked SerializeField.
                foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType != typeof(Object)))
                {
                    field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), copies));
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy)
            {
                Propagate(copy, true);
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer, active = original.active };
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.parent = parent;
            parent?.children.Add(copy.transform);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                copies[component] = componentCopy;
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj && copies.TryGetValue(obj, out Object copy))
            {
                return copy;
            }
            if (value is Array array)
            {
                Array arrayCopy = (Array)array.Clone();
                for (int i = 0; i < arrayCopy.Length; i++)
                {
                    arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), copies), i);
                }
                return arrayCopy;
            }
            return value;
        }

        /// <summary>Calls a magic method (Awake, Update, ...) by reflection, logging what it throws as Unity does.</summary>
        private static void Call(Behaviour behaviour, string method)
        {
            Type type = behaviour.GetType();
            if (!magicMethods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                magicMethods[(type, method)] = info;
            }
            try
            {
                info?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException, type.Name + "." + method);
            }
        }

        /// <summary>Advances a coroutine by one step; false when it has finished.</summary>
        internal static bool Step(MonoBehaviour behaviour, IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e, behaviour.GetType().Name + " coroutine");
                return false;
            }
        }

        private static void LogException(Exception e, string where) =>
            Console.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message + " (in " + where + ")");
    }
}
