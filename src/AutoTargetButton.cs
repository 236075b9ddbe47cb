using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The fire button of auto-target mode: fire stays true while it is held.
/// </summary>
public class AutoTargetButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public static bool fire;

	public void OnPointerDown(PointerEventData eventData){
		fire = true;
	}

	public void OnPointerUp(PointerEventData eventData){
		fire = false;
	}

	void OnDisable(){
		fire = false;
	}
}
