/*
 * Holds a pickup's scene object and grid position; the Vector2's y component holds the z
 * coordinate, rounded back to integers on request.
 */
using UnityEngine;

public class Pickup
{
    Vector2 position;
    GameObject gameObject;
    
    public Pickup(GameObject gameObject, int x, int z)
    {
        this.gameObject = gameObject;
        position = new Vector2(x, z);
    }
    
    public Vector2 GetPosition()
    {
        return position;
    }
    
    public int[] GetCoordinates()
    {
        return new int[] { Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y) };
    }
    
    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
