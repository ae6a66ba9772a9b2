// Stand-in for the Unity player loop. The host (example/) registers scene builders, loads a scene
// and calls Frame() once per frame; Shutdown() ends the program as Application.Quit would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static int building, currentScene, frameCount;
        static bool inFrame, loading;
        static (string name, LoadSceneMode mode)? pendingScene;

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action builder) => sceneBuilders[name] = builder;

        /// <summary>The top-level objects of every loaded scene, active or not, in creation order.</summary>
        public static GameObject[] RootObjects() => objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray();

        /// <summary>Drops every object and registration, as a fresh start of the player.</summary>
        public static void Reset()
        {
            objects.Clear(); components.Clear(); coroutines.Clear(); toDestroy.Clear();
            sceneBuilders.Clear();
            building = 0; frameCount = 0; inFrame = loading = false; pendingScene = null;
            QuitRequested = false;
            Input.Reset();
            AssetBundle.registered.Clear();
            HumanPoseHandler.poses.Clear();
        }

        internal static void LoadScene(string name, LoadSceneMode mode)
        {
            // Only one load request is held. A second LoadScene made before the first has run
            // replaces it, so two Additive loads in one frame load only the later scene, whereas
            // Unity loads both.
            pendingScene = (name, mode);
            if (!inFrame && !loading) RunPendingLoads();
        }

        static void RunPendingLoads()
        {
            loading = true;
            while (pendingScene != null)
            {
                var (name, mode) = pendingScene.Value;
                pendingScene = null;
                // Root objects are destroyed before the scene name is checked. A Single load of an
                // unregistered name therefore logs the error and leaves no scene loaded, whereas
                // Unity logs the error and keeps the current scene.
                if (mode == LoadSceneMode.Single)
                    foreach (var g in RootObjects().Where(o => o.sceneHandle != -1)) DestroyNow(g);
                if (!sceneBuilders.TryGetValue(name, out var builder))
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                    continue;
                }
                currentScene++;
                int first = components.Count;
                building++;
                try { builder(); }
                finally { building--; }
                foreach (var c in components.Skip(first).ToArray())
                    if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
            }
            loading = false;
        }

        /// <summary>Runs one frame; a UI event from the host runs after Start, as the event system's update would.</summary>
        public static void Frame(Action uiEvent = null)
        {
            inFrame = true;
            frameCount++;
            for (int i = 0; i < components.Count; i++)
                if (components[i] is MonoBehaviour b && !b.destroyed && b.enabledCalled && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            try { uiEvent?.Invoke(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            // There is no FixedUpdate step, so FixedUpdate methods are never called here, unlike
            // Unity, which runs them zero or more times per frame before Update.
            RunMessage("Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.waitingOn is CustomYieldInstruction y && y.keepWaiting) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var a in Live<Animator>()) a.RunStateIK();
            RunMessage("LateUpdate");
            foreach (var cam in Live<Camera>())
                foreach (var b in cam.GetComponents<MonoBehaviour>()) if (b.enabledCalled) Call(b, "OnPostRender");
            Event.current = Input.KeyEvent();
            // OnGUI gets one call per frame, with the key event or null as Event.current. Unity
            // calls it several times per frame: for the layout and repaint events and once more
            // for each input event.
            RunMessage("OnGUI");
            Event.current = null;
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            Input.EndFrame();
            inFrame = false;
            RunPendingLoads();
        }

        /// <summary>Ends the player: every object is disabled and destroyed, as on quitting.</summary>
        public static void Shutdown()
        {
            // No OnApplicationQuit message is sent before objects are disabled and destroyed,
            // unlike Unity, which sends it to every game object first when quitting.
            foreach (var g in RootObjects()) DestroyNow(g);
            objects.Clear();
            components.Clear();
        }

        static IEnumerable<T> Live<T>() where T : Behaviour =>
            components.OfType<T>().Where(b => !b.destroyed && b.enabledCalled).ToArray();

        static void RunMessage(string message)
        {
            int n = components.Count;
            for (int i = 0; i < n && i < components.Count; i++)
                if (components[i] is MonoBehaviour b && !b.destroyed && b.enabledCalled && b.started) Call(b, message);
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed || building > 0) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabledFlag && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject g, bool nowActive)
        {
            if (building > 0) return;
            foreach (var c in Subtree(g.transform).Where(t => t.gameObject.activeInHierarchy == nowActive)
                         .SelectMany(t => t.gameObject.components.ToArray()))
                if (nowActive) Activate(c); else Deactivate(c);
        }

        internal static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (Transform child in t.children.ToArray())
                foreach (var d in Subtree(child)) yield return d;
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var all = Subtree(g.transform).ToArray();
                if (g.activeInHierarchy)
                    foreach (var t in all) foreach (var c in t.gameObject.components.ToArray()) Deactivate(c);
                foreach (var t in all)
                {
                    foreach (var c in t.gameObject.components.ToArray())
                    {
                        if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                Deactivate(c);
                if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Calls a message method, public or private, logging what it throws as Unity does.</summary>
        internal static void Call(object target, string name, object[] args = null)
        {
            int count = args?.Length ?? 0;
            var key = (target.GetType(), name, count);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
                methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
        }

        internal static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var e = co.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                if (e.Current is IEnumerator nested && !(nested is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitingOn = e.Current;
                return;
            }
            co.done = true;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
}
