/*
 * References to one task row's label and completion checkmark, filled by GUIInGameTask.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIInGameTaskItem : MonoBehaviour {
    [SerializeField] internal Text txt;
    [SerializeField] internal GameObject checkBoxTicket;
}
