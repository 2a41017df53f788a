/*
 * Registers builders for scenes 0, 1 and 2; the title and loading builders assemble their objects
 * from helpers that make UI objects, overlay canvases, buttons wired to a named method, and audio
 * sources. Each places a SceneManager whose isLoadScreen flag marks the scene it serves, with the
 * loading one also given its overlay, sounds and continue button.
 */
using UnityEngine;
using UnityEngine.UI;

// The engine's scene files, built in code: 0 title, 1 loading screen, 2 game.
public static class Scenes
{
    public static void Register()
    {
        Player.RegisterScene(0, BuildTitle);
        Player.RegisterScene(1, BuildLoading);
        Player.RegisterScene(2, GameScene.Build);
    }

    static GameObject UiObject(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        // Layer 5 is Unity's built-in UI layer.
        go.layer = 5;
        // Passing false keeps the new object's local position instead of its world one under the
        // parent.
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    static Canvas ScreenCanvas()
    {
        Canvas canvas = UiObject("Canvas", null).AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        return canvas;
    }

    static Button AddButton(string name, Transform parent, Component target, string method)
    {
        GameObject go = UiObject(name, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        button.onClick.AddCall(target, method);
        return button;
    }

    static AudioSource Source(GameObject go, string clip)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz on one channel make a one-second clip.
        source.clip = AudioClip.Create(clip, 44100, 1, 44100, false);
        return source;
    }

    static void BuildTitle()
    {
        Canvas canvas = ScreenCanvas();
        SceneManager manager = new GameObject("SceneManager").AddComponent<SceneManager>();
        manager.isLoadScreen = false;
        AddButton("PlayButton", canvas.transform, manager, "LoadLoadScreen");
    }

    static void BuildLoading()
    {
        Canvas canvas = ScreenCanvas();
        GameObject bar = UiObject("ProgressBar", canvas.transform);
        // Zero fill starts the progress bar empty.
        bar.AddComponent<Image>().fillAmount = 0f;
        SceneManager manager = bar.AddComponent<SceneManager>();
        manager.isLoadScreen = true;
        manager.overlayImage = UiObject("Overlay", canvas.transform).AddComponent<Image>();
        // Alpha 0 starts the overlay fully transparent.
        manager.overlayImage.color = new Color(0f, 0f, 0f, 0f);
        manager.buttonSource = Source(bar, "ButtonClick");
        manager.musicSource = Source(bar, "LoadingMusic");
        manager.musicSource.loop = true;
        manager.clickThroughButton = AddButton("ContinueButton", canvas.transform, manager, "ClickThrough");
    }
}
