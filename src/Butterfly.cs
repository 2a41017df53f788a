using UnityEngine;

/// <summary>
/// A butterfly about the start tile, coloured for the current theme; it flies off when a run
/// starts.
/// </summary>
public class Butterfly : MonoBehaviour
{
    private static float flyAwaySpeed = 1.5f;
    private static float flyAwayLifetime = 3f;

    private bool flyingAway;

    void Awake()
    {
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.color = ThemeManager.instance.butterflyColours[ThemeManager.ThemeIndex];
        }
    }

    void Update()
    {
        if (flyingAway)
        {
            // Rises while drifting the way it faces.
            transform.position += (Vector3.up + transform.forward) * flyAwaySpeed * Time.deltaTime;
        }
    }

    public void FlyAway()
    {
        flyingAway = true;
        Destroy(gameObject, flyAwayLifetime);
    }
}
