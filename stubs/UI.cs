// Stand-in for the engine's UI: canvases, UI graphics (Text, Image, RawImage) and buttons whose
// click calls a component's method by name. Nothing is drawn; the player reads the texts.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform
        {
            // Gives null when the object's transform is not a RectTransform. In Unity a Graphic
            // always sits on a RectTransform.
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        /// <summary>
        /// A plain field with no clamp, so any value is kept. In Unity the setter clamps fillAmount
        /// to the range 0 to 1.
        /// </summary>
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
    }

    // One persistent call of a button: a method of a component, found by name, with an optional argument.
    [Serializable]
    public class ButtonCall
    {
        public Component target;
        public string method;
        public object argument;
    }

    public class Button : Behaviour
    {
        [Serializable]
        public class ButtonClickedEvent
        {
            public List<ButtonCall> calls = new List<ButtonCall>();

            public void AddCall(Component target, string method, object arg = null)
            {
                calls.Add(new ButtonCall { target = target, method = method, argument = arg });
            }

            public void Invoke()
            {
                foreach (ButtonCall call in calls.ToArray())
                {
                    if (call.target == null)
                    {
                        continue;
                    }
                    MethodInfo m = FindMethod(call.target.GetType(), call.method, call.argument);
                    if (m == null)
                    {
                        Debug.LogError("Button: no method " + call.method + " on " + call.target.GetType().Name);
                        continue;
                    }
                    object[] args = null;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1)
                    {
                        args = new object[] { ConvertArg(call.argument, ps[0].ParameterType) };
                    }
                    try
                    {
                        m.Invoke(call.target, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }

            // The instance method of that name (public or not, on the type or a base type) taking no
            // parameter or one that fits the argument; a one-parameter method is preferred when
            // there is an argument.
            static MethodInfo FindMethod(Type type, string name, object arg)
            {
                MethodInfo none = null;
                MethodInfo one = null;
                for (Type t = type; t != null && one == null; t = t.BaseType)
                {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                    foreach (MethodInfo m in t.GetMethods(flags))
                    {
                        if (m.Name != name)
                        {
                            continue;
                        }
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0 && none == null)
                        {
                            none = m;
                        }
                        else if (ps.Length == 1 && one == null && Fits(arg, ps[0].ParameterType))
                        {
                            one = m;
                        }
                    }
                }
                if (arg != null)
                {
                    return one ?? none;
                }
                return none ?? one;
            }

            static bool Fits(object arg, Type type)
            {
                if (arg == null || type.IsInstanceOfType(arg))
                {
                    return true;
                }
                return arg is IConvertible && (type.IsPrimitive || type == typeof(string));
            }

            static object ConvertArg(object arg, Type type)
            {
                if (arg == null)
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                if (type.IsInstanceOfType(arg))
                {
                    return arg;
                }
                return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
