/*
 * Fades the menu in on start by raising the menu music volume while lowering the alpha of the
 * menu's fading overlay. It also opens a social page on request and records in player prefs that
 * the page was opened. The app link is tried first. If the app has not paused within a second, the
 * web URL is opened instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConstantlyActive : MonoBehaviour
{
    private bool leftApp;

    public static bool hasLiked = false;

    private void Awake()
    {
        hasLiked = PlayerPrefs.GetInt("LikedFacebook", 0) == 1;
    }

    void Start()
    {
        StartCoroutine("FadeUp");
    }

    private IEnumerator FadeUp()
    {
        float progress = 0f;

        float baseMusicVolume = SoundSystem.menuMusicSource.volume;

        while (progress < 1f)
        {
            // Steps of 0.03 reach 1 after 34 iterations. The clamp makes the last step set full
            // volume and a fully transparent overlay.
            progress += 0.03f;
            if (progress > 1)
                progress = 1f;

            SoundSystem.menuMusicSource.volume = baseMusicVolume * progress;
            MenuControl.instance.fadingOverlayImage.color = new Color(MenuControl.instance.fadingOverlayImage.color.r, MenuControl.instance.fadingOverlayImage.color.g, MenuControl.instance.fadingOverlayImage.color.b, 1f - progress);

            yield return new WaitForSeconds(0.01f);
        }
    }

    public void OpenFacebook()
    {
        PlayerPrefs.SetInt("LikedFacebook", 1);
        hasLiked = true;
        StartCoroutine(OpenFacebookCoroutine());
    }

    private IEnumerator OpenFacebookCoroutine()
    {
        Application.OpenURL("fb://page/000000000000000");

        yield return new WaitForSeconds(1f);

        if (leftApp == true)
        {
            leftApp = false;
        }
        else
        {
            Application.OpenURL("https://www.facebook.com/Belrovik/");
        }
    }

    /// <summary>
    /// Any pause counts as having left for the app, so the web fallback is skipped.
    /// </summary>
    void OnApplicationPause()
    {
        leftApp = true;
    }
}
