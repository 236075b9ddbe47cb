using UnityEngine;

/// <summary>
/// Lays out the chat lines under it from the top, each as tall as its own height; isDirty asks for
/// a new layout on the next frame.
/// </summary>
public class UIChatGrid : MonoBehaviour
{
    public bool isDirty;

    void Update()
    {
        if (isDirty)
        {
            ReDraw();
        }
    }

    public void ReDraw()
    {
        isDirty = false;
        float y = 0f;

        foreach (Transform child in transform)
        {
            RectTransform rt = child as RectTransform;
            if (rt == null || !child.gameObject.activeSelf)
            {
                continue;
            }

            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -y);
            y += rt.sizeDelta.y;
        }

        RectTransform own = (RectTransform)transform;
        own.sizeDelta = new Vector2(own.sizeDelta.x, y);
    }
}
