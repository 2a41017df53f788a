/*
 * Moves a tornado across the XZ plane at a fixed speed, turning randomly every half second. While
 * a game is active it flings away the main player or any block it touches.
 */
using UnityEngine;
public class Tornado : MonoBehaviour
{
    Vector3 direction;
    float speed = 0.8f;
    float turnRate = 1.2f;

	void Start () {
        // The int Random.Range(-1,2) gives -1, 0 or 1 on each axis; both 0 normalizes to a zero
        // vector until the first ChangeDirection.
        direction = Vector3.Normalize(new Vector3(Random.Range(-1, 2), 0, Random.Range(-1, 2)));
        InvokeRepeating("ChangeDirection", 0.5f, 0.5f);
	}

    void Update()
    {
        transform.position += (direction * speed * Time.deltaTime);
    }

    void ChangeDirection()
    {
        Vector3 vecChange = new Vector3(Random.Range(-turnRate, turnRate), 0, Random.Range(-turnRate, turnRate));
        // Adding up to turnRate on each axis and renormalizing keeps the direction at unit length,
        // so the speed stays 0.8 units per second whatever the turn.
        direction = Vector3.Normalize(direction + vecChange);
    }

    void OnTriggerEnter(Collider col)
    {
        if (!MenuControl.gameController.GameActive())
        {
            return;
        }
        switch (col.gameObject.tag)
        {
            case "Player":
                PathfinderAI p = col.gameObject.GetComponent<PathfinderAI>();
                // Only the main pathfinder instance is flung; other objects tagged Player are
                // ignored.
                if (p == PathfinderAI.instance)
                {
                    p.FlyAway();
                }
                break;
            case "Block":
                RotateBlock b = col.gameObject.GetComponent<RotateBlock>();
                b.FlyAway();
                break;
        }
    }

    public void DestroyTornado()
    {
        Destroy(gameObject);
    }
}
