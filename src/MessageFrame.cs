/*
 * A single pop-up message, configured by chained setters that each return the same frame so a
 * caller can build it in one expression. An accept button closes the frame first, then notifies
 * the stored delegate. Close also runs the optional close delegate and clears
 * MessageSystem.showing so another message may be created. Escape closes the frame once and
 * disables its Update so the key is not handled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageFrame : MonoBehaviour {

	public Text title;
	public Text body;
	public Text[] confirmTexts;
	public Text secondConfirmText;

	public RectTransform titleFrame;

	public GameObject singleButton;
	public GameObject doubleButton;
	public GameObject tripleButton;
	public GameObject spinner;

	Animator anim;

	OnClickable clickDelegate;
	OnAlsoClickable secondOnClickDelegate;
	OnClickable closeDelegate;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator> ();
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			enabled = false;
			Close ();
		}
	}

	public MessageFrame SetTitle (string title) {
		this.title.text = title;
		return this;
	}

    /// <summary>
    /// Only "spinner" is recognised; any other name leaves the frame unchanged.
    /// </summary>
    public MessageFrame SetBodyPrefab(string prefabName) {
        switch (prefabName)
        {
            case "spinner":
                spinner.SetActive(true);
                break;
        }
        return this;
    }

    public MessageFrame SetBodyPosition(Vector3 localPosition) {
        body.transform.localPosition = localPosition;

        return this;
    }

    public MessageFrame SetBodyText (string body) {
		this.body.text = body;
		return this;
	}

	public MessageFrame SetConfirmText (string text) {
		// Every confirm label gets the same text, so the button layouts stay in step.
		foreach (Text act in confirmTexts) {
			act.text = text;
		}
		return this;
	}

	public MessageFrame SetSecondConfirmText (string text) {
		secondConfirmText.text = text;
		return this;
	}

	/// <summary>
	/// Hides the single and double rows but leaves tripleButton as it is.
	/// </summary>
	public MessageFrame SetNone () {
		singleButton.SetActive (false);
		doubleButton.SetActive (false);
		return this;
	}

	public MessageFrame SetSingle () {
		singleButton.SetActive (true);
		doubleButton.SetActive (false);
		return this;
	}

	public MessageFrame SetDouble () {
		singleButton.SetActive (false);
		doubleButton.SetActive (true);
		return this;
	}

	public MessageFrame SetTriple (){
		singleButton.SetActive (false);
		doubleButton.SetActive (false);
		tripleButton.SetActive (true);
		return this;
	}

	public MessageFrame SetTitleWidth (int width) {
		titleFrame.sizeDelta = new Vector2 (width, titleFrame.sizeDelta.y);
		return this;
	}

	public MessageFrame SetOnClickDelegate (OnClickable clickDelegate) {
		this.clickDelegate = clickDelegate;
		return this;
	}

	public MessageFrame SetOnCloseDelegate (OnClickable closeDelegate) {
		this.closeDelegate = closeDelegate;
		return this;
	}

	public MessageFrame SetSecondOnClickDelegate (OnAlsoClickable secondClickDelegate) {
		this.secondOnClickDelegate = secondClickDelegate;
		return this;
	}

	/// <summary>
	/// Close runs before the delegate, so showing is already false and the delegate can open a new
	/// message.
	/// </summary>
	public void AcceptButtonClick () {
		Close ();
		clickDelegate.OnClick ();
	}

	public void SecondAcceptButtonClick () {
		Close ();
		secondOnClickDelegate.SecondOnClick ();
	}

	public void Close () {
		MessageSystem.showing = false;
		// The frame is not removed here; Destroy deletes the game object separately.
		anim.Play ("Disappear");
		SoundSystem.MenuButtonClick ();
		if (closeDelegate != null)
			closeDelegate.OnClick ();
	}

    public void Destroy()
    {
        Destroy(this.gameObject);
    }
}
