/*
 * With isLoadScreen set, loads scene 2 in the background with activation held, fills progressBar,
 * then shows clickThroughButton; ClickThrough fades the music and overlay and only then lets the
 * scene switch. Without it, Awake and Start do nothing and LoadLoadScreen opens scene 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SceneManagement = UnityEngine.SceneManagement.SceneManager;


public class SceneManager : MonoBehaviour
{
    public bool isLoadScreen;
    Image progressBar;
    public Image overlayImage;
    public Button clickThroughButton;
    public AudioSource buttonSource, musicSource;
    
    bool clickedThrough;
    AsyncOperation asyncLoad;

    void Awake()
    {
        if (isLoadScreen)
        {
            progressBar = GetComponent<Image>();
            clickThroughButton.gameObject.SetActive(false);

            if (PlayerPrefs.GetInt("SoundOn") == 1)
            {
                buttonSource.volume = 0f;
                musicSource.volume = 0f;
            }
        }
    }

    private void Start()
    {
        if (isLoadScreen)
        {
            StartCoroutine("LoadGameAsync");
        }
    }

    public void LoadLoadScreen()
    {
        SceneManagement.LoadScene(1);
    }

    public void ClickThrough()
    {
       StartCoroutine("FadeOutScene");
    }

    IEnumerator FadeOutScene()
    {
        // Fades over about 34 steps of 0.03, each at least 0.01 seconds apart; clamping at 0 ends
        // at silent music and an opaque overlay.
        float progress = 1f;
        float baseMusicVolume = musicSource.volume;
        while (progress > 0)
        {
            yield return new WaitForSeconds(0.01f);
            progress -= 0.03f;
            if (progress < 0)
            {
                progress = 0;
            }
            musicSource.volume = baseMusicVolume * progress;
            overlayImage.color = new Color(overlayImage.color.r, overlayImage.color.g, overlayImage.color.b, 1f - progress);
        }
        clickedThrough = true;
        // Releasing the hold lets the load in LoadGameAsync finish.
        asyncLoad.allowSceneActivation = true;
    }

    IEnumerator LoadGameAsync()
    {
        asyncLoad = SceneManagement.LoadSceneAsync(2);
        asyncLoad.allowSceneActivation = false;
        progressBar.fillAmount = 0;

        while (!asyncLoad.isDone)
        {
            if (!clickThroughButton.gameObject.activeSelf)
            {
                // With activation held, Unity stops progress at 0.9, so dividing by 0.9 fills the
                // bar to 1.
                progressBar.fillAmount = asyncLoad.progress / 0.9f;
                // At the held point: wait a second, show the button, empty the bar; the loop then
                // only yields until the scene activates.
                if (asyncLoad.progress == 0.9f)
                {
                    yield return new WaitForSeconds(1f);
                    clickThroughButton.gameObject.SetActive(true);
                    progressBar.fillAmount = 0f;
                }
            }
            yield return null;
        }

        progressBar.fillAmount = 1f;
    }
}
