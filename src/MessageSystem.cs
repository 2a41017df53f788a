/*
 * Keeps one message frame at a time. Create clones the messageObject prefab held by the scene's
 * instance and sets the static showing flag, which MessageFrame.Close clears. While showing is
 * set, Create returns null unless ignoreShowing is passed.
 */
using UnityEngine;

public class MessageSystem : MonoBehaviour {
	private static MessageSystem instance = null;
	public GameObject messageObject;
	public static bool showing;

	public MessageSystem () {
		
	}

	public void Awake () {
		instance = this;
	}

	public MessageSystem Instance () {
		return instance;
	}

	public static MessageFrame Create (bool ignoreShowing = false) {
		if (showing && !ignoreShowing) {
            DebugConsole.Log("Only one message allowed at a time in this setup, I'm afaid");
			return null;
		}
		showing = true;
		return Instantiate (instance.messageObject).GetComponent<MessageFrame> ();
	}

}
