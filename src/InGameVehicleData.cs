/*
 * Sits on a loaded vehicle model and, once per tank, hands its weapon settings and pivots to the
 * parent NetworkTank and WeaponBase components, then removes the placeholder model. Start waits
 * frame by frame for a NetworkTank parent and destroys its own GameObject if the tank already took
 * data from another model. It then waits until at least two InGameVehicleData exist under the tank
 * before deleting the first placeholder found. Update keeps the shadow turned with the tank, and
 * the setters apply shadow height, pattern and decal.
 */
using UnityEngine;
using System.Collections;

public class InGameVehicleData : MonoBehaviour
{
    [Header("InGame Vehicle Data")]
    public VehicleDetailMesh vehicleDetail;
    public InGameWeaponSetting primaryWeapon;
    public InGameWeaponSetting secondaryWeapon;
    public Transform effectPivots;
    public Vector3 colliderCenter;
    public Vector3 colliderSize;
    public Transform explotionContainer;
    public bool isPlaceHolder = false;
    public Transform shadowContainer;

    [Header("Only Amphibians")]
    public Transform explosionContainerWater;
    public float inWaterHeight;
    
    Transform tc;
    Quaternion rot = Quaternion.Euler(90, 0, 0);

    void Awake()
    {
        // Removes the first AudioSource found on a child object; an AudioSource on this object
        // itself is kept.
        AudioSource a = System.Array.Find(GetComponentsInChildren<AudioSource>(), s => s.gameObject != gameObject);
        if(a)
        {
            Destroy(a);
        }
    }

    IEnumerator Start()
    {
        if(isPlaceHolder)
        {
            yield break;
        }
        NetworkTank nt = GetComponentInParent<NetworkTank>();

        while(nt == null)
        {
            nt = GetComponentInParent<NetworkTank>();
            yield return null;
        }

        // Another model already supplied the data, so this copy is discarded.
        if (nt.assetLoaded)
        {
            Destroy(this.gameObject);
            yield break;
        }

        WeaponBase[] wb = GetComponentsInParent<WeaponBase>();
        for (int i = 0; i < wb.Length; i++)
        {
            wb[i].SetData(this);
        }
        nt.SetData(this);
        // Setting assetLoaded stops any later model from overwriting this data.
        nt.assetLoaded = true;

        InGameVehicleData[] datas = nt.GetComponentsInChildren<InGameVehicleData>();
        // Waits so that both this model and the placeholder are present before the loop below
        // searches for the placeholder.
        while(datas.Length < 2)
        {
            datas = nt.GetComponentsInChildren<InGameVehicleData>();
            yield return null;
        }

        MachineGunCollision machineGun = GetComponentInChildren<MachineGunCollision>();
        if (machineGun)
        {
            machineGun.SetSubparticlesParent(primaryWeapon.turret);
        }

        for(int i = 0; i <  datas.Length; i++)
        {
            if(datas[i].isPlaceHolder)
            {
                Destroy(datas[i].gameObject);
                break;
            }
        }
        // The sound of NPC and remote tanks plays at half volume.
        if (nt.tankController.npc || !nt.photonView.isMine)
        {
            AudioSource a = GetComponent<AudioSource>();
            if (a != null)
            {
                a.volume *= 0.5f;
            }
        }
    }

    void Update()
    {
        if (shadowContainer)
        {
            if (tc == null)
            {
                TankController tnk = GetComponentInParent<TankController>();
                if (tnk)
                {
                    tc = tnk.transform;
                }
            }
            else
            {
                // rot adds a 90 degree tilt about x on top of the tank's rotation.
                shadowContainer.rotation = tc.rotation * rot;
            }
        }
    }

    public void SetShadowHeight()
    {
        Vector3 pos = shadowContainer.position;
        // The shadow drops to -0.55 over water and sits at 0.05 elsewhere.
        if (Utils.OnWater(transform.position, 2))
        {
            pos.y = -0.55f;
        }
        else
        {
            pos.y = 0.05f;
        }
        shadowContainer.position = pos;
    }

    public void SetPattern(int patternId)
    {
        if (patternId >= 0 && vehicleDetail.renderer != null)
        {
            // Reading renderer.materials gives this renderer its own material instances, so other
            // vehicles sharing the material are not changed. A negative id leaves the texture as
            // it is.
            vehicleDetail.renderer.materials[vehicleDetail.materialId].SetTexture("_Pattern", UISpriteManager.Instance.sprites.GetPattern(patternId));
        }
    }
    public void SetDecal(int decalId, VehicleType type)
    {
        if (decalId >= 0 && vehicleDetail.renderer != null)
        {
            vehicleDetail.renderer.materials[vehicleDetail.materialId].SetTexture("_Decal", UISpriteManager.Instance.sprites.GetDecal(decalId));
        }
    }
}
