using UnityEngine;

/// <summary>
/// The radar: the local player's marker moves and turns with the vehicle, scaled from world units.
/// </summary>
public class MiniMap : MonoBehaviour {

	public static MiniMap Instance;

	[HideInInspector] public Transform player;

	[Header("Mini Map")]
	[SerializeField] private RectTransform playerIcon;
	[SerializeField] private float scale = 2f;

	void Awake(){
		Instance = this;
	}

	void Update(){
		if(!player) return;
		playerIcon.anchoredPosition = new Vector2(player.position.x, player.position.z) * scale;
		playerIcon.localRotation = Quaternion.Euler(0, 0, -player.eulerAngles.y);
	}
}
