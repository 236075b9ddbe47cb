/*
 * Drives a press-and-drag radial emoji picker. Pressing opens the buttons, which sweep out around
 * center along an animation curve. While the pointer is held, the button under the drag direction
 * is enlarged and moved aside. Releasing closes the menu and, if the drag picked an emoji, stores
 * its index in emojiId and raises chatPress for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class EmojiButtons : MonoBehaviour,IPointerUpHandler,IPointerDownHandler {


	[Header("Emoji Buttons")]
	[SerializeField]
	private Button[] btns;
	[SerializeField]
	private Image bg;
	[SerializeField]
	private float bgMaxFill = 0.361f;
	[SerializeField]
	private RectTransform startPoint;
	[SerializeField]
	private RectTransform center;
	[SerializeField]
	private float dist=5;
	[SerializeField]
	private float offset=0.5f;
	[SerializeField]
	private AnimationCurve speedCurve;

	private float radius =5;
	private bool showingBtns;
	private bool animating;

	private float progress;

	private PointerEventData pData;
	[HideInInspector]
	public bool chatPress;
	[HideInInspector]
	public int emojiId;

	public static EmojiButtons Instance;

	private void Awake () {
		Instance = this;
		Init ();
		if (NetworkManager.tutorial) {
			gameObject.SetActive (false);
		}
	}

	private IEnumerator Start () {
		int timeOut = 0;
		// Waits up to five frames for EmojiManager, then gives up and leaves the sprites
		// unchanged.
		while (!EmojiManager.Instance) {
			timeOut++;
			if (timeOut > 5) {
				yield break;
			}
			yield return null;
		}
		// Needs emojiPreview to hold at least as many sprites as there are buttons.
		for (int i=0; i<btns.Length; i++) {
			btns [i].image.sprite = EmojiManager.Instance.emojiPreview [i];
		}
	}

	private void OnEnable() {
		Init ();
	}

	private void OnDisable() {
		chatPress = false;
	}

	private void Update () {
		if (animating) {
			// Progress feeds the curve at 1 per second when opening and at 2 per second when
			// closing.
			progress += Time.deltaTime * (showingBtns ? 1 : 2);
			float p = speedCurve.Evaluate (progress);
			if (p >= 1) {
				p = 1;
				animating = false;
			}
			if (showingBtns) {
				for (int i = 0; i < btns.Length; i++) {
					// Button i sits dist * (i + offset) degrees clockwise from straight up, scaled
					// by p so the buttons fan out from the top; with dist 5 and offset 0.5, button
					// 0 ends at 2.5 degrees.
					btns [i].transform.position = center.position + new Vector3 (Mathf.Sin ((dist * (i + offset)) * Mathf.Deg2Rad * p), Mathf.Cos ((dist * (i + offset)) * Mathf.Deg2Rad * p), 0) * radius;
				}
				bg.fillAmount = Mathf.Lerp (0, bgMaxFill, p);
			} else {
				// The buttons are hidden only once the closing curve reaches 1.
				if (p == 1) {
					SetActive (false);
				} else {
					for (int i=0; i < btns.Length; i++) {
						btns [i].transform.position = center.position + new Vector3 (Mathf.Sin ((dist * (i + offset)) * Mathf.Deg2Rad * (1 - p)), Mathf.Cos ((dist * (i + offset)) * Mathf.Deg2Rad * (1 - p)), 0) * radius;
					}
				}
				bg.fillAmount = Mathf.Lerp (bgMaxFill, 0, p);
			}
		}
		if (showingBtns && !animating && pData!=null) {
			ShowSelected ();
		}
	}

	public void OnPointerUp (PointerEventData data) {
		if (!showingBtns) {
			return;
		}
		pData = null;
		HideBtns ();
		int id = GetPressedEmoji (data);
		if (id != -1) {
			OnClick (id);
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		if (showingBtns) {
			return;
		}
		pData = eventData;
		ShowBtns ();
	}

	private int GetPressedEmoji (PointerEventData data) {
		// The drag's angle from straight up, 0 to 180 degrees, picks an emoji in 45 degree
		// sectors, but only when the release is left of center and the drag is longer than half
		// the radius; a drag 100 degrees from up gives index 2.
		float angle = Vector3.Angle ((data.position - data.pressPosition).normalized, Vector3.up);
		if (data.position.x < center.position.x) {
			if ((center.position - startPoint.position).magnitude * 0.5f < (data.position - data.pressPosition).magnitude) {
					return Mathf.FloorToInt (angle / 45);
			}
		}
		return -1;
	}

	private void Init () {
		SetActive (false);
		bg.fillAmount = 0;
		showingBtns = false;
		animating = false;
	}

	private void OnClick (int id) {
		emojiId = id;
		chatPress = true;
		HideBtns ();
	}

	private void ShowBtns () {
		for (int i = 0; i < btns.Length; i++) {
			btns [i].transform.localScale = Vector3.one;
		}
		SetActive (true);
		animating = true;
		progress = 0;
		radius = (center.position - startPoint.position).magnitude;
		showingBtns = true;
	}

	private void HideBtns () {
		animating = true;
		progress = 0;
		radius = (center.position - startPoint.position).magnitude;
		showingBtns = false;
	}

	private void SetActive (bool b) {
		for (int i = 0; i < btns.Length; i++) {
			btns [i].gameObject.SetActive (b);
		}
		// The leaderboard button is shown whenever the emoji buttons are not, until the match
		// ends.
		if (TopBar.Instance && !NetworkManager.matchOver) {
			TopBar.Instance.ShowLeaderboardBtn (!b);
		}
	}

	private void ShowSelected () {
		int id = GetPressedEmoji (pData);
		for (int i = 0; i < btns.Length; i++) {
			float scale = 1;
			if (id == i) {
				// The chosen button moves to twice the radius left of center and doubles in size.
				btns [i].transform.position = center.position + (radius * 2) * Vector3.left;
				scale = 2;
			} else {
				btns [i].transform.position = center.position + new Vector3 (Mathf.Sin ((dist * (i + offset)) * Mathf.Deg2Rad), Mathf.Cos ((dist * (i + offset)) * Mathf.Deg2Rad), 0) * radius;
			}
			btns [i].transform.localScale = Vector3.one * scale;
		}
	}
}
