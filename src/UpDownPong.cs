/*
 * Bobs the object up and down in local space between its start height minus and plus the distance
 * to max, starting in a random direction.
 */
using UnityEngine;

public class UpDownPong : MonoBehaviour {
    [Header("UpDown Pong")]
    [SerializeField]
    Transform max;
    float originalY;
    [SerializeField]
    float speed = 3f;
    float range = 1;
    float direction = 1f;

    void Awake() {
        originalY = transform.localPosition.y;
        // Example: a start y of 0 and a max y of 2 give a range of 2, so the object moves between
        // -2 and 2 at speed units per second.
        range = max.localPosition.y - originalY;
        direction = Random.value > 0.5f ? 1 : -1;
    }

	void Update () {
        Vector3 pos = transform.localPosition;
        pos += Vector3.up * direction * speed * Time.deltaTime;
        // Overshoot is clamped to the limit before the direction reverses.
        if (pos.y >= originalY + range) {
            pos.y = originalY + range;
            direction = -1;
        }
        if (pos.y <= originalY - range) {
            pos.y = originalY - range;
            direction = 1;
        }
        transform.localPosition = pos;
	}
}
