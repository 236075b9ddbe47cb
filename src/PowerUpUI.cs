/*
 * AddPowerUp stores an end time for each state, and ShowMsg sets an end time for the message.
 * Update rebuilds the power-up list from those times every frame and clears the message once its
 * time is up, so callers never remove expired entries themselves.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's running power-ups with the seconds they have left, and a short message for a
/// one-off pickup.
/// </summary>
public class PowerUpUI : MonoBehaviour {
    public static PowerUpUI Instance;

    [Header("Power Up UI")]
    [SerializeField]
    private Text powerUps;

    [SerializeField]
    private Text message;

    [SerializeField]
    private float messageTime = 2f;

    private Dictionary<PlayerState, float> endTimes = new Dictionary<PlayerState, float>();

    private float messageEnd;

    private StringBuilder sb = new StringBuilder(50);

    private void Awake() {
        Instance = this;
    }

    public void AddPowerUp(PlayerState state, float time) {
        // Adding a state that is already running replaces its end time instead of adding to it.
        endTimes[state] = Time.time + time;
    }

    public void ShowMsg(PlayerState state) {
        message.text = state.ToString();
        messageEnd = Time.time + messageTime;
    }

    private void Update() {
        sb.Length = 0;
        // Loops over a copy of the keys so expired states can be removed from the dictionary
        // during the loop.
        foreach (PlayerState state in new List<PlayerState>(endTimes.Keys)) {
            float left = endTimes[state] - Time.time;
            if (left <= 0f) {
                endTimes.Remove(state);
                continue;
            }
            // Seconds round up, so 2.3 left shows 3 and a running power-up never shows 0.
            sb.Append(state).Append(" ").Append((int)System.Math.Ceiling(left)).Append("\n");
        }
        // TrimEnd drops the last newline; with no states, the text is empty.
        powerUps.text = sb.ToString().TrimEnd();
        if (Time.time >= messageEnd) {
            message.text = string.Empty;
        }
    }
}
