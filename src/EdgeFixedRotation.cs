/*
 * Each frame pins one Euler axis of the object's rotation to a fixed angle while the other two
 * axes keep their current values.
 */
using UnityEngine;

public class EdgeFixedRotation : MonoBehaviour {

	[Header("Edge Fixed Rotation")]
	public RotationAxis axis;

	public float angle;

	private Vector3 temp;
	private Transform _transform;

	private void Awake() {
		_transform = transform;
	}

	private void Update() {
		temp = transform.rotation.eulerAngles;
		switch (axis) {
			case RotationAxis.x:
			temp.x = angle;
			break;
			case RotationAxis.y:
			temp.y = angle;
			break;
			case RotationAxis.z:
			temp.z = angle;
			break;
		}
		_transform.rotation = Quaternion.Euler (temp);
	}
}
