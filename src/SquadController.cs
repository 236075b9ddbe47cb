/*
 * Drives a networked squad built from a fixed pool of unit instances whose tuning comes from
 * TitleData for the configured unit type. The photonView owner picks spawn points, seeds and
 * targets, then sends them through the server with RPCs so every client, the owner included,
 * applies the same values. Each frame Update advances all units on the shared Photon clock. Late
 * joiners, and non-owners resuming from pause, get a full snapshot through SendData and
 * SyncAllUnits. Instance points to the most recently awakened controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SquadController : Photon.MonoBehaviour
{
    [System.Serializable]
    public struct UnitSettings
    {
        public UnitType type;
        public GameObject prefab;
    }

    /// <summary>
    /// type indexes TitleData.squadSettings, and prefab is instantiated once per pooled unit.
    /// </summary>
    [SerializeField]
    UnitSettings settings;
    [SerializeField]
    float spawnRadius = 8;
    [SerializeField]
    internal float speed = 2;
    [SerializeField]
    internal float frecuency = 2;
    [SerializeField]
    internal float amplitude = 2;
    [SerializeField]
    internal int damage = 5;


    /// <summary>
    /// Sized once in Awake from spawnAmount; respawns reuse these instances through StartAt instead
    /// of creating new ones.
    /// </summary>
    internal SquadUnitBase[] unit;
    internal Transform target;

    int unitsCount;
    /// <summary>
    /// 125 means no target: GetClosestPlayer returns it when no living tank is found, and
    /// SetNewTarget clears target when it receives it.
    /// </summary>
    byte targetId = 125;
    public static SquadController Instance;

    float respawnTime = 5;

    void Awake ()
    {
        unitsCount = TitleData.squadSettings[(int)settings.type].spawnAmount;
        unit = new SquadUnitBase[unitsCount];

        for (int i = 0; i < unitsCount; i++)
        {
            // Units are created even for a disabled squad, so unit is never left null after Awake.
            unit[i] = Instantiate(settings.prefab, transform).GetComponent<SquadUnitBase>();
        }

        // Set before the enabled check, so a disabled squad still becomes Instance.
        Instance = this;

        if (!TitleData.squadSettings[(int)settings.type].enabled)
        {
            gameObject.SetActive(false);
            return;
        }

        // Inspector values are replaced only when the squad is enabled; a disabled squad keeps
        // them but stays inactive.
        spawnRadius = TitleData.squadSettings[(int)settings.type].spawnRadius;
        frecuency = TitleData.squadSettings[(int)settings.type].moveFrecuency;
        speed = TitleData.squadSettings[(int)settings.type].speed;
        amplitude = TitleData.squadSettings[(int)settings.type].moveAmplitude;
        damage = TitleData.squadSettings[(int)settings.type].damage;
        respawnTime = TitleData.squadSettings[(int)settings.type].respawnTime;
    }

    IEnumerator Start ()
    {
        // Waits until the room clock is ready, because units run on PhotonNetwork.time.
        while (NetworkManager.Instance == null || NetworkManager.Instance.roomTime == null || !NetworkManager.Instance.roomTime.isOk)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2f);
        if (photonView.isMine)
        {
            // Random.Range with an int maximum excludes 32767, so the seed always fits in a short.
            // AllViaServer makes the owner run SpawnSquad in the same relay order as everyone
            // else.
            photonView.RPC("SpawnSquad", PhotonTargets.AllViaServer, GetSpawnPoint(), (short)Random.Range(0, 32767));
        }
        yield return new WaitForSeconds(0.5f);
        // Started by name so WaitForPlayerAndSpawn can stop and restart it by name.
        StartCoroutine("MainCoroutine");
    }

    void OnApplicationPause (bool pause)
    {
        if (!pause && gameObject.activeSelf)
        {
            // Restarts the whole startup sequence on resume; StopAllCoroutines also ends
            // MainCoroutine and any pending WaitForPlayerAndSpawn.
            StopAllCoroutines();
            StartCoroutine(Start());

            if (!photonView.isMine)
            {
                // A non-owner asks the owner for a snapshot; the owner answers through RequestData
                // and SendData.
                photonView.RPC("RequestData", photonView.owner, (byte)PhotonNetwork.player.ID);
            }
        }
    }
	
    // == Local Methods == //
    void Update ()
    {
        float dt = Time.deltaTime;
        // Read once per frame so every unit uses the same clock value.
        float photonTime = (float)PhotonNetwork.time;
        for (int i = 0; i < unitsCount; i++)
        {
            unit[i].UnitUpdate(dt, photonTime);
        }
    }

    /// <summary>
    /// Prefers any living human tank over any living npc tank, whatever the distance: a human 30
    /// units away beats an npc 5 units away. Distances are squared, which keeps the order. Returns
    /// the tank's MyId as a byte, or 125 if every tank is dead.
    /// </summary>
    byte GetClosestPlayer (Vector3 center)
    {
        int idReal = -1;
        int idFake = -1;

        float realDistance = Mathf.Infinity;
        float fakeDistance = Mathf.Infinity;

        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
        {
            if (GamePool.Instance.networkTank[i].dead)
                continue;            

            float newDist = (GamePool.Instance.networkTank[i].transform.position - center).sqrMagnitude;
            if (!GamePool.Instance.networkTank[i].tankController.npc)
            {
                if (newDist < realDistance)
                {
                    idReal = i;
                    realDistance = newDist;
                }
            }
            else
            {
                if (newDist < fakeDistance)
                {
                    idFake = i;
                    fakeDistance = newDist;
                }
            }
        }

        byte toReturn = 125;
        if (idReal != -1) //pick a real player
            toReturn = (byte)GamePool.Instance.networkTank[idReal].MyId();
        else if (idFake != -1) //pick a fake player
            toReturn = (byte)GamePool.Instance.networkTank[idFake].MyId();

        return toReturn;
    }

    Vector3 GetClosestRealPlayerPosition ()
    {
        int idReal = -1;

        float realDistance = Mathf.Infinity;

        // Reference point on the XZ plane: a sphere point scaled to 10 with y zeroed, so its
        // length is between 0 and 10.
        Vector3 lastPos = Random.onUnitSphere * 10;
        lastPos.y = 0;

        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
        {
            if (GamePool.Instance.networkTank[i].dead)
                continue;

            // Returns the living human tank nearest this random point, or the point itself when
            // none exists.
            float newDist = (GamePool.Instance.networkTank[i].transform.position - lastPos).sqrMagnitude;
            if (!GamePool.Instance.networkTank[i].tankController.npc)
            {
                if (newDist < realDistance)
                {
                    idReal = i;
                    realDistance = newDist;
                }
            }
        }

        if (idReal != -1)
            return GamePool.Instance.networkTank[idReal].transform.position;

        return lastPos;
    }

    Vector2 GetSpawnPoint ()
    {
        Vector3 center = GetClosestRealPlayerPosition();
        // Only x and z of this offset are used, so the horizontal distance from center is between
        // 0 and 20.
        Vector3 lastPos = Random.onUnitSphere * 20;

        int attempts = 3;
        for (int i = 0; i < attempts; i++)
        {
            Vector3 evalPos = center + lastPos;
            bool nearPlayer = false;

            // Dead tanks are not skipped here; npc tanks are.
            for (int e = 0; e < GamePool.Instance.networkTank.Count; e++)
            {
                if (GamePool.Instance.networkTank[e].tankController.npc)
                    continue;

                Vector3 diff = GamePool.Instance.networkTank[e].transform.position - evalPos;
                diff.y = 0;
                // Any human tank within 20 units horizontally triggers a new random offset. After
                // the third attempt, that new offset is returned without being checked.
                if (diff.sqrMagnitude < 20 * 20)
                {
                    lastPos = Random.onUnitSphere * 20;
                    nearPlayer = true;
                    break;
                }
            }

            if (!nearPlayer)
                break;
        }

        // Example: center (5,0,5) and offset (12,3,-10) give (17,-5).
        return new Vector2(center.x + lastPos.x, center.z + lastPos.z);
    }

    void SendData (PhotonPlayer player)
    {
        // Parallel arrays indexed by unit slot; a null slot leaves zero position, not alive and
        // false direction.
        Vector3[] pos = new Vector3[unitsCount];
        bool[] alive = new bool[unitsCount];

        bool[] dir = new bool[unitsCount];

        for (int i = 0; i < unitsCount; i++)
        {
            if (unit[i] == null)
                continue;

            alive[i] = unit[i].alive;
            pos[i] = unit[i].transform.position;
            // The y slot carries the unit's offset instead of its height; SyncAllUnits reads it
            // back and resets y to 0.3.
            pos[i].y = unit[i].offset;

            // rotDir is sent as a bool, with true meaning 1.
            dir[i] = unit[i].rotDir == 1;
        }

        photonView.RPC("SyncAllUnits", player, pos, alive, dir, targetId);
    }

    // == Coroutines == //
    IEnumerator MainCoroutine ()
    {
        while (true)
        {
            if (GamePool.Instance == null || GamePool.Instance.vehicles.Count == 0)
                yield return null;

            if (NetworkManager.matchOver)
            {
                for (int i = 0; i < unitsCount; i++)
                {
                    if (unit[i].alive)
                    {
                        unit[i].ExplodeInternal(true);
                    }
                }
                break;
            }

            if (photonView.isMine)
            {
                Vector3 center = Vector3.zero;
                Vector3 velocity = Vector3.zero;

                int totalCount = 0;
                bool respawn = true;
                // respawn stays true only if no unit is alive and none is still active.
                for (int i = 0; i < unitsCount; i++)
                {
                    if (unit[i].alive)
                    {
                        center += unit[i].transform.position;
                        velocity += unit[i].velocity;
                        totalCount++; //calculate average
                        respawn = false;
                    }
                    else
                    {
                        if (unit[i].gameObject.activeSelf)
                        {
                            respawn = false;
                        }
                    }
                }

                if (totalCount > 0)
                {
                    // Averages over alive units only; totalCount is above zero here, so the
                    // division is safe.
                    velocity /= totalCount; //weight the average
                    center /= totalCount; // weight the average

                    yield return new WaitForSeconds(.5f);

                    // Picks the target nearest the average centre taken before the half-second
                    // wait, and sends an RPC only when the target changes.
                    byte id = GetClosestPlayer(center);
                    if (id != targetId)
                    {
                        photonView.RPC("SetNewTarget", PhotonTargets.AllViaServer, id);
                    }
                }
                else
                {
                    if (respawn)
                    {
                        // Waits respawnTime before a fresh seeded spawn is sent to every client.
                        yield return new WaitForSeconds(respawnTime);
                        photonView.RPC("SpawnSquad", PhotonTargets.AllViaServer, GetSpawnPoint(), (short)Random.Range(0,32767));
                    }
                }

                yield return new WaitForSeconds(.5f);

            }
            else
            {
                // Non-owners only idle here; spawns and targets reach them through RPCs.
                yield return new WaitForSeconds(respawnTime);                
            }
        }
    }

    IEnumerator WaitForPlayerAndSpawn (int id)
    {
        // Polls up to five times, 0.5 s apart (about 2.5 s), for the new player's tank, then gives
        // up without spawning.
        int timeout = 5;

        Vector3 pos = Vector3.zero;
        while (true)
        {

            if (timeout > 0)
            {
                bool found = false;
                for (int e = 0; e < GamePool.Instance.networkTank.Count; e++)
                {
                    if (GamePool.Instance.networkTank[e].MyId() == id)
                    {
                        pos = GamePool.Instance.networkTank[e].transform.position;
                        found = true;
                        break;
                    }
                }

                if (found)
                    break;

                timeout--;
                yield return new WaitForSeconds(.5f);
            }
            else
            {
                yield break;
            }
        }


        // If any unit is still alive, the squad is left as it is.
        for (int i = 0; i < unitsCount; i++)
        {
            if (unit[i].alive)
            {
                yield break;
            }
        }

        if (photonView.isMine)
        {
            // Spawns 8 units from the new player's tank in a random horizontal direction;
            // normalizing the circle point fixes the distance at 8.
            photonView.RPC("SpawnSquad", PhotonTargets.AllViaServer, new Vector2(pos.x, pos.z) + (Random.insideUnitCircle.normalized * 8), (short)Random.Range(0, 32767));
            yield return new WaitForSeconds(.6f);

            // Stops the loop by name before restarting it, so only one MainCoroutine runs.
            try
            {
                StopCoroutine("MainCoroutine");
            }
            catch
            {

            }

            StartCoroutine("MainCoroutine");
        }
    }

    // == RPC == //
    [PunRPC]
    void SpawnSquad (Vector2 center, short seed)
    {
        // Every client seeds the same generator, so each unit draws four NextDouble values in the
        // same order and gets the same layout. Changing how many values are drawn, or their order,
        // breaks agreement between clients.
        System.Random r = new System.Random(seed);

        for (int i = 0; i < unitsCount; i++)
        {
            if (unit[i] == null)
                continue;

            Vector3 position = new Vector3((float)r.NextDouble() - .5f, 0, (float)r.NextDouble() - .5f);
            // Direction comes from two values in [-0.5, 0.5), normalized; the length is
            // spawnRadius times a third value. Example: spawnRadius 8, direction (0.3,0,-0.4)
            // normalizes to (0.6,0,-0.8), and a third value of 0.5 gives offset (2.4,0,-3.2).
            position = position.normalized * spawnRadius * (float)r.NextDouble();
   
            Vector3 finalPosition = new Vector3(center.x, 0, center.y) + position;
            finalPosition.y = 0.3f;

            // The slot index becomes the unit id that DestroyUnit later receives.
            unit[i].id = i;
            unit[i].controller = this;
            unit[i].StartAt(finalPosition, (float)r.NextDouble(), (float)r.NextDouble());
        }
    }

    [PunRPC]
    void DestroyUnit (byte id)
    {
        // The index comes over the network, so it is bounds- and null-checked before use.
        if (id >= unitsCount || unit[id] == null)
            return;

        unit[id].ExplodeInternal(false);
    }

    [PunRPC]
    void SetNewTarget (byte id)
    {
        // targetId is stored even when no tank matches, and target then keeps its previous value.
        targetId = id;
        if (id == 125)
        {
            target = null;
            return;
        }

        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
        {
            if (GamePool.Instance.networkTank[i].MyId() == id)
            {
                target = GamePool.Instance.networkTank[i].transform;
                break;
            }
        }
    }

    [PunRPC]
    void SyncAllUnits (Vector3[] pos, bool[] alive, bool[] dir, byte tId)
    {
        if (pos == null || alive == null || dir == null)
            return;

        // Uses the shortest of the arrays and the pool, so mismatched lengths never index out of
        // range.
        int count = Mathf.Min(unitsCount, Mathf.Min(pos.Length, Mathf.Min(alive.Length, dir.Length)));

        for (int i = 0; i < count; i++)
        {
            if (unit[i] == null)
                continue;

            unit[i].controller = this;
            unit[i].id = i;

            if (alive[i])
            {
                Vector3 finalPos = pos[i];
                finalPos.y = 0.3f;

                // StartAt gets zero random values, then offset and rotDir are overwritten with the
                // owner's values.
                unit[i].StartAt(finalPos, 0, 0);
                unit[i].offset = pos[i].y;

                unit[i].rotDir = dir[i] ? 1 : -1;
            }
            else
            {
                // Units dead on the owner explode on the fast path here.
                unit[i].ExplodeInternal(true);
            }
        }

        // Applied directly rather than through an RPC, since the snapshot goes to one player only.
        SetNewTarget(tId);
    }

    [PunRPC]
    void RequestData (byte playerId)
    {
        // Only the owner holds the authoritative state to send.
        if (!photonView.isMine)
            return;

        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList[i].ID == playerId)
            {
                SendData(PhotonNetwork.playerList[i]);
                break;
            }
        }
    }

    void OnPhotonPlayerConnected (PhotonPlayer player)
    {
        // A squad disabled by TitleData sends no snapshots.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (photonView.isMine)
        {
            SendData(player);
            // Sends the snapshot straight to the newcomer, then respawns near them if the whole
            // squad is gone.
            StartCoroutine(WaitForPlayerAndSpawn(player.ID));
        }
    }
}
