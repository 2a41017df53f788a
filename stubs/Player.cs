// Stand-in for the engine's player on the phone: launches the game, runs its frames, takes input and shows what a player reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public static TextWriter Out = Console.Out;
        public static List<string> Exceptions = new List<string>();
        static Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        public static void RegisterScene(int index, Action build)
        {
            scenes[index] = build;
        }

        internal static Action Scene(int index)
        {
            return scenes[index];
        }

        // A fresh launch: every static of the engine and the scripts back to its start, as in a new process.
        public static void Launch(string dataPath, int seed, Assembly scripts)
        {
            ResetStatics(typeof(Object).Assembly);
            ResetStatics(scripts);
            Exceptions.Clear();
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = Path.GetFullPath(dataPath);
            PlayerPrefs.Load();
            Random.InitState(seed);
            Engine.LoadNow(0);
        }

        static void ResetStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type == typeof(Player) || type.IsGenericTypeDefinition || type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                    continue;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral && !f.IsInitOnly)
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
                if (type.TypeInitializer != null)
                    RunInitializer(type.TypeInitializer);
            }
        }

        // Reflection will not run a type initializer twice, so a small method calls it.
        static void RunInitializer(ConstructorInfo initializer)
        {
            DynamicMethod method = new DynamicMethod("Reinitialize", null, Type.EmptyTypes, initializer.Module, true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Call, initializer);
            il.Emit(OpCodes.Ret);
            method.Invoke(null, null);
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
                Engine.Frame();
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Round(seconds * 60f));
        }

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        public static void TouchBegin(Vector2 screenPoint)
        {
            Input.Queue(TouchPhase.Began, screenPoint);
        }

        public static void TouchMove(Vector2 screenPoint)
        {
            Input.Queue(TouchPhase.Moved, screenPoint);
        }

        public static void TouchEnd()
        {
            Input.Queue(TouchPhase.Ended, null);
        }

        public static void KeyDown(string keyName)
        {
            Input.pressed.Add(Input.Name(keyName));
        }

        public static void KeyHold(string keyName, bool held)
        {
            if (held)
                Input.holding.Add(Input.Name(keyName));
            else
                Input.holding.Remove(Input.Name(keyName));
        }

        // A finger goes down where no world object is under it, and lifts on the next frame, when the button's calls run.
        // Only a button on screen, as TextScreen lists them, can be pressed.
        public static bool PressButton(string name)
        {
            Button button = Engine.Live().Where(go => go.name == name && go.activeInHierarchy && OnScreen(go))
                .Select(go => go.GetComponent<Button>()).LastOrDefault(b => b != null && b.enabled);
            if (button == null)
                return false;
            TouchBegin(EmptyScreenPoint());
            RunFrames(1);
            TouchEnd();
            Engine.pendingButton = button;
            RunFrames(1);
            return true;
        }

        static Vector2 EmptyScreenPoint()
        {
            Vector2[] candidates =
            {
                new Vector2(Screen.width * 0.5f, Screen.height * 0.98f), new Vector2(Screen.width * 0.02f, Screen.height * 0.5f),
                new Vector2(Screen.width * 0.98f, Screen.height * 0.5f), new Vector2(Screen.width * 0.5f, Screen.height * 0.02f)
            };
            Camera cam = Camera.main;
            if (cam == null)
                return candidates[0];
            foreach (Vector2 p in candidates)
            {
                RaycastHit hit;
                if (!Physics.Raycast(cam.ScreenToWorldPoint(p), cam.transform.forward, out hit, float.MaxValue, -1))
                    return p;
            }
            return candidates[0];
        }

        public static GameObject Prefab(GameObject go)
        {
            foreach (GameObject g in go.transform.Walk())
            {
                g.isPrefab = true;
                Engine.objects.Remove(g);
            }
            return go;
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return Engine.Live();
        }

        public static int SceneIndex
        {
            get { return Engine.currentScene; }
        }

        internal static void Exception(Exception e)
        {
            string where = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            string line = "Exception: " + e.GetType().Name + ": " + e.Message + " " + where;
            Exceptions.Add(line);
            Out.WriteLine(line);
        }

        // What a player would read: texts on screen, labels drawn in OnGUI, and the active buttons.
        public static string TextScreen()
        {
            StringBuilder sb = new StringBuilder();
            List<string> buttons = new List<string>();
            foreach (GameObject go in Engine.Live())
            {
                if (!go.activeInHierarchy || !OnScreen(go))
                    continue;
                Text text = go.GetComponent<Text>();
                if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && text.color.a > 0f)
                    sb.Append("text: ").Append(text.text.Replace("\n", "\\n")).Append('\n');
                Button button = go.GetComponent<Button>();
                if (button != null && button.enabled)
                    buttons.Add(go.name);
            }
            foreach (string label in GUI.labels)
                sb.Append("label: ").Append(label.Replace("\n", "\\n")).Append('\n');
            sb.Append("buttons: ").Append(string.Join(", ", buttons)).Append('\n');
            return sb.ToString();
        }

        // On a screen-space canvas, or on a world-space one within the main camera's view.
        static bool OnScreen(GameObject go)
        {
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (canvas == null || !canvas.enabled)
                return false;
            if (canvas.renderMode != RenderMode.WorldSpace)
                return true;
            Camera cam = Camera.main;
            if (cam == null)
                return false;
            Vector3 p = cam.WorldToScreenPoint(go.transform.position);
            return p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height;
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        public static float deltaTime
        {
            get { return Engine.inFixedStep ? fixedDeltaTime : Engine.frameDelta; }
        }

        public static float time
        {
            get { return (float)Engine.time; }
        }

        public static int frameCount
        {
            get { return (int)Engine.frame; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes the message to Player.Out with a plain WriteLine, with no log type or stack
            // trace. A null message gives an empty line here, where Unity's Console shows "Null".
            Player.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            // An error here is only this line, prefixed "Error: ", on Player.Out. Unity records it
            // as an error-type log entry, which this stub does not do.
            Player.Out.WriteLine("Error: " + message);
        }
    }

    public sealed class AsyncOperation
    {
        internal int sceneIndex;
        internal int steps;
        /// <summary>
        /// progress and isDone are plain writable fields here. In Unity both are read-only
        /// properties that the engine updates as the load goes on.
        /// </summary>
        public float progress;
        public bool isDone;
        public bool allowSceneActivation = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.pendingScene = sceneBuildIndex;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Engine.asyncLoad = new AsyncOperation { sceneIndex = sceneBuildIndex };
            return Engine.asyncLoad;
        }
    }
}
