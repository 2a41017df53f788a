/*
 * Picks at most one decoration prefab by weight and instantiates it under this object, keeping it
 * in child for the tile to read.
 */
using UnityEngine;

public class SpawnEnvironment : MonoBehaviour
{
	public bool spawnOnCreate;
	public GameObject[] prefabs;

	[Range(0f, 1f)]
	public float masterSpawnProbability = 0.25f;

	[Range(0f, 1f)]
	public float[] spawnWeights;

	[HideInInspector]
	public GameObject child;

	private float[] spawnChances;


    void Start()
	{
		if (spawnChances == null)
		{
			SetUpSpawnChances();
		}
		if (spawnOnCreate)
		{
			Spawn();
		}
	}

	void SetUpSpawnChances()
	{
		// Normalizes weights into probabilities, e.g. 1 and 3 become 0.25 and 0.75; spawnWeights
		// needs an entry for each prefab.
		spawnChances = new float[prefabs.Length];
		float totalWeights = 0f;
		foreach (float weight in spawnWeights)
		{
			totalWeights += weight;
		}
		for (int i = 0; i < prefabs.Length; i++)
		{
			spawnChances[i] = spawnWeights[i] / totalWeights;
		}
	}

	public void Spawn()
	{
		if (spawnChances == null)
		{
			SetUpSpawnChances();
		}

		// With no prefab, or no weight (chances 0 / 0), there is nothing to pick.
		if (spawnChances.Length > 0 && !float.IsNaN(spawnChances[0]) && UnityEngine.Random.Range(0f, 1f) <= masterSpawnProbability)
		{
			// Walks the cumulative chances: 0.6 is past 0.25, leaving 0.35, which is under 0.75,
			// so index 1.
			float randNum = UnityEngine.Random.Range(0f, 1f);
			int index = -1;
			while (index == -1)
			{
				for (int i = 0; i < prefabs.Length; i++)
				{
					if (randNum < spawnChances[i])
					{
						index = i;
						break;
					}
					randNum -= spawnChances[i];
				}
			}
			child = Instantiate(prefabs[index], transform);
		}
	}
}
