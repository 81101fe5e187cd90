// Not Unity's: the host's part that Unity does internally (the frame loop, messages, deferred destroys, scene loads),
// for the stand-in engine. A program or test builds objects, registers prefabs and scenes here, and calls Step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        // The live colliders (enabled, on active objects of the scene), kept as they come and go, for the physics queries.
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Action> later = new List<Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static float clock;
        internal static string pendingScene;
        internal static string activeScene = "";

        /// <summary>Exceptions thrown by the game's messages; like Unity, the frame logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Application.persistentDataPath.</summary>
        public static string DataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin");

        /// <summary>Set by Application.Quit: the host ends its run.</summary>
        public static bool Quitting { get; internal set; }

        /// <summary>A prefab: an object outside the scene that gets no messages; build its children under it, then components.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { isAsset = true };

        /// <summary>What Resources.Load returns for this path.</summary>
        public static void Resource(string path, Object asset) => resources[path] = asset;

        /// <summary>What SceneManager.LoadScene(name) builds once the old scene's objects are gone.</summary>
        public static void Scene(string name, Action build) => scenes[name] = build;

        /// <summary>An input value as PlayerInput sends it: a Vector2 for a stick, a bool for a button.</summary>
        public static InputValue Input(object value) => new InputValue(value);

        /// <summary>Gives the object a PlayerInput for the next player that joins, as PlayerInputManager does.</summary>
        public static PlayerInput JoinPlayer(GameObject go)
        {
            int index = Live<PlayerInput>().Count();
            var input = go.AddComponent<PlayerInput>();
            input.playerIndex = index;
            return input;
        }

        /// <summary>The length of the timeline that a director plays (its playable asset's duration).</summary>
        public static void Timeline(Playables.PlayableDirector director, float seconds) => director.length = seconds;

        /// <summary>Advances one frame of dt seconds (before Time.timeScale).</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            clock += Time.deltaTime;
            var answers = later.ToList();
            later.Clear();
            foreach (Action a in answers) a();
            foreach (var mb in behaviours.ToList())
                if (mb.enabledState && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (var mb in behaviours.ToList())
                if (mb.enabledState && mb.started) Call(mb, "Update");
            foreach (var mb in behaviours.ToList())
                if (mb.enabledState && mb.started) Call(mb, "LateUpdate");
            EndOfFrame();
        }

        /// <summary>Forgets every object, prefab, scene and pending answer, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            pendingDestroy.Clear();
            later.Clear();
            resources.Clear();
            scenes.Clear();
            Exceptions.Clear();
            pendingScene = null;
            activeScene = "";
            Quitting = false;
            Time.timeScale = 1;
            Steamworks.SteamUserStats.Clear();
        }

        /// <summary>The live components of type T: enabled, on active objects of the scene.</summary>
        public static IEnumerable<T> Live<T>() =>
            objects.Where(g => g.activeInHierarchy && g.InScene).SelectMany(g => g.components)
                .Where(c => !c.destroyed && !(c is Behaviour b && !b.enabled)).OfType<T>().ToList();

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            if (pendingScene is null) return;
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in objects.Where(g => g.transform.parent is null && !g.keepOnLoad && !g.isAsset).ToList())
                DestroyNow(go);
            activeScene = name;
            if (scenes.TryGetValue(name, out Action build)) build();
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.enabledState)
                {
                    mb.enabledState = false;
                    Call(mb, "OnDisable");
                }
                if (mb.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            if (c is Collider2D collider) colliders.Remove(collider);
            c.destroyed = true;
        }

        // Awake when an object first is active, then OnEnable / OnDisable as its components become live or not.
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            bool active = go.activeInHierarchy && go.InScene;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed) continue;
                if (active && !mb.awoken)
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
                bool live = go.activeInHierarchy && go.InScene && mb.enabled;
                if (live != mb.enabledState)
                {
                    mb.enabledState = live;
                    Call(mb, live ? "OnEnable" : "OnDisable");
                }
            }
            foreach (var c in go.components.OfType<Collider2D>())
            {
                colliders.Remove(c);
                if (active && c.enabled) colliders.Add(c);
            }
            foreach (Transform child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        // Calls the method of that name on the most-derived class that declares it, private ones too.
        internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool send = false)
        {
            var key = (mb.GetType(), name, send ? (arg is null ? 1 : 2) : 0);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = mb.GetType(); m is null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= (send ? 1 : 0))
                        .OrderBy(x => x.GetParameters().Length == (arg is null ? 0 : 1) ? 0 : 1).FirstOrDefault();
                methods[key] = m;
            }
            if (m is null) return false;
            try
            {
                m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Exceptions.Add(e.InnerException);
                Debug.unityLogger.logHandler.LogException(e.InnerException, mb);
            }
            return true;
        }
    }
}
