/*
 * Applies the selected visual theme: ThemeIndex picks an entry from parallel inspector arrays of
 * light intensities, cloud colours and sky colours. SetThemeIndex stores the new index first, then
 * resets the theme here and in the prefab, start world and obstacle systems, which all read the
 * index.
 */
using UnityEngine;

public class ThemeManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives across scenes and is read by every Reset. Each array is indexed by
    /// it, so each array needs an entry at any index set here.
    /// </summary>
    public static int ThemeIndex = 0;
    public enum Themes
    {
        Black,
        Blue,
        Green,
        Ice,
        Orange,
        Pink,
        Red,
        Yellow
    }

    public Light light1;
    public Light light2;
    public Light light3;
    public SpriteRenderer[] clouds;
    [Range(0f, 8f)]
    public float[] light1Intensities;
    [Range(0f, 8f)]
    public float[] light2Intensities;
    [Range(0f, 8f)]
    public float[] light3Intensities;
    public Color[] cloudColours;
    public Color[] skyColours;
    public Color[] butterflyColours;

    public GameObject[] startBlockPrefabs;
    public MultiDimensionalPrefabs[] blockGroups;
    public MultiDimensionalPrefabs[] obstaclesGroups;

    public static ThemeManager instance;
    Camera mainCam;
    public Camera shareCam;

    void Awake()
    {
        instance = this;
        mainCam = Camera.main;
    }

    void Start()
    {
        Reset(true);
    }

    void Reset(bool initialLoad = false)
    {
        if (initialLoad)
        {
            ResetBackgroundColour();
        } else
        {
            // On a theme change the sky colour follows half a second later; on first load it is
            // set at once.
            Invoke("ResetBackgroundColour", 0.5f);
        }
        light1.intensity = light1Intensities[ThemeIndex];
        light2.intensity = light2Intensities[ThemeIndex];
        light3.intensity = light3Intensities[ThemeIndex];
        foreach (SpriteRenderer c in clouds)
        {
            c.color = cloudColours[ThemeIndex];
        }
    }

    void ResetBackgroundColour()
    {
        mainCam.backgroundColor = skyColours[ThemeIndex];
        shareCam.backgroundColor = skyColours[ThemeIndex];
    }

    public static void SetThemeIndex(int index)
    {
        ThemeIndex = index;
        instance.Reset();
        PrefabHolder.Reset();
        SpawnStartWorld.Spawn();
        ObstacleManager.RefreshTheme();
    }
}
