using UnityEngine;

/// <summary>
/// The colours the match HUD and the aim indicators share.
/// </summary>
public class ColorManager : MonoBehaviour {

	public static ColorManager Instance;

	[Header("Color Manager")]
	public Color indicatorActive = new Color(0.627f, 0.824f, 0.031f);
	public Color indicatorDisabled = new Color(0.5f, 0.5f, 0.5f);
	public Color normal = Color.white;
	public Color blueTeamFlag = new Color(0.2f, 0.45f, 0.9f);
	public Color redTeamFlag = new Color(0.85f, 0.2f, 0.2f);

	void Awake(){
		Instance = this;
	}
}
