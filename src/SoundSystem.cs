/*
 * Owns every sound in the game as AudioSource components added at runtime to one persistent
 * object, and exposes static calls that other code uses to play effects and switch music. Awake
 * builds all sources from the inspector clips and settings, and static fields hold them so callers
 * need no reference. Game music is a set of looping tracks of which one is current: SetMusicSpeed
 * only queues a different track, and Update swaps it in when the current one wraps to its start.
 * Coroutines started through the single instance fade the menu and game music and run the death
 * sequence.
 */
using System.Collections;
using UnityEngine;

public class SoundSystem : MonoBehaviour
{
    /// <summary>
    /// The first SoundSystem to wake. The static methods reach coroutines and the inspector arrays
    /// through it, so Awake must have run before they are called.
    /// </summary>
    public static SoundSystem instance;

    // set up music and game sounds
    public AudioListener audioListener;
    public AudioChorusFilter audioChorusFilter;
    public AudioDistortionFilter audioDistortionFilter;
    public AudioEchoFilter audioEchoFilter;
    public AudioHighPassFilter audioHighPassFilter;
    public AudioLowPassFilter audioLowPassFilter;
    /// <summary>
    /// Indexed by SetMusicSpeed, where a rate of 0 selects the first clip and a rate of 1 the last.
    /// </summary>
    public AudioClip[] gameMusicClips;
    public AudioClip menuMusicClip;
    public AudioClip startButtonClip;
    public AudioClip endButtonClip;
    public AudioClip menuButtonClip;
    public AudioClip deathMusicClip;
    public AudioClip blockRotationAudioClip;
    public AudioClip blockFallAudioClip;
    public AudioClip blockFlyAwayClip;
    public AudioClip blockPlaceClip;
    public AudioClip birdsChirpClip;
    public AudioClip playerFallClip;
    public AudioClip playerThudClip;
    public AudioClip lavaSplatClip;
    public AudioClip lavaSpurtClip;
    public AudioClip eggCrackClip1;
    public AudioClip eggCrackClip2;
    public AudioClip eggCrackClip3;
    public AudioClip eggCrackClip4;
    public AudioClip eggRockClip;
    public AudioClip triumphMusicClip;
    public AudioClip characterNoise1Clip;
    public AudioClip characterNoise2Clip;
    public AudioClip characterNoise3Clip;
    public AudioClip characterNoise4Clip;
    public AudioClip characterNoise5Clip;
    public AudioClip earthquakeClip;

    /// <summary>
    /// Playback time of the current game track on the previous frame, which Update compares against
    /// to detect the track wrapping.
    /// </summary>
    static float lastMusicProgress = 0f;
    // See "AudioSource Component" on http://docs.unity3d.com/Documentation/Components/Audio.html for more info, and other options.

    // Music
    [Range(0, 1)]
    public float menuMusicVolume = 0.5f;
    [Range(-3, 3)]
    public float menuMusicPitch = 1f;
    [Range(0, 1)]
    public float gameMusicVolume = 0.5f;
    [Range(-3, 3)]
    public float gameMusicPitch = 1f;
    [Range(-3, 3)]
    private static AudioSource targetMusicSource = null;
    [Range(0, 1)]
    public float deathMusicVolume = 0.5f;
    [Range(-3, 3)]
    public float deathMusicPitch = 1f;

    // Buttons
    [Range(0, 1)]
    public float startButtonVolume = 0.5f;
    [Range(-3, 3)]
    public float startButtonPitch = 1f;
    [Range(0, 1)]
    public float endButtonVolume = 0.5f;
    [Range(-3, 3)]
    public float endButtonPitch = 1f;
    [Range(0, 1)]
    public float menuButtonVolume = 0.5f;
    [Range(-3, 3)]
    public float menuButtonPitch = 1f;

    // Game
    [Range(0, 1)]
    public float blockPlaceVolume = 0.3f;
    [Range(-3, 3)]
    public float blockPlacePitch = 0.3f;
    [Range(0, 1)]
    public float birdsChirpVolume = 1.2f;
    [Range(-3, 3)]
    public float birdsChirpPitch = 1f;
    [Range(0, 1)]
    public float playerFallVolume = 1f;
    [Range(-3, 3)]
    public float playerFallPitch = 1f;
    [Range(0, 1)]
    public float playerThudVolume = 1f;
    [Range(-3, 3)]
    public float playerThudPitch = 1f;
    [Range(0, 1)]
    public float playerFlyVolume = 1f;
    [Range(-3, 3)]
    public float playerFlyPitch = 1f;
    [Range(0, 1)]
    public float lavaSpurtVolume = 1f;
    [Range(-3, 3)]
    public float lavaSpurtPitch = 1f;
    [Range(0, 1)]
    public float eggCrack1Volume = 1f;
    [Range(-3, 3)]
    public float eggCrack1Pitch = 1f;
    [Range(0, 1)]
    public float eggCrack2Volume = 1f;
    [Range(-3, 3)]
    public float eggCrack2Pitch = 1f;
    [Range(0, 1)]
    public float eggCrack3Volume = 1f;
    [Range(-3, 3)]
    public float eggCrack3Pitch = 1f;
    [Range(0, 1)]
    public float eggCrack4Volume = 1f;
    [Range(-3, 3)]
    public float eggCrack4Pitch = 1f;
    [Range(0, 1)]
    public float eggRockVolume = 1f;
    [Range(-3, 3)]
    public float eggRockPitch = 1f;
    [Range(0, 1)]
    public float triumphMusicVolume = 1f;
    [Range(-3, 3)]
    public float triumphMusicPitch = 1f;
    [Range(0, 1)]
    public float characterNoise1Volume = 1f;
    [Range(-3, 3)]
    public float characterNoise1Pitch = 1f;
    [Range(0, 1)]
    public float characterNoise2Volume = 1f;
    [Range(-3, 3)]
    public float characterNoise2Pitch = 1f;
    [Range(0, 1)]
    public float characterNoise3Volume = 1f;
    [Range(-3, 3)]
    public float characterNoise3Pitch = 1f;
    [Range(0, 1)]
    public float characterNoise4Volume = 1f;
    [Range(-3, 3)]
    public float characterNoise4Pitch = 1f;
    [Range(0, 1)]
    public float characterNoise5Volume = 1f;
    [Range(-3, 3)]
    public float characterNoise5Pitch = 1f;
    [Range(0, 1)]
    public float currencyPickupVolume = 1f;
    [Range(-3, 3)]
    public float currencyPickupPitch = 1f;
    [Range(0, 1)]
    public float earthquakeVolume = 1f;
    [Range(-3, 3)]
    public float earthquakePitch = 1f;

    public static AudioSource menuMusicSource;
    static AudioSource gameMusicSource;
    /// <summary>
    /// Parallel to gameMusicClips: entry i plays clip i, which is how SetMusicSpeed turns a clip
    /// index into a source.
    /// </summary>
    static AudioSource[] gameMusicSources = null;

    static AudioSource startButtonSource;
    static AudioSource endButtonSource;
    static AudioSource menuButtonSource;
    static AudioSource deathMusicSource;

    static AudioSource blockPlaceSource;
    static AudioSource birdsChirpSource;
    static AudioSource playerFallSource;
    static AudioSource playerThudSource;
    static AudioSource playerFlySource;
    public static AudioSource triumphMusicSource;
    static AudioSource characterNoise1Source;
    static AudioSource characterNoise2Source;
    static AudioSource characterNoise3Source;
    static AudioSource characterNoise4Source;
    static AudioSource characterNoise5Source;

    /// <summary>
    /// The five character noise sources in clip order; PlayCharacterNoise indexes this array and
    /// SetCharacterPitch loops over it.
    /// </summary>
    public static AudioSource[] characterNoises;

    void Awake()
    {
        // in case multiple gameobjects with this component are in the scene
        if (instance != null)
        {
            // The duplicate removes itself before adding any sources, so only the first instance's
            // sources exist and the static fields are not overwritten.
            Destroy(gameObject);
            return;
        }
        else
        {
            // persist throughout scenes
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        // Every game track loops but starts silent; only the one held in gameMusicSource is ever
        // played.
        gameMusicSources = new AudioSource[gameMusicClips.Length];
        for (int i = 0; i < gameMusicClips.Length; i++)
        {
            AudioClip clip = gameMusicClips[i];
            gameMusicSources[i] = AddAudio(clip, gameObject, gameMusicVolume, gameMusicPitch, true, false);
            // AddAudio sets listener-effect bypass on every source it returns, and the game music
            // turns it back off, so filters on the listener shape only these tracks.
            gameMusicSources[i].bypassListenerEffects = false;
        }

        // The first track is the starting one, the same track SetMusicSpeed picks for a rate of 0.
        gameMusicSource = gameMusicSources[0];

        // Menu music and the birds loop and play immediately because playAwake is true; everything
        // else waits for an explicit Play.
        menuMusicSource = AddAudio(menuMusicClip, gameObject, menuMusicVolume, menuMusicPitch, true, true);

        startButtonSource = AddAudio(startButtonClip, gameObject, startButtonVolume, startButtonPitch, false, false);
        endButtonSource = AddAudio(endButtonClip, gameObject, endButtonVolume, endButtonPitch, false, false);
        menuButtonSource = AddAudio(menuButtonClip, gameObject, menuButtonVolume, menuButtonPitch, false, false);
        deathMusicSource = AddAudio(deathMusicClip, gameObject, deathMusicVolume, deathMusicPitch, false, false);

        blockPlaceSource = AddAudio(blockPlaceClip, gameObject, blockPlaceVolume, blockPlacePitch, false, false);
        birdsChirpSource = AddAudio(birdsChirpClip, gameObject, birdsChirpVolume, birdsChirpPitch, true, true);
        playerFallSource = AddAudio(playerFallClip, gameObject, playerFallVolume, playerFallPitch, false, false);
        playerThudSource = AddAudio(playerThudClip, gameObject, playerThudVolume, playerThudPitch, false, false);
        // The fly-away sound uses the block fly-away clip with the player fly volume and pitch.
        playerFlySource = AddAudio(blockFlyAwayClip, gameObject, playerFlyVolume, playerFlyPitch, false, false);
        triumphMusicSource = AddAudio(triumphMusicClip, gameObject, triumphMusicVolume, triumphMusicPitch, false, false);
        characterNoises = new AudioSource[] {
            AddAudio(characterNoise1Clip, gameObject, characterNoise1Volume, characterNoise1Pitch, false, false),
            AddAudio(characterNoise2Clip, gameObject, characterNoise2Volume, characterNoise2Pitch, false, false),
            AddAudio(characterNoise3Clip, gameObject, characterNoise3Volume, characterNoise3Pitch, false, false),
            AddAudio(characterNoise4Clip, gameObject, characterNoise4Volume, characterNoise4Pitch, false, false),
            AddAudio(characterNoise5Clip, gameObject, characterNoise5Volume, characterNoise5Pitch, false, false),
        };
    }

    void Start()
    {
        // Reapplies the inspector game music volume to every track after Awake.
        foreach (AudioSource m in gameMusicSources)
        {
            m.volume = gameMusicVolume;
        }
    }

    void Update()
    {
        // A time lower than last frame's means the looping track has wrapped to its start, so the
        // queued track takes over at that boundary. Example: last frame at 61.9 s and this frame
        // at 0.02 s, so the swap runs.
        if (gameMusicSource.time < lastMusicProgress
          && targetMusicSource != null)
        {
            // The new track is only started if the old one was playing, so a change queued while
            // music is stopped does not start playback.
            bool nowPlaying = gameMusicSource.isPlaying;
            gameMusicSource.Stop();
            gameMusicSource = targetMusicSource;
            if (nowPlaying)
            {
                gameMusicSource.Play();
            }
            targetMusicSource = null;
        }
        // Recorded every frame, after any swap, so the next comparison is against the track that
        // is now current.
        lastMusicProgress = gameMusicSource.time;
    }

    public static void SetMusicSpeed(float rate)
    {
        // Clamps rate to 0..1, scales it over the last clip index and floors the result. With 4
        // clips, rate 0.5 gives floor(3 * 0.5) = 1 and rate 1 gives 3. Rate 2 clamps to 1 and also
        // gives 3.
        float boundRate = Mathf.Min(1f, rate);
        boundRate = Mathf.Max(0f, boundRate);
        AudioClip previousClip = gameMusicSource.clip;
        int index = Mathf.FloorToInt((instance.gameMusicClips.Length - 1) * boundRate);
        // Only queues the source; the switch happens in Update when the current track wraps.
        // Asking for the track already playing queues nothing.
        if (instance.gameMusicClips[index] != previousClip)
        {
            targetMusicSource = gameMusicSources[index];
        }
    }

    public static void SetCharacterPitch(float pitch)
    {
        // Overrides each noise's inspector pitch with the same value.
        foreach (AudioSource character in characterNoises)
        {
            character.pitch = pitch;
        }
    }

    public static void PlayCharacterNoise(int index = -1)
    {
        // A negative index picks a noise at random. The integer Random.Range excludes its upper
        // bound, so any of the five can come up and none is out of range.
        characterNoises[index < 0 ? Random.Range(0, characterNoises.Length) : index].Play();
    }

    public static void PlayPlayerFall()
    {
        playerFallSource.Play();
    }

    public static void PlayPlayerFly()
    {
        playerFlySource.Play();
    }

    public static void PlayPlayerThud()
    {
        playerThudSource.Play();
    }

    public static void PlayBlockPlaced()
    {
        blockPlaceSource.Play();
    }

    public static void CancelSoundInvoke()
    {
        // Cancels every pending Invoke on this component; running coroutines such as the fades are
        // not affected.
        instance.CancelInvoke();
    }

    public static void MenuButtonClick()
    {
        // A button source is null when no clip was assigned, because AddAudio returns null for a
        // null clip.
        if (!Settings.SoundOn ||
          menuButtonSource == null)
        {
            return;
        }
        menuButtonSource.Play();
    }

    public static void StartButtonClick()
    {
        if (!Settings.SoundOn ||
         startButtonSource == null)
        {
            return;
        }
        startButtonSource.Play();
    }

    public static void EndButtonClick()
    {
        if (!Settings.SoundOn ||
         endButtonSource == null)
        {
            return;
        }
        endButtonSource.Play();
    }

    public static void StartGame()
    {
        menuMusicSource.Stop();
        birdsChirpSource.Stop();
        // Started by name so that Die can stop it with StopCoroutine by the same name; a coroutine
        // started from an IEnumerator cannot be stopped that way.
        instance.StartCoroutine("FadeUpGameMusic");
    }

    public static void Die()
    {
        // Stops any fade-up still running so it does not raise the volume while the death fade
        // lowers it.
        instance.StopCoroutine("FadeUpGameMusic");
        instance.StartCoroutine("FadeGameMusicAndDie");
    }

    public static void FadeMenuMusicFor(float seconds, float fadedVolume = 0f)
    {
        // Runs on the instance because coroutines need a MonoBehaviour; several calls can overlap
        // and each one ramps the same source.
        instance.StartCoroutine(instance.FadeMenuMusicDelay(seconds, fadedVolume));
    }

    public static void FadeGameMusicFor(float seconds, float fadedVolume = 0f)
    {
        instance.StartCoroutine(instance.FadeGameMusicDelay(seconds, fadedVolume));
    }

    IEnumerator FadeUpGameMusic()
    {
        // The current volume is the goal; the track is started and ramped from silence up to it.
        float goalVolume = gameMusicSource.volume;
        float progress = 0f;
        gameMusicSource.Play();
        // Steps of 0.01 every 0.06 s take about 100 steps, roughly six seconds. The clamp and the
        // final assignment land exactly on the goal despite float drift.
        while (progress < 1f)
        {
            progress += 0.01f;
            if (progress > 1f)
            {
                progress = 1f;
            }
            gameMusicSource.volume = goalVolume * progress;
            yield return new WaitForSeconds(0.06f);
        }
        gameMusicSource.volume = goalVolume;
    }

    IEnumerator FadeGameMusicAndDie()
    {
        // Fades from the current volume, which may be only partway up if the fade-up was
        // interrupted.
        float startVolume = gameMusicSource.volume;
        float progress = 1f;
        bool played = false;
        while (progress > 0f)
        {
            // Steps of 0.015 take about 67 iterations to reach 0. The death music starts once, on
            // the first step below 0.6, which is the 27th (1 - 27 * 0.015 = 0.595), so it overlaps
            // the end of the fade.
            progress -= 0.015f;
            if (progress < 0f)
            {
                progress = 0f;
            }
            if (progress < 0.6f &&
              !played)
            {
                played = true;
                deathMusicSource.Play();
            }
            gameMusicSource.volume = startVolume * progress;
            yield return new WaitForSeconds(0.01f);
        }
        // Restores the inspector volume and the first track and drops any queued track, so the
        // next run starts as the first one did.
        gameMusicSource.Stop();
        gameMusicSource.volume = gameMusicVolume;
        gameMusicSource = gameMusicSources[0];
        targetMusicSource = null;
    }

    /// <summary>
    /// fadedVolume is a fraction of the start volume; with start 0.5 and fadedVolume 0.2 the volume
    /// bottoms at 0.5 * 0.2 = 0.1.
    /// </summary>
    IEnumerator FadeMenuMusicDelay(float delaySeconds, float fadedVolume)
    {
        // Read once; both ramps are fractions of this starting value.
        float startVolume = menuMusicSource.volume;
        float goalVolume = fadedVolume;
        float progress = 1f;
        // A fadedVolume of 1 or more skips both ramps, leaving only the wait.
        while (progress > goalVolume)
        {
            progress -= 0.015f;
            if (progress < goalVolume)
            {
                progress = goalVolume;
            }
            menuMusicSource.volume = startVolume * progress;
            yield return new WaitForSeconds(0.01f);
        }
        // Holds at the faded level for delaySeconds, then ramps back to the starting volume in
        // steps of 0.015.
        yield return new WaitForSeconds(delaySeconds);
        while (progress < 1f)
        {
            progress += 0.015f;
            if (progress > 1f)
            {
                progress = 1f;
            }
            menuMusicSource.volume = startVolume * progress;
            yield return new WaitForSeconds(0.01f);
        }
    }

    IEnumerator FadeGameMusicDelay(float delaySeconds, float fadedVolume)
    {
        // The start volume comes from the current track only, but the ramps set every track, so a
        // track swapped in by Update mid-fade stays at the same level.
        float startVolume = gameMusicSource.volume;
        float goalVolume = fadedVolume;
        float progress = 1f;
        while (progress > goalVolume)
        {
            progress -= 0.015f;
            if (progress < goalVolume)
            {
                progress = goalVolume;
            }
            foreach (AudioSource m in gameMusicSources)
            {
                m.volume = startVolume * progress;
            }
            yield return new WaitForSeconds(0.01f);
        }
        yield return new WaitForSeconds(delaySeconds);
        while (progress < 1f)
        {
            progress += 0.015f;
            if (progress > 1f)
            {
                progress = 1f;
            }
            foreach (AudioSource m in gameMusicSources)
            {
                m.volume = startVolume * progress;
            }
            yield return new WaitForSeconds(0.01f);
        }
    }

    public static void Reset()
    {
        // Returns from the death state to the menu: stops the death music and restarts the menu
        // music and birds.
        deathMusicSource.Stop();
        menuMusicSource.Play();
        birdsChirpSource.Play();
    }

    public static void SetSoundOn(bool on)
    {
        // Disabling a source also stops it. AudioListener.volume is global and mutes every source,
        // including effects that are not disabled here.
        birdsChirpSource.enabled = on;
        menuMusicSource.enabled = on;
        gameMusicSource.enabled = on;
        AudioListener.volume = on ? 1 : 0;
        // Enabling plays the menu music and birds again (playOnAwake); during a run the game
        // track plays instead.
        if (on && GameControl.instance.gameActive)
        {
            menuMusicSource.Stop();
            birdsChirpSource.Stop();
            gameMusicSource.Play();
        }
    }

    // Add Audio Source

    public static AudioSource AddAudio(AudioClip clip, GameObject target, float vol = .5f, float pitch = 1f, bool loop = false, bool playAwake = false, bool is2D = true, float maxDistance = 7f)
    {
        // A missing clip yields null and adds no component, so the caller keeps null for that
        // sound.
        if (clip == null)
        {
            return null;
        }
        // Each call adds a new AudioSource to target.
        AudioSource newAudio = target.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        newAudio.pitch = pitch;
        // For 3D sound the source is fully spatial and fades linearly to silence at maxDistance;
        // 2D keeps Unity's default blend.
        if (!is2D)
        {
            newAudio.spatialBlend = 1f; // 2d vs 3d
            newAudio.maxDistance = maxDistance;
            newAudio.rolloffMode = AudioRolloffMode.Linear; // Logarithmic, Linear, Custom rolloff
        }
        if (playAwake)
        {
            newAudio.Play();
        }
        newAudio.bypassListenerEffects = true;
        return newAudio;
    }
}
