using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar over a vehicle or turret: follows it (player), shows its flag, legion and name, and its
/// hp as a fill coloured for the own vehicle, a teammate or an enemy. A bar left with no vehicle
/// hides.
/// </summary>
public class LifeBar : MonoBehaviour {
    [Header("Life Bar")]
    [SerializeField]
    private Image fill;

    [SerializeField]
    private Image flag;

    [SerializeField]
    private Text playerName;

    [SerializeField]
    private Vector3 offset = new Vector3(0f, 3f, 0f);

    [SerializeField]
    private Color mineColor = Color.green;

    [SerializeField]
    private Color allyColor = new Color(0f, 0.5f, 1f);

    [SerializeField]
    private Color enemyColor = Color.red;

    [HideInInspector]
    public Transform player;

    private int maxHp = 1;

    public int Hp {
        set { fill.fillAmount = Mathf.Clamp01((float)value / maxHp); }
    }

    public void SetPosition(Vector3 pos, string country, string name, string legion, int maxHp, Team team, bool mine) {
        transform.position = pos + offset;
        this.maxHp = Mathf.Max(1, maxHp);
        Hp = maxHp;
        Sprite s;
        FlagsDictionary.Instance.flags.TryGetValue(country ?? string.Empty, out s);
        flag.sprite = s;
        playerName.text = string.IsNullOrEmpty(legion) ? name : legion + " " + name;
        if (mine) {
            fill.color = mineColor;
        } else if (team != Team.none && team == NetworkManager.team) {
            fill.color = allyColor;
        } else {
            fill.color = enemyColor;
        }
        UnderBridge(false, 1f);
    }

    /// <summary>
    /// Fades the whole bar to the given opacity while its vehicle is hidden.
    /// </summary>
    public void UnderBridge(bool hide, float opacity) {
        foreach (Graphic g in GetComponentsInChildren<Graphic>(true)) {
            Color c = g.color;
            c.a = hide ? opacity : 1f;
            g.color = c;
        }
    }

    private void LateUpdate() {
        if (player == null) {
            gameObject.SetActive(false);
        } else {
            transform.position = player.position + offset;
        }
    }
}
