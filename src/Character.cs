/*
 * Runs one selectable character. Setup must run first: it caches components and the shared audio
 * listener, then either unlocks the character (from a stored flag or the test-track setting) or
 * hides it behind a darkened egg. Hatching runs as a timed chain: BeginHatchingAnimation brightens
 * and moves the egg, then Unlock destroys it, parents the character under a rotating dummy and
 * schedules the reveal and growth, and finally GrowFromEgg restores the saved parent and pose.
 * Activate and Deactivate switch between a physics-driven character on layer 0 that carries the
 * audio listener and a kinematic one on layer 5 with its button shown.
 */
using UnityEngine;
using System.Collections;
using Spriter2UnityDX;
using System.Collections.Generic;

[System.Serializable]
public class Character : MonoBehaviour{
	/// <summary>
	/// Easing rates for GrowFromEgg: each 0.01s step adds 0.01 plus a tenth of the remaining
	/// distance, so progress 0.01 becomes 0.01 + 0.01 + 0.099 = 0.119.
	/// </summary>
	private static float CONSTANT_SCALING_FROM_EGG = 0.01f, RELATIVE_SCALING_FROM_EGG = 0.1f;
	public static Vector3 startPosition = Vector3.up, startRotation = new Vector3(45f, 45f, 0f);

	public string displayName;

	public enum EggColour{Yellow, Blue, Green, Pink, Purple}
	public EggColour eggIndex;

	public GameObject[] eggPrefabs;
	private SpriteRenderer eggInstance;
	
	public string internalName;
	public int cost;
	public float voicePitch = 1f;
	public bool locked = true;
	public ThemeManager.Themes theme;
	
	public GameObject currencyPrefab;
	public string currencyNamePlural;
	public Color currencySpecialColor = Color.white;
	
	public Sprite shareFace;

	private PathfinderAI pathfinder;
	private Animator anim;
	private Collider col;
	private Rigidbody rb;

	private GameObject button;
	private EntityRenderer entityRenderer;
	private CharacterButton characterButton;

	private float spriteColor = 1f, preBurnSpeed;
	private float eggFadeProgress;
	private Vector3 startEggPosition, startEggScale;
	/// <summary>
	/// Local position and scale the egg reaches when FadeUpEgg ends.
	/// </summary>
	private Vector3 goalEggLocalPosition = new Vector3(0f, 2.52f, 0f), goalEggLocalScale = new Vector3(0.8981706f, 0.8981706f, 0.8981706f);
	
	public static Character instance;
	private static Transform audioListener;

	public void Setup(){
		if(audioListener == null)
			audioListener = SoundSystem.instance.audioListener.transform;

		pathfinder = GetComponent<PathfinderAI>();
		anim = GetComponentInChildren<Animator>();
		col = GetComponent<Collider>();
		rb = GetComponent<Rigidbody>();
		button = GetComponentInChildren<CharacterButton>().gameObject;
		entityRenderer = GetComponentInChildren<EntityRenderer>();

		if(locked){
			// GetInt returns 0 when the key is absent, so a character that was never unlocked
			// stays locked.
			int unlocked = PlayerPrefs.GetInt(internalName + "_unlocked");
			if(unlocked == 1 || Settings.usingTestTrack){
				locked = false;
				UnlockImmediate();
			}
		}

		if(locked){
			// The egg prefab is picked by the enum ordinal, so eggPrefabs needs one entry per
			// EggColour in enum order. The character is made fully transparent until it hatches.
			eggInstance = Instantiate(eggPrefabs[(int)eggIndex], transform).GetComponent<SpriteRenderer>();
			eggInstance.color = new Color(0.1f, 0.1f, 0.1f, 1f);
			entityRenderer.Color = new Color(1f, 1f, 1f, 0f);
		}
	}

	public void BeginHatchingAnimation(){
		eggFadeProgress = 0.01f;
		startEggPosition = eggInstance.transform.localPosition;
		startEggScale = eggInstance.transform.localScale;
		// Needs the egg made by Setup, so it only works on a character that was locked at setup.
		StartCoroutine("FadeUpEgg");
	}

	private IEnumerator FadeUpEgg(){
		do{
			yield return new WaitForSeconds(0.01f);
			// Growth speeds up as it goes, since each step adds 0.004 plus 6.5% of the current
			// value: 0.01 becomes 0.01465. Snapping to 1 past 0.99 makes the loop end exactly on
			// the goal values.
			eggFadeProgress += 0.004f + eggFadeProgress * 0.065f;
			if(eggFadeProgress > 0.99f)
				eggFadeProgress = 1f;

			eggInstance.color = new Color(eggFadeProgress, eggFadeProgress, eggFadeProgress);
			eggInstance.transform.localPosition = Vector3.Lerp(startEggPosition, goalEggLocalPosition, eggFadeProgress);
			eggInstance.transform.localScale = Vector3.Lerp(startEggScale, goalEggLocalScale, eggFadeProgress);
		}while(eggFadeProgress < 1f);

		// After the egg is fully bright, waits one second, hides this character's button and hands
		// the animation to Charousel.
		yield return new WaitForSeconds(1f);
		characterButton.Hide();
		Charousel.BeginHatchingAnimation();
	}

	public int GetEggIndex(){
		return (int)eggIndex;
	}

	public void Jump(){
		rb.AddForce(Vector3.up * 2f, ForceMode.VelocityChange);
	}

	private void UnlockImmediate(){
		locked = false;
		entityRenderer.Color = Color.white;
	}

	public void Unlock(){
		Destroy(eggInstance.gameObject);

		// Keeps the real scale as the target, because the character is shrunk to 60% below and
		// grown back in GrowFromEgg.
		goalLocalScale = transform.localScale;
		PlayerPrefs.SetInt(internalName + "_unlocked", 1);

		Transform rotationDummy = Charousel.instance.eggRotationDummy.transform;
		rotationDummy.transform.position = transform.position;
		rotationDummy.transform.localPosition -= new Vector3(0f, 60f, 0f);
		// Saves the pose and parent so GrowFromEgg can put the character back after the rotation.
		positionPreRotation = transform.position;
		rotationPreRotation = transform.eulerAngles;
		parentPreRotation = transform.parent;
		// Index 0 is the dummy's own transform, so this takes the next transform in its hierarchy.
		transform.SetParent(rotationDummy.gameObject.GetComponentsInChildren<Transform>()[1]);
		Charousel.instance.eggRotationDummy.SetTrigger("StartRotating");

		transform.localScale = goalLocalScale * 0.6f;
		SetLayer(12);
		// UnlockImmediate fires at 1.6s and makes the sprites visible; RevealFromEgg fires at
		// 4.5s. Walk calls CancelInvoke, so calling it before then drops both.
		Invoke("RevealFromEgg", 4.5f);
		Invoke("UnlockImmediate", 1.6f);
	}

	private Vector3 goalLocalScale, positionPreRotation, rotationPreRotation;
	private Transform parentPreRotation;

	private void RevealFromEgg(){
		characterButton.Unlock();
		characterButton.Show();
		StartCoroutine("GrowFromEgg");
	}

	private IEnumerator GrowFromEgg(){
		float progress = 0.01f;
		var startLocalScale = transform.localScale;
		// Overshoots to 110% of the real scale, then settles back to it.
		var maxLocalScale = goalLocalScale * 1.1f;

		yield return new WaitForSeconds(1.8f);

		while(progress < 1f){
			yield return new WaitForSeconds(0.01f);
			progress += CONSTANT_SCALING_FROM_EGG + (1f - progress) * RELATIVE_SCALING_FROM_EGG;
			if(progress > 0.99f)
				progress = 1f;
			
			transform.localScale = Vector3.Lerp(startLocalScale, maxLocalScale, progress);
		}

		while(progress > 0f){
			yield return new WaitForSeconds(0.01f);
			// Shrinks at twice the rate, with steps that grow as progress falls: 0.02 at the start
			// and up to 0.22 near zero. Here progress 0 means the real scale.
			progress -= 2f * (CONSTANT_SCALING_FROM_EGG + (1f - progress) * RELATIVE_SCALING_FROM_EGG);
			if(progress < 0.01)
				progress = 0f;

			transform.localScale = Vector3.Lerp(goalLocalScale, maxLocalScale, progress);
		}

		Walk();
		transform.SetParent(parentPreRotation);
		transform.position = positionPreRotation;
		transform.eulerAngles = rotationPreRotation;
	}

    public void Walk(){
		// Clears every pending Invoke, including a queued DisableAnim or Burn. Locked characters
		// are not animated.
		CancelInvoke();
		if(locked)
			return;

		anim.enabled = true;
		anim.speed = PathfinderAI.animSpeed * 0.5f;
		anim.Play("frontright");
    }

    public void StopWalking(){
		anim.Play("idlefrontright");
		// The short delay lets the idle pose apply before the animator is switched off.
		Invoke("DisableAnim", 0.1f);
    }

    public PathfinderAI GetPathfinder(){
		return pathfinder;
    }

    public string GetName(){
		return displayName;
    }

	public int GetCost(){
		return cost;
	}

	public void SetCharacterButton(CharacterButton button){
		characterButton = button;
	}

	public CharacterButton GetCharacterButton(){
		return characterButton;
	}

	private void DisableAnim(){
		anim.enabled = false;
	}

    public void SetLayer(int layer){
		Transform[] children = GetComponentsInChildren<Transform>();
		foreach(Transform child in children)
			child.gameObject.layer = layer;
    }

    /// <summary>
    /// Makes this the playable character: resets its pose and 0.075 scale, turns physics on from
    /// rest, moves the audio listener onto it and sets it as the static instance.
    /// </summary>
    public void Activate(bool setPosition = true){		
		CancelInvoke();
		SetLayer(0);
		transform.parent = null;
		if(setPosition)
			transform.position = startPosition * 5f;
		transform.eulerAngles = startRotation;
		transform.localScale = Vector3.one * 0.075f;
		anim.enabled = true;
		anim.Play("idlefrontright");
		col.isTrigger = false;
		rb.useGravity = true;
		rb.isKinematic = false;
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		characterButton.HideCurrency();
		button.SetActive(false);
		SoundSystem.SetCharacterPitch(voicePitch);

		audioListener.SetParent(transform);
		audioListener.localPosition = Vector3.zero;
		instance = this;
    }

    /// <summary>
    /// Deactivate leaves the static instance unchanged.
    /// </summary>
    public void Deactivate(){
		Transform[] children = GetComponentsInChildren<Transform>();
		SetLayer(5);
		pathfinder.enabled = false;
		anim.enabled = false;
		col.isTrigger = true;
		rb.useGravity = false;
		rb.isKinematic = true;
		button.SetActive(true);
		audioListener.SetParent(null);
		audioListener.localPosition = Vector3.zero;
    }

	public void BurnUp(){
		// Saves the speed before Burn sets it to zero, so RestoreColours can bring it back.
		preBurnSpeed = anim.speed;
		SoundSystem.PlayCharacterNoise(-1);
		Burn();
	}

	private void Burn(){
		anim.speed = 0f;
		// Burn calls itself again every 0.01s, darkening by 0.01 each time until the 0.25 floor,
		// which takes 75 steps from full colour.
		spriteColor -= 0.01f;
		if(spriteColor <= 0.25f)
			spriteColor = 0.25f;
		else
			Invoke("Burn", 0.01f);
		Color color = new Color(spriteColor, spriteColor, spriteColor, 1f);
		entityRenderer.Color = color;
	}

    public void RestoreColours(){
		CancelInvoke("Burn");
		spriteColor = 1f;
		Color color = new Color(1, 1, 1, 1f);
		entityRenderer.Color = color;
		anim.speed = preBurnSpeed;
    }

    public void OnTriggerEnter(Collider col){
		if(col.gameObject.tag == "Lava")
			pathfinder.TouchedLava();
    }
}
