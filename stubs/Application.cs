// Stand-in for the engine's application and device layer: Screen, Application, PlayerPrefs (kept in
// a file in the persistent data folder), Handheld, RuntimePlatform, and the Android Java bridge
// (no Android here: its calls do nothing and return defaults).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 720 by 1280 here, unlike the engine, which reports the device's
        /// size.
        /// </summary>
        public static int width { get; internal set; } = 720;
        public static int height { get; internal set; } = 1280;
    }

    public static class Application
    {
        internal static bool quitRequested;

        public static string persistentDataPath { get; internal set; }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer, whatever the machine, unlike the engine, which reports where it
            // runs.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string identifier
        {
            // A fixed identifier, not the one the build was made with.
            get { return "com.example.game"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            // Only logs the address and opens nothing, unlike the engine.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            // Only logs; no device vibrates.
            Debug.Log("Handheld.Vibrate");
        }
    }

    // Saved preferences. Each line of playerprefs.txt is: type (i or s), tab, key, tab, value, with
    // backslash, tab, CR and LF escaped in keys and values.
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";

        static Dictionary<string, object> prefs;

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    Load();
                }
                return prefs;
            }
        }

        internal static void Load()
        {
            prefs = new Dictionary<string, object>();
            string path = FilePath();
            if (path == null || !File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                if (parts[0] == "i")
                {
                    int n;
                    if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out n))
                    {
                        prefs[key] = n;
                    }
                }
                else if (parts[0] == "s")
                {
                    prefs[key] = value;
                }
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            if (Prefs.TryGetValue(key, out v) && v is int)
            {
                return (int)v;
            }
            return defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Each set writes the whole file at once, where the engine keeps changes in memory
            // until Save or quit.
            Prefs[key] = value;
            Save();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            if (Prefs.TryGetValue(key, out v) && v is string)
            {
                return (string)v;
            }
            return defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value ?? "";
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }

        public static void Save()
        {
            string path = FilePath();
            if (path == null)
            {
                return;
            }
            List<string> keys = new List<string>(Prefs.Keys);
            keys.Sort(StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder();
            foreach (string key in keys)
            {
                object v = prefs[key];
                string value = v is int ? ((int)v).ToString(System.Globalization.CultureInfo.InvariantCulture) : (string)v;
                sb.Append(v is int ? "i" : "s").Append('\t').Append(Escape(key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }

        static string FilePath()
        {
            if (string.IsNullOrEmpty(Application.persistentDataPath))
            {
                return null;
            }
            return Path.GetFullPath(Path.Combine(Application.persistentDataPath, FileName));
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    i++;
                    char e = s[i];
                    sb.Append(e == 't' ? '\t' : e == 'r' ? '\r' : e == 'n' ? '\n' : e);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
