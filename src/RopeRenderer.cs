/*
 * Each frame places this UI image halfway between source and target. Its y scale is set to the
 * length of their offset along a fixed diagonal, and it is tilted about z by the signed lateral
 * component of that offset times xScaleMult.
 */
using UnityEngine;
using UnityEngine.UI;

public class RopeRenderer : MonoBehaviour
{
    [HideInInspector] public Image image;
    public Transform source;
    public Transform target;
    public float xScaleMult = -55f;

    Vector3 localGravityNorm = new Vector3(-0.6f, -0.6f, -0.6f);
    Vector3 localLateralNorm = new Vector3(0.6f, 0f, -0.6f);

    void Awake()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        transform.position = Vector3.Lerp(source.position, target.position, 0.5f);

        Vector3 between = target.position - source.position;
        // Project handles non-unit axes, and taking the magnitude drops the sign, so the length
        // along the diagonal is never negative.
        float local_y = Vector3.Project(between, localGravityNorm).magnitude;
        Vector3 latVector = Vector3.Project(between, localLateralNorm);
        float latSign = Mathf.Sign(latVector.z);
        float local_x = latVector.magnitude * latSign;
        transform.localScale = new Vector3(2f, local_y, 1f);
        transform.localEulerAngles = new Vector3(0f, 0f, local_x * xScaleMult);
    }
}
