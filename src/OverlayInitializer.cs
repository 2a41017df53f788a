/*
 * Makes this object's UI Image fully opaque on Awake, keeping its RGB colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayInitializer : MonoBehaviour
{
    private void Awake()
    {
        Image overlayImage = GetComponent<Image>();
        overlayImage.color = new Color(overlayImage.color.r, overlayImage.color.g, overlayImage.color.b, 1);
    }
}
