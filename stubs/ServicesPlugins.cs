// Stand-in for the smaller plug-ins: the post effects (UnityStandardAssets.ImageEffects) that only hold their values,
// Spriter2UnityDX's EntityRenderer, the phone's share sheet (NativeShare) and the on-screen console (DebugConsole).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public AnimationCurve redChannel = Straight();
        public AnimationCurve greenChannel = Straight();
        public AnimationCurve blueChannel = Straight();
        public float saturation = 1f;

        // The stand-in renders nothing, so there is nothing to update.
        public void UpdateParameters()
        {
        }

        private static AnimationCurve Straight()
        {
            return new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f) });
        }
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity;
    }
}

namespace Spriter2UnityDX
{
    public class EntityRenderer : MonoBehaviour
    {
        private Color color = Color.white;

        // Setting it colours every SpriteRenderer below this object.
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
                {
                    sprite.color = value;
                }
            }
        }
    }
}

public class NativeShare
{
    private List<string> files = new List<string>();
    private string subject = string.Empty;
    private string text = string.Empty;

    public NativeShare AddFile(string path)
    {
        files.Add(path);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    /// <summary>
    /// No share sheet opens here. Share only logs the subject, the text and each file name, or logs
    /// an error and stops at the first file that does not exist.
    /// </summary>
    public void Share()
    {
        foreach (string file in files)
        {
            if (!File.Exists(file))
            {
                Debug.LogError("Share failed: file not found: " + file);
                return;
            }
        }
        Debug.Log("Share subject: " + subject);
        Debug.Log("Share text: " + text);
        foreach (string file in files)
        {
            Debug.Log("Share file: " + Path.GetFileName(file));
        }
    }
}

public static class DebugConsole
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
