// Stand-in for the engine's animation: Animator with its controller, clips and clip events, and the legacy Animation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A clip event: at `time` seconds into the clip, `functionName` is sent to the animator's object.
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        List<AnimationEvent> eventList = new List<AnimationEvent>();

        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
            set { eventList = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            eventList.Add(evt);
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        int hash;

        internal AnimatorStateInfo(int fullPathHash)
        {
            hash = fullPathHash;
        }

        public int fullPathHash
        {
            get { return hash; }
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // Run-time state: a clone starts fresh.
        [NonSerialized] int stateHash;
        [NonSerialized] AnimationClip clip;
        [NonSerialized] AnimationEvent[] clipEvents;
        [NonSerialized] bool[] fired;
        [NonSerialized] float clipTime;
        [NonSerialized] int playCount;
        [NonSerialized] Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();

        public static int StringToHash(string name)
        {
            // FNV-1a, 32 bits.
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name)
                {
                    h ^= c;
                    h *= 16777619;
                }
                return (int)h;
            }
        }

        public void Play(string stateName)
        {
            stateHash = StringToHash("Base Layer." + stateName);
            playCount++;
            // The state's clip is whichever controller clip has the state's own name, unlike the
            // engine, whose states map to motions through the state machine.
            clip = FindClip(stateName);
            clipTime = 0f;
            clipEvents = null;
            fired = null;
            if (clip != null)
            {
                clipEvents = clip.events;
                Array.Sort(clipEvents, (a, b) => a.time.CompareTo(b.time));
                fired = new bool[clipEvents.Length];
            }
        }

        public void SetTrigger(string name)
        {
            // A trigger that names a clip plays that clip at once, and any other trigger is stored
            // and never consumed, unlike the engine, where triggers drive transitions.
            if (FindClip(name) != null)
            {
                Play(name);
            }
            else
            {
                triggers.Add(name);
            }
        }

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            ints.TryGetValue(name, out value);
            return value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateHash);
        }

        AnimationClip FindClip(string name)
        {
            if (runtimeAnimatorController == null || runtimeAnimatorController.animationClips == null)
            {
                return null;
            }
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
            {
                if (c != null && c.name == name)
                {
                    return c;
                }
            }
            return null;
        }

        protected internal override void EngineFrame()
        {
            if (clip == null)
            {
                return;
            }
            clipTime += Time.deltaTime * speed;
            bool ended = clipTime >= clip.length;
            int thisPlay = playCount;
            for (int i = 0; i < clipEvents.Length; i++)
            {
                if (fired[i] || (!ended && clipTime < clipEvents[i].time))
                {
                    continue;
                }
                fired[i] = true;
                gameObject.SendMessage(clipEvents[i].functionName);
                // An event may deactivate the object, disable this animator or start another state.
                if (!gameObject.activeInHierarchy || !enabled || playCount != thisPlay)
                {
                    return;
                }
            }
            if (ended)
            {
                // A clip stops at its end here, whatever its loop setting.
                clip = null;
            }
        }
    }

    // The legacy animation component: only played and switched on or off.
    public class Animation : Behaviour
    {
        /// <summary>
        /// Plays nothing, unlike the engine, which starts the default clip.
        /// </summary>
        public void Play()
        {
        }
    }
}
