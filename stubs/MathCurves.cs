// Stand-in for the engine's animation curves: Keyframe and AnimationCurve (cubic Hermite
// between keys, held at the first and last key's value outside them).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] curveKeys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // A copy of the keys, sorted by time.
        public Keyframe[] keys
        {
            get { return (Keyframe[])curveKeys.Clone(); }
            set
            {
                curveKeys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(curveKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return curveKeys.Length; } }

        public Keyframe this[int index] { get { return curveKeys[index]; } }

        public float Evaluate(float time)
        {
            int n = curveKeys.Length;
            if (n == 0)
            {
                return 0f;
            }
            if (time <= curveKeys[0].time)
            {
                return curveKeys[0].value;
            }
            if (time >= curveKeys[n - 1].time)
            {
                return curveKeys[n - 1].value;
            }
            int i = 0;
            while (time >= curveKeys[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = curveKeys[i], k1 = curveKeys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
