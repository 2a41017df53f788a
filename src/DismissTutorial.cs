/*
 * Relays tutorial events. DismissTip hides the placement or rotation prompt according to tipKey,
 * and unknown keys do nothing. SpinComplete adds one to the animator's SpinsMade, so SetAnimator
 * must be called first.
 */
using UnityEngine;

public class DismissTutorial : MonoBehaviour {

    public string tipKey;
    private Animator anim;

    public void SetAnimator(Animator anim)
    {
        this.anim = anim;
    }
	
	public void DismissTip()
    {
        switch (tipKey)
        {
            case "Placement":
                TutorialManager.instance.HidePlacePrompt();
                break;
            case "Rotation":
                TutorialManager.instance.HideRotationPrompt();
                break;
        }
    }

    public void SpinComplete()
    {
        anim.SetInteger("SpinsMade", anim.GetInteger("SpinsMade") + 1);
    }
}
