using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vehicle's combat strength in the armory.
/// </summary>
public class UIStrength : MonoBehaviour
{
    [SerializeField] private Text text;

    public void SetStrength(int strength)
    {
        text.text = strength.ToString();
    }
}
