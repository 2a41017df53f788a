using UnityEngine;

/// <summary>
/// The lava patch on a tile. Its lava object stays hidden until a glob splatters the tile, and then
/// burns a character that touches it.
/// </summary>
public class BlockLava : MonoBehaviour
{
    public GameObject lava;

    private AudioSource lavaSplatSource;

    void Awake()
    {
        lavaSplatSource = SoundSystem.AddAudio(SoundSystem.instance.lavaSplatClip,
                                               gameObject,
                                               1f, 1f, false, false, false, 7f);
    }

    public void Splatter()
    {
        lava.SetActive(true);
        // AddAudio gives null when the clip is missing.
        if (lavaSplatSource != null)
        {
            lavaSplatSource.Play();
        }
    }

    public bool LavaActive()
    {
        return lava.activeSelf;
    }
}
