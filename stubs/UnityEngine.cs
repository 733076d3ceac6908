// Stand-in for the Unity engine (the host program, not rebuilt): only the members that the game's
// code calls, with Unity's object lifetime (== null once destroyed), message order (Awake when
// added to an active object, Start before the first Update, Update, OnDestroy) and coroutine
// yield rules. The host steps frames with Host.Step() and ends with Application.Quit(), which
// destroys every object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.mDestroyed, bNull = (object)b == null || b.mDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        /// <summary>
        /// Destruction happens at once, and OnDestroy is sent within this call. Unity defers
        /// destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) { if (obj != null) obj.OnDestroyObject(); }
        internal virtual void OnDestroyObject() { mDestroyed = true; }

        public static T Instantiate<T>(T original) where T : Object { return (T)original.Clone(true); }
        internal virtual Object Clone(bool root)
        {
            var copy = (Object)MemberwiseClone();
            copy.name = name + "(Clone)";
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        bool mActive = true;
        public int layer;
        public Transform transform { get; private set; }
        public bool activeInHierarchy
        {
            get { return mActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Host.objects.Add(this);
        }

        /// <summary>
        /// Only the whole name matches here. Unity also accepts a path that uses slashes to go
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Host.objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>Awake runs for components that have not had it once the object is active.</summary>
        public void SetActive(bool value)
        {
            mActive = value;
            if (activeInHierarchy)
                foreach (var c in mComponents.ToArray())
                    (c as MonoBehaviour)?.Awaken();
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            mComponents.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            (c as MonoBehaviour)?.Awaken();
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in mComponents)
                if (c is T t && c != null) return t;
            return null;
        }

        internal override void OnDestroyObject()
        {
            if (mDestroyed) return;
            mDestroyed = true;
            for (int i = transform.childCount - 1; i >= 0; i--)
                transform.GetChild(i).gameObject.OnDestroyObject();
            foreach (var c in mComponents.ToArray())
                c.OnDestroyObject();
            transform.parent = null;
            Host.objects.Remove(this);
        }

        /// <summary>Copies the components field by field and the children; Awake runs on the copy.</summary>
        internal override Object Clone(bool root)
        {
            var copy = new GameObject(root ? name + "(Clone)" : name) { layer = layer, mActive = false };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in mComponents)
            {
                if (c is Transform || c == null) continue;
                var cc = (Component)c.Clone(false);
                (cc as MonoBehaviour)?.ResetEngineState();
                copy.Attach(cc);
            }
            for (int i = 0; i < transform.childCount; i++)
                ((GameObject)transform.GetChild(i).gameObject.Clone(false)).transform.parent = copy.transform;
            copy.SetActive(mActive);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        internal override void OnDestroyObject()
        {
            mDestroyed = true;
            gameObject.mComponents.Remove(this);
        }
        /// <summary>
        /// The copied component is attached to no object. In Unity, instantiating a component
        /// copies its whole GameObject and returns the copy's component.
        /// </summary>
        internal override Object Clone(bool root) { return (Object)MemberwiseClone(); }
    }

    public class Transform : Component
    {
        Transform mParent;
        readonly List<Transform> mChildren = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set
            {
                if (mParent != null) mParent.mChildren.Remove(this);
                mParent = value;
                if (value != null) value.mChildren.Add(this);
            }
        }
        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index) { return mChildren[index]; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken, mStarted;
        internal List<Coroutine> mCoroutines = new List<Coroutine>();

        internal void ResetEngineState()
        {
            mAwoken = mStarted = false;
            mCoroutines = new List<Coroutine>();
        }

        internal void Awaken()
        {
            if (mAwoken || !gameObject.activeInHierarchy) return;
            mAwoken = true;
            Host.SendMessage(this, "Awake");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            mCoroutines.Add(co);
            Host.coroutines.Add(co);
            co.Resume();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        internal override void OnDestroyObject()
        {
            if (mDestroyed) return;
            foreach (var co in mCoroutines.ToArray()) co.Stop();
            if (mAwoken) Host.SendMessage(this, "OnDestroy");
            base.OnDestroyObject();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    #region coroutines
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Completes in the next frame step: the work runs on the main thread at the frame's start.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Action mWork;
        public bool isDone { get; private set; }

        /// <summary>
        /// Each operation finishes in full at the next Step. In Unity an operation may take several
        /// frames.
        /// </summary>
        internal AsyncOperation(Action work)
        {
            mWork = work;
            Host.operations.Add(this);
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            Host.operations.Remove(this);
            mWork?.Invoke();
        }
    }

    /// <summary>A started coroutine, and what it waits for before it resumes.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour mOwner;
        readonly IEnumerator mRoutine;
        object mWait;
        int mFrame;
        float mTime;
        Coroutine mChild;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            mOwner.mCoroutines.Remove(this);
            Host.coroutines.Remove(this);
            if (mChild != null) mChild.Stop();
        }

        /// <summary>Whether the yielded value lets the routine go on in this phase of the frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (mWait is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= mFrame;
            if (endOfFrame) return false;
            if (mWait is WaitForSeconds) return Time.time >= mTime;
            if (mWait is Coroutine) return ((Coroutine)mWait).done;
            if (mWait is AsyncOperation) return ((AsyncOperation)mWait).isDone;
            // WaitForFixedUpdate falls through to here, so it resumes with the next frame's
            // coroutines, because this stub has no fixed-update step.
            return Time.frameCount >= mFrame;
        }

        /// <summary>Runs to the next yield; an exception is logged and ends the coroutine.</summary>
        internal void Resume()
        {
            mChild = null;
            bool more;
            try { more = mRoutine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (!more || done) { Stop(); return; }
            mWait = mRoutine.Current;
            mFrame = Time.frameCount + (mWait is WaitForEndOfFrame && !Host.inEndOfFrame ? 0 : 1);
            var ws = mWait as WaitForSeconds;
            if (ws != null) mTime = Time.time + ws.seconds;
            var nested = mWait as IEnumerator;
            if (nested != null) mWait = mChild = mOwner.StartCoroutine(nested);
        }
    }
    #endregion

    /// <summary>
    /// The stand-in's frame loop, which Unity's player runs: the host calls Step once a frame.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static bool inEndOfFrame;
        static readonly Dictionary<string, MethodInfo> sMessages = new Dictionary<string, MethodInfo>();

        internal static void SendMessage(MonoBehaviour target, string message)
        {
            var type = target.GetType();
            var key = type.FullName + "." + message;
            MethodInfo method;
            if (!sMessages.TryGetValue(key, out method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                sMessages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        /// <summary>
        /// One frame: async operations finish, Start (once) and Update run on enabled behaviours
        /// of active objects, then waiting coroutines resume, then those waiting for the frame's end.
        /// </summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var op in operations.ToArray()) op.Complete();
            foreach (var go in objects.ToArray())
            {
                if (go == null || !go.activeInHierarchy) continue;
                foreach (var c in go.mComponents.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || !mb.enabled || !mb.mAwoken) continue;
                    if (!mb.mStarted)
                    {
                        mb.mStarted = true;
                        SendMessage(mb, "Start");
                    }
                    // LateUpdate and FixedUpdate are never sent here, unlike Unity.
                    if (mb != null) SendMessage(mb, "Update");
                }
            }
            foreach (var co in coroutines.ToArray())
                if (co.Ready(false)) co.Resume();
            inEndOfFrame = true;
            foreach (var co in coroutines.ToArray())
                if (co.Ready(true)) co.Resume();
            inEndOfFrame = false;
        }

        /// <summary>
        /// This runs at once and in any context. In Unity the player quits after the current frame,
        /// and the editor ignores the call.
        /// </summary>
        internal static void Quit()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null) Object.Destroy(go);
            foreach (var go in objects.ToArray()) Object.Destroy(go);
            coroutines.Clear();
            operations.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;
        /// <summary>
        /// Always true here, unlike Unity, where it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>Set by the host; Unity's player fixes them per platform.</summary>
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(LogType type, string message)
        {
            Console.WriteLine("[" + type + "] " + message);
            // The stack trace is passed as an empty string, where Unity passes the actual trace.
            logMessageReceived?.Invoke(message, "", type);
        }
        /// <summary>Destroys every object, so OnDestroy runs everywhere and worker threads end.</summary>
        public static void Quit() { Host.Quit(); }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(LogType.Log, message + ""); }
        public static void LogWarning(object message) { Application.Log(LogType.Warning, message + ""); }
        public static void LogError(object message) { Application.Log(LogType.Error, message + ""); }
        public static void LogException(Exception ex) { Application.Log(LogType.Exception, ex.ToString()); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            // .NET randomizes string hash codes per process, so this value can change between
            // runs. Unity gives a fixed identifier per device.
            get { return Environment.MachineName.GetHashCode().ToString("x8"); }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public class Camera : Behaviour
    {
        Rect? mPixelRect;
        public int cullingMask = -1;
        /// <summary>The whole screen unless set.</summary>
        public Rect pixelRect
        {
            get { return mPixelRect ?? new Rect(0, 0, Screen.width, Screen.height); }
            set { mPixelRect = value; }
        }
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var go in Host.objects)
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy) list.Add(cam);
                }
                return list.ToArray();
            }
        }
    }

    #region values
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    }
    #endregion

    /// <summary>The Android activity is a device: each call is printed and recorded in calls.</summary>
    public class AndroidJavaObject
    {
        public static readonly List<string> calls = new List<string>();
        readonly string mName;

        internal AndroidJavaObject(string name, bool quiet) { mName = name; }
        public AndroidJavaObject(string className, params object[] args) { mName = className; Record("new", args); }

        void Record(string member, object[] args)
        {
            var line = mName + "." + member + "(" + string.Join(", ", args) + ")";
            calls.Add(line);
            Console.WriteLine("[Android] " + line);
        }

        public void Call(string methodName, params object[] args) { Record(methodName, args); }

        public T GetStatic<T>(string fieldName)
        {
            Record(fieldName, new object[0]);
            // Only AndroidJavaObject results are created; any other type gives its default value.
            // Unity reads the static field through JNI.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(mName + "." + fieldName, true) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
