/*
 * Spins the object about its local Z axis, speed degrees per second.
 */
using UnityEngine;

public class ConstantlyRotating : MonoBehaviour
{
    public float speed = 1;

	void Update ()
    {
        transform.Rotate(0, 0, Time.deltaTime * speed);
	}
}
