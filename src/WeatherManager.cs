/*
 * Drives timed weather effects. PickedUp ends the current condition and sets goal color curves and
 * saturation. It then starts the overlay and vignette fades, applies a gameplay change through
 * PathfinderAI or RotateBlock, and, unless Settings.usingTestTrack is set, schedules
 * FadeDownAndDeactivateAll after the condition's duration. Update advances every fade each frame
 * from static flags and 0..1 progress values, scaling vignette intensity, lerping color curves and
 * setting overlay alpha as a fraction of each group's starting alpha. Nearly all state is static
 * and reached through the instance stored in Awake, so Awake and Start must run before any static
 * entry point.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;

public class WeatherManager : MonoBehaviour {
	// Duration of weather conditions
	public static float RainDuration = 10;
	public static float SnowDuration = 10;
	public static float WindDuration = 10;
	public static float FrostDuration = 10;

	/// <summary>
	/// The numeric values are not used as indexes: ActivateRandomWeather maps 0..3 to frost, wind,
	/// rain, snow, and Update uses its own order of frost, snow, rain, wind.
	/// </summary>
	public enum WeatherConditionsEnum {
		Rain = 0,
		Snow = 1,
		Wind = 2,
		Frost = 3
	};

	// Animation curves governing the color corrections for each condition
	public AnimationCurve[] snowRGB;
	/// <summary>
	/// Each of these arrays and snowRGB holds red, green and blue curves at indices 0, 1 and 2,
	/// read by PickedUp as goal curves; each must have as many keyframes as the matching start
	/// curve for LerpAnimationCurves to work.
	/// </summary>
	public AnimationCurve[] frostRGB;
	public AnimationCurve[] rainRGB;
	public AnimationCurve[] windRGB;

	// Color corrections, curves and vignette
	public ColorCorrectionCurves colorCurves;
	/// <summary>
	/// Start values are captured once in Start from colorCurves and goal values are set by
	/// PickedUp; Update lerps between them using vignetteFadeProgress, so color and vignette move
	/// together.
	/// </summary>
	static float startCurveSaturation;
	static AnimationCurve startRCurve;
	static AnimationCurve startGCurve;
	static AnimationCurve startBCurve;
	static float goalCurveSaturation;
	static AnimationCurve goalRCurve;
	static AnimationCurve goalGCurve;
	static AnimationCurve goalBCurve;
	public VignetteAndChromaticAberration vignette;
	/// <summary>
	/// Inspector intensity captured in Start; the shown intensity is always maxVignette times
	/// vignetteFadeProgress.
	/// </summary>
	float maxVignette;
	
	// Settings for fade outs
	public float vignetteFadeSpeed = 1;
	/// <summary>
	/// Kept within 0..1 by clamping at both ends; FadeUpVignette and FadeDownVignette set one
	/// direction flag and clear the other.
	/// </summary>
	static float vignetteFadeProgress;
	static bool fadingUpVignette = false;
	static bool fadingDownVignette = false;

	// Overlays rendering snow, frost, rain and wind
	public RawImage[] snowOverlays;
	public SpriteRenderer[] snowOverlaySprites;
	public RawImage[] frostOverlays;
	public SpriteRenderer[] frostOverlaySprites;
	public RawImage[] rainOverlays;
	public SpriteRenderer[] rainOverlaySprites;
	public RawImage[] windOverlays;
	public SpriteRenderer[] windOverlaySprites;
	/// <summary>
	/// Max opacities come from the alpha of the first RawImage in each group at Start and are
	/// applied to every RawImage and sprite of that group.
	/// </summary>
	static float snowOverlayFadeProgress;
	static float frostOverlayFadeProgress;
	static float rainOverlayFadeProgress;
	static float windOverlayFadeProgress;
	static float snowOverlayMaxOpacity;
	static float frostOverlayMaxOpacity;
	static float rainOverlayMaxOpacity;
	static float windOverlayMaxOpacity;

	// Settings for overlay fades
	public float overlayFadeSpeed = 1;
	/// <summary>
	/// FadeUpOverlay sets the chosen group's up flag and switches every other visible group to
	/// fading down.
	/// </summary>
	static bool fadingUpSnowOverlay = false;
	static bool fadingDownSnowOverlay = false;
	static bool fadingUpFrostOverlay = false;
	static bool fadingDownFrostOverlay = false;
	static bool fadingUpRainOverlay = false;
	static bool fadingDownRainOverlay = false;
	static bool fadingUpWindOverlay = false;
	static bool fadingDownWindOverlay = false;

	public float snowColorSaturation;
	public float frostColorSaturation;
	public float rainColorSaturation;
	public float windColorSaturation;

	/// <summary>
	/// Set in Awake; every static method reaches inspector fields through it.
	/// </summary>
	static WeatherManager instance;
	
	/// <summary>
	/// Only one of these is true at a time, because PickedUp always calls DeactivateAll before the
	/// single Activate call; DeactivateAll relies on this when it undoes only the first one it
	/// finds.
	/// </summary>
	static bool rainActive;
	static bool snowActive;
	static bool windActive;
	static bool frostActive;

	void Awake() {
		instance = this;
	}
	// Start is called before the first frame update
	void Start(){
		// Inspector values are read here as the full-strength levels before Reset fades everything
		// away.
		maxVignette = vignette.intensity;

		snowOverlayMaxOpacity = snowOverlays[0].color.a;
		frostOverlayMaxOpacity = frostOverlays[0].color.a;
		rainOverlayMaxOpacity = rainOverlays[0].color.a;
		windOverlayMaxOpacity = windOverlays[0].color.a;

		startRCurve = colorCurves.redChannel;
		startGCurve = colorCurves.greenChannel;
		startBCurve = colorCurves.blueChannel;
		startCurveSaturation = colorCurves.saturation;

		// All progress values start at 0, so on the first Update each fade-down finishes
		// immediately, disabling vignette and color curves and deactivating the first overlay
		// object of each group.
		Reset();
	}

	/// <summary>
	/// Does nothing unless the test track is in use; Random.Range with integers excludes the upper
	/// bound, so typeInt is 0 to 3 and the default branch is not reached.
	/// </summary>
	public static void ActivateRandomWeather(){
		if (Settings.usingTestTrack){
			int typeInt = Random.Range(0, 4);
			WeatherConditionsEnum type;

		switch(typeInt){
			case 0:
				type = WeatherConditionsEnum.Frost;
				break;
			case 1:
				type = WeatherConditionsEnum.Wind;
				break;
			case 2:
				type = WeatherConditionsEnum.Rain;
				break;
			case 3:
				type = WeatherConditionsEnum.Snow;
				break;
			default: 
				type = WeatherConditionsEnum.Snow;
				break;
		}

		PickedUp(type);
		}
	}
	

	// Update is called once per frame
	void Update(){

		if (fadingUpVignette){
			// At vignetteFadeSpeed 1 a full fade takes about one second, for example 50 frames of
			// 0.02 seconds.
			vignetteFadeProgress += Time.deltaTime * vignetteFadeSpeed;
			if (vignetteFadeProgress >= 1){
				fadingUpVignette = false;
				vignetteFadeProgress = 1;
			}

			vignette.intensity = maxVignette * vignetteFadeProgress;
			// Example: start saturation 1, goal 0.4 and progress 0.5 give 0.7.
			colorCurves.saturation = Mathf.Lerp(startCurveSaturation, goalCurveSaturation, vignetteFadeProgress);

			// New curves are built every frame of the fade, and UpdateParameters is needed to push
			// the changed curves into the effect.
			colorCurves.redChannel = LerpAnimationCurves(startRCurve, goalRCurve, vignetteFadeProgress);
			colorCurves.greenChannel = LerpAnimationCurves(startGCurve, goalGCurve, vignetteFadeProgress);
			colorCurves.blueChannel = LerpAnimationCurves(startBCurve, goalBCurve, vignetteFadeProgress);
			
			colorCurves.UpdateParameters();


		} else if (fadingDownVignette){
			// On reaching 0 both effects are disabled rather than drawn at zero strength, and
			// FadeUpVignette later uses the disabled state to restart from 0.
			vignetteFadeProgress -= Time.deltaTime *  vignetteFadeSpeed;
			if (vignetteFadeProgress <= 0){
				fadingDownVignette = false;
				vignetteFadeProgress = 0;
				vignette.enabled = false;
				colorCurves.enabled = false;
			} else {
				vignette.intensity = maxVignette * vignetteFadeProgress;
				colorCurves.saturation = Mathf.Lerp(startCurveSaturation, goalCurveSaturation, vignetteFadeProgress);

				colorCurves.redChannel = LerpAnimationCurves(startRCurve, goalRCurve, vignetteFadeProgress);
				colorCurves.greenChannel = LerpAnimationCurves(startGCurve, goalGCurve, vignetteFadeProgress);
				colorCurves.blueChannel = LerpAnimationCurves(startBCurve, goalBCurve, vignetteFadeProgress);
			
				colorCurves.UpdateParameters();
			}
		}

		// These are copies of the flags taken at the start of the loop; index order frost, snow,
		// rain, wind matches both switches below. A fade up takes precedence over a fade down for
		// the same group.
		bool[] upBools = {fadingUpFrostOverlay, fadingUpSnowOverlay, fadingUpRainOverlay, fadingUpWindOverlay};
		bool[] downBools = {fadingDownFrostOverlay, fadingDownSnowOverlay, fadingDownRainOverlay, fadingDownWindOverlay};
		for (int i = 0; i < 4; i++){
			if (upBools[i]){
				RawImage[] overlays = null;
				SpriteRenderer[] overlaySprites = null;
				float maxOverlayOpacity = 0;
				float overlayFadeProgress = 0;

				// Each case advances its own static progress and then loads that group's arrays
				// and limits into locals so the alpha code below is shared.
				switch(i){
					case 0:
						frostOverlayFadeProgress += Time.deltaTime * overlayFadeSpeed;
						if (frostOverlayFadeProgress >= 1){
							fadingUpFrostOverlay = false;
							frostOverlayFadeProgress = 1;
						}

						overlays = instance.frostOverlays;
						overlaySprites = instance.frostOverlaySprites;
						maxOverlayOpacity = frostOverlayMaxOpacity;
						overlayFadeProgress = frostOverlayFadeProgress;

						break;
					case 1:
						snowOverlayFadeProgress += Time.deltaTime * overlayFadeSpeed;
						if (snowOverlayFadeProgress >= 1){
							fadingUpSnowOverlay = false;
							snowOverlayFadeProgress = 1;
						}

						overlays = instance.snowOverlays;
						overlaySprites = instance.snowOverlaySprites;
						maxOverlayOpacity = snowOverlayMaxOpacity;
						overlayFadeProgress = snowOverlayFadeProgress;
						
						break;
					case 2:
						rainOverlayFadeProgress += Time.deltaTime * overlayFadeSpeed;
						if (rainOverlayFadeProgress >= 1) {
							fadingUpRainOverlay = false;
							rainOverlayFadeProgress = 1;
						}
						
						overlays = instance.rainOverlays;
						overlaySprites = instance.rainOverlaySprites;
						maxOverlayOpacity = rainOverlayMaxOpacity;
						overlayFadeProgress = rainOverlayFadeProgress;

						break;
					case 3:
						windOverlayFadeProgress += Time.deltaTime * overlayFadeSpeed;
						if (windOverlayFadeProgress >= 1){
							fadingUpWindOverlay = false;
							windOverlayFadeProgress = 1;
						}
						
						overlays = instance.windOverlays;
						overlaySprites = instance.windOverlaySprites;
						maxOverlayOpacity = windOverlayMaxOpacity;
						overlayFadeProgress = windOverlayFadeProgress;

						break;
				}

				// Only alpha changes: maximum opacity times progress, so a maximum of 0.8 at
				// progress 0.25 gives 0.2.
				foreach (RawImage overlay in overlays){
					overlay.color = new Color(
						overlay.color.r,
						overlay.color.g,
						overlay.color.b,
						maxOverlayOpacity * overlayFadeProgress
					);
				}

				// Sprites use the maximum taken from the group's first RawImage, not their own
				// starting alpha.
				foreach (SpriteRenderer overlaySprite in overlaySprites){
					overlaySprite.color = new Color(
						overlaySprite.color.r,
						overlaySprite.color.g,
						overlaySprite.color.b,
						maxOverlayOpacity * overlayFadeProgress
					);
				}

			} else if (downBools[i]){
				RawImage[] overlays = null;
				SpriteRenderer[] overlaySprites = null;
				float maxOverlayOpacity = 0;
				float overlayFadeProgress = 0;
				// Cleared when the fade ends, because the group is hidden by deactivating the
				// first RawImage's GameObject instead of writing a zero alpha; FadeUpOverlay
				// checks that object's activeSelf to see if the group is visible.
				bool updateAlpha = true;

				switch(i){
					case 0:
						frostOverlayFadeProgress -= Time.deltaTime * overlayFadeSpeed;
						if (frostOverlayFadeProgress <= 0){
							fadingDownFrostOverlay = false;
							frostOverlayFadeProgress = 0;
							instance.frostOverlays[0].gameObject.SetActive(false);
							updateAlpha = false;
						}
						overlays = instance.frostOverlays;
						overlaySprites = instance.frostOverlaySprites;
						maxOverlayOpacity = frostOverlayMaxOpacity;
						overlayFadeProgress = frostOverlayFadeProgress;
						break;
					case 1:
						snowOverlayFadeProgress -= Time.deltaTime * overlayFadeSpeed;
						if (snowOverlayFadeProgress <= 0){
							fadingDownSnowOverlay = false;
							snowOverlayFadeProgress = 0;
							instance.snowOverlays[0].gameObject.SetActive(false);
							updateAlpha = false;
						}
						overlays = instance.snowOverlays;
						overlaySprites = instance.snowOverlaySprites;
						maxOverlayOpacity = snowOverlayMaxOpacity;
						overlayFadeProgress = snowOverlayFadeProgress;
						break;
					case 2:
						rainOverlayFadeProgress -= Time.deltaTime * overlayFadeSpeed;
						if (rainOverlayFadeProgress <= 0){
							fadingDownRainOverlay = false;
							rainOverlayFadeProgress = 0;
							instance.rainOverlays[0].gameObject.SetActive(false);
							updateAlpha = false;
						}
						overlays = instance.rainOverlays;
						overlaySprites = instance.rainOverlaySprites;
						maxOverlayOpacity = rainOverlayMaxOpacity;
						overlayFadeProgress = rainOverlayFadeProgress;
						break;
					case 3:
						windOverlayFadeProgress -= Time.deltaTime * overlayFadeSpeed;
						if (windOverlayFadeProgress <= 0){
							fadingDownWindOverlay = false;
							windOverlayFadeProgress = 0;
							instance.windOverlays[0].gameObject.SetActive(false);
							updateAlpha = false;
						}
						overlays = instance.windOverlays;
						overlaySprites = instance.windOverlaySprites;
						maxOverlayOpacity = windOverlayMaxOpacity;
						overlayFadeProgress = windOverlayFadeProgress;
						break;
				}

				if (updateAlpha){
					foreach (RawImage overlay in overlays){
					overlay.color = new Color(
						overlay.color.r,
						overlay.color.g,
						overlay.color.b,
						maxOverlayOpacity * overlayFadeProgress
					);
				}

				foreach (SpriteRenderer overlaySprite in overlaySprites){
					overlaySprite.color = new Color(
						overlaySprite.color.r,
						overlaySprite.color.g,
						overlaySprite.color.b,
						maxOverlayOpacity * overlayFadeProgress
					);
				}
				}
			}
		}
	}

	/// <summary>
	/// Public way to fade out every effect and end the gameplay change at once.
	/// </summary>
	public static void Reset(){
		instance.FadeDownAndDeactivateAll();
	}

	/// <summary>
	/// Builds a new curve by lerping each keyframe's time, value and tangents by index; for
	/// example, a key value going from 0 to 1 at progress 0.3 gives 0.3. On a keyframe count
	/// mismatch it logs an error and returns null.
	/// </summary>
	AnimationCurve LerpAnimationCurves(AnimationCurve startCurve, AnimationCurve goalCurve, float progress){
		if (startCurve.keys.Length != goalCurve.keys.Length){
			Debug.LogError("Calling LerpAnimationCurves using curves with mismatching number of Keyframes. Lerp process requires equal sets");
			return null;
		}

		Keyframe[] startKeys = startCurve.keys;
		Keyframe[] goalKeys = goalCurve.keys;

		Keyframe[] keys = new Keyframe[startKeys.Length];

		for (int i = 0; i < keys.Length; i++){
			keys[i] = new Keyframe(
				Mathf.Lerp(startKeys[i].time, goalKeys[i].time, progress),
				Mathf.Lerp(startKeys[i].value, goalKeys[i].value, progress),
				Mathf.Lerp(startKeys[i].inTangent, goalKeys[i].inTangent, progress),
				Mathf.Lerp(startKeys[i].outTangent, goalKeys[i].outTangent, progress)
			);
		}

		AnimationCurve lerpedCurve = new AnimationCurve(keys);

		return lerpedCurve;
	}

	static void FadeUpOverlay(WeatherConditionsEnum weatherType){
		// The active state of each group's first overlay object tells whether that group is
		// currently visible.
		bool frostBoolUp = instance.frostOverlays[0].gameObject.activeSelf;
		bool snowBoolUp = instance.snowOverlays[0].gameObject.activeSelf;
		bool rainBoolUp = instance.rainOverlays[0].gameObject.activeSelf;
		bool windBoolUp = instance.windOverlays[0].gameObject.activeSelf;
		switch (weatherType){
			case WeatherConditionsEnum.Frost:
				// A hidden group restarts from progress 0 with its RawImages set to zero alpha
				// before it can render; a visible group mid fade-down keeps its progress and
				// reverses, so there is no jump. Sprites are not reset here and pick up their
				// alpha on the next Update.
				if (!frostBoolUp){
					frostOverlayFadeProgress = 0;
					instance.frostOverlays[0].gameObject.SetActive(true);
					foreach (RawImage overlay in instance.frostOverlays){
						overlay.color = new Color(
							overlay.color.r,
							overlay.color.g,
							overlay.color.b,
							frostOverlayMaxOpacity * frostOverlayFadeProgress
						);
					}
				}

				fadingUpFrostOverlay = true;
				fadingDownFrostOverlay = false;

				if (snowBoolUp){
					fadingUpSnowOverlay = false;
					fadingDownSnowOverlay = true;
				}
				if (rainBoolUp){
					fadingUpRainOverlay = false;
					fadingDownRainOverlay = true;
				}
				if (windBoolUp){
					fadingUpWindOverlay = false;
					fadingDownWindOverlay = true;
				}
				break;
			case WeatherConditionsEnum.Rain:
				if (!rainBoolUp){
					rainOverlayFadeProgress = 0;
					instance.rainOverlays[0].gameObject.SetActive(true);
					foreach (RawImage overlay in instance.rainOverlays){
						overlay.color = new Color(
							overlay.color.r,
							overlay.color.g,
							overlay.color.b,
							rainOverlayMaxOpacity * rainOverlayFadeProgress
						);
					}
				}

				fadingUpRainOverlay = true;
				fadingDownRainOverlay = false;
				
				if(snowBoolUp){
					fadingUpSnowOverlay = false;
					fadingDownSnowOverlay = true;
				}
				if (frostBoolUp){
					fadingUpFrostOverlay = false;
					fadingDownFrostOverlay = true;
				}
				if (windBoolUp){
					fadingUpWindOverlay = false;
					fadingDownWindOverlay = true;
				}
				
				break;
			case WeatherConditionsEnum.Snow:

				if (!snowBoolUp){
					snowOverlayFadeProgress = 0;
					instance.snowOverlays[0].gameObject.SetActive(true);
					foreach (RawImage overlay in instance.snowOverlays){
						overlay.color = new Color(
							overlay.color.r,
							overlay.color.g,
							overlay.color.b,
							snowOverlayMaxOpacity * snowOverlayFadeProgress
						);
					}
				}

				fadingUpSnowOverlay = true;
				fadingDownSnowOverlay = false;
				
				if (frostBoolUp){
					fadingUpFrostOverlay = false;
					fadingDownFrostOverlay = true;
				}
				if (rainBoolUp){
					fadingUpRainOverlay = false;
					fadingDownRainOverlay = true;
				}
				if (windBoolUp){
					fadingUpWindOverlay = false;
					fadingDownWindOverlay = true;
				}
				break;
			case WeatherConditionsEnum.Wind:
				if (!windBoolUp){
					windOverlayFadeProgress = 0;
					instance.windOverlays[0].gameObject.SetActive(true);
					foreach (RawImage overlay in instance.windOverlays){
						overlay.color = new Color(
							overlay.color.r,
							overlay.color.g,
							overlay.color.b,
							windOverlayMaxOpacity * windOverlayFadeProgress
						);
					}
				}

				fadingUpWindOverlay = true;
				fadingDownWindOverlay = false;
				
				if(snowBoolUp){
					fadingUpSnowOverlay = false;
					fadingDownSnowOverlay = true;
				}
				if (rainBoolUp){
					fadingUpRainOverlay = false;
					fadingDownRainOverlay = true;
				}
				if (frostBoolUp){
					fadingUpFrostOverlay = false;
					fadingDownFrostOverlay = true;
				}
				break;

		}
	}

	/// <summary>
	/// Hidden groups are flagged too; their progress is already 0, so the next Update just ends the
	/// fade and deactivates them again.
	/// </summary>
	static void FadeDownOverlays(){
		fadingUpFrostOverlay = false;
		fadingDownFrostOverlay = true;
		fadingUpSnowOverlay = false;
		fadingDownSnowOverlay = true;
		fadingUpRainOverlay = false;
		fadingDownRainOverlay = true;
		fadingUpWindOverlay = false;
		fadingDownWindOverlay = true;
	}

	/// <summary>
	/// If the vignette is still enabled during a fade-down, the fade reverses from the current
	/// progress instead of restarting at zero.
	/// </summary>
	static void FadeUpVignette(){
		if (!instance.vignette.enabled){
			instance.vignette.intensity = 0;
			vignetteFadeProgress = 0;
			instance.vignette.enabled = true;
		}
		fadingUpVignette = true;
		fadingDownVignette = false;
	}

	static void FadeDownVignette(){
		fadingUpVignette = false;
		fadingDownVignette = true;
	}

	/// <summary>
	/// Order matters: DeactivateAll flags every overlay to fade down and undoes the previous
	/// gameplay change, then FadeUpOverlay overrides the chosen group's flags to fade up.
	/// </summary>
	public static void PickedUp(WeatherConditionsEnum weatherCondition) {
		// Make sure we start from nothing, and then add on the new weather condition
		DeactivateAll();
		// Drops any pending timer so the new condition gets its full duration; the method is named
		// as a string here and in Invoke, so renaming it requires changing both.
		instance.CancelInvoke("FadeDownAndDeactivateAll");

		float duration = 0;
		switch(weatherCondition){
			case WeatherConditionsEnum.Frost:
				duration = FrostDuration;
				// The start curves stay as captured in Start, so if the vignette is mid-fade the
				// colors move straight to the new goal at the current progress.
				goalCurveSaturation = instance.frostColorSaturation;
				goalRCurve = instance.frostRGB[0];
				goalGCurve = instance.frostRGB[1];
				goalBCurve = instance.frostRGB[2];
				FadeUpOverlay(WeatherConditionsEnum.Frost);
				ActivateFrost();
				break;
			case WeatherConditionsEnum.Rain:
				duration = RainDuration;
				goalCurveSaturation = instance.rainColorSaturation;
				goalRCurve = instance.rainRGB[0];
				goalGCurve = instance.rainRGB[1];
				goalBCurve = instance.rainRGB[2];
				FadeUpOverlay(WeatherConditionsEnum.Rain);
				ActivateRain();
				break;
			case WeatherConditionsEnum.Snow:
				duration = SnowDuration;
				goalCurveSaturation = instance.snowColorSaturation;
				goalRCurve = instance.snowRGB[0];
				goalGCurve = instance.snowRGB[1];
				goalBCurve = instance.snowRGB[2];
				FadeUpOverlay(WeatherConditionsEnum.Snow);
				ActivateSnow();
				break;
			case WeatherConditionsEnum.Wind:
				duration = WindDuration;
				goalCurveSaturation = instance.windColorSaturation;
				goalRCurve = instance.windRGB[0];
				goalGCurve = instance.windRGB[1];
				goalBCurve = instance.windRGB[2];
				FadeUpOverlay(WeatherConditionsEnum.Wind);
				ActivateWind();
				break;
			// Returns before the vignette and timer are touched, so an undefined value ends the
			// previous weather without starting a new one.
			default:
				return;
		}

		FadeUpVignette();
		instance.colorCurves.enabled = true;
		
		// On the test track no timer is set, so the condition lasts until the next PickedUp or
		// Reset.
		if (!Settings.usingTestTrack){
		instance.Invoke("FadeDownAndDeactivateAll", duration);
		}
	}

	/// <summary>
	/// Called through Invoke by name after the duration, and directly by Reset.
	/// </summary>
	void FadeDownAndDeactivateAll(){
		FadeDownVignette();
		DeactivateAll();
	}

	static void DeactivateAll(){
		// The else-if chain undoes only the first active condition it finds, which is enough while
		// at most one is active.
		if (rainActive){
        instance.DeActivateRain();
    	} else if (snowActive) {
        instance.DeActivateSnow();
    	} else if (windActive) {
        instance.DeActivateWind();
    	} else if (frostActive) {
        instance.DeActivateFrost();
    	}

		FadeDownOverlays();
	}

	static void ActivateFrost() {
    	// The guard makes a second call while frost is active change nothing; on the test track
    	// the speed change is skipped, but DeActivateFrost still calls NormalSpeed.
    	if (!frostActive) {
			DebugConsole.Log("Activating frost");

        	frostActive = true;
			if (!Settings.usingTestTrack){
				PathfinderAI.IncreaseSpeed();
			}
    	}
	}

	void DeActivateFrost() {
			// Not guarded: it resets the flag and speed whether or not frost was active.
			frostActive = false;
        	PathfinderAI.NormalSpeed();
			DebugConsole.Log("DeActivating frost");
	}

	static void ActivateRain() {
    	if (!rainActive) {
			DebugConsole.Log("Activating rain");

        	rainActive = true;
			// Only rain changes the fall time through ReduceFallTime; snow uses IncreaseFallTime,
			// and both are undone by NormalFallTime.
			RotateBlock.ReduceFallTime();
    	}
	}

	void DeActivateRain() {
			rainActive = false;

			RotateBlock.NormalFallTime();

			DebugConsole.Log("DeActivating rain");
	}

	static void ActivateSnow() {
    	if (!snowActive) {
			DebugConsole.Log("Activating snow");
        	snowActive = true;
			// Snow alone passes a duration to RotateBlock, using the static SnowDuration rather
			// than the value PickedUp schedules with.
			RotateBlock.IncreaseFallTime(WeatherManager.SnowDuration);
    	}
	}

	void DeActivateSnow() {
			snowActive = false;

			RotateBlock.NormalFallTime();

			DebugConsole.Log("DeActivating snow");
	}

	static void ActivateWind() {
    	// As with frost, the speed change is skipped on the test track but undone unconditionally
    	// by DeActivateWind.
    	if (!windActive) {
			DebugConsole.Log("Activating wind");

        	windActive = true;
			if (!Settings.usingTestTrack){
				PathfinderAI.ReduceSpeed();
			}
    	}
	}

	void DeActivateWind() {
			// Frost and wind both restore PathfinderAI through the same NormalSpeed call.
			windActive = false;

        	PathfinderAI.NormalSpeed();

			DebugConsole.Log("DeActivating wind");
	}
}
