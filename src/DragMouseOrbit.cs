using UnityEngine;

/// <summary>
/// The garage camera: dragging the mouse sideways turns it around the target.
/// </summary>
public class DragMouseOrbit : MonoBehaviour
{
  public static DragMouseOrbit Instance;

  public Transform target;
  public float distance = 10f;
  public float speed = 120f;

  // Off while a screen covers the garage.
  [HideInInspector]
  public bool CanDrag = true;

  private float angle;

  void Awake()
  {
    Instance = this;
    angle = transform.eulerAngles.y;
  }

  void LateUpdate()
  {
    if (!CanDrag)
      return;

    angle += Input.GetAxis("Mouse X") * speed * Time.deltaTime;
    transform.rotation = Quaternion.Euler(transform.eulerAngles.x, angle, 0f);
    transform.position = target.position - transform.forward * distance;
  }
}
