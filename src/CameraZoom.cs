using UnityEngine;

/// <summary>
/// Widens the main camera's orthographic view once a run has started; Reset puts the menu's view
/// back.
/// </summary>
public class CameraZoom : MonoBehaviour
{
    private static float ZOOM_DURATION = 1f;
    private static float ZOOM_SCALE = 1.25f;

    private static CameraZoom instance;

    private Camera cam;
    private float menuSize;
    private float zoomProgress;
    private bool zooming;

    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        // The menu's view is the one the scene starts with.
        menuSize = cam.orthographicSize;
    }

    void Update()
    {
        if (zooming)
        {
            zoomProgress += Time.deltaTime / ZOOM_DURATION;
            if (zoomProgress >= 1f)
            {
                zoomProgress = 1f;
                zooming = false;
            }
            // Eases in and out.
            float eased = zoomProgress * zoomProgress * (3f - 2f * zoomProgress);
            cam.orthographicSize = Mathf.Lerp(menuSize, menuSize * ZOOM_SCALE, eased);
        }
    }

    public static void StartZoom()
    {
        instance.zoomProgress = 0f;
        instance.zooming = true;
    }

    public static void Reset()
    {
        instance.zooming = false;
        instance.cam.orthographicSize = instance.menuSize;
    }
}
