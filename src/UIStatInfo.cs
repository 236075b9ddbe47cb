using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stat of the armory: the value with the selected upgrade, and bars for it and for the value
/// without it, between the catalog's min and max.
/// </summary>
public class UIStatInfo : MonoBehaviour
{
    public StatType type;

    [SerializeField] private Text value;
    [SerializeField] private Image upgradedBar;
    [SerializeField] private Image baseBar;

    public void SetValues(float upgraded, float current, float max, float min)
    {
        value.text = Mathf.RoundToInt(upgraded).ToString();
        upgradedBar.fillAmount = Fill(upgraded, max, min);
        baseBar.fillAmount = Fill(current, max, min);
    }

    private float Fill(float x, float max, float min)
    {
        return max > min ? Mathf.Clamp01((x - min) / (max - min)) : 1f;
    }
}
