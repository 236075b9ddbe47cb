using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vehicles' models and screenshots and the maps, kept across scenes. In this build they ship
/// with the game: models load from Resources as "Vehicles/name", screenshots as "Screenshots/name".
/// </summary>
public class AssetsDownloader : MonoBehaviour {
    public static AssetsDownloader Instance;

    public MapData[] mapsData = new MapData[0];

    private void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Puts the vehicle's model under parent; a dummy is only shown, so it keeps no colliders.
    /// </summary>
    public void LoadGameVehicle(string vehicleName, Transform parent, bool dummy = false) {
        GameObject model = Resources.Load<GameObject>("Vehicles/" + vehicleName.ToLower());
        if (model == null) {
            Debug.Log("No model for vehicle " + vehicleName);
            return;
        }
        GameObject go = Instantiate(model, parent);
        if (dummy) {
            foreach (Collider c in go.GetComponentsInChildren<Collider>()) {
                Destroy(c);
            }
        }
    }

    public void LoadVehicleScreenshot(string vehicleName, RawImage image) {
        image.texture = Resources.Load<Texture>("Screenshots/" + vehicleName);
    }
}
