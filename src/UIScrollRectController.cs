using UnityEngine;

/// <summary>
/// Base of the screens that sit on a scroll view.
/// </summary>
public class UIScrollRectController : MonoBehaviour
{
}
