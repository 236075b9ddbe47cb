/*
 * Keeps two parallel lists, texts and endTimes, with the newest entry at index 0, and copies them
 * onto the fixed Text lines after every change. Adding an entry pushes it onto the front and drops
 * the oldest once there are more entries than lines. Update expires entries from the back, at most
 * one per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match feed: who joined or left, and who destroyed whom with what. The newest line is on
/// top; each line goes after lineTime seconds.
/// </summary>
public class MatchNotification : MonoBehaviour {
    public static MatchNotification Instance;

    [Header("Match Notification")]
    [SerializeField]
    private Text[] lines;

    [SerializeField]
    private float lineTime = 5f;

    private List<string> texts = new List<string>();

    private List<float> endTimes = new List<float>();

    private void Awake() {
        Instance = this;
    }

    public void AddNotification(string text) {
        // Both lists are changed together, so index i in each always refers to the same line.
        texts.Insert(0, text);
        endTimes.Insert(0, Time.time + lineTime);
        // With three lines, a fourth notification drops the oldest one, however much time it had
        // left.
        if (texts.Count > lines.Length) {
            texts.RemoveAt(texts.Count - 1);
            endTimes.RemoveAt(endTimes.Count - 1);
        }
        Show();
    }

    public void AddLine(string killer, string victim, byte weapon) {
        string weaponName = GamePool.SuperWeaponName((WeaponType)weapon);
        // Builds "killer [weapon] victim", using the enum name when SuperWeaponName gives null or
        // empty text.
        AddNotification(killer + " [" + (string.IsNullOrEmpty(weaponName) ? ((WeaponType)weapon).ToString() : weaponName) + "] " + victim);
    }

    private void Update() {
        // Only the oldest entry is checked; while lineTime is unchanged, entries end in the order
        // they arrived, so the oldest is always the first to expire.
        if (texts.Count > 0 && Time.time >= endTimes[texts.Count - 1]) {
            texts.RemoveAt(texts.Count - 1);
            endTimes.RemoveAt(endTimes.Count - 1);
            Show();
        }
    }

    private void Show() {
        for (int i = 0; i < lines.Length; i++) {
            // Lines past the stored entries are blanked.
            lines[i].text = i < texts.Count ? texts[i] : string.Empty;
        }
    }
}
