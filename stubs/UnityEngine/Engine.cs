// Stand-in for the Unity engine (not Unity itself): the life cycle, the frame, coroutines, scene loading and
// the synchronization context of the thread that runs frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation operation)> sceneLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static int buildingPrefab;
        internal static Scene activeScene = new Scene("");
        internal static Scene? buildingScene;
        static readonly FrameContext context = new FrameContext();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static Scene SceneForNewObjects { get { return buildingScene ?? activeScene; } }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => g.live).ToList(); }

        internal static IEnumerable<Behaviour> LiveBehaviours()
        {
            return LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>().ToList()).ToList();
        }

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != context)
                SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Life-cycle methods are found by name at any visibility, in the class first, then its bases.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            return method;
        }

        internal static void Invoke(object target, MethodInfo method)
        {
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Call(Behaviour behaviour, string name)
        {
            var method = FindMethod(behaviour.GetType(), name);
            if (method != null) Invoke(behaviour, method);
        }

        /// <summary>Awake at the first activation, then OnEnable while the behaviour is enabled.</summary>
        internal static void Activate(Behaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabledField && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                Call(behaviour, "OnEnable");
        }

        static IEnumerable<GameObject> Tree(GameObject root)
        {
            return new[] { root }.Concat(root.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));
        }

        /// <summary>Applies a change, then wakes or disables each object of the tree whose activeInHierarchy it turned.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var tree = Tree(root).ToList();
            var before = tree.Select(g => g.live && g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool after = tree[i].live && tree[i].activeInHierarchy;
                if (after == before[i]) continue;
                foreach (var behaviour in tree[i].components.OfType<Behaviour>().ToList())
                {
                    if (after) Activate(behaviour);
                    else if (behaviour.enabledField) Call(behaviour, "OnDisable");
                }
                if (!after)
                    foreach (var coroutine in coroutines.Where(c => c.owner.gameObject == tree[i]))
                        coroutine.done = true;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = Tree(go).ToList();
                foreach (var g in tree)
                    foreach (var behaviour in g.components.OfType<Behaviour>().ToList())
                        EndBehaviour(behaviour);
                go.transform.parentField?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    objects.Remove(g);
                }
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour) EndBehaviour(behaviour);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        static void EndBehaviour(Behaviour behaviour)
        {
            if (behaviour.gameObject.live && behaviour.awoken)
            {
                if (behaviour.enabledField && behaviour.gameObject.activeInHierarchy) Call(behaviour, "OnDisable");
                Call(behaviour, "OnDestroy");
            }
            behaviour.destroyed = true;
            foreach (var coroutine in coroutines.Where(c => c.owner == behaviour))
                coroutine.done = true;
        }

        internal static void LoadScenes()
        {
            var loads = sceneLoads.ToList();
            sceneLoads.Clear();
            foreach (var load in loads)
            {
                var scene = new Scene(load.name);
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (var root in objects.Where(g => !g.isAsset && g.transform.parent == null && g.sceneField.name != "DontDestroyOnLoad").ToList())
                        DestroyNow(root);
                    activeScene = scene;
                }
                buildingScene = scene;
                try { scenes[scene.name](); }
                finally { buildingScene = null; }
                load.operation.isDoneField = true;
            }
        }

        /// <summary>
        /// No FixedUpdate, OnGUI or rendering step is part of this frame, unlike a Unity frame.
        /// </summary>
        internal static void RunFrame(float deltaTime)
        {
            EnsureContext();
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            context.Run();
            LoadScenes();
            foreach (var behaviour in LiveBehaviours().Where(b => b.isActiveAndEnabled && b.awoken && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in LiveBehaviours().Where(b => b.started)) if (behaviour.isActiveAndEnabled) Call(behaviour, "Update");
            foreach (var coroutine in coroutines.ToList())
                if (!coroutine.done && coroutine.CanResume()) coroutine.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var behaviour in LiveBehaviours().Where(b => b.started)) if (behaviour.isActiveAndEnabled) Call(behaviour, "LateUpdate");
            var destroys = pendingDestroys.ToList();
            pendingDestroys.Clear();
            destroys.ForEach(DestroyNow);
            Input.EndFrame();
        }

        /// <summary>Callbacks posted from other threads run during the next frame, on the thread that runs frames.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> _posted = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();
            public override void Post(SendOrPostCallback d, object state) { _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public override SynchronizationContext CreateCopy() { return this; }

            internal void Run()
            {
                for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out var posted); n--)
                {
                    try { posted.Key(posted.Value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public class YieldInstruction { }

    /// <summary>
    /// Unity's CustomYieldInstruction is itself an IEnumerator; this one has only keepWaiting,
    /// which Coroutine.CanResume polls once per frame.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// Only isDone is offered; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool isDoneField;
        public bool isDone { get { return isDoneField; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator _routine;
        internal bool done;
        object _waitingOn;
        int _yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _routine = routine; }

        /// <summary>null waits for the next frame, a Coroutine until it ends, an AsyncOperation or a WWW until done.</summary>
        internal bool CanResume()
        {
            if (_waitingOn is Coroutine c) return c.done;
            if (_waitingOn is AsyncOperation op) return op.isDone;
            if (_waitingOn is CustomYieldInstruction y) return !y.keepWaiting;
            return Time.frameCount > _yieldFrame;
        }

        internal void Step()
        {
            try
            {
                if (!_routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            _waitingOn = _routine.Current;
            _yieldFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// The host's part, which Unity itself plays: run a frame, register a scene, add a Resources asset, build a
    /// prefab and set the input for the next frame.
    /// </summary>
    public static class Host
    {
        /// <summary>Runs one frame: posted callbacks, scene loads, Start, Update, coroutines, LateUpdate, destroys.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f) { Engine.RunFrame(deltaTime); }

        /// <summary>Registers a scene by name, with the action that builds its objects when it loads.</summary>
        public static void RegisterScene(string name, Action build) { Engine.scenes[name] = build; }

        /// <summary>Adds an asset that Resources.Load finds under that path; null removes it.</summary>
        public static void AddResource(string path, Object asset)
        {
            if (asset == null) Resources.assets.Remove(path);
            else Resources.assets[path] = asset;
        }

        /// <summary>Builds a prefab: the objects made by build are assets, outside every scene and with no life cycle.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            Engine.buildingPrefab++;
            try
            {
                var prefab = new GameObject(name);
                build(prefab);
                return prefab;
            }
            finally { Engine.buildingPrefab--; }
        }

        public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }

        /// <summary>The mouse button is released during the next frame.</summary>
        public static void ReleaseMouseButton(int button) { Input.nextButtonsUp.Add(button); }

        /// <summary>That many touches, all in that phase, are on the screen during the next frame.</summary>
        public static void SetTouches(int count, TouchPhase phase)
        {
            Input.nextTouchCount = count;
            Input.nextTouchPhase = phase;
        }
    }
}
