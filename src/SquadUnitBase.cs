/*
 * Serves as the abstract base for pooled squad units: subclasses implement movement, explosion and
 * start, while the base handles pool state, tank collisions and kill reporting. Units begin
 * inactive and not alive until the controller calls StartAt. A kill is always routed through the
 * DestroyUnit RPC, so every client explodes the same unit.
 */
using UnityEngine;

public abstract class SquadUnitBase : MonoBehaviour
{
    [SerializeField]
    protected GameObject body;
    [SerializeField]
    protected GameObject explosion;

    [HideInInspector]
    public Vector3 velocity = Vector3.zero;

    internal int id;
    internal bool alive;
    internal SquadController controller;
    internal float offset;
    internal float rotDir = 0;

    protected Collider coll;
    protected Vector3 pos;
    protected Transform _transform;

    protected WeaponType type = WeaponType.droneSwarm; 

    internal abstract void UnitUpdate (float dt, float photonTime);
    internal abstract void ExplodeInternal (bool fast = false);
    internal abstract void StartAt (Vector3 position, float randOffset, float randDir);

    protected virtual void Awake ()
    {
        coll = GetComponent<Collider>();

        _transform = transform;
        gameObject.SetActive(false);
        alive = false;
    }

    void OnCollisionEnter (Collision coll)
    {
        if (controller == null)
            return;

        if (coll.transform.CompareTag("tank"))
        {
            var netTank = coll.transform.GetComponent<NetworkTank>();

            PhotonView target = netTank.photonView;
            // Only the tank's owner applies the negative damage, and the unit then destroys itself
            // with shooter -1, so no reward is paid.
            if (target.isMine)
            {
                target.RPC("AddDamage", PhotonTargets.All, (short)(-controller.damage), Const.EnviromentPhotonId, (byte)type, Utils.ByteAngle(target.transform.position, transform.position));
                AddDamage(-1);
            }
        }
    }

    public void AddDamage (int shooterId)
    {
        if (controller && alive)
        {
            if (shooterId == PhotonNetwork.player.ID)
            {
                InGameTask.Instance.AddProgress(IGTask.drones, 1);
                // Divides the money drop by the pool size with integer truncation: a drop of 100
                // over 6 units pays 16.
                CashCounter.Instance.Add( (int)((float)TitleData.GetMoneyDrop() / controller.unit.Length), isV3:false) ;
            }
            controller.photonView.RPC("DestroyUnit", PhotonTargets.All, (byte)id);
        }
    }

    protected void Disable ()
    {
        gameObject.SetActive(false);
    }
}
