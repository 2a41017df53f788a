/*
 * Runs a swipeable carousel of character models that pans down from the sky, lets the player
 * choose the active character and hatches a random locked one for currency. Start builds one slot
 * per enabled character, restores the saved choice and begins hidden. The static Show and Hide
 * only set pan flags, and Update turns them into a pan that swaps the currency text and active
 * character in or out at the midpoint. Otherwise Update handles touch as a drag, a fling with
 * friction or a snap to a slot, using the swipe average that FixedUpdate keeps. A hatch runs from
 * UnlockRandomCharacter through the snap, UnlockCharacter, EndHatch and FadeSpotlight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Charousel : MonoBehaviour, OnClickable, OnAlsoClickable
{
    /// <summary>
    /// Height in carousel-local units at which the carousel waits while hidden; Start also raises
    /// the camera by a hundredth of it, so the default 600 lifts the camera 6 units.
    /// </summary>
    public float xPositionInSky = 600;
    public Animator eggRotationDummy;
    public GameObject newCharacterButtonParticles;
    public Animation newCharacterButtonAnimator;
    public UnityEngine.UI.RawImage spotlightOverlay;
    public EggCrack[] eggCracks;
    private EggCrack eggCrack;

    public float revealSpeed;
    public float minRevealSpeed;

    public GameObject clouds;
    public GameObject movableCharousel;
    public GameObject characterContainer;
    public float spacing;
    
    public static int characterIndex = 0;

    [HideInInspector]
    public List<ReorderableCharacter> reorderableCharacters;

    /// <summary>
    /// Difference between maxScale and minScale on each axis; HandleScale adds a fraction of it to
    /// baseScale for the one or two characters nearest the centre.
    /// </summary>
    private Vector3 scaleRange;
    
    /// <summary>
    /// Slot currently centred or being snapped to, as opposed to activeIndex, the character chosen
    /// for play and saved in PlayerPrefs.
    /// </summary>
    private int focusedIndex;
    private int activeIndex;
    /// <summary>
    /// Set once the reveal passes its midpoint and the currency text and active character have been
    /// moved into the carousel; the hide pan undoes both at its own midpoint, and the flag keeps
    /// either swap from running twice.
    /// </summary>
    private bool showingActiveCharacter;
    private Vector3 positionInSky;
    private Vector3 cameraPositionInSky;
    private Transform mainCam;
    private Vector3 cameraStartPos;

    private Character[] characters;
    private float minX;
    private float maxX;
    /// <summary>
    /// Time.time when the current touch began; CharacterPressed accepts a press only within 0.2
    /// seconds of it, so the end of a drag is not read as a tap.
    /// </summary>
    private double holdingTime;
    private bool holding;
    private float startX;
    private float startTouchX;
    /// <summary>
    /// Container x the snap moves toward; JumpToIndex always sets it to a multiple of -spacing.
    /// </summary>
    private float goalXPos;
    private bool snapping;
    private float velocity;
    private bool flying;
    private Vector3 baseScale;

    public float minSnapPerSecond = 5;
    public float snapSpeed = 10;
    public float physicsThreshold = 50;
    public float maxVelocity = 200;
    public float minVelocity = 20;
    public float velocityMult = 1;
    public float friction = 10;
    public float minScale = 20;
    public float maxScale = 40;

    public static Charousel instance;

    /// <summary>
    /// Pan state shared with the static Show and Hide; panProgress runs from 0 to 1 across a pan,
    /// and the shown code never sets revealing and hiding together.
    /// </summary>
    static private bool revealing;
    static private bool hiding;
    static private bool hatching;
    static private float panProgress;

    public static int BASE_NEW_CHARACTER_COST = 50;
    static private int characterCostIncrement = 15;

    /// <summary>
    /// Smoothed horizontal touch movement per FixedUpdate step, used on release to choose between a
    /// fling and an immediate snap.
    /// </summary>
    float averageSwipeDelta;
    float lastTouchX;

    GameObject gameUI;
    GameObject currencyTextContainer;
    Vector3 currencyTextGameLocalPosition;
    Vector3 currencyTextCharouselLocalPosition = new Vector3(0, 250, 680);

    /// <summary>
    /// True from the moment a hatch starts jumping to the chosen egg until the snap gets within 1
    /// unit of it; touch input is ignored meanwhile.
    /// </summary>
    bool jumpingToNew;

    /// <summary>
    /// Locked character picked by UnlockRandomCharacter; it is static so the static
    /// BeginHatchingAnimation and the spotlight fade can reach it.
    /// </summary>
    static Character characterToUnlock;

    void Awake()
    {
        // Static members such as Show, Hide and GetNewCharacterCost all go through this single
        // instance.
        instance = this;
    }
    
    void Start()
    {
        currencyTextContainer = MenuControl.instance.currencyText.gameObject.transform.parent.gameObject;
        mainCam = CameraFollow.instance.transform;

        // The camera position at start is where every hide pan returns it to.
        cameraStartPos = mainCam.position;

        positionInSky = new Vector3(0, xPositionInSky, 0);
        cameraPositionInSky = cameraStartPos + new Vector3(0, xPositionInSky / 100, 0);

        baseScale = new Vector3(minScale, minScale, minScale);
        scaleRange = new Vector3(maxScale, maxScale, maxScale) - baseScale;

        // Only enabled entries become slots, so slot indices count enabled characters only and the
        // saved name is resolved against this filtered list.
        List<ReorderableCharacter> charactersToUse = new List<ReorderableCharacter>();
        foreach (ReorderableCharacter c in reorderableCharacters)
            if (c.isEnabled)
                charactersToUse.Add(c);

        FindActiveChar(charactersToUse);

        // Container x is the negative of the centred slot's x; the limits allow half a slot of
        // overscroll at each end, e.g. spacing 100 and 4 characters give minX -350 and maxX 50.
        minX = -(spacing * (charactersToUse.Count - 0.5f));
        maxX = 0 + spacing * 0.5f;

        characters = new Character[charactersToUse.Count];
        for (int i = 0; i < charactersToUse.Count; i++)
        {
            // Slot i sits at x = i * spacing, which is why an index can be recovered elsewhere as
            // round(x / spacing).
            GameObject child = Instantiate(charactersToUse[i].character.gameObject, characterContainer.transform);
            characters[i] = child.GetComponentInChildren<Character>();
            characters[i].Setup();
            characters[i].Deactivate();

            child.transform.localPosition = new Vector3(i * spacing, -100, 0);

            child.transform.localScale = baseScale;
            child.transform.localEulerAngles = Vector3.zero;
        }

        // Bit of an emergency fix - it seems like players were mysteriously having character indexes set higher than the character array
        if (activeIndex >= characters.Length || characters[activeIndex].locked)
            activeIndex = 0;

        // The active character drives the pathfinder instance and the theme, set here so the game
        // has them before the carousel is ever shown.
        PathfinderAI.SetInstance(characters[activeIndex].GetPathfinder());
        
        ThemeManager.SetThemeIndex((int)characters[activeIndex].theme);

        Settings.UseNewCharactersPoints();
        
        // Starts out hidden without a pan: InstanceHide resets scroll state and layers and
        // deactivates the object shortly after.
        InstanceHide(setPosition: true);
    }

    /// <summary>
    /// Counts unlocked characters starting from -2, so with the defaults 2 unlocked cost 50, 3 cost
    /// 65 and 4 cost 80, while a single unlocked character gives 35.
    /// </summary>
    static public int GetNewCharacterCost()
    {
        int lockedCharacters = -2;
        foreach (Character c in instance.characters)
            if (!c.locked)
                lockedCharacters++;

        return Charousel.BASE_NEW_CHARACTER_COST + lockedCharacters * characterCostIncrement;
    }

    public void FindActiveChar(List<ReorderableCharacter> charactersToUse)
    {
        // An empty string means nothing was saved; both that and a name absent from the enabled
        // list fall back to slot 0.
        string activeCharacterInternalName = PlayerPrefs.GetString("ActiveCharacterInternalName", string.Empty);

        if (activeCharacterInternalName == string.Empty)
            activeIndex = 0;
        else
        {
            int activeCharIndex = -1;
            for (int i = 0; i < charactersToUse.Count; i++)
            {
                ReorderableCharacter c = charactersToUse[i];
                if (c.character.internalName == activeCharacterInternalName)
                {
                    activeCharIndex = i;
                    break;
                }
            }
            if (activeCharIndex == -1)
                activeCharIndex = 0;

            activeIndex = activeCharIndex;
        }

        // Centres the carousel on the active character when it first opens.
        focusedIndex = activeIndex;
    }

    public void BackPressed()
    {
        // Back is ignored while hatching, so the hide pan cannot start mid-hatch.
        if (hatching)
            return;

        // Recentres the container on the active character before the hide pan starts.
        characterContainer.transform.localPosition = new Vector3(-characters[activeIndex].transform.localPosition.x, characterContainer.transform.localPosition.y, characterContainer.transform.localPosition.z);
        Hide();
    }
    
    /// <summary>
    /// Fades the spotlight overlay in, or out after a 4 second wait, in steps every 0.01 s; the
    /// fade out also ends the hatch by clearing hatching and moving the unlocked character to layer
    /// 5.
    /// </summary>
    IEnumerator FadeSpotlight(bool fadingUp)
    {
        if (fadingUp)
        {
            spotlightOverlay.enabled = true;
            spotlightOverlay.color = new Color(1f, 1f, 1f, 0f);
        }
        else
        {
            yield return new WaitForSeconds(4);
            spotlightOverlay.color = new Color(1f, 1f, 1f, 1f);
        }

        float progress = 0;

        while (progress < 1)
        {
            // Each step adds 0.01 plus a share of what remains: from 0 the first step is 0.0175
            // fading up and 0.0325 fading down, so the fade out is the quicker of the two.
            yield return new WaitForSeconds(0.01f);

            // Yep, went a little overboard with my sped-up time ease
            progress += 0.01f + (1 - progress) * (fadingUp ? 0.0075f : 0.0225f);

            if (progress > 1)
                progress = 1;

            // Alpha follows progress when fading up and its complement when fading down; the
            // colour stays white.
            spotlightOverlay.color = new Color(1f, 1f, 1f, (fadingUp ? progress : 1f - progress));
        }

        if (fadingUp)
            instance.spotlightOverlay.enabled = true;
        else
        {
            // Clearing hatching here rather than in EndHatch keeps touch, Back and new unlocks
            // blocked until the spotlight is gone.
            hatching = false;

            instance.spotlightOverlay.enabled = false;
            // Layer 5 is the MiddleGround layer that InstanceShow gives carousel objects.
            characterToUnlock.SetLayer(5);
        }
    }

    /// <summary>
    /// First confirm action of the message frame built in ShowPurchaser; starts a small currency
    /// purchase.
    /// </summary>
    public void OnClick()
    {
        Purchaser.instance.BuySmallCurrency();
    }

    /// <summary>
    /// Second confirm action of the triple frame; plays a rewarded video ad.
    /// </summary>
    public void SecondOnClick()
    {
        AdMobAdControl.PlayVideo();
    }

    public void CharacterPressed(Character character)
    {
        // Presses are ignored during a pan or a fling, and when the touch began more than 0.2 s
        // ago, as after a drag.
        if (hiding || revealing || flying || Time.time - holdingTime > 0.2f)
            return;

        float x = character.transform.localPosition.x;
        // Slot index from the character's x: with spacing 100 a character at x 300 is slot 3.
        int index = (int)Mathf.Round(x / spacing);

        // Snap
        if (index == focusedIndex)
        {
            // The character counts as centred when the container sits within 5 units of -x; an
            // unlocked one is then selected, and a locked one does nothing.
            if (Mathf.Abs(Mathf.Abs(characterContainer.transform.localPosition.x) - x) < 5)
            {
                if (!character.locked)
                {
                    // Copy position
                    SoundSystem.PlayCharacterNoise(-1);
                    characterContainer.transform.localPosition = new Vector3(-x, characterContainer.transform.localPosition.y, characterContainer.transform.localPosition.z);

                    // Pass over the currency properly
                    characters[activeIndex].GetCharacterButton().ShowCurrency();

                    // The old active character's button shows currency again before the index
                    // moves, then the new one hides it, so only one button hides it at a time.
                    activeIndex = index;
                    characters[activeIndex].GetCharacterButton().HideCurrency();

                    PathfinderAI.SetInstance(characters[activeIndex].GetPathfinder());
                    ThemeManager.SetThemeIndex((int)characters[activeIndex].theme);

                    // Saved by internal name so FindActiveChar can find it at the next start even
                    // if the slot order changes.
                    PlayerPrefs.SetString("ActiveCharacterInternalName", characters[activeIndex].internalName);

                    Settings.UseNewCharactersPoints();

                    Hide();
                }

                return;
            }
        }

        // Jump
        JumpToIndex(index);

        // Ending the hold keeps the release branch in Update from running ReleasedScroll or a
        // fling over the jump.
        holding = false;
    }

    /// <summary>
    /// Returned as a non-generic ArrayList, so callers cast its elements back to Character.
    /// </summary>
    public ArrayList GetLockedCharacters()
    {
        ArrayList lockedChars = new ArrayList();

        foreach (Character c in characters)
            if (c.locked)
                lockedChars.Add(c);

        return lockedChars;
    }

    static public void ShowPurchaser(string title)
    {
        // The body quotes the current cost and the active character's plural currency name.
        MessageFrame mf = MessageSystem.Create(false)
            .SetTitle(title)
            .SetBodyText("You need " + GetNewCharacterCost() + " " + PathfinderAI.instance.GetCharacter().currencyNamePlural + " to unlock a new survivor.");

        // With a rewarded video loaded the frame offers free currency as a third option; both
        // options call back into this instance through OnClick and SecondOnClick.
        if (AdMobAdControl.rewardBasedVideo.IsLoaded())
        {
            mf.SetTriple();
            mf.SetConfirmText("Purchase More");
            mf.SetSecondConfirmText("Free " + PathfinderAI.instance.GetCharacter().currencyNamePlural);

            mf.SetOnClickDelegate(instance);
            mf.SetSecondOnClickDelegate(instance);
        }
        else
        {
            mf.SetDouble();
            mf.SetConfirmText("Purchase More");

            mf.SetOnClickDelegate(instance);
        }
    }
    
    /// <summary>
    /// Starts a hatch: with a locked character left and enough points it charges the cost, picks a
    /// random locked character and snaps to it, and the snap branch in Update carries the hatch on
    /// from there.
    /// </summary>
    public void UnlockRandomCharacter()
    {
        if (hatching)
            return;

        ArrayList lockedCharacters = GetLockedCharacters();

        // With nothing left to unlock or too few points a message is shown instead and no currency
        // is taken.
        if (lockedCharacters.Count == 0)
        {
            characters[focusedIndex].Walk();

            MessageSystem.Create(false)
                .SetTitle("Whoops")
                .SetSingle()
                .SetBodyText("\n\n\nYou've already unlocked every character.\n\nCheck again soon for new survivors!");
            
            return;
        }
        else if (Settings.Points < GetNewCharacterCost())
        {
            characters[focusedIndex].Walk();
            ShowPurchaser("Whoops");

            return;
        }

        // Set before charging, so repeat calls return early until the fade out clears it.
        hatching = true;

        GameControl.DownCurrency(GetNewCharacterCost());
        // Currency has just dropped, so the button's enabled look is recomputed.
        ResetNewCharButton();
        
        // The integer Random.Range excludes its upper bound, so any of the Count locked characters
        // can be picked.
        characterToUnlock = (Character)lockedCharacters[Random.Range(0, lockedCharacters.Count)];

        float goToChar = characterToUnlock.transform.localPosition.x;
        int goalIndex = (int)Mathf.Round(goToChar / instance.spacing);
        
        // Makes the snap branch in Update start the spotlight and the character's hatching
        // animation once the container is within 1 unit of this slot.
        instance.jumpingToNew = true;
        instance.characters[instance.focusedIndex].StopWalking();
        instance.JumpToIndex(goalIndex);
    }
    
    /// <summary>
    /// Ends the current egg crack and clears eggCrack, then fades the spotlight out; it runs 5 s
    /// after UnlockCharacter through Invoke.
    /// </summary>
    public void EndHatch()
    {
        eggCrack.EndHatch();
        eggCrack = null;

        StartCoroutine(FadeSpotlight(false));
    }

    /// <summary>
    /// Static entry that unlocks the character picked by UnlockRandomCharacter.
    /// </summary>
    static public void BeginHatchingAnimation()
    {
        instance.UnlockCharacter(characterToUnlock);
    }
    
    public void UnlockCharacter(Character c)
    {
        // If an earlier crack is still running, its pending EndHatch is cancelled and run at once,
        // so it ends before the new one starts.
        if (eggCrack != null)
        {
            CancelInvoke("EndHatch");
            EndHatch();
        }

        // The egg effect is chosen by the character's egg index, which must lie within eggCracks.
        eggCrack = eggCracks[c.GetEggIndex()];
        eggCrack.StartHatch();

        hatching = true;
        Invoke("EndHatch", 5f);

        c.Unlock();
    }
    
    /// <summary>
    /// Static wrapper over the single instance; the pan itself runs in Update.
    /// </summary>
    static public void Show()
    {
        instance.InstanceShow();
    }

    static public void Hide()
    {
        // Update does the actual pan and calls InstanceHide when panProgress passes 1; a pan in
        // still running turns back from where it is.
        panProgress = revealing ? 1 - panProgress : 0;
        revealing = false;
        hiding = true;
    }

    /// <summary>
    /// The new-character button animates and shows particles only when the cost is affordable and a
    /// locked character remains; otherwise its rotation is reset to rest.
    /// </summary>
    static private void ResetNewCharButton()
    {
        bool clickable = Settings.Points >= GetNewCharacterCost();
        if (clickable)
        {
            ArrayList lockedCharacters = instance.GetLockedCharacters();
            if (lockedCharacters.Count == 0)
                clickable = false;
        }

        instance.newCharacterButtonAnimator.enabled = clickable;
        instance.newCharacterButtonParticles.SetActive(clickable);
        if (!clickable)
            instance.newCharacterButtonAnimator.gameObject.transform.localEulerAngles = Vector3.zero;
    }

    void InstanceShow()
    {
        ResetNewCharButton();

        gameObject.SetActive(true);
        clouds.SetActive(true);

        focusedIndex = activeIndex;
        // The container starts centred on the active character: slot i sits at i * spacing, so the
        // container goes to -i * spacing.
        characterContainer.transform.localPosition = new Vector3(-focusedIndex * spacing, this.transform.localPosition.y, this.transform.localPosition.z);

        // Every child except those on layer 10 moves to MiddleGround for the carousel view;
        // InstanceHide moves them to layer 9.
        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
            if (t.gameObject.layer != 10) // Invisible
                t.gameObject.layer = 5; // MiddleGround

        // The carousel starts up in the sky, and Update lerps it down to zero as panProgress
        // rises.
        movableCharousel.transform.localPosition = positionInSky;

        panProgress = 0;
        revealing = true;
        hiding = false;
    }

    /// <summary>
    /// Puts the carousel in its hidden state: it stops scrolling, resets the pathfinder, moves
    /// children to the transition layer and deactivates the object 0.05 s later; setPosition false
    /// marks the end of a hide pan and also locks the camera onto its target.
    /// </summary>
    void InstanceHide(bool setPosition = true)
    {
        snapping = false;
        flying = false;
        holding = false;

        PathfinderAI.Reset(setPosition);

        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
            if (t.gameObject.layer != 10) // Invisible
                t.gameObject.layer = 9; // MiddleGroundTransition

        if (!setPosition)
            CameraFollow.instance.LockOntoTarget(true, true);

        MenuControl.instance.CharouselHidden();

        // This is so the physics engine has enough time to register that the chars have positions again
        Invoke("SetNotActive", 0.05f);
    }

    private void SetNotActive()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the snap target to a slot and leaves the movement to Update; -1 means the active
    /// character.
    /// </summary>
    void JumpToIndex(int goalIndex = -1)
    {
        // Automatically revert to active index if invalid value
        if (goalIndex == -1)
            goalIndex = activeIndex;

        goalXPos = -goalIndex * spacing;
        focusedIndex = goalIndex;

        // The focused character starts walking as soon as it becomes the target.
        characters[focusedIndex].Walk();

        snapping = true;
    }

    /// <summary>
    /// Returns the active character to its slot at base scale, deactivated and on MiddleGround;
    /// runs at the reveal midpoint, and Activate(false) reverses it at the hide midpoint.
    /// </summary>
    void ResetActiveCharacter()
    {
        characters[activeIndex].transform.parent = characterContainer.transform;
        characters[activeIndex].transform.localPosition = new Vector3(activeIndex * spacing, -100, 0);

        characters[activeIndex].transform.localScale = baseScale;
        characters[activeIndex].transform.localEulerAngles = Vector3.zero;

        characters[activeIndex].Deactivate();

        Transform[] transforms = characters[activeIndex].gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
            t.gameObject.layer = 5; // MiddleGround

        characters[activeIndex].Walk();

        HandleScale();
    }

    /// <summary>
    /// Picks the slot to rest on after a drag or a fling ends.
    /// </summary>
    void ReleasedScroll()
    {
        holding = false;

        float currentX = characterContainer.transform.localPosition.x;

        float xPos = characterContainer.transform.localPosition.x;
        float absX = Mathf.Abs(xPos);
        // remainder is the distance past the last whole slot: with spacing 100, x -230 gives 30
        // and snaps to -200 (slot 2), while x -270 gives 70, which is over half, and snaps to -300
        // (slot 3).
        float remainder = absX % spacing;

        // Outside the limits the remainder is taken off toward the inside rather than rounded to
        // the nearest slot.
        bool beyondMaxX = currentX > maxX;
        bool beyondMinX = currentX < minX;

        if (beyondMaxX)
            goalXPos = characterContainer.transform.localPosition.x - remainder;
        else if (beyondMinX)
            goalXPos = characterContainer.transform.localPosition.x + remainder;
        else if (remainder > spacing / 2)
            goalXPos = characterContainer.transform.localPosition.x - (spacing - remainder);
        else
            goalXPos = characterContainer.transform.localPosition.x + (xPos > 0 ? -1 : 1) * remainder;

        // Abs works because every in-range goal is zero or negative.
        focusedIndex = (int)Mathf.Round(Mathf.Abs(goalXPos) / spacing);
        characters[focusedIndex].Walk();

        snapping = true;
    }

    /// <summary>
    /// Enlarges the two characters either side of centre in proportion to how close each is and
    /// sets all others to baseScale.
    /// </summary>
    void HandleScale()
    {
        float xAsPositive = Mathf.Abs(characterContainer.transform.localPosition.x);
        float xOfChar = xAsPositive / spacing;

        int closeIndex = -1;
        int farIndex = -1;

        float remainderClose = 0f;
        float remainderFar = 0f;

        // A positive x is overscroll before slot 0, so only slot 0 is scaled, shrinking as it
        // moves off centre.
        if (characterContainer.transform.localPosition.x > 0f)
        {
            // Extra space
            farIndex = 0;
            remainderFar = xAsPositive;
        }
        else
        {
            // With spacing 100 and container x -250, xOfChar is 2.5, so slots 2 and 3 each sit 50
            // away and get half the scale range: 30 with the default 20 to 40.
            int indexClose = (int)Mathf.Floor(xOfChar);
            // The last slot has no neighbour to its right, so only one character grows.
            if (indexClose == characters.Length - 1)
            {
                closeIndex = indexClose;
                remainderClose = xAsPositive % spacing;
            }
            else
            {
                closeIndex = indexClose;
                remainderClose = xAsPositive % spacing;

                farIndex = indexClose + 1;
                remainderFar = spacing - remainderClose;
            }
        }

        for (int i = 0; i < characters.Length; i++)
        {
            if (i == closeIndex)
                characters[i].transform.localScale = baseScale + scaleRange * (1f - remainderClose / spacing);
            else if (i == farIndex)
                characters[i].transform.localScale = baseScale + scaleRange * (1f - remainderFar / spacing);
            else
                characters[i].transform.localScale = baseScale;
        }
    }

    /// <summary>
    /// Each frame either advances a pan and returns, or handles touch: a hold drags the container,
    /// a release flings or snaps, a fling slows by friction until it snaps, and a snap eases to
    /// goalXPos.
    /// </summary>
    void Update()
    {
        if (revealing || hiding)
        {
            // speedMult rises from 0 to 0.5 at the midpoint and falls back to 0, so the pan is
            // slowest at its ends; at panProgress 0.25 it is 0.25.
            float speedMult = panProgress < 0.5f ? panProgress : 1 - panProgress;

            panProgress += Time.deltaTime * (minRevealSpeed + revealSpeed * speedMult);

            if (revealing)
            {
                // Past halfway the currency text moves from the game UI into the carousel and the
                // active character returns to its slot.
                if (panProgress > 0.5f)
                {
                    if (!showingActiveCharacter)
                    {
                        // Parent in active char

                        gameUI = currencyTextContainer.transform.parent.gameObject;
                        currencyTextGameLocalPosition = currencyTextContainer.transform.localPosition;

                        // Only x is taken from the game position; y and z keep the carousel
                        // values.
                        currencyTextCharouselLocalPosition = new Vector3(currencyTextGameLocalPosition.x, currencyTextCharouselLocalPosition.y, currencyTextCharouselLocalPosition.z);

                        currencyTextContainer.transform.SetParent(movableCharousel.transform);
                        currencyTextContainer.transform.localPosition = currencyTextCharouselLocalPosition;

                        showingActiveCharacter = true;

                        ResetActiveCharacter();
                    }

                    if (panProgress > 1)
                    {
                        panProgress = 1;
                        revealing = false;

                        // When the menu asked to open straight into a hatch, the hatch starts once
                        // the reveal is done.
                        if (MenuControl.straightToCharousel)
                        {
                            UnlockRandomCharacter();
                            MenuControl.straightToCharousel = false;
                        }
                    }
                }

                // The carousel and the camera move by the same progress, the carousel down from
                // the sky and the camera up toward it.
                movableCharousel.transform.localPosition = Vector3.Lerp(positionInSky, Vector3.zero, panProgress);
                mainCam.transform.position = Vector3.Lerp(cameraStartPos, cameraPositionInSky, panProgress);
            }
            else if (hiding)
            {
                if (panProgress > 0.5f)
                {
                    if (showingActiveCharacter)
                    {
                        // Unparent
                        currencyTextContainer.transform.SetParent(gameUI.transform);
                        currencyTextContainer.transform.localPosition = currencyTextGameLocalPosition;

                        showingActiveCharacter = false;

                        characters[activeIndex].Activate(false);
                    }

                    if (panProgress > 1)
                    {
                        panProgress = 1;
                        hiding = false;
                    }
                }

                movableCharousel.transform.localPosition = Vector3.Lerp(Vector3.zero, positionInSky, panProgress);
                mainCam.transform.position = Vector3.Lerp(cameraPositionInSky, cameraStartPos, panProgress);

                // Once the hide pan finishes this frame, the hidden state is applied without
                // resetting position.
                if (!hiding)
                    InstanceHide(setPosition: false);
            }

            return;
        }
            
        bool validTouch = false;
        Touch touch;

        bool justTouched = false;
        float rawTouchX = 0f;

        // Figure out validity and set raw values
        if (Input.touchCount > 0)
        {
            touch = Input.GetTouch(0);
            // An ended or cancelled touch counts as released, which runs the release branch below
            // if a hold was active.
            validTouch = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            if (validTouch)
                justTouched = touch.phase == TouchPhase.Began;

            rawTouchX = touch.position.x;
        }

        // While a message, a jump to a new egg or a hatch is on, touch is ignored and any hold is
        // dropped without a snap.
        if (MessageSystem.showing || jumpingToNew || hatching)
            validTouch = holding = false;

        // Holding
        if (validTouch)
        {
            if (justTouched)
            {
                // A new touch interrupts any snap or fling and records where both the finger and
                // the container started.
                snapping = false;

                holdingTime = Time.time;

                holding = true;
                flying = false;
                velocity = 0;
                averageSwipeDelta = 0;

                startX = characterContainer.transform.localPosition.x;
                startTouchX = rawTouchX;
                lastTouchX = startTouchX;

                characters[focusedIndex].StopWalking();
            }
            else if (holding)
            {
                // The container follows the finger one to one from its start, clamped to minX and
                // maxX.
                float changeX = startTouchX - rawTouchX;
                float goalX = startX - changeX;
                
                if (goalX > maxX)
                    goalX = maxX;
                else if (goalX < minX)
                    goalX = minX;

                characterContainer.transform.localPosition = new Vector3(goalX, 0, 0);
            }
        }
        else if (holding)
        {
            // On release a smoothed swipe faster than physicsThreshold becomes a fling clamped to
            // plus or minus maxVelocity; slower releases snap at once.
            if (Mathf.Abs(averageSwipeDelta) > physicsThreshold)
            {
                velocity = averageSwipeDelta;

                // Make sure it isn't too fast
                if (Mathf.Abs(velocity) > maxVelocity)
                {
                    if (velocity > 0)
                        velocity = maxVelocity;
                    else
                        velocity = -maxVelocity;
                }

                flying = true;
                holding = false;
            }
            else
                ReleasedScroll();
            
        }
        else if (flying)
        {
            // Below minVelocity the fling stops and snaps; reaching a limit zeroes the velocity,
            // so the next frame snaps.
            if (Mathf.Abs(velocity) < minVelocity)
            {
                velocity = 0;
                flying = false;
                ReleasedScroll();
            }
            else
            {
                float change = velocity * Time.deltaTime * velocityMult;
                float x = characterContainer.transform.localPosition.x + change;

                if (x < minX)
                {
                    x = minX;
                    velocity = 0;
                }
                else if (x > maxX)
                {
                    x = maxX;
                    velocity = 0;
                }
                else
                    velocity += (velocity > 0 ? -1 : 1) * friction * Time.deltaTime;

                characterContainer.transform.localPosition = new Vector3(x, characterContainer.transform.localPosition.y, characterContainer.transform.localPosition.z);
            }
        }
        else if (snapping)
        {
            // The snap speed is a fixed minSnapPerSecond plus snapSpeed per unit left: with the
            // defaults and 50 units to go that is 505 units per second.
            float remainder = goalXPos - characterContainer.transform.localPosition.x;
            // 5 is minimum snapping speed
            // 10 is that for every unit remaining, we'll snap 10 per second
            float change = (Mathf.Sign(remainder) * minSnapPerSecond + remainder * snapSpeed) * Time.deltaTime;
            float x = characterContainer.transform.localPosition.x + change;

            float goalXCopy = goalXPos;
            float xDistance = Mathf.Abs(x - goalXCopy);

            // Within 1 unit of the egg slot the spotlight fades in and hatching begins; clearing
            // jumpingToNew makes this run once.
            if (jumpingToNew && xDistance < 1f)
            {
                StartCoroutine(instance.FadeSpotlight(true));

                characterToUnlock.BeginHatchingAnimation();
                jumpingToNew = false;
            }

            // Within 0.1 units the container lands exactly on the goal, and the scales are set for
            // the final position.
            if (Mathf.Abs(x - goalXPos) < 0.1f)
            {
                x = goalXPos;
                snapping = false;
                HandleScale();
            }

            characterContainer.transform.localPosition = new Vector3(x, characterContainer.transform.localPosition.y, characterContainer.transform.localPosition.z);
        }

        // Scales follow the container on every frame it moves.
        if (holding || flying || snapping)
            HandleScale();
    }

    /// <summary>
    /// Measures swipe speed at the fixed rate while holding: a still finger decays the average by
    /// 0.9 per step down to zero under 5, a first movement sets it, and later movements are
    /// averaged in.
    /// </summary>
    void FixedUpdate()
    {
        if (holding)
        {
            Touch touch = Input.GetTouch(0);

            float thisDelta = touch.position.x - lastTouchX;
            lastTouchX = touch.position.x;

            if (thisDelta == 0f)
            {
                averageSwipeDelta *= 0.9f;

                if (Mathf.Abs(averageSwipeDelta) < 5)
                    averageSwipeDelta = 0;
            }
            else if (averageSwipeDelta == 0f)
                averageSwipeDelta = thisDelta;
            else
                averageSwipeDelta = (averageSwipeDelta + thisDelta) / 2f;
        }
    }
}
