/*
 * Runs random camera-shake earthquakes during a run. ReactivateScript enables the object and
 * schedules the first roll after 50 seconds; each roll either starts a quake, with probability
 * quakeFrequency, or rolls again after recheckTime. A quake ramps speedScale up from zero to one,
 * swings the camera's local x in a coroutine, vibrates the device every second and fades in its
 * sound. After five seconds it slows over four seconds, Return eases the camera back to zero, the
 * sound fades out, and the next roll waits timeOut seconds. All timing is driven by Invoke and
 * coroutines on this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Earthquake : MonoBehaviour
{
    public static Earthquake instance;

    private static AudioSource earthquakeAudioSource;

    private static float INITIAL_DELAY = 50f;
    private static float SHAKE_DURATION = 5f;
    private static float DECELERATION_DURATION = 4f;
    private static float DECELERATION_INTERVAL = 0.05f;

    private float decelerationRate;
    private float speedScale;
    
    private static float SHAKE_SPEED = 0.03f;
    private static float LOW_MAX_DISTANCE = 0.05f;
    private static float HIGH_MAX_DISTANCE = 0.2f;
    private float lowMaxDistance;
    private float highMaxDistance;
    private float shakeSpeed;

    private bool shaking;
    private bool returning;
    public float goalX;
    private Transform cam;
    private bool vibrating;
    [Range(0f, 1f)]
    public float quakeFrequency;
    public float timeOut;
    public float recheckTime;
    
    void Awake()
    {
        instance = this;
        cam = Camera.main.transform;
        // 0.05 / 4 = 0.0125 per step, so 80 steps taken every 0.05 s cross the whole 0–1 range in
        // four seconds; both the ramp up and the ramp down use this.
        decelerationRate = DECELERATION_INTERVAL / DECELERATION_DURATION;
        instance.gameObject.SetActive(false);
        earthquakeAudioSource = SoundSystem.AddAudio(SoundSystem.instance.earthquakeClip, gameObject, SoundSystem.instance.earthquakeVolume, SoundSystem.instance.earthquakePitch, true, false, true, 7f);
    }

    void Begin()
    {
        // Clears amplitudes left from an earlier quake.
        shakeSpeed = lowMaxDistance = highMaxDistance = 0f;
        Invoke("ShouldEarthquake", INITIAL_DELAY);
    }

    public static void ReactivateScript()
    {
        // Also cancels a pending Deactivate from an earlier DeactivateScript, so a quickly
        // restarted run is not switched off.
        instance.CancelInvoke();
        instance.gameObject.SetActive(true);
        instance.Begin();
    }
    
    public static void DeactivateScript()
    {
        // When a quake is running, it starts slowing at once and waits 8 s instead of 4, leaving
        // time for the slowdown and the Return coroutine.
        float totalDecelerationTime = DECELERATION_DURATION;
        if (instance.shaking)
        {
            instance.StartSlowing();
            totalDecelerationTime = DECELERATION_DURATION * 2;
        }
        instance.Invoke("Deactivate", totalDecelerationTime);
    }

    private void Deactivate()
    {
        shaking = false;
        // Clears the next roll that StopShaking scheduled; disabling the GameObject also stops its
        // coroutines.
        CancelInvoke();
        gameObject.SetActive(false);
    }

    private void Vibrate()
    {
        // Reschedules itself every second until shaking goes false.
        if (shaking)
        {
            Handheld.Vibrate();
            Invoke("Vibrate", 1f);
        }
    }

    /// <summary>
    /// 100 steps of 0.01, each waiting at least 0.01 s and at least one frame, so the fade takes at
    /// least one second and usually about 100 frames.
    /// </summary>
    IEnumerator UpAudio()
    {
        SoundSystem.FadeGameMusicFor(5f, 0.4f);
        float startVolume = earthquakeAudioSource.volume;
        float progress = 0f;
        earthquakeAudioSource.volume = 0f;
        earthquakeAudioSource.Play();
        while (progress < 1f)
        {
            progress += 0.01f;
            if (progress > 1f)
            {
                progress = 1f;
            }
            earthquakeAudioSource.volume = startVolume * progress;
            yield return new WaitForSeconds(0.01f);
        }
    }

    IEnumerator DownAudio()
    {
        float startVolume = earthquakeAudioSource.volume;
        float progress = 1f;
        while (progress > 0f)
        {
            progress -= 0.01f;
            if (progress < 0f)
            {
                progress = 0f;
            }
            earthquakeAudioSource.volume = startVolume * progress;
            yield return new WaitForSeconds(0.01f);
        }
        earthquakeAudioSource.Stop();
        // Restoring the volume lets the next UpAudio ramp up to the same level.
        earthquakeAudioSource.volume = startVolume;
    }

    void StartShaking()
    {
        print("in start shaking");
        if (!shaking)
        {
            print("starting shaking");
            goalX = 0f;
            shakeSpeed = 0f;
            speedScale = 0f;
            lowMaxDistance = 0f;
            highMaxDistance = 0f;
            // StartCoroutine runs Shake up to its first yield, which sets shaking to true at once,
            // so the guard above blocks a second start.
            StartCoroutine("Shake");
            Vibrate();
            StartCoroutine("UpAudio");
            returning = false;
            StartSpeeding();
        }
    }

    private void StartSpeeding()
    {
        UpSpeed();
        Invoke("StartSlowing", SHAKE_DURATION);
    }

    private void UpSpeed()
    {
        // At full scale the camera steps 0.03 per tick and swing targets fall between 0.05 and
        // 0.2.
        speedScale += decelerationRate;
        if (speedScale >= 1f)
        {
            speedScale = 1f;
        }
        else
        {
            Invoke("UpSpeed", DECELERATION_INTERVAL);
        }
        shakeSpeed = SHAKE_SPEED * speedScale;
        lowMaxDistance = LOW_MAX_DISTANCE * speedScale;
        highMaxDistance = HIGH_MAX_DISTANCE * speedScale;
    }

    private void StartSlowing()
    {
        InvokeRepeating("SlowSpeed", 0f, DECELERATION_INTERVAL);
        Invoke("StopShaking", DECELERATION_DURATION);
    }

    private void SlowSpeed()
    {
        speedScale -= decelerationRate;
        // Floors at 0.025 instead of zero, so the camera keeps moving slowly until StopShaking
        // ends the quake.
        if (speedScale <= decelerationRate * 2f)
        {
            speedScale = decelerationRate * 2f;
            CancelInvoke("SlowSpeed");
        }
        shakeSpeed = SHAKE_SPEED * speedScale;
        lowMaxDistance = LOW_MAX_DISTANCE * speedScale;
        highMaxDistance = HIGH_MAX_DISTANCE * speedScale;
    }

    private void StopShaking()
    {
        CancelInvoke("SlowSpeed");
        // Clearing shaking ends both the Shake loop and the Vibrate chain.
        shaking = false;
        StartCoroutine("Return");
        StartCoroutine("DownAudio");
        Invoke("ShouldEarthquake", timeOut);
    }

    void ShouldEarthquake()
    {
        if (Random.Range(0f, 1f) < quakeFrequency)
        {
            StartShaking();
        }
        else
        {
            Invoke("ShouldEarthquake", recheckTime);
        }
    }


    void Update ()
    {
        // Debug trigger that cancels all pending timers, including the next quake roll, and forces
        // a quake now; a running quake keeps its own.
        if (Input.GetKeyDown("e") && !shaking)
        {
            CancelInvoke();
            StartShaking();
        }
	}
   
    /// <summary>
    /// Every 0.01 s the camera moves toward goalX by shakeSpeed times a factor from 1 near zero
    /// down to 0.5 at the goal. With goalX 0.2 and x 0.1, the factor is 0.5 + 0.5 × 0.5 = 0.75.
    /// Passing the goal snaps x to it and picks a new goal on the opposite side with a random size
    /// between the low and high limits.
    /// </summary>
    IEnumerator Shake()
    {
        shaking = true;
        bool turningAround = false;
        while (shaking)
        {
            yield return new WaitForSeconds(0.01f);
            float newMaxDistance = Random.Range(lowMaxDistance, highMaxDistance);
            float distanceMult = 1f;
            // The first tick starts with goalX 0, so x moves to +shakeSpeed, passes the goal,
            // snaps back to 0 and picks the first negative goal.
            if (goalX != 0f)
            {
                distanceMult = 1f - Mathf.Abs(cam.localPosition.x / goalX);
            }
            if (distanceMult > 1f)
            {
                distanceMult = 1f;
            }
            else if (distanceMult < 0f)
            {
                distanceMult = 0f;
            }
            distanceMult = 0.5f + (0.5f * distanceMult);
            int directionMultiplier = goalX < cam.localPosition.x ? -1 : 1;
            float newX = cam.localPosition.x + directionMultiplier * shakeSpeed * distanceMult;
            if (!turningAround && Mathf.Abs(newX) > Mathf.Abs(goalX))
            {
                newX = goalX;
                goalX = directionMultiplier * -newMaxDistance;
                turningAround = true;
            }
            // turningAround stays set until x changes sign, so one swing cannot trigger a second
            // turnaround.
            if (Mathf.Sign(cam.localPosition.x) != Mathf.Sign(newX))
            {
                turningAround = false;
            }
            cam.localPosition = new Vector3(newX, cam.localPosition.y, cam.localPosition.z);
        }
    }
    /// <summary>
    /// Scales the starting offset down to zero. Each tick removes 0.1 × |x| + 0.001 of progress, so
    /// larger offsets close faster; at x 0.2 that is 0.021. The 0.001 floor ends it within 1000
    /// ticks.
    /// </summary>
    IEnumerator Return()
    {
        float initialX = cam.localPosition.x;
        float progress = 1f;
        while (progress > 0f)
        {
            yield return new WaitForSeconds(0.01f);
            progress -= Mathf.Abs(cam.localPosition.x) * 0.1f + 0.001f;
            if (progress < 0f)
            {
                progress = 0f;
            }
            float newX = initialX * progress;
            cam.localPosition = new Vector3(newX, cam.localPosition.y, cam.localPosition.z);
        }
    }
}
