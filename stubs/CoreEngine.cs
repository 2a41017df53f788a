// Stand-in for the engine's player loop: messages, invokes, coroutines, destruction, cloning and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static long nextId = 1;
        internal static bool building;
        internal static long frame;
        internal static double time;
        internal static float frameDelta;
        internal static float fixedAccumulator;
        internal static bool inFixedStep;
        internal static int currentScene = -1;
        internal static int pendingScene = -1;
        internal static AsyncOperation asyncLoad;
        internal static Button pendingButton;

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float rate;
            public long seq;
            public bool cancelled;
        }

        static List<Invocation> invokes = new List<Invocation>();
        static long invokeSeq;
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();

        internal static void Register(GameObject go)
        {
            go.id = nextId++;
            objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && !building && !c.owner.isPrefab && c.owner.activeInHierarchy)
                Awake(mb);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken)
                return;
            mb.awoken = true;
            Messages.Send(mb, "Awake", null);
        }

        internal static void AwakeTree(GameObject root)
        {
            if (building || root.isPrefab)
                return;
            foreach (GameObject go in root.transform.Walk())
            {
                if (!go.activeInHierarchy || go.destroyed)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !c.destroyed)
                        Awake(mb);
                }
            }
        }

        internal static void Activated(GameObject go)
        {
            AwakeTree(go);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (Coroutine co in coroutines)
            {
                if (!co.owner.gameObject.activeInHierarchy)
                    co.done = true;
            }
        }

        // Live scene objects in creation order.
        internal static GameObject[] Live()
        {
            return objects.Where(go => !go.destroyed && !go.isPrefab).ToArray();
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.isPrefab)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb)
                        list.Add(mb);
                }
            }
            return list;
        }

        static void Broadcast(List<MonoBehaviour> list, string message)
        {
            foreach (MonoBehaviour mb in list)
            {
                if (mb.started && mb.Running)
                    Messages.Send(mb, message, null);
            }
        }

        internal static void Frame()
        {
            frame++;
            // Every frame advances a fixed 1/60 second scaled by timeScale, so deltaTime and time
            // follow the frame count, unlike the engine, which measures real elapsed time.
            frameDelta = (1f / 60f) * Time.timeScale;
            time += frameDelta;
            Input.NextFrame();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.awoken && !mb.started && mb.Running)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start", null);
                }
            }

            fixedAccumulator += frameDelta;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixedStep = true;
                Broadcast(Behaviours(), "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                inFixedStep = false;
            }

            List<MonoBehaviour> behaviours = Behaviours();
            Broadcast(behaviours, "Update");
            if (pendingButton != null)
            {
                Button pressed = pendingButton;
                pendingButton = null;
                if (pressed && pressed.isActiveAndEnabled)
                {
                    try
                    {
                        pressed.onClick.Invoke();
                    }
                    catch (Exception e)
                    {
                        Player.Exception(e);
                    }
                }
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.isPrefab)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour) && c.Running)
                        Run(c);
                }
            }

            RunInvokes();
            RunCoroutines(false);
            Broadcast(Behaviours(), "LateUpdate");
            GUI.labels = new List<string>();
            Broadcast(Behaviours(), "OnGUI");
            EndOfFrame();
        }

        static void Run(Component c)
        {
            try
            {
                c.EngineFrame();
            }
            catch (Exception e)
            {
                Player.Exception(e);
            }
        }

        static void EndOfFrame()
        {
            RunCoroutines(true);
            foreach (KeyValuePair<Object, double> d in destroys.ToArray())
            {
                if (d.Value <= time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            if (asyncLoad != null)
            {
                if (asyncLoad.progress < 0.9f)
                {
                    // Progress climbs a fixed 0.3 per frame, giving 0.3, 0.6 and then 0.9 on the
                    // third frame whatever the scene holds, unlike the engine, whose progress
                    // follows the real load; activation then waits for allowSceneActivation.
                    asyncLoad.steps++;
                    asyncLoad.progress = asyncLoad.steps >= 3 ? 0.9f : asyncLoad.steps * 0.3f;
                }
                else if (asyncLoad.allowSceneActivation)
                {
                    asyncLoad.isDone = true;
                    pendingScene = asyncLoad.sceneIndex;
                    asyncLoad = null;
                }
            }
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadNow(index);
            }
        }

        internal static void LoadNow(int index)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && !go.isPrefab && go.transform.parent == null && !go.dontDestroy)
                    DestroyNow(go);
            }
            objects.RemoveAll(go => go.destroyed || go.isPrefab);
            destroys.Clear();
            asyncLoad = null;
            currentScene = index;
            building = true;
            try
            {
                Player.Scene(index)();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isPrefab && go.activeInHierarchy && !go.destroyed)
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                            Awake(mb);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!Object.Alive(obj))
                return;
            destroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
                return;
            // A Transform passed here is left in place without any message, while the engine logs
            // an error for it.
            if (obj is GameObject go)
            {
                if (go.transform.parentTransform != null)
                    go.transform.parentTransform.children.Remove(go.transform);
                foreach (GameObject g in go.transform.Walk().ToList())
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                        Forget(c);
                }
                objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.owner.components.Remove(c);
                Forget(c);
            }
        }

        /// <summary>
        /// Sends no OnDisable or OnDestroy to the script, unlike the engine, which calls them on
        /// destroyed scripts.
        /// </summary>
        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                CancelInvokes(mb, null);
                StopCoroutines(mb, null, null);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = time + delay, rate = rate, seq = invokeSeq++ });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (Invocation inv in invokes)
            {
                if (inv.owner == (object)owner && (method == null || inv.method == method))
                    inv.cancelled = true;
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => !i.cancelled && i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            List<Invocation> due = invokes.Where(i => i.due <= time + 1e-7).OrderBy(i => i.due).ThenBy(i => i.seq).ToList();
            foreach (Invocation inv in due)
            {
                if (inv.cancelled || inv.owner.destroyed)
                {
                    invokes.Remove(inv);
                    continue;
                }
                if (inv.rate > 0f)
                    inv.due += inv.rate;
                else
                    invokes.Remove(inv);
                // Invoke calls only a method without parameters, as in the engine.
                if (!Messages.SendWithoutArguments(inv.owner, inv.method))
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine co = new Coroutine { owner = owner, methodName = name };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            Step(co);
            if (!co.done)
                coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name, Coroutine which)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner && (which == null || co == which) && (name == null || co.methodName == name))
                    co.done = true;
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Player.Exception(e);
                    co.done = true;
                    return;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                co.resumeFrame = frame + 1;
                co.resumeAt = 0;
                co.waitingFor = null;
                if (current is WaitForSeconds ws)
                    co.resumeAt = time + ws.seconds;
                else if (current is WaitForEndOfFrame)
                    co.endOfFrame = true;
                else if (current is Coroutine other)
                    co.waitingFor = other;
                else if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Any yielded value other than these four only waits one frame, so a
                // WaitForFixedUpdate resumes on the next frame rather than after a fixed step as
                // in the engine.
                return;
            }
            co.done = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (endOfFrame)
                {
                    if (!co.endOfFrame)
                        continue;
                    co.endOfFrame = false;
                    Step(co);
                    continue;
                }
                if (co.endOfFrame || frame < co.resumeFrame || time + 1e-7 < co.resumeAt)
                    continue;
                if (co.waitingFor != null && !co.waitingFor.done)
                    continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    // Finds and calls the engine's messages on scripts by name, private ones too.
    internal static class Messages
    {
        static Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        static MethodInfo Find(Type type, string name)
        {
            if (!cache.TryGetValue(type, out Dictionary<string, MethodInfo> methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                cache[type] = methods;
            }
            if (!methods.TryGetValue(name, out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && (found == null || m.GetParameters().Length == 0))
                            found = m;
                    }
                }
                methods[name] = found;
            }
            return found;
        }

        internal static bool Send(Component target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
                return false;
            Invoke(target, m, arg);
            return true;
        }

        internal static bool SendWithoutArguments(Component target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null || m.GetParameters().Length > 0)
                return false;
            Invoke(target, m, null);
            return true;
        }

        internal static object Call(Component target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Method " + name + " not found on " + target.GetType().Name);
                return null;
            }
            return Invoke(target, m, arg);
        }

        static object Invoke(Component target, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Player.Exception(e.InnerException ?? e);
                return null;
            }
        }
    }

    // Instantiate: clones a hierarchy with its components, pointing references inside it at the clones.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from)
                    CopyFields(from, (Component)pair.Value, map);
            }
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.parentTransform = parent;
                parent.children.Add(rt);
            }
            if (setWorld)
            {
                rt.position = position;
                rt.rotation = rotation;
            }
            Engine.AwakeTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.active = source.activeSelf;
            map[source] = go;
            foreach (Component c in source.components)
            {
                if (c.destroyed)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                if (c is Transform t)
                {
                    Transform ct = (Transform)copy;
                    ct.localPosition = t.localPosition;
                    ct.localRotation = t.localRotation;
                    ct.localScale = t.localScale;
                    if (parent != null)
                    {
                        ct.parentTransform = parent;
                        parent.children.Add(ct);
                    }
                }
            }
            foreach (Transform child in source.transform.children.ToArray())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            if (from is Behaviour b)
                ((Behaviour)to).enabled = b.enabled;
            for (Type t = from.GetType(); !IsEngineBase(t); t = t.BaseType)
            {
                if (t == typeof(Behaviour))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized)
                        continue;
                    if (script && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        continue;
                    if (script && !Serialized(f.FieldType))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray)
                return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serialized(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (!t.IsInterface && !t.IsAbstract && (t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly));
        }

        internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string || value is Delegate || depth > 8)
                return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // A value of a class that is neither serializable nor an engine type is shared with
            // the original here, where the engine's serializer leaves such a field out of the
            // copy.
            if (!t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(Object).Assembly)
                return value;
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }
}
