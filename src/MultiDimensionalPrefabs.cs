/*
 * Wraps one prefab array in a serializable class so Unity can store it.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiDimensionalPrefabs
{
	public GameObject[] objArray;
}
