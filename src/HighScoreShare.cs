/*
 * Writes the high score onto one of two share canvases, captures them through this object's camera
 * into a PNG under persistent data, and passes the file to a native share sheet.
 * ShareScreenshotWithText picks the menu file or the game-over file, starts the capture, and
 * starts a coroutine that polls until the file exists before sharing. Awake deletes screenshots
 * left from an earlier run, and each capture deletes its target file first, so the polling cannot
 * find an old file. The shared canvas is switched off a second after startup and after each
 * capture. Starting a share cancels any pending switch-off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class HighScoreShare : MonoBehaviour
{
    public static HighScoreShare instance;

    //Shown at menu
    public GameObject sharedCanvas;
    public GameObject bestShareCanvas;
    public Text bestCanvasBestText;

    //Shown at game over
    public GameObject newShareCanvas;
    public Text newCanvasNewText;
    public Text newCanvasBestText;
    public Image survivorFace;

    private string bestScreenShotPath;
    private string newScoreScreenShotPath;
    [NonSerialized]
    private string bestScreenshotName = "bestScreenshot.png";
    [NonSerialized]
    private string newScoreScreenshotName = "newScoreScreenshot.png";

    private Camera screenshotCamera;

    void Awake()
    {
        instance = this;
        screenshotCamera = GetComponent<Camera>();
        bestScreenShotPath = Application.persistentDataPath + "/" + bestScreenshotName;
        newScoreScreenShotPath = Application.persistentDataPath + "/" + newScoreScreenshotName;

        if (File.Exists(newScoreScreenShotPath))
        {
            File.Delete(newScoreScreenShotPath);
        }

        if (File.Exists(bestScreenShotPath))
        {
            File.Delete(bestScreenShotPath);
        }

        // Hides the shared canvas a second after startup, unless a share cancels this first.
        Invoke("TurnOffShared", 1);
    }

    void TurnOffShared()
    {
        sharedCanvas.SetActive(false);
    }

    public void ShareScreenshotWithText(string text, bool atMenu)
    {
        CancelInvoke("TurnOffShared");

        // A menu share uses the best-score file, and a game-over share uses the new-score file.
        string screenShotPath = atMenu ? bestScreenShotPath : newScoreScreenShotPath;

        // Capture takes newScore, so the flag is inverted: a menu share captures the best canvas.
        Capture(!atMenu);

        StartCoroutine(delayedShare(screenShotPath, text));
    }

    public void Capture(bool newScore = false, int score = 0)
    {
        sharedCanvas.SetActive(true);

        if (newScore)
        {
            newCanvasNewText.text = Settings.HighScore.ToString();
        }
        else
        {
            bestCanvasBestText.text = Settings.HighScore.ToString();
        }
        

        if (newScore == true)
        {
            newShareCanvas.SetActive(true);
            // The old file is removed before the capture starts, so delayedShare waits for the new
            // write instead of finding a stale file.
            if (File.Exists(newScoreScreenShotPath))
            {
                File.Delete(newScoreScreenShotPath);
            }

            StartCoroutine(TakeScreenShot(newScoreScreenShotPath));
        }
        else
        {
            bestShareCanvas.SetActive(true);
            if (File.Exists(bestScreenShotPath))
            {
                File.Delete(bestScreenShotPath);
            }

            StartCoroutine(TakeScreenShot(bestScreenShotPath));
        }
    }

    private IEnumerator TakeScreenShot(string screenShotPath)
    {
        // The capture runs after the current frame has finished rendering, once the canvases
        // enabled this frame are in place.
        yield return new WaitForEndOfFrame();

        
        int width = Screen.width;
        int height = Screen.height;
        // The camera renders off screen into a texture the size of the screen, with a 24-bit depth
        // buffer.
        RenderTexture rt = new RenderTexture(width, height, 24);
        screenshotCamera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenshotCamera.Render();
        // ReadPixels copies from the active render texture, so rt has to be active before the
        // read.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Returns the camera to normal output and frees both textures once the PNG bytes are
        // encoded.
        screenshotCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        File.WriteAllBytes(screenShotPath, bytes);

		newShareCanvas.SetActive(false);
		bestShareCanvas.SetActive(false);

		DebugConsole.Log("Screenshot taken");

        // The shared canvas stays up a second longer, and then it is switched off.
        Invoke("TurnOffShared", 1f);
    }

    private IEnumerator delayedShare(string screenShotPath, string text)
    {
        DebugConsole.Log("In delayedShare");

		// Checks every 0.05 s until TakeScreenShot has written the file.
		while (File.Exists(screenShotPath) == false)
		{
			yield return new WaitForSeconds(0.05f);
		}

		DebugConsole.Log("About to share");

		new NativeShare().AddFile(screenShotPath)
       .SetSubject("Try Little Survivors!").SetText(text)
           .Share();
	}

    public void Share(string shareText, string imagePath, string url, string subject = "")
    {
        // Builds an Android send intent through the JNI bridge, attaching the image as a file URI
        // along with the text, and starts it in a chooser.
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("setType", "image/png");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        // The subject becomes the title of the chooser.
        AndroidJavaObject updateIntent = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
        currentActivity.Call("startActivity", updateIntent);
    }
}
