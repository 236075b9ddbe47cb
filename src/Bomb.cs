/*
 * Serializable bomb record with its transform, marker and hidden runtime state: explosion flag,
 * time, velocity, force.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Bomb {
	public Transform bomb;
	public GameObject marker;

	[HideInInspector]
	public bool exploded = false;
	[HideInInspector]
	public float explotionTime = 0;
	[HideInInspector]
	public Vector3 velocity = Vector3.zero;
	[HideInInspector]
	public Vector3 force = Vector3.zero;
}
