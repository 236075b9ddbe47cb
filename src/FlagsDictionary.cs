/*
 * Scene-persistent lookup of flag sprites from the Resources "flags" folder, keyed by sprite name
 * and reached through a lazily found or created singleton.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagsDictionary : MonoBehaviour {
    private static FlagsDictionary _instance;

    public static FlagsDictionary Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<FlagsDictionary>();

                //If it is still null, create a new instance
                if (_instance == null) {
                    var obj = new GameObject("FlagDictionary");
                    _instance = obj.AddComponent<FlagsDictionary>();
                }
            }
            return _instance;
        }
    }

    public Dictionary<string, Sprite> flags;

    private void Awake() {
        // An existing instance is kept, but this object still persists and loads its own
        // dictionary.
        if (_instance == null) {
            _instance = this;
        }
        DontDestroyOnLoad(gameObject);

        flags = new Dictionary<string, Sprite>();
        var loaded = Resources.LoadAll<Sprite>("flags");
        foreach (var item in loaded) {
            // Two sprites with the same name make Add throw.
            flags.Add(item.name,item);
        }
    }
}
