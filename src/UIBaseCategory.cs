using UnityEngine;

/// <summary>
/// A tab button of a multi-screen.
/// </summary>
public class UIBaseCategory : MonoBehaviour
{
}
