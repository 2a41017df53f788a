/*
 * Moves the object with the WASD keys. Each frame only the first held key in the order w, s, a, d
 * counts, so diagonal moves never happen. That key turns the object to face along one axis and
 * moves it walkSpeed units per second in local space.
 */
using UnityEngine;

public class DebugPenguinMovement : MonoBehaviour {

    /// <summary>
    /// Yaw angles about Y; north faces local +Z, which is the direction the w key moves.
    /// </summary>
    Vector3 northRotation = new Vector3(0f, 0f, 0f);
    Vector3 southRotation = new Vector3(0f, 180f, 0f);
    Vector3 eastRotation = new Vector3(0f, 90f, 0f);
    Vector3 westRotation = new Vector3(0f, 270f, 0f);
    static float walkSpeed = 1f;

    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKey("w"))
        {
            transform.localEulerAngles = northRotation;
            // Scaling by Time.deltaTime keeps the speed independent of frame rate.
            transform.localPosition += new Vector3(0f, 0f, Time.deltaTime * walkSpeed);

        }
        else if (Input.GetKey("s"))
        {
            transform.localEulerAngles = southRotation;
            transform.localPosition += new Vector3(0f, 0f, -Time.deltaTime * walkSpeed);
        }
        else if (Input.GetKey("a"))
        {
            transform.localEulerAngles = westRotation;
            transform.localPosition += new Vector3(-Time.deltaTime * walkSpeed, 0f, 0f);
        }
        else if (Input.GetKey("d"))
        {
            transform.localEulerAngles = eastRotation;
            transform.localPosition += new Vector3(Time.deltaTime * walkSpeed, 0f, 0f);
        }

    }
}
