// Stand-in for the engine's sound: silent clips, sources whose playback time runs, the listener and the audio filters.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public class AudioClip : Object
    {
        public float length;

        // A silent clip of lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public bool bypassListenerEffects;

        // Run-time state: a clone starts fresh.
        [NonSerialized] bool playing;
        [NonSerialized] float playTime;
        [NonSerialized] bool awoken;

        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled; }
        }

        public float time
        {
            get { return playTime; }
            set { playTime = value; }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            playing = true;
            playTime = 0f;
        }

        public void Stop()
        {
            playing = false;
            playTime = 0f;
        }

        protected internal override void EngineFrame()
        {
            if (!awoken)
            {
                awoken = true;
                if (playOnAwake && !playing)
                {
                    Play();
                }
            }
            if (!playing)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            playTime += Time.deltaTime * pitch;
            if (playTime >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    playTime %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    // The filters do nothing here; src only holds references to them.
    public class AudioLowPassFilter : Behaviour
    {
    }

    public class AudioHighPassFilter : Behaviour
    {
    }

    public class AudioEchoFilter : Behaviour
    {
    }

    public class AudioDistortionFilter : Behaviour
    {
    }

    public class AudioChorusFilter : Behaviour
    {
    }
}
