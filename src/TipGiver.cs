/*
 * Except on first launch, may show one random tip as a message after tipDelay seconds, unless
 * another message is already showing or tips are turned off.
 */
using UnityEngine;

public class TipGiver : MonoBehaviour
{
    [TextArea]
    public string[] tips;
    private string tip;
    [Range(0, 100)]
    public float tipChance = 5f;
    public float tipDelay = 2f;

    public static bool canGiveTips = true;

    void Start() {
        if (!Settings.FirstTime)
        {
            Reset();
        }
    }

    public void Reset()
    {
        // Integer draw of 0 to 99, so a tipChance of 5 passes on 0 to 4.
        if (Random.Range(0, 100) < tipChance)
        {
            tip = tips[Random.Range(0, tips.Length)];
            Invoke("ShowMessage", tipDelay);
        }
    }

    void ShowMessage()
    {
        if (!MessageSystem.showing && canGiveTips)
        {
            MessageSystem.Create(false).SetSingle().SetTitle("Tip").SetBodyText(tip);
        }
    }
}
