/*
 * Turns an obstacle's width-by-depth footprint into grid Block entries centred on a given point.
 * It adds each Block to the world block list it takes from PrefabHolder, and removes them from
 * that list when the obstacle is destroyed. Setup must run before GetAllBlockCoordinates or
 * DestroyObstacle, since both walk the blocks it stores.
 */
using System.Collections;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public int width;
    public int depth;
    private static ArrayList blocksInWorld;

    private Block[] gridBlocks;

    public Obstacle()
    {
        
    }

    public void Setup(float centreX, float centreZ)
    {
        blocksInWorld = PrefabHolder.blocksInWorld;
        
        int xOrigin;
        // Even sizes have a half-cell centre, which Ceil snaps up: width 2 at centreX 5.5 gives
        // origin 6-1=5, covering x 5 and 6, while odd width 3 at 5 gives 5-1=4, covering 4 to 6.
        if (width % 2 == 0) // misalignment by 0.5 due to evens
        {
            xOrigin = (int)Mathf.Ceil(centreX) - (width / 2);
        }
        else
        {
            xOrigin = (int)centreX - (int)Mathf.Floor(width / 2);
        }
        
        int zOrigin;
        if (depth % 2 == 0) // misalignment by 0.5 due to evens
        {
            zOrigin = (int)Mathf.Ceil(centreZ) - (depth / 2);
        }
        else
        {
            zOrigin = (int)centreZ - (int)Mathf.Floor(depth / 2);
        }

        gridBlocks = new Block[width * depth];
        int index = 0;
        
        for (int i = xOrigin; i < xOrigin + width; i++) {
            for (int k = zOrigin; k < zOrigin + depth; k++) {
                Block newBlock = new Block(gameObject, i, k, true);
                blocksInWorld.Add(newBlock);
                gridBlocks[index++] = newBlock;
            }
        }

        if (blocksInWorld != null)
        {
            blocksInWorld = PrefabHolder.blocksInWorld;
        }
    }

    public ArrayList GetAllBlockCoordinates()
    {
        ArrayList coordinatesList = new ArrayList();
        foreach (Block block in gridBlocks)
        {
            coordinatesList.Add(block.GetCoordinates());
        }

        return coordinatesList;
    }

    public void DestroyObstacle()
    {
        Destroy(gameObject);
        foreach (Block block in gridBlocks)
        {
            blocksInWorld.Remove(block);
        }

        gridBlocks = null;
    }
}
