using UnityEngine;

/// <summary>
/// Shows or hides the alert badges of a category by what waits for the player there.
/// </summary>
public class UIAlertManager : MonoBehaviour
{
    public static UIAlertManager Instance;

    [SerializeField] private UIAlertBox[] alerts;

    void Awake()
    {
        Instance = this;
    }

    public void UpdateStatus(AlertCatergory category)
    {
        bool show = false;

        switch (category)
        {
            case AlertCatergory.mainmenu_armory:
                // An upgrade that is done waits to be delivered.
                ObscuredPlayerVehicle vehicle = MyProfile.Instance.profile.GetVehicleData();
                show = vehicle.currentUpgrade != UpgradeType.none && vehicle.upgradeTime <= MyProfile.Instance.playfabTimestamp;
                break;
        }

        for (int i = 0; i < alerts.Length; i++)
        {
            if (alerts[i].category == category)
            {
                alerts[i].gameObject.SetActive(show);
            }
        }
    }
}
