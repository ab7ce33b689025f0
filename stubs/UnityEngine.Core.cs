// Stand-in for the Unity engine (UnityEngine) core: objects, components, hierarchy, lifecycle messages, coroutines, the frame loop and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;

        readonly int instanceId = ++nextInstanceId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && Same(this, (Object)other);
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // A destroyed object equals null; two live objects are equal only when they are the same.
        static bool Same(Object a, Object b)
        {
            if ((object)a == null)
            {
                return (object)b == null || b.destroyed;
            }
            if ((object)b == null)
            {
                return a.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return !Same(o, null); }

        /// <summary>Deferred to the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineLoop.destroyQueue.Add(obj);
            }
        }

        /// <summary>A root clone keeping the original's world pose.</summary>
        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>A clone under parent with the original's local pose; Awake / OnEnable run if it ends up active.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is Component c)
            {
                GameObject clone = Cloner.Clone(c.gameObject, parent);
                return (T)(object)clone.componentList[c.gameObject.componentList.IndexOf(c)];
            }
            // Only GameObjects and components can be cloned here. Any other Object reaches
            // Cloner.Clone as null and fails there, while Unity can also instantiate other
            // objects, such as ScriptableObject assets.
            return (T)(object)Cloner.Clone(original as GameObject, parent);
        }

        public static T FindObjectOfType<T>() where T : Object { return Findable<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Findable<T>().ToArray(); }

        // Only objects active in the hierarchy.
        static IEnumerable<T> Findable<T>() where T : Object { return EngineLoop.AllOfType(typeof(T)).Where(EngineLoop.IsFindable).Cast<T>(); }
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentList = new List<Component>();
        internal bool active = true;
        Transform transformComponent;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineLoop.objects.Add(this);
            transformComponent = (Transform)CreateComponent(typeof(Transform));
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag here, and CompareTag only compares the strings. Unity sets
        /// and compares only tags defined in the project and reports any other.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parent)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                EngineLoop.RefreshTree(this);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>A Transform type replaces the object's transform (a RectTransform for UI objects).</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(type);
            }
            Component c = CreateComponent(type);
            Serializer.ApplyDefaults(c, 0);
            if (c is Behaviour b && activeInHierarchy)
            {
                EngineLoop.Refresh(b);
            }
            return c;
        }

        // Creates and registers a component without any message.
        internal Component CreateComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            componentList.Add(c);
            EngineLoop.typeCache.Clear();
            if (c is MonoBehaviour mb)
            {
                EngineLoop.behaviours.Add(mb);
            }
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            Transform old = transformComponent;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.owner = this;
            t.CopyPose(old);
            t.parentTransform = old.parentTransform;
            if (t.parentTransform != null)
            {
                t.parentTransform.children[old.GetSiblingIndex()] = t;
            }
            t.children.AddRange(old.children);
            foreach (Transform child in t.children)
            {
                child.parentTransform = t;
            }
            componentList[0] = t;
            EngineLoop.typeCache.Clear();
            transformComponent = t;
            old.destroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in componentList)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in componentList)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        /// <summary>This object first (always searched), then depth-first pre-order; inactive children skipped unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            // The object itself is searched even when it is inactive, and children are skipped
            // only by their own active flag. Unity's GetComponentsInChildren, without
            // includeInactive, returns only components on objects active in the hierarchy.
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        /// <summary>This object first, then its parents up to the root.</summary>
        public T GetComponentInParent<T>()
        {
            T found = GetComponent<T>();
            // Parents are searched whether they are active or not, while Unity's
            // GetComponentInParent, without includeInactive, returns only components on active
            // objects.
            return found != null || transform.parent == null ? found : transform.parent.gameObject.GetComponentInParent<T>();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                if (includeInactive || child.gameObject.active)
                {
                    CollectInChildren(child.gameObject, includeInactive, found);
                }
            }
        }

        /// <summary>Calls the named method (with the argument when it takes one) on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in componentList.ToArray())
            {
                MethodInfo method = EngineLoop.FindMethod(c, methodName, out int parameters);
                if (method != null && !c.destroyed)
                {
                    EngineLoop.Call(c, method, parameters == 0 ? null : new object[] { value });
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public bool CompareTag(string tag) { return owner.tag == tag; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool awoken;
        internal bool onEnableCalled;
        internal bool started;

        /// <summary>
        /// There is no enabled flag here, so this is just whether the object is active in the
        /// hierarchy. In Unity the component must also be enabled.
        /// </summary>
        public bool isActiveAndEnabled { get { return owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>Runs the body up to its first yield; on an inactive object logs an error and returns null.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            running.Add(c);
            EngineLoop.coroutines.Add(c);
            EngineLoop.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                EngineLoop.Finish(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in running.ToArray())
            {
                EngineLoop.Finish(c);
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal Transform() { }

        internal void CopyPose(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
        }

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
        public void SetAsFirstSibling() { MoveInSiblings(0); }
        public void SetAsLastSibling() { MoveInSiblings(int.MaxValue); }

        void MoveInSiblings(int index)
        {
            if (parentTransform != null)
            {
                List<Transform> siblings = parentTransform.children;
                siblings.Remove(this);
                siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
            }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        /// <summary>Becomes the last child; with worldPositionStays the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == parentTransform)
            {
                return;
            }
            bool wasActive = owner.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                localScaleValue = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            if (owner.activeInHierarchy != wasActive)
            {
                EngineLoop.RefreshTree(owner);
            }
        }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentTransform != null)
            {
                point = parentTransform.InverseTransformPoint(point);
            }
            return Divide(Quaternion.Inverse(localRotationValue) * (point - localPositionValue), localScaleValue);
        }

        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // Component-wise division; a zero scale axis gives 0.
        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }
    }

    /// <summary>A plain 2D holder: anchoredPosition is localPosition x/y.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The pivot is fixed at the centre and has no setter here, while Unity lets it be set; the
        /// offsets below depend on it.
        /// </summary>
        public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Offsets here are measured from the anchored position and ignore anchorMin and anchorMax.
        /// They match Unity only while both anchors are one point, because with stretched anchors
        /// Unity measures each corner from its own anchor. Example: anchoredPosition (10, 0) and
        /// sizeDelta (100, 100) give offsetMin (-40, -50) and offsetMax (60, 50).
        /// </summary>
        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal object waitingFor;
        internal double resumeTime;
        internal int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    /// <summary>Scaled time, measured from each yield (one instance may be yielded many times).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// WaitUntil here is a plain class read only by the engine loop. In Unity it is a
    /// CustomYieldInstruction, which can also be stepped as an IEnumerator.
    /// </summary>
    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, while Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { }

    /// <summary>The headless engine driver: frames, message dispatch, coroutines, deferred destroys and scene loads.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        // Per class and message name: the receiving method, or null, with its parameter count.
        static readonly Dictionary<Type, Dictionary<string, (MethodInfo, int)>> methodCache = new Dictionary<Type, Dictionary<string, (MethodInfo, int)>>();
        // Per searched type: every object and component of it in FindObjectsOfType's order (objects, each followed by its
        // components); cleared whenever an object or a component comes or goes.
        internal static readonly Dictionary<Type, Object[]> typeCache = new Dictionary<Type, Object[]>();
        static bool purgeNeeded;
        static int pendingScene = -1;
        static double fixedAccumulator;
        internal static int frameCount;

        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(int buildIndex, Action build) { scenes[buildIndex] = build; }

        public static void Frame()
        {
            frameCount++;
            // Each frame hands Time a fixed sixtieth of a second instead of the real time that
            // passed, which is what Unity uses.
            Time.BeginFrame(1f / 60f);
            Input.BeginFrame();
            RemoteSettings.Poll();
            fixedAccumulator += 1.0 / 60.0;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                ForLive(behaviours.ToArray(), b =>
                {
                    StartOnce(b);
                    Send(b, "FixedUpdate");
                });
                Guard(() => Physics.Simulate(Time.fixedDeltaTime));
                Time.inFixedStep = false;
            }
            MonoBehaviour[] snapshot = behaviours.ToArray();
            ForLive(snapshot, StartOnce);
            ForLive(snapshot, b => Send(b, "Update"));
            ResumeCoroutines();
            Guard(() => TweenRunner.Step(Time.deltaTime));
            ForLive(snapshot, b => Send(b, "LateUpdate"));
            ProcessDestroys();
            Input.EndFrame();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
            }
        }

        /// <summary>Destroys everything at once (OnDisable and OnDestroy run) and clears scenes, tweens, time, input and quit;
        /// PlayerPrefs and RemoteSettings are reread on next use.</summary>
        public static void Reset()
        {
            DestroyAll();
            scenes.Clear();
            pendingScene = -1;
            fixedAccumulator = 0;
            frameCount = 0;
            QuitRequested = false;
            TweenRunner.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            RemoteSettings.Reset();
            Screen.Reset();
        }

        internal static void RequestLoad(int buildIndex) { pendingScene = buildIndex; }

        internal static Object[] AllOfType(Type type)
        {
            Object[] all;
            if (!typeCache.TryGetValue(type, out all))
            {
                List<Object> found = new List<Object>();
                foreach (GameObject go in objects)
                {
                    if (type.IsInstanceOfType(go))
                    {
                        found.Add(go);
                    }
                    foreach (Component c in go.componentList)
                    {
                        if (type.IsInstanceOfType(c))
                        {
                            found.Add(c);
                        }
                    }
                }
                all = found.ToArray();
                typeCache[type] = all;
            }
            return all;
        }

        // On an object that is not destroyed and is active in the hierarchy.
        internal static bool IsFindable(Object o)
        {
            GameObject go = o as GameObject ?? ((Component)o).owner;
            return !go.destroyed && go.activeInHierarchy;
        }

        internal static void RequestQuit()
        {
            if (!QuitRequested)
            {
                QuitRequested = true;
                // Only OnApplicationQuit is sent and every object stays live. After it, Unity also
                // disables and destroys every object, running OnDisable and OnDestroy.
                ForLive(behaviours.ToArray(), b => Send(b, "OnApplicationQuit"));
            }
        }

        static void LoadScene(int buildIndex)
        {
            // Every root object goes, with no way to keep one across loads as Unity's
            // DontDestroyOnLoad does. An index that was never registered is reported only after
            // the old scene is gone, while Unity leaves the current scene loaded.
            DestroyAll();
            TweenRunner.Clear();
            if (scenes.TryGetValue(buildIndex, out Action build))
            {
                build();
            }
            else
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been registered.");
            }
        }

        // Each behaviour still active when its turn comes.
        static void ForLive(MonoBehaviour[] snapshot, Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour b in snapshot)
            {
                if (b.onEnableCalled)
                {
                    action(b);
                }
            }
        }

        static void StartOnce(MonoBehaviour b)
        {
            if (!b.started)
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        // Awake at the first activation, then OnEnable / OnDisable as the component becomes live or not.
        internal static void Refresh(Behaviour b)
        {
            if (b.destroyed)
            {
                return;
            }
            if (!b.awoken && b.owner.activeInHierarchy)
            {
                b.awoken = true;
                Serializer.ApplyDefaults(b, 0);
                Send(b, "Awake");
            }
            bool active = b.owner.activeInHierarchy;
            if (!active && b is MonoBehaviour mb && mb.running.Count > 0)
            {
                mb.StopAllCoroutines();
            }
            bool live = active && !b.destroyed;
            if (live && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
            else if (!live && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.componentList.ToArray())
            {
                if (c is Behaviour b)
                {
                    Refresh(b);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    RefreshTree(child.gameObject);
                }
            }
        }

        static void Send(Behaviour b, string message)
        {
            MethodInfo method = FindMethod(b, message, out int parameters);
            // A message method is only invoked and its return value dropped. So an IEnumerator
            // Start never runs its body here, while Unity runs such a Start as a coroutine.
            if (method != null && parameters == 0)
            {
                Call(b, method, null);
            }
        }

        // The method of that name on the component's class or its nearest base declaring it, private or public; one
        // without parameters is preferred to one with a single parameter. Messages go to MonoBehaviours only.
        internal static MethodInfo FindMethod(Component c, string name, out int parameters)
        {
            parameters = 0;
            if (!(c is MonoBehaviour))
            {
                return null;
            }
            Type type = c.GetType();
            Dictionary<string, (MethodInfo, int)> byName;
            if (!methodCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, (MethodInfo, int)>();
                methodCache[type] = byName;
            }
            (MethodInfo, int) cached;
            if (!byName.TryGetValue(name, out cached))
            {
                MethodInfo found = null;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int count = m.GetParameters().Length;
                        if (m.Name == name && count <= 1 && !m.IsGenericMethodDefinition && (found == null || count == 0))
                        {
                            found = m;
                        }
                    }
                }
                cached = (found, found == null ? 0 : found.GetParameters().Length);
                byName[name] = cached;
            }
            parameters = cached.Item2;
            return cached.Item1;
        }

        internal static void Call(object target, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Runs a coroutine to its next yield and records what it waits for.
        internal static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    Finish(c);
                    return;
                }
            }
            catch (Exception e)
            {
                Finish(c);
                Debug.LogException(e);
                return;
            }
            c.waitingFor = c.routine.Current;
            c.yieldFrame = frameCount;
            if (c.waitingFor is WaitForSeconds wait)
            {
                c.resumeTime = Time.timeD + wait.seconds;
            }
        }

        internal static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.running.Remove(c);
        }

        // A coroutine resumes at the earliest on the frame after its yield.
        static void ResumeCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.yieldFrame >= frameCount)
                {
                    continue;
                }
                // Any other yielded value, including null and another Coroutine, resumes on the
                // next frame here. Unity instead waits for a yielded Coroutine to finish.
                bool ready = true;
                if (c.waitingFor is WaitForSeconds)
                {
                    ready = Time.timeD >= c.resumeTime - 1e-6;
                }
                else if (c.waitingFor is WaitUntil until)
                {
                    try
                    {
                        ready = until.predicate();
                    }
                    catch (Exception e)
                    {
                        Finish(c);
                        Debug.LogException(e);
                        continue;
                    }
                }
                if (ready)
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued)
                {
                    DestroyNow(o);
                }
            }
            Purge();
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                Transform parent = go.transform.parent;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
                DestroyTree(go);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is ignored here without a message, while Unity logs an
                // error saying the GameObject should be destroyed instead.
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                    c.owner.componentList.Remove(c);
                    typeCache.Clear();
                }
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.componentList.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go.destroyed = true;
            purgeNeeded = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
            }
            c.destroyed = true;
            purgeNeeded = true;
        }

        // OnDisable and OnDestroy run.
        static void DestroyAll()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyTree(go);
                }
            }
            destroyQueue.Clear();
            coroutines.Clear();
            Purge();
        }

        static void Purge()
        {
            if (purgeNeeded)
            {
                purgeNeeded = false;
                objects.RemoveAll(go => go.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                typeCache.Clear();
            }
        }
    }

    /// <summary>What Instantiate does: a deep copy of a GameObject hierarchy with references inside it remapped.</summary>
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, parent, map);
            root.name = original.name + "(Clone)";
            if (parent == null)
            {
                root.transform.position = original.transform.position;
                root.transform.rotation = original.transform.rotation;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Value is Component c && !(c is Transform))
                {
                    Serializer.ApplyDefaults(c, 0);
                }
            }
            if (root.activeInHierarchy)
            {
                EngineLoop.RefreshTree(root);
            }
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.active = source.active;
            go.layer = source.layer;
            go.tag = source.tag;
            if (source.transform is RectTransform)
            {
                go.AddComponent(typeof(RectTransform));
            }
            go.transform.CopyPose(source.transform);
            if (parent != null)
            {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.componentList)
            {
                if (!(c is Transform))
                {
                    map[c] = go.CreateComponent(c.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        // Game scripts: their serialized fields, deep-copied. Engine types (declared in this assembly): every field,
        // with values, strings, engine objects, arrays and lists copied and other references left as constructed.
        static void CopyFields(Component source, Component clone, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(source);
                    bool copied = engineType ? value == null || value is string || value is Object || value is IList || f.FieldType.IsValueType : Serializer.IsSerialized(f);
                    if (copied && !f.IsInitOnly)
                    {
                        f.SetValue(clone, CloneValue(value, map, 0));
                    }
                }
            }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (Serializer.IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CloneValue(item, map, depth + 1));
                }
                return copy;
            }
            if (!Serializer.IsSerializableClass(type) || type.Assembly == typeof(Object).Assembly || depth > Serializer.MaxDepth)
            {
                return value;
            }
            object clone = type.IsValueType ? value : Serializer.New(type);
            foreach (FieldInfo f in Serializer.SerializedFields(type))
            {
                f.SetValue(clone, CloneValue(f.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame: destroys every object, clears tweens and runs the scene's registered build.</summary>
        public static void LoadScene(int sceneBuildIndex) { EngineLoop.RequestLoad(sceneBuildIndex); }
    }
}
