using UnityEngine;

/// <summary>
/// One grid cell of the world and the object on it. Dummies are path placeholders and obstacle
/// cells.
/// </summary>
public class Block
{
    public static Block lastPlacedBlock;

    private GameObject gameObject;
    private int x;
    private int z;
    private bool dummy;
    private RotateBlock rotateBlock;
    private BlockLava blockLava;

    public Block(GameObject gameObject, int x, int z, bool dummy)
    {
        this.gameObject = gameObject;
        this.x = x;
        this.z = z;
        this.dummy = dummy;

        if (gameObject != null)
        {
            rotateBlock = gameObject.GetComponent<RotateBlock>();
            blockLava = gameObject.GetComponentInChildren<BlockLava>();
            // The tile reaches its cell through this when it is placed and when it falls.
            if (rotateBlock != null)
            {
                rotateBlock.SetBlock(this);
            }
        }
    }

    /// <summary>
    /// For the held block, whose cell is set by SetCoordinates when it is placed.
    /// </summary>
    public Block(GameObject gameObject, bool dummy) : this(gameObject, 0, 0, dummy)
    {
    }

    public void SetCoordinates(float x, float z)
    {
        this.x = Mathf.RoundToInt(x);
        this.z = Mathf.RoundToInt(z);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public int[] GetCoordinates()
    {
        return new int[] { x, z };
    }

    public int GetX()
    {
        return x;
    }

    public int GetZ()
    {
        return z;
    }

    public bool IsDummy()
    {
        return dummy;
    }

    public RotateBlock GetRotateBlock()
    {
        return rotateBlock;
    }

    public BlockLava GetBlockLava()
    {
        return blockLava;
    }

    /// <summary>
    /// Measured from the cell's centre at height 0.
    /// </summary>
    public float Vector3Distance(Vector3 position)
    {
        return Vector3.Distance(new Vector3(x, 0f, z), position);
    }
}
