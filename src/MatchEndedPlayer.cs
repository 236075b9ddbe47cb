using UnityEngine;

/// <summary>
/// The vehicle shown at the end of a match ("WinnerVehicle", spawned by the master).
/// </summary>
public class MatchEndedPlayer : MonoBehaviour {
}
