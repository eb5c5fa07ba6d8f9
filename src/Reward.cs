/*
 * Serializable data holding a label, an int value and an increase flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Reward
{
	public string label;
	public bool increase;
	public int value;
}
