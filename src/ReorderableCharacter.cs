/*
 * Serializable entry pairing a Character with an enabled flag, on by default.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ReorderableCharacter
{
    public Character character;
    public bool isEnabled = true;
}
