using UnityEngine;

/// <summary>
/// Moves along a quadratic Bezier from its spawn point up over a raised midpoint and down to a
/// target block, then splatters it or falls away.
/// </summary>
public class LavaGlob : MonoBehaviour
{
    private float speed = 1.6f;
    private static float lingerDuration = 2.0f;

    private SpriteRenderer globSpriteRenderer;
    private Block target; // the target block for the glob to splatter onto
    private GameObject targetObject;
    private BlockLava targetBlockLava;
    public Vector3 startPosition; // the starting position of the glob



    private Vector3 distanceDifference; // distance between current and target position
    public Vector3 splatterPoint; // interact and spawn splatter sprite once this point is reached
    public Vector3 midPosition; // mid point of the parabolic trajectory between start and target position;

    private Vector3 startRotation = new Vector3(45, 45, 0); // glob rotation at the start
    private Vector3 goalRotation; // glob roation at the end of it's path

    private float progress; // progress delta of bezier curve
    private float maxProgress; // max progress delta based on type of emission

    private void Awake()
    {
        globSpriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void SetTarget(Block target)
    {
        this.target = target;
        targetObject = target.GetGameObject();

        startPosition = transform.position;

        targetBlockLava = target.GetBlockLava();
        int[] targetCoordinates = target.GetCoordinates();
        maxProgress = 1.0f;
        splatterPoint = new Vector3(targetCoordinates[0], 1.1f, targetCoordinates[1]);
        distanceDifference = splatterPoint - startPosition;

        // The control point sits 7 units above the halfway point, so the arc peaks about 3.5 units
        // above the straight line between the ends.
        midPosition = Vector3.Lerp(startPosition, splatterPoint, 0.5f) + new Vector3(0, 7, 0);

        // calculate clockwise rotation angle from direction between gobAngle and targetAngle from global coordinates system
        Vector2 globRelativePosition = new Vector2(1,0);
        // Horizontal direction from target back to glob, measured against +X, then turned into a 0
        // to 360 angle below.
        Vector3 targetDifferenceFromGlob = new Vector2(startPosition.x - splatterPoint.x, startPosition.z - splatterPoint.z);
        float angle = Vector2.Angle(globRelativePosition, targetDifferenceFromGlob);
        if (Vector3.Cross(globRelativePosition.normalized, targetDifferenceFromGlob.normalized).z > 0) // target angle is clockwise from glob
        {
            angle = 360 - angle;
        }

        // Between 135 and 315 degrees the glob spins to -180 about Z, otherwise to +180, so the
        // flip turns one way or the other depending on the side it comes from.
        if (angle > 135 && angle < 315)
        {
            goalRotation = new Vector3(45, 45, -180);
        }
        else
        {
            goalRotation = new Vector3(45, 45, 180);
        }

        // A dummy target lets progress run on to 8, so the glob flies past the landing point and
        // is destroyed without splattering.
        if (target.IsDummy())
        {
            maxProgress = 8f;
        }
        else
        {
            maxProgress = 1.0f;
        }
    }

    public void Destroy()
    {
        CancelInvoke();
        Destroy(gameObject);
    }

    void LandOnBlock()
    {
        // Only blocks that have a lava component splatter; the glob is destroyed either way.
        if (targetBlockLava != null) targetBlockLava.Splatter();
        Destroy();
    }

    Vector3 GetBezierPosition()
    {
        float reverseProgress = 1 - progress;
        // Standard quadratic Bezier: (1-t)^2*start + 2(1-t)t*mid + t^2*end, so t=0 gives start and
        // t=1 gives splatterPoint.
        Vector3 getBezierPosition = (reverseProgress * reverseProgress * startPosition) + (2 * reverseProgress * progress * midPosition) + (progress * progress * splatterPoint);
        
        return getBezierPosition;
    }

    private void Update()
    {
        if (progress < maxProgress)
        {
            // Progress rate is (0.8 - p) before the midpoint and (p - 0.2) after it; both give 0.3
            // at p=0.5, so the speed is continuous there and slowest near the top of the arc.
            if (progress < 0.5f)
            {
                // Starting from 0 the first step is nonzero because the 0.8 offset keeps the rate
                // positive.
                progress += (0.8f - progress) * Time.deltaTime * speed;
            }
            else
            {
                progress += (progress - 0.2f) * Time.deltaTime * speed;
            }
        
            if (progress > maxProgress)
            {
                // Only dummy targets reach here with maxProgress above 1, so they are removed
                // rather than landing.
                if (maxProgress > 1.0f)
                {
                    Destroy();
                }
                else
                {
                    progress = maxProgress;
                    LandOnBlock();
                }
            }
        
            // Past t=1, only possible for dummy targets, the curve is no longer followed and the
            // glob drops straight down at 20 units per second.
            if (progress <= 1.0f)
            {
                transform.position = GetBezierPosition();
                transform.localEulerAngles = Vector3.Lerp(startRotation, goalRotation, progress);
            }
            else
            {
                // make the droplet fall after it has landed:
                transform.position -= new Vector3(0, Time.deltaTime * 20, 0);
            }
        }
    }
}
