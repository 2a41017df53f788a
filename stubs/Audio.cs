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
        [NonSerialized] bool ranBefore;
        [NonSerialized] int lastFrame;
        [NonSerialized] int playFrame;

        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled; }
        }

        public float time
        {
            get { return playTime; }
            set { playTime = value; }
        }

        // A disabled or inactive source does not play, as in the engine.
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            playing = true;
            playTime = 0f;
            playFrame = Time.frameCount;
        }

        public void Stop()
        {
            playing = false;
            playTime = 0f;
        }

        protected internal override void EngineFrame()
        {
            // A skipped frame means the source was switched off (disabled or its object inactive)
            // and is on again: switching off stopped what played before, and switching on plays
            // a playOnAwake source, as it does the first time.
            int frame = Time.frameCount;
            bool switchedOn = !ranBefore || frame > lastFrame + 1;
            if (ranBefore && switchedOn && playing && playFrame <= lastFrame)
            {
                Stop();
            }
            ranBefore = true;
            lastFrame = frame;
            if (switchedOn && playOnAwake && !playing)
            {
                Play();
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
