/*
 * Singleton that collects every Transform beneath it, its own included and inactive ones too, and
 * toggles them all; Start hides them when the profile disables props.
 */
using UnityEngine;

public class PropsManager : MonoBehaviour {
    private Transform[] props;

    public static PropsManager Instance;

    void Awake() {
        Instance = this;
        props = GetComponentsInChildren<Transform>(true);
    }

    private void Start() {
        if (MyProfile.Instance && !MyProfile.Instance.Props) {
            ShowProps(false);
        }
    }

    public void ShowProps(bool val) {
        for (int i = 0; i < props.Length; i++) {
            props[i].gameObject.SetActive(val);
        }
    }
}
