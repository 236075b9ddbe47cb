using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A chat line whose height follows the lines of its text.
/// </summary>
public class UIAutoSizeChat : MonoBehaviour
{
    public Text text;

    [SerializeField] private Image background;
    [SerializeField] private float lineHeight = 22f;
    [SerializeField] private float padding = 10f;

    public void UpdateHeight()
    {
        int lines = text.text.Split('\n').Length;
        RectTransform rt = (RectTransform)transform;
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, lines * lineHeight + padding);
    }

    public void SetImgColor(Color color)
    {
        background.color = color;
    }
}
