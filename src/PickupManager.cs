/*
 * Tracks the pickups near the player in one static list that is shared by all static methods, and
 * spawns them as currency or weather pickups. SpawnInitialLine lays a row of currency pickups out
 * from the start block. After NewStart, CheckDistances runs every two seconds: it destroys pickups
 * outside a square of renderOuterRange around the player, then calls AddPickup until minPickups is
 * reached. AddPickup picks empty, block-free cells in a ring around the player. Awake must run
 * before Start, and Start needs PathfinderAI.instance to exist so the player transform is cached.
 */
using System.Collections;
using UnityEngine;

public class PickupManager : MonoBehaviour
{
	private Transform player;

	public GameObject currencyPickup;

	public GameObject[] weatherPickups;

	[Range(0f, 1f)]
	public float specialCurrencyChance;

	[Range(0f, 1f)]
	public float[] weatherSpawnWeights;

	/// <summary>
	/// Normalised copy of weatherSpawnWeights that sums to 1, built in Start and walked as a
	/// roulette in AddPickup.
	/// </summary>
	private float[] weatherSpawnRates;

	public static PickupManager instance;

	private static ArrayList pickups;

	public static int pickupsAtStart = 4;

	public int renderInnerRange = 8;

	public int renderOuterRange = 14;

	public int minPickups = 5;

	[Range(0f, 1f)]
	public float weatherCurrencyRatio = 0.9f;

	private void Awake()
	{
		instance = this;
		pickups = new ArrayList();
	}

	private void Start()
	{
		float totalWeight = 0f;
		foreach (float weight in weatherSpawnWeights)
		{
			totalWeight += weight;
		}
		weatherSpawnRates = new float[weatherSpawnWeights.Length];
		for (int i = 0; i < weatherSpawnRates.Length; i++)
		{
			// For example, weights 0.2 and 0.6 give a total of 0.8 and rates of 0.25 and 0.75.
			weatherSpawnRates[i] = weatherSpawnWeights[i] / totalWeight;
		}
		RefreshPathfinder();
	}

	/// <summary>
	/// Linear search that returns the first pickup whose two coordinates match, or null.
	/// </summary>
	public static Pickup GetPickupInCoordinates(int[] searchCoordinates)
	{
		foreach (Pickup pickup in pickups)
		{
			int[] coordinates = pickup.GetCoordinates();
			if (searchCoordinates[0] == coordinates[0] && searchCoordinates[1] == coordinates[1])
			{
				return pickup;
			}
		}
		return null;
	}

	public void SpawnInitialLine()
	{
		bool openNorth = false;
		bool openSouth = false;
		bool openWest = false;
		bool openEast = false;
		// Only the first open side, checked in the order north, south, west, east, sets a
		// direction.
		RotateBlock rotateBlock = PrefabHolder.GetStartBlock().GetRotateBlock();
		if (rotateBlock.OpenNorth())
		{
			openNorth = true;
		}
		else if (rotateBlock.OpenSouth())
		{
			openSouth = true;
		}
		else if (rotateBlock.OpenWest())
		{
			openWest = true;
		}
		else if (rotateBlock.OpenEast())
		{
			openEast = true;
		}
		// With pickupsAtStart = 4, i runs from 3 to 6, so an east opening puts pickups at x =
		// 3..6, z = 0.
		for (int i = 3; i < pickupsAtStart + 3; i++)
		{
			int x = (openEast ? i : (openWest ? (-i) : 0));
			int z = (openNorth ? i : (openSouth ? (-i) : 0));
			GameObject gameObject = Object.Instantiate(currencyPickup);
			CurrencySpawn componentInChildren = gameObject.GetComponentInChildren<CurrencySpawn>();
			componentInChildren.StartAnimation();
			gameObject.transform.localEulerAngles = new Vector3(45f, 45f, 0f);
			gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			gameObject.transform.position = new Vector3(x, 1.2f, z);
			pickups.Add(new Pickup(gameObject, x, z));
		}
	}

	public static void RefreshPathfinder()
	{
		instance.player = PathfinderAI.instance.transform;
	}

	public static void Stop()
	{
		instance.CancelInvoke();
	}

	/// <summary>
	/// Destroys every pickup and cancels the repeating check, so NewStart must be called again
	/// afterwards.
	/// </summary>
	public static void Reset()
	{
		instance.ResetInstance();
	}

	private void ResetInstance()
	{
		for (int i = 0; i < pickups.Count; i++)
		{
			Object.Destroy(((Pickup)pickups[i]).GetGameObject());
		}
		pickups.Clear();
		CancelInvoke();
	}

	public static void NewStart()
	{
		instance.NewStartInstance();
	}

	private void NewStartInstance()
	{
		// Runs at once and then every 2 seconds until Stop or Reset cancels it.
		InvokeRepeating("CheckDistances", 0f, 2f);
	}

	private void CheckDistances()
	{
		Vector2 playerPosition = new Vector2(player.transform.position.x, player.transform.position.z);
		// Removals are collected first because removing inside the index loop would shift the list
		// and skip the next pickup.
		ArrayList toRemove = new ArrayList();
		for (int i = 0; i < pickups.Count; i++)
		{
			Pickup pickup = (Pickup)pickups[i];
			if (!(pickup == null))
			{
				// Range is tested per axis, so the kept area is a square, not a circle.
				bool outOfRangeX = Mathf.Abs(playerPosition.x - pickup.GetPosition().x) > (float)renderOuterRange;
				bool outOfRangeZ = Mathf.Abs(playerPosition.y - pickup.GetPosition().y) > (float)renderOuterRange;
				if (outOfRangeX || outOfRangeZ)
				{
					toRemove.Add(pickup);
				}
			}
		}
		foreach (Pickup item in toRemove)
		{
			Object.Destroy(item.GetGameObject());
			pickups.Remove(item);
		}
		// AddPickup can give up after its attempts, so the count may stay below minPickups until
		// the next check.
		int missing = minPickups - pickups.Count;
		if (missing > 0)
		{
			for (int i = 0; i < missing; i++)
			{
				AddPickup();
			}
		}
	}

	private void AddPickup()
	{
		int x = 0;
		int z = 0;
		int playerX = (int)Mathf.Round(player.transform.position.x);
		int playerZ = (int)Mathf.Round(player.transform.position.z);
		// Up to 50 random cells are tried, and the first valid one is used. Integer Random.Range
		// excludes its max, so with range 14 an offset runs from -14 to 13.
		for (int attempt = 0; attempt < 50; attempt++)
		{
			x = Random.Range(playerX - renderOuterRange, playerX + renderOuterRange);
			z = Random.Range(playerZ - renderOuterRange, playerZ + renderOuterRange);
			// A cell closer than renderInnerRange is rejected, for example offset (5,6) gives
			// about 7.8 < 8, while (6,6) gives about 8.49 and passes.
			if (!(new Vector2(Mathf.Abs(x - playerX), Mathf.Abs(z - playerZ)).magnitude < (float)renderInnerRange))
			{
				bool noPickup = GetPickupAt(x, z) == null;
				Block blockInCoordinates = PrefabHolder.GetBlockInCoordinates(new int[2] { x, z });
				if (noPickup && blockInCoordinates == null)
				{
					GameObject gameObject;
					// With the ratio at 0.9, about nine in ten pickups are currency.
					if (Random.Range(0f, 1f) < weatherCurrencyRatio)
					{
						gameObject = Object.Instantiate(currencyPickup);
						CurrencySpawn componentInChildren = gameObject.GetComponentInChildren<CurrencySpawn>();
						if (Random.Range(0f, 1f) < specialCurrencyChance)
						{
							componentInChildren.MakeSpecial();
						}
						componentInChildren.StartAnimation();
					}
					else
					{
						// Roulette pick: with rates 0.25 and 0.75, a roll of 0.7 exceeds 0.25,
						// drops to 0.45, and then lands on index 1. If no bucket matches, index 0
						// is used.
						float roll = Random.Range(0f, 1f);
						int weatherIndex = 0;
						for (int i = 0; i < weatherSpawnRates.Length; i++)
						{
							float rate = weatherSpawnRates[i];
							if (roll <= rate)
							{
								weatherIndex = i;
								break;
							}
							roll -= rate;
						}
						gameObject = Object.Instantiate(weatherPickups[weatherIndex]);
					}
					gameObject.transform.localEulerAngles = new Vector3(45f, 45f, 0f);
					gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
					gameObject.transform.position = new Vector3(x, 1.2f, z);
					pickups.Add(new Pickup(gameObject, x, z));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only drops the entry from the list and does not destroy the object. If several entries
	/// match, the last one is removed.
	/// </summary>
	public void RemoveIfPresent(GameObject obj)
	{
		Pickup pickup = null;
		foreach (Pickup pickup2 in pickups)
		{
			if (pickup2.GetGameObject() == obj)
			{
				pickup = pickup2;
			}
		}
		if (pickup != null)
		{
			pickups.Remove(pickup);
		}
	}

	/// <summary>
	/// Exact float comparison works here only because pickups are stored at whole-number x and z.
	/// </summary>
	public static Pickup GetPickupAt(int x, int z)
	{
		foreach (Pickup pickup in pickups)
		{
			Vector2 position = pickup.GetPosition();
			if (position.x == (float)x && position.y == (float)z)
			{
				return pickup;
			}
		}
		return null;
	}
}
