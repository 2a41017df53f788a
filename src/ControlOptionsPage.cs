/*
 * Keeps a static handle to itself and plays the appear or disappear clip on its Animator.
 * Deactivate hides the options page object, separately from the animation.
 */
using UnityEngine;

public class ControlOptionsPage : MonoBehaviour
{
    public GameObject optionsPage;

    private Animator anim;

    public static ControlOptionsPage instance;

    void Awake()
    {
        instance = this;
        anim = GetComponent<Animator>();
    }

    public void Show()
    {
        anim.Play("Appear");
    }

    public void Hide()
    {
        anim.Play("OptionsDisappear");
    }

    public void Deactivate()
    {
        optionsPage.SetActive(false);
    }
}
