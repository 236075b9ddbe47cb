/*
 * Plays the sprite frames in a loop at speed frames per second. On the last frame it hides the
 * image and waits until a second has passed, then shows it again and wraps to the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ShineAnimation : MonoBehaviour {
    [Header("Shine Animation")]
    [SerializeField]
    private Sprite[] frames;

    [SerializeField]
    private float speed = 24f;

    private Image ani;

    private float time = 0f;

    private int currentFrame = 0;

    private void Awake() {
        ani = GetComponent<Image>();
    }

    private void Update() {
        time += Time.deltaTime;
        if (currentFrame == frames.Length - 1) {
            ani.enabled = false;
            if (time < 1f) {
                return;
            }
            ani.enabled = true;
        }

        if (time > 1f / speed) {
            currentFrame++;
            currentFrame %= frames.Length;
            ani.sprite = frames[currentFrame];
            time = 0f;
        }
    }
}
