using UnityEngine;

/// <summary>
/// An alert badge; shown while its category has something waiting for the player.
/// </summary>
public class UIAlertBox : MonoBehaviour
{
    public AlertCatergory category;
}
