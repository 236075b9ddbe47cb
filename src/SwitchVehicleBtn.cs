/*
 * Lets the player step through owned vehicles in ascending id order with the left and right
 * buttons, and shows the active vehicle's screenshot, localized name and weapon icons. Awake
 * copies and sorts the ids once. OnClickBtn moves the profile's active vehicle to the neighbouring
 * id with wraparound, and ChangeSwitchBtnSprite refreshes the display for the chosen id.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SwitchVehicleBtn : MonoBehaviour {
    [Header("SwitchVehicle Btn")]
    [SerializeField]
    private RawImage vehicleImage;
    [SerializeField]
    private Image primaryWeapon;
    [SerializeField]
    private Image secondaryWeapon;
    [SerializeField]
    private Button leftBtn;
    [SerializeField]
    private Button rightBtn;
    [SerializeField]
    private Text vehicleName;

    private ObscuredUInt[] mySortedVehicles;

    private VehicleData data;

    private void Awake () {
        leftBtn.onClick.AddListener(() => {
            SoundManager.Instance.Play(SoundName.button_click, 0ul);
            OnClickBtn(true);
        });
        rightBtn.onClick.AddListener(() => {
            SoundManager.Instance.Play(SoundName.button_click, 0ul);
            OnClickBtn(false);
        });
        mySortedVehicles = new ObscuredUInt[MyProfile.Instance.profile.vehicles.Count];
        for (int i = 0; i < mySortedVehicles.Length; i++) {
            mySortedVehicles[i] = MyProfile.Instance.profile.vehicles[i].id;
        }
        // Bubble sort into ascending id order; the list reflects the vehicles owned when Awake
        // ran.
        for (int i = 0; i < mySortedVehicles.Length - 1; i++) {
            for (int j = 1; j < mySortedVehicles.Length - i; j++) {
                if ((uint)mySortedVehicles[j - 1] > (uint)mySortedVehicles[j]) {
                    uint temp = mySortedVehicles[j - 1];
                    mySortedVehicles[j - 1] = mySortedVehicles[j];
                    mySortedVehicles[j] = temp;
                }
            }
        }
    }

    private void OnEnable() {
        ChangeSwitchBtnSprite((int)MyProfile.Instance.profile.activeVehicle);
    }

    private void OnClickBtn(bool left) {
        int cIdx = 0;
        // If the active id isn't in the list, the index stays 0.
        for (int i = 0; i < mySortedVehicles.Length; i++) {
            if ((uint)mySortedVehicles[i] == MyProfile.Instance.profile.activeVehicle) {
                cIdx = i;
            }
        }
        // Wraps both ways: with three vehicles, left from index 0 goes to 2, and right from index
        // 2 gives 3 % 3 = 0.
        if (left) {
            cIdx -= 1;
            if (cIdx < 0) {
                cIdx = mySortedVehicles.Length - 1;
            }
        } else {
            cIdx += 1;
        }
        cIdx %= mySortedVehicles.Length;
        MyProfile.Instance.profile.activeVehicle = mySortedVehicles[cIdx];
        ChangeSwitchBtnSprite((int)MyProfile.Instance.profile.activeVehicle);

        // Records the change and the new id in MyProfile.epValues.
        MyProfile.epValues.vehicle_changed = true;
        MyProfile.epValues.vehicle_used = (int)MyProfile.Instance.profile.activeVehicle;
    }

    private void ChangeSwitchBtnSprite(int v) {
        data = Catalog.Instance.GetVehicle(v);
        // The lowercased catalog name serves as both the screenshot key and the Vehicle/
        // localization key.
        string name = data.name.ToLower();
        AssetsDownloader.Instance.LoadVehicleScreenshot(name, vehicleImage);
        vehicleName.text = LocalizationManager.GetTermTranslation("Vehicle/" + name).ToUpper();
        primaryWeapon.sprite = UISpriteManager.Instance.sprites.GetWeapon(data.primaryWeapon);
        secondaryWeapon.sprite = UISpriteManager.Instance.sprites.GetWeapon(data.secondaryWeapon);
    }
}
