// Stand-in for the phone's touch screen and keys: the player (host/ and the tests) feeds them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum KeyCode
    {
        None, Escape, Menu, Space, Return, Backspace, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        class TouchEvent
        {
            public TouchPhase phase;
            public Vector2? position;
        }

        static Queue<TouchEvent> touchEvents = new Queue<TouchEvent>();
        static bool touching;
        static Touch current;
        static Vector3 pointer;
        internal static HashSet<string> pressed = new HashSet<string>();
        internal static HashSet<string> holding = new HashSet<string>();
        static HashSet<string> downThisFrame = new HashSet<string>();
        static HashSet<string> heldThisFrame = new HashSet<string>();
        static HashSet<string> heldLastFrame = new HashSet<string>();

        internal static void Queue(TouchPhase phase, Vector2? position)
        {
            touchEvents.Enqueue(new TouchEvent { phase = phase, position = position });
        }

        // Applies one queued touch change a frame, and the keys given since the last frame.
        internal static void NextFrame()
        {
            if (touchEvents.Count > 0)
            {
                TouchEvent e = touchEvents.Dequeue();
                Vector2 position = e.position ?? current.position;
                current.position = position;
                current.phase = e.phase;
                touching = true;
            }
            else if (touching)
            {
                if (current.phase == TouchPhase.Ended || current.phase == TouchPhase.Canceled)
                    touching = false;
                else
                    current.phase = TouchPhase.Stationary;
            }
            if (touching)
                pointer = new Vector3(current.position.x, current.position.y, 0f);

            heldLastFrame = heldThisFrame;
            heldThisFrame = new HashSet<string>(holding);
            heldThisFrame.UnionWith(pressed);
            downThisFrame = new HashSet<string>();
            foreach (string key in heldThisFrame)
            {
                if (!heldLastFrame.Contains(key) || pressed.Contains(key))
                    downThisFrame.Add(key);
            }
            pressed.Clear();
        }

        /// <summary>
        /// This stub has at most one touch at a time, unlike Unity, which reports each finger on a
        /// multi-touch screen.
        /// </summary>
        public static int touchCount
        {
            get { return touching ? 1 : 0; }
        }

        public static Touch GetTouch(int index)
        {
            if (!touching || index != 0)
                throw new ArgumentException("Index out of bounds.");
            return current;
        }

        public static Vector3 mousePosition
        {
            get { return pointer; }
        }

        internal static string Name(string key)
        {
            return key.Length == 1 ? key.ToUpperInvariant() : key;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return downThisFrame.Contains(key.ToString());
        }

        /// <summary>
        /// An unknown name gives false in this stub, unlike Unity, which throws an
        /// ArgumentException. Names are matched to KeyCode spellings such as "Space", and single
        /// letters are uppercased first.
        /// </summary>
        public static bool GetKeyDown(string name)
        {
            return downThisFrame.Contains(Name(name));
        }

        public static bool GetKey(KeyCode key)
        {
            return heldThisFrame.Contains(key.ToString());
        }

        public static bool GetKey(string name)
        {
            return heldThisFrame.Contains(Name(name));
        }
    }
}
