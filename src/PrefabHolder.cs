/*
 * Owns the block track: a static list of placed blocks, the block held for placement, and four
 * shared outline objects that mark cells next to a block. Reset rebuilds the start block at (0,0)
 * from the current theme. StartNew then lights the outlines of the start block's open sides and
 * spawns the first held block. Each PlaceBlock moves the held block into the world, refreshes the
 * outlines around it, spawns its environment and spawns the next held block. The first
 * STRAIGHTS_AT_START held blocks use prefab index 2. After that, a weighted roll is taken, from a
 * fixed list on the test track or at random otherwise. Reset must run before StartNew, because it
 * creates startBlock.
 */
using System.Collections;
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
	/// <summary>
	/// Used as a queue: SpawnNewBlock reads and removes index 0.
	/// </summary>
	private ArrayList blockChanceStack = new ArrayList();

	public static ArrayList blocksInWorld;

	public GameObject outlinePrefab;

	[Range(0f, 1f)]
	public float[] spawnWeights;

	public Transform parentOfPrefab;

	public GameObject[] prefabs;

	private GameObject startBlockPrefab;

	/// <summary>
	/// Normalised from spawnWeights in Start so the chances sum to 1.
	/// </summary>
	private float[] spawnChances;

	private Block blockHeld;

	private Block prevBlock;

	private Block startBlock;

	/// <summary>
	/// Makes the start block fall only on the first placement after each reset.
	/// </summary>
	private bool doneFirst;

	public static GameObject northOutline;

	public static GameObject southOutline;

	public static GameObject eastOutline;

	public static GameObject westOutline;

	public static PrefabHolder instance;

	public static int STRAIGHTS_AT_START = 5;

	/// <summary>
	/// Post-incremented on every SpawnNewBlock call and zeroed by Begin.
	/// </summary>
	public static int startBlocksPlaced;

	private Vector3 annoyingSpawnerPosition = new Vector3(-0.3f, 1f, -0.3f);

	private void Awake()
	{
		instance = this;
		blocksInWorld = new ArrayList();
		// The four outlines are created once here, start hidden, and are only moved and toggled
		// afterwards.
		northOutline = Object.Instantiate(outlinePrefab);
		northOutline.SetActive(false);
		southOutline = Object.Instantiate(outlinePrefab);
		southOutline.SetActive(false);
		eastOutline = Object.Instantiate(outlinePrefab);
		eastOutline.SetActive(false);
		westOutline = Object.Instantiate(outlinePrefab);
		westOutline.SetActive(false);
	}

	private void Start()
	{
		spawnChances = new float[spawnWeights.Length];
		float totalWeight = 0f;
		foreach (float weight in spawnWeights)
		{
			totalWeight += weight;
		}
		for (int i = 0; i < spawnWeights.Length; i++)
		{
			spawnChances[i] = spawnWeights[i] / totalWeight;
		}
		SetupTestTrackChances();
	}

	private void SetupTestTrackChances()
	{
		// Fixed rolls for the test track. SpawnNewBlock takes one per random block, and the list
		// is refilled on every Reset and once it is used up.
		float[] chances = new float[60]
		{
			0.1f, 0.7f, 0.4f, 0.7f, 0.9f, 0.3f, 0.5f, 0.8f, 0.6f, 0.4f,
			0.1f, 0.3f, 0.6f, 0.9f, 0.55f, 0.1f, 0.7f, 0.4f, 0.7f, 0.9f,
			0.3f, 0.5f, 0.8f, 0.6f, 0.4f, 0.1f, 0.3f, 0.6f, 0.9f, 0.55f,
			0.1f, 0.7f, 0.4f, 0.7f, 0.9f, 0.3f, 0.5f, 0.8f, 0.6f, 0.4f,
			0.1f, 0.3f, 0.6f, 0.9f, 0.55f, 0.1f, 0.7f, 0.4f, 0.7f, 0.9f,
			0.3f, 0.5f, 0.8f, 0.6f, 0.4f, 0.1f, 0.3f, 0.6f, 0.9f, 0.55f
		};
		blockChanceStack.Clear();
		foreach (float value in chances)
		{
			blockChanceStack.Add(value);
		}
	}

	public static Block GetStartBlock()
	{
		return instance.startBlock;
	}

	public static void StartNew()
	{
		instance.Begin();
	}

	public static void Reset()
	{
		northOutline.SetActive(false);
		southOutline.SetActive(false);
		westOutline.SetActive(false);
		eastOutline.SetActive(false);
		instance.ResetInstance();
	}

	private void ResetInstance()
	{
		// Refilling here makes each test-track run see the same roll sequence from its start.
		SetupTestTrackChances();
		if (blockHeld != null)
		{
			if (blockHeld.GetGameObject() != null)
			{
				Object.Destroy(blockHeld.GetGameObject());
			}
			blockHeld = null;
		}
		if (startBlock != null)
		{
			if (startBlock.GetGameObject() != null)
			{
				Object.Destroy(startBlock.GetGameObject());
			}
			startBlock = null;
		}
		doneFirst = false;
		prevBlock = null;
		foreach (Block item in blocksInWorld)
		{
			GameObject gameObject = item.GetGameObject();
			if (gameObject != null)
			{
				Object.Destroy(gameObject);
			}
		}
		blocksInWorld.Clear();
		// Theme prefabs are read again on every reset, so a theme change takes effect at the next
		// reset.
		startBlockPrefab = ThemeManager.instance.startBlockPrefabs[ThemeManager.ThemeIndex];
		prefabs = ThemeManager.instance.blockGroups[ThemeManager.ThemeIndex].objArray;
		GameObject startObject = Object.Instantiate(startBlockPrefab, Vector3.zero, Quaternion.identity);
		RotateBlock startRotateBlock = startObject.GetComponent<RotateBlock>();
		startRotateBlock.Setup();
		startBlock = new Block(startObject, 0, 0, false);
		SpawnEnvironment[] environments = startObject.GetComponentsInChildren<SpawnEnvironment>();
		foreach (SpawnEnvironment spawnEnvironment in environments)
		{
			// A spawner within 0.1 units of that fixed point on the start block is not spawned.
			if (Vector3.Distance(spawnEnvironment.transform.position, annoyingSpawnerPosition) > 0.1f)
			{
				spawnEnvironment.Spawn();
			}
		}
		startObject.GetComponent<RotateBlock>().SetEnvironment(environments);
		blocksInWorld.Add(startBlock);
	}

	private void Begin()
	{
		startBlocksPlaced = 0;
		// Outlines are set from the start block first, and the first held block is then spawned
		// with dead ends excluded.
		CheckStartBlockLines();
		SpawnNewBlock(allowDeadEnds: false);
	}

	public GameObject GetBlockHeldObject()
	{
		if (blockHeld != null)
		{
			return blockHeld.GetGameObject();
		}
		return null;
	}

	private void CheckStartBlockLines()
	{
		// Unlike RecheckCurrentLines, these outlines follow the start block's open sides rather
		// than its empty neighbours.
		SetOutlinePosition(startBlock);
		RotateBlock rotateBlock = startBlock.GetRotateBlock();
		northOutline.SetActive(rotateBlock.OpenNorth());
		southOutline.SetActive(rotateBlock.OpenSouth());
		westOutline.SetActive(rotateBlock.OpenWest());
		eastOutline.SetActive(rotateBlock.OpenEast());
		TutorialManager.GameStarted(rotateBlock);
	}

	public static void RecheckCurrentLines()
	{
		RecheckCurrentLines(null);
	}

	public static void RecheckCurrentLines(Block lastBlock)
	{
		if (lastBlock == null)
		{
			// Searches from the newest block back for the most recent non-dummy block. If there is
			// none, every outline is hidden.
			for (int i = blocksInWorld.Count - 1; i >= 0; i--)
			{
				Block block = (Block)blocksInWorld[i];
				if (!block.IsDummy())
				{
					lastBlock = block;
					break;
				}
			}
		}
		if (lastBlock != null)
		{
			SetOutlinePosition(lastBlock);
			// An outline is shown on each side whose neighbouring cell holds no block.
			northOutline.SetActive(GetBlockNorthOf(lastBlock) == null);
			southOutline.SetActive(GetBlockSouthOf(lastBlock) == null);
			westOutline.SetActive(GetBlockWestOf(lastBlock) == null);
			eastOutline.SetActive(GetBlockEastOf(lastBlock) == null);
		}
		else
		{
			westOutline.SetActive(false);
			eastOutline.SetActive(false);
			northOutline.SetActive(false);
			southOutline.SetActive(false);
		}
	}

	private static void SetOutlinePosition(Block centerBlock)
	{
		int[] coordinates = centerBlock.GetCoordinates();
		// North is +z and east is +x, matching the neighbour lookups below.
		northOutline.transform.localPosition = new Vector3(coordinates[0], 0f, coordinates[1] + 1);
		southOutline.transform.localPosition = new Vector3(coordinates[0], 0f, coordinates[1] - 1);
		westOutline.transform.localPosition = new Vector3(coordinates[0] - 1, 0f, coordinates[1]);
		eastOutline.transform.localPosition = new Vector3(coordinates[0] + 1, 0f, coordinates[1]);
	}

	private void SpawnNewBlock(bool allowDeadEnds)
	{
		int index = -1;
		// Post-increment: with STRAIGHTS_AT_START = 5, the calls made while the counter is 0 to 4
		// use index 2, and the sixth call rolls.
		if (startBlocksPlaced++ < STRAIGHTS_AT_START)
		{
			index = 2;
		}
		else
		{
			float roll = 0f;
			if (Settings.usingTestTrack)
			{
				if (blockChanceStack.Count == 0)
				{
					SetupTestTrackChances();
				}
				roll = (float)blockChanceStack[0];
				blockChanceStack.RemoveAt(0);
			}
			else
			{
				roll = Random.Range(0f, 1f);
			}
			int attempts = 50;
			// Roulette walk: with chances 0.5, 0.3, 0.2 and a roll of 0.6, entry 0 leaves 0.1, and
			// entry 1 is taken because 0.1 < 0.3. A disallowed dead end is skipped without
			// subtracting, so the next entry is compared against the same roll. Each further pass
			// reuses the reduced roll, for at most 50 passes.
			while (index == -1 && attempts > 0)
			{
				attempts--;
				for (int i = 0; i < spawnChances.Length; i++)
				{
					if (roll < spawnChances[i])
					{
						if (allowDeadEnds || !prefabs[i].GetComponent<RotateBlock>().deadEnd)
						{
							index = i;
							break;
						}
					}
					else
					{
						roll -= spawnChances[i];
					}
				}
			}
		}
		// The held block is parented under parentOfPrefab until PlaceBlock detaches it.
		GameObject gameObject = Object.Instantiate(prefabs[index], parentOfPrefab);
		RotateBlock rotateBlock = gameObject.GetComponent<RotateBlock>();
		rotateBlock.Setup();
		Transform[] children = gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform child in children)
		{
			// Layer 5 is Unity's built-in UI layer, so the held preview renders on it. PlaceBlock
			// resets the layer to 0, Default.
			child.gameObject.layer = 5;
		}
		prevBlock = blockHeld;
		// The held block gets its coordinates only when it is placed.
		blockHeld = new Block(gameObject, false);
	}

	public void PlaceBlock(Vector3 position)
	{
		SoundSystem.PlayBlockPlaced();
		TutorialManager.BlockPlaced(position);
		if (!doneFirst)
		{
			doneFirst = true;
			startBlock.GetRotateBlock().DelayThenFall();
		}
		// Grid coordinates come from the world x and z of the placement position.
		blockHeld.SetCoordinates(position.x, position.z);
		GameObject gameObject = blockHeld.GetGameObject();
		gameObject.transform.parent = null;
		gameObject.transform.position = position;
		gameObject.transform.localEulerAngles = Vector3.zero;
		Block.lastPlacedBlock = blockHeld;
		RotateBlock.lastRotatedRotateBlock = null;
		RotateBlock rotateBlock = blockHeld.GetRotateBlock();
		gameObject.transform.localScale = Vector3.one;
		Transform[] children = gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform child in children)
		{
			child.gameObject.layer = 0;
		}
		blocksInWorld.Add(blockHeld);
		RecheckCurrentLines(blockHeld);
		SpawnEnvironment[] environments = gameObject.GetComponentsInChildren<SpawnEnvironment>();
		foreach (SpawnEnvironment spawnEnvironment in environments)
		{
			spawnEnvironment.Spawn();
		}
		rotateBlock.SetEnvironment(environments);
		// SpawnNewBlock replaces blockHeld, so BlockPlaced is called through the local rotateBlock
		// of the block just placed.
		SpawnNewBlock(rotateBlock.allowDeadEnds);
		rotateBlock.BlockPlaced();
	}

	/// <summary>
	/// Linear search that returns the first block at the cell, or null for an empty cell.
	/// PickupManager uses it to keep pickups off blocks.
	/// </summary>
	public static Block GetBlockInCoordinates(int[] searchCoordinates)
	{
		foreach (Block block in blocksInWorld)
		{
			int[] coordinates = block.GetCoordinates();
			if (searchCoordinates[0] == coordinates[0] && searchCoordinates[1] == coordinates[1])
			{
				return block;
			}
		}
		return null;
	}

	public static Block GetBlockNorthOf(Block block)
	{
		int[] coordinates = block.GetCoordinates();
		int[] searchCoordinates = new int[2]
		{
			coordinates[0],
			coordinates[1] + 1
		};
		return GetBlockInCoordinates(searchCoordinates);
	}

	public static Block GetBlockSouthOf(Block block)
	{
		int[] coordinates = block.GetCoordinates();
		int[] searchCoordinates = new int[2]
		{
			coordinates[0],
			coordinates[1] - 1
		};
		return GetBlockInCoordinates(searchCoordinates);
	}

	public static Block GetBlockEastOf(Block block)
	{
		int[] coordinates = block.GetCoordinates();
		int[] searchCoordinates = new int[2]
		{
			coordinates[0] + 1,
			coordinates[1]
		};
		return GetBlockInCoordinates(searchCoordinates);
	}

	public static Block GetBlockWestOf(Block block)
	{
		int[] coordinates = block.GetCoordinates();
		int[] searchCoordinates = new int[2]
		{
			coordinates[0] - 1,
			coordinates[1]
		};
		return GetBlockInCoordinates(searchCoordinates);
	}
}
