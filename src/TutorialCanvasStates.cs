/*
 * Serializable record of three GameObject arrays, turnOn, turnOff and animatedOn, for one tutorial
 * canvas state.
 */
using UnityEngine;

[System.Serializable]
public class TutorialCanvasStates
{
	public GameObject[] turnOn, turnOff, animatedOn;
}
