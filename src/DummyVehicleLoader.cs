/*
 * On Awake, loads the catalog vehicle named for vehicleId under this object's transform.
 */
using UnityEngine;

public class DummyVehicleLoader : MonoBehaviour {


    [Header("Dummy Vehicle Loader")]
    [SerializeField]
    private int vehicleId;

    private void Awake () {
        AssetsDownloader.Instance.LoadGameVehicle(Catalog.Instance.GetVehicleName(vehicleId), transform, true);
    }
}
