/*
 * Keeps match-wide lists of vehicles, NPCs, NPC ids and barrels, and answers spatial queries over
 * them: the nearest target, the nearest living vehicle, and spawn, revive or respawn points drawn
 * from MapSettings' per-type spawn arrays. AddVehicle and RemoveVehicle update vehicles and
 * networkTank together, and each schedules a delayed check that asks NetworkRoomManager to kick or
 * restart NPCs around a count of eight. It also builds a seeded table of NPC display names that
 * NpcName reads by a 1-based index.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamePool : MonoBehaviour
{
    public static GamePool Instance;
    [Header("Game Pool")]
    public List<GameObject> vehicles = new List<GameObject>(10);
    public List<GameObject> barrels = new List<GameObject>(25);
    public List<NPCVehicle> npcs = new List<NPCVehicle>(10);
    public List<NetworkTank> networkTank = new List<NetworkTank>(10);
    public List<byte> npcIds = new List<byte>(10);
    public List<GameObject> superWeapons = new List<GameObject>(10);
    public LifeBar[] lifeBars;

    /// <summary>
    /// Eight slots filled by GenerateNpcNames; until that runs, each slot is null.
    /// </summary>
    private string[] npcNames = new string[8];
    /// <summary>
    /// Records the seed most recently passed to GenerateNpcNames.
    /// </summary>
    public static int npcSeed = 235;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // Drops any CheckCount or CheckAdd calls still pending from Invoke.
        CancelInvoke();
    }
	
	/// <summary>
	/// A vehicle already in the list is ignored, so repeated calls do not count it twice. At eight
	/// or more vehicles with a room manager present, CheckCount runs one second later. When no NPC
	/// is registered, the match is also hidden at once.
	/// </summary>
	public void AddVehicle(TankController t)
    {
        if (vehicles.Contains(t.gameObject))
        {
            return;
        }
        vehicles.Add(t.gameObject);
        // networkTank grows alongside vehicles; RandomRevivePoint reads networkTank rather than
        // vehicles.
        networkTank.Add(t.GetComponent<NetworkTank>());
        if (vehicles.Count >= 8 && NetworkRoomManager.Instance)
        {
            Invoke("CheckCount", 1f);
            if (npcs.Count == 0)
            {
                NetworkRoomManager.Instance.HideMatch();
            }
        }
    }

    public void RemoveVehicle(TankController t)
    {
        if (!vehicles.Contains(t.gameObject))
        {
            return;
        }
        vehicles.Remove(t.gameObject);
        networkTank.Remove(t.GetComponent<NetworkTank>());
        // Under eight vehicles, while the match is not over, CheckAdd runs five seconds later and
        // re-checks the count before restarting NPCs.
        if (vehicles.Count < 8 && !NetworkManager.matchOver && Instance && Instance.gameObject)
        {
            Invoke("CheckAdd", 5f);
        }
    }

    public void AddNpc(NPCVehicle npcVehicle)
    {
        if (npcs.Contains(npcVehicle))
        {
            return;
        }
        npcs.Add(npcVehicle);
    }

    public void RemoveNpc(NPCVehicle npcVehicle)
    {
        if (!npcs.Contains(npcVehicle))
        {
            return;
        }
        npcs.Remove(npcVehicle);
    }

    public void AddNpcId(byte id)
    {
        if (npcIds.Contains(id))
        {
            return;
        }
        npcIds.Add(id);
    }

    public void RemoveNpcId(byte id)
    {
        if (!npcIds.Contains(id))
        {
            return;
        }
        npcIds.Remove(id);
    }

    public void AddBarrel(GameObject go)
    {
        if (barrels.Contains(go))
        {
            return;
        }
        barrels.Add(go);
    }

    public void RemoveBarrel(GameObject go)
    {
        if (!barrels.Contains(go))
        {
            return;
        }
        barrels.Remove(go);
    }

    /// <summary>
    /// Returns the position of the nearest qualifying living vehicle other than me. When all is
    /// false, the nearest non-NPC among them is preferred. If nothing qualifies, or random is set,
    /// it returns a spawn point for me's vehicle type instead, read from TankController or, failing
    /// that, from NPCMonster.
    /// </summary>
    public Vector3 ClosestEnemy(Transform me, bool all = false, bool random = false)
    {
        // Vector3.zero means "nothing found" in the checks below, so a target standing exactly at
        // the origin counts as none.
        Vector3 closest = Vector3.zero;
        float minSqr = float.PositiveInfinity;
        Vector3 playerPoint = Vector3.zero;
        float playerMinSqr = float.PositiveInfinity;

        TankController tc = me.GetComponent<TankController>();

        if (!random)
        {
            for (int i = 0; i < vehicles.Count; i++)
            {
                Transform t = vehicles[i].transform;
                NetworkTank nt = t.GetComponent<NetworkTank>();
                if (t != me && !nt.dead)
                {
                    // A vehicle qualifies in tutorial mode, or when it is not hidden and either
                    // all is set or it is on another team. While hidden, Random.value > 0.8 still
                    // lets it qualify on about one call in five.
                    if (NetworkManager.tutorial || ((!nt.tankController.hidden || Random.value > 0.8f) && (all || !NetworkRoomManager.Instance.SameTeam(me.GetComponent<NetworkTank>().MyId(), nt.MyId()))))
                    {
                        float sqrDist = (t.position - me.position).sqrMagnitude;
                        if (sqrDist < minSqr)
                        {
                            closest = t.position;
                            minSqr = sqrDist;
                        }
                        // Tracks the nearest human-controlled vehicle separately, using the same
                        // qualifying rules.
                        if (sqrDist < playerMinSqr && !nt.tankController.npc)
                        {
                            playerPoint = t.position;
                            playerMinSqr = sqrDist;
                        }
                    }
                }
            }
        }

        if (closest == Vector3.zero || random)
        {
            if (tc)
            {
                switch (tc.vehicleType)
                {
                    case VehicleType.ground:
                        return RandomDistantPoint(MapSettings.Instance.tankSpawn, random);
                    case VehicleType.water:
                        return RandomDistantPoint(MapSettings.Instance.boatSpawn, random);
                    case VehicleType.sky:
                        return RandomDistantPoint(MapSettings.Instance.heliSpawn, random);
                }
            }
            else
            {
                switch (me.GetComponent<NPCMonster>().vehicleType)
                {
                    case VehicleType.ground:
                        return RandomDistantPoint(MapSettings.Instance.tankSpawn, random);
                    case VehicleType.water:
                        return RandomDistantPoint(MapSettings.Instance.boatSpawn, random);
                    case VehicleType.sky:
                        return RandomDistantPoint(MapSettings.Instance.heliSpawn, random);
                }
            }
        }

        // For example, with an NPC 10 units away and a player 30 units away, all=false returns the
        // player while all=true returns the NPC.
        if (!all && playerPoint != Vector3.zero && !random)
        {
            return playerPoint;
        }
        else
        {
            return closest;
        }
    }

    /// <summary>
    /// The nearest living vehicle within minDistance, or null. Because minSqr starts at 10000,
    /// anything 100 units or more away is never picked, whatever minDistance is.
    /// </summary>
    public NetworkTank ClosestPlayer(Vector3 me, float minDistance)
    {
        NetworkTank closest = null;
        float minSqr = 10000;
        for (int i = 0; i < vehicles.Count; i++)
        {
            NetworkTank nt =  vehicles[i].GetComponent<NetworkTank>();
            if (!nt.dead)
            {
                float sqrDist = (nt.transform.position - me).sqrMagnitude;
                // Both sides are squared distances, so minDistance 20 compares against 400.
                if (sqrDist < minSqr && sqrDist <= (minDistance * minDistance))
                {
                    closest = nt;
                    minSqr = sqrDist;
                }
            }
        }
        return closest;
    }

    /// <summary>
    /// Maps a vehicle type to its MapSettings spawn array; any other type yields Vector3.zero.
    /// </summary>
    public Vector3 RandomDistantPoint(VehicleType type, bool random = false)
    {
        switch (type)
        {
            case VehicleType.ground:
                return RandomDistantPoint(MapSettings.Instance.tankSpawn, random);
            case VehicleType.water:
                return RandomDistantPoint(MapSettings.Instance.boatSpawn, random);
            case VehicleType.sky:
                return RandomDistantPoint(MapSettings.Instance.heliSpawn, random);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Picks the spawn point whose nearest vehicle (dead ones included) is furthest away, with each
    /// point's nearest distance capped at 2000 squared. For example, points whose nearest vehicles
    /// are 100 and 900 squared away choose the second. Because ties keep the earliest point, when
    /// every point is more than about 44.7 units from all vehicles, point[0] wins.
    /// </summary>
    public Vector3 RandomDistantPoint(Vector3[] point, bool random = false)
    {
        float bestSqr = 0f;
        // The int overload of Random.Range excludes its upper bound, so this indexes 0..Length-1
        // and needs a non-empty array. This random pick is returned directly when random is set or
        // no vehicles exist.
        Vector3 best = point[Random.Range(0, point.Length)];
        if (random)
        {
            return best;
        }
        if (vehicles.Count == 0)
        {
            return best;
        }
        for (int i = 0; i < point.Length; i++)
        {
            Vector3 candidate = point[i];
            float nearestSqr = 2000f;
            for (int j = 0; j < vehicles.Count; j++)
            {
                float sqrMagnitude = (candidate - vehicles[j].transform.position).sqrMagnitude;
                if (sqrMagnitude < nearestSqr)
                {
                    nearestSqr = sqrMagnitude;
                }
            }
            // bestSqr starts at 0, so the random pick survives the loop only if every point has a
            // vehicle exactly on it.
            if (nearestSqr > bestSqr)
            {
                bestSqr = nearestSqr;
                best = candidate;
            }
        }

        return best;
    }

    /// <summary>
    /// Maps a vehicle type to its spawn array; any other type yields Vector3.zero.
    /// </summary>
    public Vector3 RandomRevivePoint(VehicleType type)
    {
        switch (type)
        {
            case VehicleType.ground:
                return RandomRevivePoint(MapSettings.Instance.tankSpawn);
            case VehicleType.water:
                return RandomRevivePoint(MapSettings.Instance.boatSpawn);
            case VehicleType.sky:
                return RandomRevivePoint(MapSettings.Instance.heliSpawn);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Shuffles the passed array in place (Fisher–Yates), so the MapSettings spawn array is
    /// reordered by each call. It then tries three choices in order. First, the first point whose
    /// living vehicles are all within 20 units (400 squared) with the nearest beyond 6 units (36
    /// squared). Second, the point with the largest nearest distance beyond 6 units. Third, the
    /// last shuffled point.
    /// </summary>
    Vector3 RandomRevivePoint(Vector3[] point)
    {
        int n = point.Length;
        while (n > 1)
        {
            n--;
            // k ranges over 0..n inclusive, which keeps the shuffle uniform.
            int k = Random.Range(0, n + 1);
            Vector3 swap = point[k];
            point[k] = point[n];
            point[n] = swap;
        }

        // count includes dead vehicles; the loop below skips them.
        int count = networkTank.Count;
        Vector3 lastPoint = point[point.Length - 1];
        // With no vehicle in, any shuffled point will do.
        if (count == 0)
        {
            return lastPoint;
        }

        Vector3 secondAttempt = Vector3.zero;
        float secondAttemptDist = 0f;

        for (int i = 0; i < point.Length; i++)
        {
            Vector3 spawnPoint = point[i];
            float nearestTankDistance = 2000f;
            float furthestTankDistance = 0f;
            for (int j = 0; j < count; j++)
            {
                if (!networkTank[j].dead)
                {
                    float sqrMagnitude = (spawnPoint - networkTank[j].transform.position).sqrMagnitude;
                    if (sqrMagnitude < nearestTankDistance)
                    {
                        nearestTankDistance = sqrMagnitude;
                    }
                    if(sqrMagnitude > furthestTankDistance)
                    {
                        furthestTankDistance = sqrMagnitude;
                    }
                }
            }
            // For example, living vehicles at 5 and 15 units give 25 and 225 squared: the furthest
            // passes the 400 test, but the nearest fails the 36 test. When every vehicle is dead,
            // nearest stays 2000 and furthest 0, so the first shuffled point is returned.
            if (furthestTankDistance < 400f && nearestTankDistance > 36f)
            {
                return spawnPoint;
            }
            if (nearestTankDistance > 36f && secondAttemptDist < nearestTankDistance)
            {
                secondAttemptDist = nearestTankDistance;
                secondAttempt = spawnPoint;
            }
        }

        // Vector3.zero here means no point cleared 6 units.
        if(secondAttempt != Vector3.zero)
        {
            return secondAttempt;
        }

        return lastPoint;
    }

    /// <summary>
    /// Maps a vehicle type to its spawn array; any other type yields Vector3.zero.
    /// </summary>
    public Vector3 RandomNearestPoint(VehicleType type, Vector3 deadPos)
    {
        switch (type)
        {
            case VehicleType.ground:
                return RandomNearestPoint(MapSettings.Instance.tankSpawn, deadPos);
            case VehicleType.water:
                return RandomNearestPoint(MapSettings.Instance.boatSpawn, deadPos);
            case VehicleType.sky:
                return RandomNearestPoint(MapSettings.Instance.heliSpawn, deadPos);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Returns the spawn point closest to deadPos within about 22.4 units (500 squared), skipping
    /// points with any vehicle within 1 unit. For example, points 10 and 15 units away with a
    /// vehicle standing on the first give the second. When none qualify, it uses
    /// RandomDistantPoint.
    /// </summary>
    public Vector3 RandomNearestPoint(Vector3[] point, Vector3 deadPos)
    {
        float nearestSqr = 500f;
        Vector3 nearest = Vector3.zero;
        // Works over a copied array of the current vehicles.
        GameObject[] allVehicles = vehicles.ToArray();

        for (int i = 0; i < point.Length; i++)
        {
            Vector3 candidate = point[i];
            float sqrDist = (candidate - deadPos).sqrMagnitude;
            if (sqrDist < nearestSqr)
            {
                if(allVehicles.Length == 0)
                {
                    nearest = candidate;
                    nearestSqr = sqrDist;
                }
                else
                {
                    float dist = 1000f;
                    for (int k = 0; k < allVehicles.Length; k++)
                    {
                        float vehicleSqr = (candidate - allVehicles[k].transform.position).sqrMagnitude;
                        if (vehicleSqr < dist)
                        {
                            dist = vehicleSqr;
                        }
                    }
                    if (dist > 1f)
                    {
                        nearest = candidate;
                        nearestSqr = sqrDist;
                    }
                }
            }
        }
        if (nearest == Vector3.zero)
        {
            nearest = RandomDistantPoint(point, false);
        }
        return nearest;
    }

    /// <summary>
    /// Fills the eight name slots from a System.Random seeded with seed, so a given seed repeats
    /// the same draws from r. About one draw in five yields "Player" plus a number; the rest take a
    /// name from BotNameGenerator using the same generator. Instance must exist before this is
    /// called.
    /// </summary>
    public static void GenerateNpcNames(int seed)
    {
        npcSeed = seed;
        System.Random r = new System.Random(seed);
        int nr = Instance.npcNames.Length;
        for (int i = 0; i < nr; i++)
        {
            if(r.NextDouble() > 0.8)
            {
                // Next(0, 9999999) gives 0..9999998, and the "0000000" format pads to seven
                // digits, so 42 becomes Player0000042.
                Instance.npcNames[i] = "Player" + r.Next(0, 9999999).ToString("0000000");
            }
            else
            {
                Instance.npcNames[i] = BotNameGenerator.GetRandomName(r);
            }
        }
    }

    /// <summary>
    /// Ids are 1-based: 1 maps to npcNames[0] and 8 to npcNames[7], while 0, negative values and
    /// values above 8 give "Bot".
    /// </summary>
    public static string NpcName(int i)
    {
        i--;
        if (i >= 0 && i < Instance.npcNames.Length)
        {
            return Instance.npcNames[i];
        }
        else
        {
            return "Bot";
        }
    }

    /// <summary>
    /// Looks up the localized term "Weapon/" plus the enum name. Only godzilla gets a substitute
    /// name when the term comes back null or empty; other weapons return the result as is.
    /// </summary>
    public static string SuperWeaponName(WeaponType sp)
    {
        string s = I2.Loc.LocalizationManager.GetTermTranslation("Weapon/" + sp.ToString());
        if(string.IsNullOrEmpty(s) && sp == WeaponType.godzilla)
        {
            s = "Kaiju";
        }
        return s;
    }

    /// <summary>
    /// Kicks an NPC only if, one second after AddVehicle, the count is above eight and this client
    /// is master. An exact count of eight is left alone.
    /// </summary>
    void CheckCount()
    {
        if(vehicles.Count > 8 && PhotonNetwork.isMasterClient)
        {
            NetworkRoomManager.Instance.KickNpc(false);
        }
    }

    /// <summary>
    /// Repeats the count and match-over checks five seconds after RemoveVehicle, so a vehicle that
    /// joined in the meantime cancels the restart.
    /// </summary>
    void CheckAdd()
    {
        if (vehicles.Count < 8 && !NetworkManager.matchOver && NetworkRoomManager.Instance)
        {
            NetworkRoomManager.Instance.RestartNPC();
        }
    }
}
